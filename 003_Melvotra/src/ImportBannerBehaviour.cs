/*
 * Shows a banner above a cabinet scroll view and pushes the scroll's top edge below it while open,
 * restoring the original offset when closed. Show initializes lazily on first use, Click opens the
 * purchases popup through the cabinet menu and hides, and Hide also deletes a stored PlayerPrefs
 * key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ImportBannerBehaviour : MonoBehaviour
{
    public MyCabinetMenuBehaviour CabinetMenu;

    private bool isAwaken;
    private float CabinetScrollDefaultTopOffset;
    
    public GameObject Separator;
    public RectTransform CabinetScroll;

    private RectTransform myRectTransform;

    private const float ExtraOffsetTablet = 33;
    private const float ExtraOffsetPhone = 22;

    void Awake()
    {
        // isAwaken is only set by Init, so the banner starts hidden unless Show ran before Awake.
        if (!isAwaken)
        {
            gameObject.SetActive(false);
        }
    }

    private void Init()
    {
        myRectTransform = gameObject.GetComponent<RectTransform>();
        
        // Captured once, before the first SetState, so closing returns the scroll to its layout
        // from before the banner ever opened.
        CabinetScrollDefaultTopOffset = CabinetScroll.offsetMax.y;
        
        isAwaken = true;
    }
    
    [ContextMenu("Show")]
    public void Show()
    {
        if (!isAwaken)
            Init();
        
        SetState(true);
    }

    public void Click()
    {
        CabinetMenu.OpenAllPurchasesPopup();
        Hide();
    }

    public void Hide()
    {
        if (gameObject.activeSelf)
            SetState(false);

        PlayerPrefs.DeleteKey("ImportBannerShowTimesLeft");
        PlayerPrefs.Save();
    }

    private void SetState(bool isOpen)
    {
        if (Separator != null)
            Separator.SetActive(!isOpen);
        
        gameObject.SetActive(isOpen);

        var extraOffset = SETTINGS.PhoneMode ? ExtraOffsetPhone : ExtraOffsetTablet;

        // When open, the scroll's top is placed below the banner's bottom by the extra gap, e.g.
        // banner offsetMin.y of -100 in phone mode gives -122.
        CabinetScroll.offsetMax = new Vector2(CabinetScroll.offsetMax.x, isOpen ? myRectTransform.offsetMin.y - extraOffset : CabinetScrollDefaultTopOffset);
    }
}
