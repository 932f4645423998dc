/*
 * Shows one active device's name in a list row with an optional delete button and divider. Remove
 * clicks go, with the stored device data, to the profile panel given in SetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabletActiveDeviceLineBehaviour : MonoBehaviour
{
    public ProfilePanelBehaviour ProfilePanel;
    public UserActiveDeviceData MyData;
    public GameObject MyDeleteButton;
    public Text Name;
    public GameObject Divider;

    public void SetData(ProfilePanelBehaviour panelLink, UserActiveDeviceData data, bool deleteButtonVisible, bool dividerVisible)
    {
        ProfilePanel = panelLink;
        MyData = data;
        Name.text = data.DeviceName;
        MyDeleteButton.SetActive(deleteButtonVisible);
        Divider.SetActive(dividerVisible);
    }

    public void OnRemoveClick()
    {
        ProfilePanel.OnTabletRemoveDeviceClick(MyData);
    }
}
