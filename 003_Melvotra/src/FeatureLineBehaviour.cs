/*
 * One feature row: SetData stores the id, name and description, shows the name and icon, and sizes
 * the row; OnInfoClick opens the shared popup with the stored name and description.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeatureLineBehaviour : MonoBehaviour
{
    #region Fields

    public RawImage FeatureIcon;
    public TMP_Text FeatureName;

    private int MyId;
    private float MarginPhone = 41;
    private float MarginTablet = 55;

    private string MyName = "";
    private string MyDescription = "";
    #endregion

    #region Functions
    public void OnInfoClick()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(MyName, MyDescription, null, null);;
    }

    public void SetData(int id, string name, Texture2D icon, string description)
    {
        MyId = id;
        MyName = name;
        MyDescription = description;
        FeatureName.text = MyName;
        FeatureIcon.texture = icon;
        UpdateLayout();
    }

    public void UpdateLayout()
    {
        // The row and its label get the same height, text height plus a fixed margin, e.g. 60 + 41
        // = 101 on phone or 60 + 55 = 115 on tablet.
        float addSize = FeatureName.preferredHeight + (SETTINGS.PhoneMode ? MarginPhone : MarginTablet);
        FeatureName.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, addSize);
        this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, addSize);
    }
    #endregion
}
