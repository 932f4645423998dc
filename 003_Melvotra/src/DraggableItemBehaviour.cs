/*
 * One draggable item in the folder view. Pointer down and pointer up are passed to
 * ViewFolderPanelBehaviour to start and stop a drag, and the panel drives the item's look through
 * SetState. Set must run before SetState, because Idle and Under restore the border color and
 * offsets that Set records.
 */
using UnityEngine;
using UnityEngine.UI;

public class DraggableItemBehaviour : MonoBehaviour
{
    public RectTransform MyRect;
    public CabinetItemBehaviour MyCabinetItem;
    public RawImage Background;
    public RawImage Border;

    public int DraggableId;

    ViewFolderPanelBehaviour ViewFolderPanel;

    Vector2 originalSize;

    public Color SelectedColor;

    Color OriginalBorderColor;
    public Color SelectedBorderColor;

    Vector2 OriginalBorderOffsetMin;
    Vector2 OriginalBorderOffsetMax;

    public void Set(int draggableId, ViewFolderPanelBehaviour viewFolderPanel)
    {
        DraggableId = draggableId;
        ViewFolderPanel = viewFolderPanel;
        originalSize = MyRect.sizeDelta;

        OriginalBorderColor = Border.color;
        OriginalBorderOffsetMin = Border.GetComponent<RectTransform>().offsetMin;
        OriginalBorderOffsetMax = Border.GetComponent<RectTransform>().offsetMax;
    }

    public void OnPointerDown()
    {
        ViewFolderPanel.OnStartItemDrag(this);
    }

    public void OnPointerUp()
    {
        ViewFolderPanel.OnStopDrag();
    }

    /// <summary>
    /// Dragging shows the background and switches to the selected border color. It also pushes the
    /// border borderIncrease units past the background on every side, so a value of 4 grows each
    /// edge by 4, and scales the item by upscale, which is 1.015 by default. Idle and Under look
    /// the same: background hidden, recorded border restored and scale reset to one.
    /// </summary>
    public void SetState(DragState state, float borderIncrease = 0, float upscale = 1.015f)
    {
        if (state == DragState.Idle)
        {
            Background.gameObject.SetActive(false);

            Border.color = OriginalBorderColor;
            Border.GetComponent<RectTransform>().offsetMin = OriginalBorderOffsetMin;
            Border.GetComponent<RectTransform>().offsetMax = OriginalBorderOffsetMax;

            MyRect.localScale = Vector3.one;
        }
        else if (state == DragState.Dragging)
        {
            Background.gameObject.SetActive(true);

            Border.color = SelectedBorderColor;
            Border.GetComponent<RectTransform>().offsetMin = Background.GetComponent<RectTransform>().offsetMin - (new Vector2(borderIncrease, borderIncrease));
            Border.GetComponent<RectTransform>().offsetMax = Background.GetComponent<RectTransform>().offsetMax + (new Vector2(borderIncrease, borderIncrease));
            
            MyRect.localScale = Vector3.one * upscale;
        }
        else if (state == DragState.Under)
        {
            Background.gameObject.SetActive(false);

            Border.color = OriginalBorderColor;
            Border.GetComponent<RectTransform>().offsetMin = OriginalBorderOffsetMin;
            Border.GetComponent<RectTransform>().offsetMax = OriginalBorderOffsetMax;
            
            MyRect.localScale = Vector3.one;
        }
    }

    public enum DragState
    {
        Idle,
        Dragging,
        Under
    }
}
