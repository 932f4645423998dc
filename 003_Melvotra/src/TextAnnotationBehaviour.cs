/*
 * Shows a placed text annotation and deletes it when the pointer passes over it in erase mode
 * while the primary mouse button is held. Deletion first records a delete action holding a new
 * TextAnnotation built from the manager's matching annotation. In paged mode it then drops the
 * annotation from the current page's list, and finally removes it from the sheet.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Melvotra.Model.Studio;

public class TextAnnotationBehaviour : MonoBehaviour
{
    public AnnotationsManagerBehaviour AnnotationManager;
    public Text Text;

    public void SetData(string text, int textFontSize, Color c)
    {
        Text.text = text;
        Text.fontSize = textFontSize;
        Text.color = c;
        // The width is ten units per font-size step, so size 24 gives 240, while the height is
        // kept.
        GetComponent<RectTransform>().sizeDelta = new Vector2(textFontSize * 10f, GetComponent<RectTransform>().sizeDelta.y);
    }

    public void OnPointerEnter()
    {
        if (StudioMenuBehaviour.EraseModeOn && Input.GetMouseButton(0))
        {
            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Delete, null, null, new TextAnnotation(AnnotationManager.GetTextAnnotationByBehaviour(this)), null, Vector2.zero));

            if (StudioInitializerBehaviour.PPagingOn)
            {
                if (AnnotationManager.PScroller.CurPage.TextAnnotationsInside.Contains(this))
                {
                    AnnotationManager.PScroller.CurPage.TextAnnotationsInside.Remove(this);
                }
            }
            AnnotationManager.RemoveTextAnnotationFromSheet(this);

        }
    }
}
