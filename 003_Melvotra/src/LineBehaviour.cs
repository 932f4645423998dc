/*
 * Holds one drawn stroke. SetData loads points, width and color into the LineRenderer, then
 * ResetCollider sizes a child RawImage as the stroke's hit box. If the pointer enters that box
 * while erase mode is on and the left button is held, a delete action is recorded and the line is
 * removed through AnnotationManager.
 */
using System.Collections.Generic;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using UnityEngine;
using UnityEngine.UI;

public class LineBehaviour : MonoBehaviour
{
    public Material HighlighterMaterial;
    public Material MarkerMaterial;
    public AnnotationsManagerBehaviour AnnotationManager;

    public List<Vector2> Points = new List<Vector2>();
    public LineRenderer MyLineRenderer;
	public bool IsHighlighter;

	public Vector2 BottomLeft = Vector2.zero;
	public Vector2 TopRight = Vector2.zero;

	void Awake() {
		MyLineRenderer = GetComponent<LineRenderer>();
	}

	public void SetData(List<Vector2> points, float lineWidth, Color lineColor, bool maskMode = false) {
		if (MyLineRenderer == null)
		{
			MyLineRenderer = GetComponent<LineRenderer>();
		}

		// Any alpha below 1 selects the highlighter material, e.g. 0.5; fully opaque colors use
		// the marker material.
		if (lineColor.a < 1f)
		{
			MyLineRenderer.sharedMaterial = HighlighterMaterial;
			IsHighlighter = true;
        }
        else
        {
			MyLineRenderer.sharedMaterial = MarkerMaterial;
			IsHighlighter = false;
		}
        // Stores the caller's list reference, so later changes to that list also change Points.
        Points = points;
        MyLineRenderer.startWidth = lineWidth;
        MyLineRenderer.endWidth = lineWidth;

        MyLineRenderer.startColor = lineColor;
        MyLineRenderer.endColor = lineColor;

        // The position count must be set before the SetPosition calls below.
        MyLineRenderer.positionCount = Points.Count;
        for (int i = 0; i < Points.Count; i++)
        {
            MyLineRenderer.SetPosition(i, Points[i]);
        }

        ResetCollider();
    }

    public void ResetCollider() {

		if (MyLineRenderer == null)
		{
			MyLineRenderer = GetComponent<LineRenderer>();
		}

		// ResetCollider expects a RawImage on this object or a child; it becomes the hit box.
		RawImage rawImageComp = GetComponentInChildren<RawImage>();

        // The bounds start at the origin rather than at the first point, so the box always
        // contains (0,0). For example, points (10,10) and (30,40) give bottom-left (0,0) and
        // top-right (30,40).
        BottomLeft = new Vector2(0f, 0f);
        TopRight = new Vector2(0f, 0f);

        foreach (Vector2 point in Points)
        {
            BottomLeft = new Vector2(Mathf.Min(BottomLeft.x, point.x), Mathf.Min(BottomLeft.y, point.y));
            TopRight = new Vector2(Mathf.Max(TopRight.x, point.x), Mathf.Max(TopRight.y, point.y));
        }

        // Pads by half of startWidth on each side. Width 4 turns the example above into (−2,−2) to
        // (32,42), so Dims is 34 × 44.
        BottomLeft -= new Vector2(MyLineRenderer.startWidth / 2, MyLineRenderer.startWidth / 2);
        TopRight += new Vector2(MyLineRenderer.startWidth / 2, MyLineRenderer.startWidth / 2);

        Vector2 Dims = TopRight - BottomLeft;

        // Each side of the hit box is at least 20 units, so a short or thin stroke can still be
        // hit.
        float MinHitBoxSize = 20f;

        rawImageComp.GetComponent<RectTransform>().anchoredPosition = BottomLeft;
        rawImageComp.GetComponent<RectTransform>().sizeDelta = new Vector2(Mathf.Max(Dims.x, MinHitBoxSize), Mathf.Max(Dims.y, MinHitBoxSize));
    }

    public void OnPointerEnter()
    {
        if (StudioMenuBehaviour.EraseModeOn && Input.GetMouseButton(0))
        {
            // Records the delete action from the line's data, then takes the line out of the
            // current page's list when paging is on, and finally removes it from the sheet.
            BasicObjects.Instance.StudioMenu.AddAction(new APAction(AP_ACTION_TYPE.Delete, null, new Line(AnnotationManager.GetLineByBehaviour(this)), null, null, Vector2.zero));
            if (StudioInitializerBehaviour.PPagingOn && AnnotationManager.PScroller.CurPage.AnnotationLinesInside.Contains(this))
            {
                AnnotationManager.PScroller.CurPage.AnnotationLinesInside.Remove(this);
            }
            AnnotationManager.RemoveLineFromSheet(this);
        }
    }

	/// <summary>
	/// Turns pointer hits on the stroke's hit box on or off.
	/// </summary>
	public void SetRaycast(bool newRaycast) {
		GetComponentInChildren<RawImage>().raycastTarget = newRaycast;
	}
}
