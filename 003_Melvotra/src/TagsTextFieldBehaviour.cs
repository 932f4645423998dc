/*
 * Renders a list of key/value tags as clickable TextMeshPro links and forwards a click on a link
 * to whichever product detail panels are assigned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TagsTextFieldBehaviour : MonoBehaviour, IPointerClickHandler
{
    public TextMeshProUGUI MyText;
    public ProductPageDetailsBigBehaviour ProductPageDetailsBig;
    public ProductPageDetailsSmallBehaviour ProductPageDetailsSmall;
    public bool UseDoubleSpace = true;

    /// <summary>
    /// Each tag becomes a coloured, underlined link whose ID is Key and whose text is Value,
    /// separated by a comma and one or two spaces. For example, two tags give "A,  B" when
    /// UseDoubleSpace is true. An empty list leaves the text empty.
    /// </summary>
    public void SetTags(List<KeyValuePair<string, string>> tags, bool updateImmediate = false)
    {
        MyText.text = "";
        for (int i = 0; i < tags.Count; i++)
        {
            MyText.text += "<color=#E82076>" + "<u>"
                         + "<link=" + tags[i].Key + ">" + tags[i].Value + "</link>"
                         + "</u>" + "</color>"
                         + (i < tags.Count - 1 ? ", " + (UseDoubleSpace ? " " : "") : "");
        }

        if (updateImmediate)
            LayoutRebuilder.ForceRebuildLayoutImmediate(TransformUtils.GetRectTransform(MyText));
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // -1 means the click hit no link; the link ID and text are the tag's Key and Value as
        // written by SetTags.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(MyText, eventData.position, BasicObjects.Instance.ScreenManager.RedesignCamera);

        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = MyText.textInfo.linkInfo[linkIndex];
            string keyword = linkInfo.GetLinkID();
            string tagName = linkInfo.GetLinkText();

            if (ProductPageDetailsBig != null)
                ProductPageDetailsBig.OnTagClick(new KeyValuePair<string, string>(keyword, tagName));
            if (ProductPageDetailsSmall != null)
                ProductPageDetailsSmall.OnTagClick(new KeyValuePair<string, string>(keyword, tagName));
        }
    }
}
