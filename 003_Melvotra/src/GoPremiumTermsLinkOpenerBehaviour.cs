/*
 * Opens the terms web page when a click on this TextMeshPro text hits any link in it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class GoPremiumTermsLinkOpenerBehaviour : MonoBehaviour, IPointerClickHandler
{
    private TMP_Text MyText;
    private void Awake() 
    {
        MyText = GetComponent<TMP_Text>();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Hit-testing uses the screen manager's RedesignCamera. A result of -1 means no link was
        // under the pointer, and any other index opens the same URL.
        int clickedIndex = TMP_TextUtilities.FindIntersectingLink(MyText, eventData.position, BasicObjects.Instance.ScreenManager.RedesignCamera);
        if (clickedIndex != -1)
        { 
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(VOCABULARY.TermsUrl.Get(), false);
        } 
    }
}
