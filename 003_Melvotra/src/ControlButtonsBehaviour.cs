/*
 * Shows window controls only on PC and Mac: a fullscreen toggle kept in line with ScreenManager's
 * state, and a quit button that asks for confirmation. Initialize hides the whole object on other
 * platforms.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ControlButtonsBehaviour : MonoBehaviour
{
    public SpriteToggleBehaviour FullscreenToggle;

    public void Initialize()
    {
        bool isActive = MyPlatform.PC || MyPlatform.MAC;
        
        gameObject.SetActive(isActive);
        if(isActive)
        {
            UpdateFullscreenButton();
        }   
    }

    public void UpdateFullscreenButton()
    {
        FullscreenToggle.SetIsOnWithoutNotify(ScreenManager.FullScreenModeOn);
    }

    public void OnFullScreenToggled()
    {
        // The toggle takes the new state without firing its own callback, which avoids re-entering
        // this handler, and then fullscreen is switched.
        FullscreenToggle.SetIsOnWithoutNotify(!ScreenManager.FullScreenModeOn);
        ScreenManager.SetFullScreen(!ScreenManager.FullScreenModeOn);
    }

    public void OnQuitClick()
    {
        // The popup is opened before SetData fills it. Yes quits; No has no callback and is the
        // highlighted button.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData
        (
            VOCABULARY.QuitAppTitle.Get(), 
            VOCABULARY.QuitAppMessage.Get(), 
            new UniversalPopupBehaviour.ButtonData()
            {
                caption = VOCABULARY.Yes.Get(),
                callback = Application.Quit,
                isHighlighted = false
            },
            new UniversalPopupBehaviour.ButtonData()
            {
                caption = VOCABULARY.No.Get(),
                isHighlighted = true
            }
        );
    }
}
