/*
 * On a click, finds the TextMeshPro link under the pointer through the assigned camera and opens
 * its link ID as a URL. Without a camera or a hit link, nothing happens.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMP_Text))]
public class LinkOpenerBehaviour : MonoBehaviour, IPointerClickHandler
{
    public Camera CameraToCatchClicks;
    public bool AddToken;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (CameraToCatchClicks != null)
        {
            var text = GetComponent<TMP_Text>();
            
            var index = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, CameraToCatchClicks);

            if (index != -1)
            {
                var linkInfo = text.textInfo.linkInfo[index];
            
                var linkId = linkInfo.GetLinkID();

                if (AddToken)
                {
                    // When no token is stored, the parameter is appended with an empty value.
                    linkId += "&token=" + PlayerPrefs.GetString("AuthToken", "");
                }
            
                Application.OpenURL(linkId);
            }
        }
    }
}
