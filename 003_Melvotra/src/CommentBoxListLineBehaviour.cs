/*
 * Fills one row of the note list from a CommentBox and sends its clicks to the owning list.
 * Highlighted notes show a pink number and border; other notes show a grey border with a black
 * number.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Model.Studio;


public class CommentBoxListLineBehaviour : MonoBehaviour
{
    public CommentBoxListBehaviour CommentBoxList;
    public Text Title;
    public Text NumericTitle;
    public Text EditDate;
    public RawImage IconBorder;
    public CommentBox CorrespondingCB;

    public void SetData(CommentBox cb, CommentBoxListBehaviour commentBoxList)
    {
        Title.text = cb.Title;
        NumericTitle.text = cb.NumericTitle.ToString();
        EditDate.text = cb.EditDate;
        CorrespondingCB = cb;
        CommentBoxList = commentBoxList;
        IconBorder.color = cb.NeedHighlight ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;
        NumericTitle.color = cb.NeedHighlight ? SETTINGS.MelvotraPink : Color.black;
    }

    public void OnClick()
    {
        CommentBoxList.OnLineClick(CorrespondingCB);
    }
}
