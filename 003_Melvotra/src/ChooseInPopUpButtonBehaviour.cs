/*
 * Drives one entry of a popup list. Awake hides the notification badge and the optional volume,
 * mute, share and copy controls, and callers reveal them through the Enable methods.
 * EnableVolumeSlider stores the StudioPlayerBehaviour that UpdateVolume later reports slider
 * changes to, so it has to run before any volume change. The mute button and the slider share
 * lastVolumeBeforeMute to restore a level after unmuting. SetServerId shows the badge from a
 * PlayerPrefs flag, and the Mark methods color the name text for selection.
 */
using DG.Tweening;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class ChooseInPopUpButtonBehaviour : MonoBehaviour
{
    public Slider VolumeSlider;
    public GameObject DeleteButton;
    public GameObject CopyButton;
    public GameObject MuteButton;
    public GameObject ShareButton;
    public Text NameTxt;
    public Text ShareEmailTxt;
    public RawImage VolumeSliderMuteImage;
    public Texture VolumeIconOn;
    public Texture VolumeIconOff;
    [HideInInspector]
    public int CorrespondingElementId = -1;
    private StudioPlayerBehaviour StudioPlayer;
    public int ASServerId = 0;
    private Color UnselectedColor = new Color(144f / 255f, 144f / 255f, 144f / 255f);
    public GameObject Notification;
    /// <summary>
    /// Level restored on unmute. UpdateVolume resets it to 1 whenever the slider is above zero, so
    /// only a value captured by the mute click itself survives. Example: slider at 0.4, mute stores
    /// 0.4 and unmute restores 0.4; dragging the slider to 0 by hand leaves 1, so unmute then
    /// restores 1.
    /// </summary>
    private float lastVolumeBeforeMute = 1;

    void Awake()
    {
        Notification.SetActive(false);

        VolumeSlider.gameObject.SetActive(false);
        MuteButton.SetActive(false);
        ShareButton.SetActive(false);
        CopyButton.SetActive(false);
    }

    public void SetServerId(int serverId)
    {
        ASServerId = serverId;
        // The flag key is the fixed prefix plus the id. The badge is only ever turned on here,
        // never off.
        if (PlayerPrefs.GetInt("AnnotationSheetNotificationWithId" + serverId.ToString(), 0) == 1)
        {
            Notification.SetActive(true);
        }
    }

    public void DisableDeleteButton()
    {
        DeleteButton.SetActive(false);
    }

    public void EnableVolumeSlider(StudioPlayerBehaviour spb, float defaultVolume)
    {
        VolumeSlider.gameObject.SetActive(true);
        MuteButton.SetActive(true);
        VolumeSlider.value = Mathf.Clamp01(defaultVolume);
        StudioPlayer = spb;

        // The icon is chosen from the unclamped defaultVolume, so a negative value shows the off
        // icon while the slider sits at 0.
        VolumeSliderMuteImage.texture = defaultVolume > 0 ? VolumeIconOn : VolumeIconOff;
    }

    public static float CopyButtonWidth = 75f;
    public void EnableCopyButton()
    {
        // Each call shifts the Share button left by another CopyButtonWidth, so two calls move it
        // 150 units.
        Vector2 moveShareButtonAmount = new Vector2(CopyButtonWidth, 0);

        CopyButton.SetActive(true);

        // Move Share button to left by CopyButton width
        ShareButton.GetComponent<RectTransform>().anchoredPosition = ShareButton.GetComponent<RectTransform>().anchoredPosition - moveShareButtonAmount;
    }

    public void EnableShareButton()
    {
        ShareButton.SetActive(true);
    }

    public void UpdateVolume()
    {
        if (VolumeSlider.value > 0)
        {
            VolumeSliderMuteImage.texture = VolumeIconOn;
            lastVolumeBeforeMute = 1;
        }
        else 
        {
            VolumeSliderMuteImage.texture = VolumeIconOff;
        }
        StudioPlayer.OnMixerSliderChange(CorrespondingElementId, VolumeSlider.value);        
    }

    public void OnCopyButtonClick()
    {
        // Found by a scene-wide search; when no annotations manager exists the click does nothing,
        // not even closing the popup.
        AnnotationsManagerBehaviour amb = FindObjectOfType<AnnotationsManagerBehaviour>();
        if (amb != null)
        {
            //Invoke button click to deselect and call OnClick, which closes this popup
            GetComponent<Button>().onClick.Invoke();

            amb.OnCreateAnnotationPopUpOpen();
        }
    }

    public void OnVolumeSliderMuteButtonClick(bool forceMute = false)
    {
        if (VolumeSlider.value > 0 || forceMute)
        {
            lastVolumeBeforeMute = VolumeSlider.value;
            VolumeSlider.value = 0;
        }
        else
        {
            VolumeSlider.value = lastVolumeBeforeMute;
        }
        UpdateVolume();
    }

    public void MarkSelected()
    {
        NameTxt.color = SETTINGS.MelvotraPink;
    }

    public void MarkUnSelected()
    {
        NameTxt.color = UnselectedColor;
    }

    public void OnShareClick()
    {
    }
}
