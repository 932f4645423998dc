/*
 * Arranges child RectTransforms one after another along a primary axis, starting from a chosen
 * corner, and then sizes the container to fit them. A cursor in currentCoordinates, measured from
 * that corner and signed by direction, moves past each child plus spacing. When the primary axis
 * may not grow, a child that would cross the container's edge starts a new line. Both rebuild
 * paths clear the cursor, add every item without resizing, and call UpdateContainerSize once at
 * the end.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LayoutBuilderBehaviour : MonoBehaviour, ICustomLayout
{
    /// <summary>
    /// Sets how ResizeChild fits Text or TextMeshProUGUI children to their preferred size before
    /// placement; the ThenX modes set both axes in the named order.
    /// </summary>
    [System.Serializable]
    public enum ResizeMode
    {
        None = 0,
        PreferredHeight = 1,
        PreferredWidth = 2,
        PreferredHeightThenWidth = 3,
        PreferredWidthThenHeight = 4,
    }

    public bool isIgonringDisabled = true;
    [Tooltip("Add LayoutElement to the child and set ignoreLayout to true")]
    public bool isIgnoringByLayoutElement;
    public RectOffset Paddings;
    public Vector2 Spacings;
    public GridLayoutGroup.Axis PrimaryAxis;
    public GridLayoutGroup.Corner StartingCorner;
    public bool CanResizePrimaryAxis = true;

    [Header("Nested options")]
    public bool IsManualMode;
    public bool IsRecursive;
    public bool IsTranslatable;
    public ResizeMode ChildrenResizeMode;

    /// <summary>
    /// Anchored position for the next child. Both components start at the near paddings and are
    /// negative on an axis that runs leftward or downward.
    /// </summary>
    private Vector2 currentCoordinates = Vector2.zero;
    /// <summary>
    /// Largest secondary-axis size in the current line; StartNewLine steps past it, and it adds to
    /// the container's secondary size.
    /// </summary>
    private float maxSizeInLine;
    /// <summary>
    /// Longest finished line along the primary axis, near padding included.
    /// </summary>
    private float maxLineSize;
    /// <summary>
    /// True until a line's first child is placed, so spacing only goes between children.
    /// </summary>
    private bool isLineEmprty = true;
    /// <summary>
    /// Items in placement order, including ones skipped as inactive; UpdateAddedItems and
    /// AddAsFirst replay this list.
    /// </summary>
    private List<RectTransform> addedItems = new List<RectTransform>();

    private bool IsVerticalDirectionToTop
    {
        get
        {
            return StartingCorner == GridLayoutGroup.Corner.LowerLeft || StartingCorner == GridLayoutGroup.Corner.LowerRight;
        }
    }

    private bool IsHorizontalDirectionToRight
    {
        get
        {
            return StartingCorner == GridLayoutGroup.Corner.UpperLeft || StartingCorner == GridLayoutGroup.Corner.LowerLeft;
        }
    }

    /// <summary>
    /// True when the primary axis runs in the negative direction, so its coordinate must be negated
    /// to read a length.
    /// </summary>
    private bool IsPrimaryAxisInverted
    {
        get
        {
            if (PrimaryAxis != GridLayoutGroup.Axis.Vertical)
            {
                return !IsHorizontalDirectionToRight;
            }

            return !IsVerticalDirectionToTop;
        }
    }

    private bool IsSecondaryAxisInverted
    {
        get
        {
            if (PrimaryAxis != GridLayoutGroup.Axis.Vertical)
            {
                return !IsVerticalDirectionToTop;
            }

            return !IsHorizontalDirectionToRight;
        }
    }

    public void Awake()
    {
        Clear();
    }

    /// <summary>
    /// Manual mode lays out only the items given to Add; otherwise the children are rescanned.
    /// </summary>
    public void UpdateLayout()
    {
        if (IsManualMode)
        {
            UpdateAddedItems();
            return;
        }

        UpdateAllChildren();
    }

    [ContextMenu("UpdateAllChildren")]
    public void UpdateAllChildren()
    {
        UpdateAllChildren(null);
    }

    /// <summary>
    /// A child is skipped if it is inactive while isIgonringDisabled is set, if it is in
    /// ignoreList, or if isIgnoringByLayoutElement is set and its LayoutElement has ignoreLayout
    /// on. The rest are placed in sibling order.
    /// </summary>
    public void UpdateAllChildren(IEnumerable<RectTransform> ignoreList)
    {
        Clear();

        HashSet<RectTransform> ignored = null;
        if (ignoreList != null)
        {
            ignored = new HashSet<RectTransform>(ignoreList);
        }

        foreach (Transform child in transform)
        {
            bool isIgnored = isIgonringDisabled && !child.gameObject.activeSelf;
            if (!isIgnored)
            {
                isIgnored = ignored != null && ignored.Contains(child as RectTransform);
            }

            LayoutElement layoutElement;
            if (!isIgnored && isIgnoringByLayoutElement && child.gameObject.TryGetComponent(out layoutElement))
            {
                isIgnored = layoutElement.ignoreLayout;
            }

            if (!isIgnored)
            {
                Add(child as RectTransform, false);
            }
        }

        UpdateContainerSize();
    }

    [ContextMenu("UpdateAddedItems")]
    public void UpdateAddedItems()
    {
        // Copied first, because Clear empties addedItems and each Add appends to it again.
        var items = new List<RectTransform>(addedItems);
        Clear();
        foreach (var item in items)
        {
            Add(item, false);
        }

        UpdateContainerSize();
    }

    /// <summary>
    /// Resets the cursor to the near paddings and clears the line data. With isDestroyingAdded, the
    /// added GameObjects are destroyed before the list is emptied.
    /// </summary>
    public void Clear(bool isDestroyingAdded = false)
    {
        currentCoordinates.y = IsVerticalDirectionToTop ? Paddings.bottom : -Paddings.top;
        currentCoordinates.x = IsHorizontalDirectionToRight ? Paddings.left : -Paddings.right;
        maxSizeInLine = 0;
        maxLineSize = 0;
        isLineEmprty = true;

        if (isDestroyingAdded)
        {
            DestroyAdded();
        }

        addedItems.Clear();
    }

    private void DestroyAdded()
    {
        foreach (var item in addedItems)
        {
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Returns x for a horizontal layout and y for a vertical one; GetSecondary returns the other
    /// component.
    /// </summary>
    private float GetPrimary(Vector2 offset)
    {
        if (PrimaryAxis != GridLayoutGroup.Axis.Vertical)
        {
            return offset.x;
        }

        return offset.y;
    }

    private float GetSecondary(Vector2 offset)
    {
        if (PrimaryAxis != GridLayoutGroup.Axis.Vertical)
        {
            return offset.y;
        }

        return offset.x;
    }

    /// <summary>
    /// Turns a positive size into a signed step in the layout direction, e.g. (30, 20) becomes (30,
    /// -20) for UpperLeft.
    /// </summary>
    private Vector2 GetOffsetFromSize(Vector2 size)
    {
        return size * new Vector2(IsHorizontalDirectionToRight ? 1 : -1, IsVerticalDirectionToTop ? 1 : -1);
    }

    private Vector2 GetOffsetFromSize(float primaryAxisSize, float secondaryAxisSize)
    {
        if (PrimaryAxis == GridLayoutGroup.Axis.Vertical)
        {
            return GetOffsetFromSize(new Vector2(secondaryAxisSize, primaryAxisSize));
        }

        return GetOffsetFromSize(new Vector2(primaryAxisSize, secondaryAxisSize));
    }

    /// <summary>
    /// When the primary axis can resize, only the primary component comes from target and the other
    /// keeps the child's value; otherwise both come from target. For a horizontal layout, basic
    /// (0.3, 0.7) and target (0, 1) give (0, 0.7).
    /// </summary>
    private Vector2 CombineVectors(Vector2 basic, Vector2 target, bool isPrimary)
    {
        if (!CanResizePrimaryAxis)
        {
            return target;
        }

        if (isPrimary == (PrimaryAxis == GridLayoutGroup.Axis.Vertical))
        {
            return new Vector2(basic.x, target.y);
        }

        return new Vector2(target.x, basic.y);
    }

    /// <summary>
    /// Lays the whole layout out again with child ahead of the existing items, then updates the
    /// container size.
    /// </summary>
    public void AddAsFirst(RectTransform child, bool doUpdateSize = true)
    {
        var items = new List<RectTransform>(addedItems);
        Clear();
        Add(child, false);
        foreach (var item in items)
        {
            Add(item, false);
        }

        UpdateContainerSize();
    }

    /// <summary>
    /// Adds the child to addedItems even when it is skipped as inactive, so a later rebuild still
    /// includes it.
    /// </summary>
    public void Add(RectTransform child, bool doUpdateSize = true)
    {
        addedItems.Add(child);
        if (isIgonringDisabled && !child.gameObject.activeSelf)
        {
            return;
        }

        if (child.parent != transform)
        {
            child.parent = transform;
        }

        TranslateBehaviour translate;
        if (IsTranslatable && child.TryGetComponent(out translate) && !translate.IsTranslated)
        {
            translate.Translate();
        }

        // The child is resized and its nested builder rebuilt before its rect size is read for
        // placement.
        ResizeChild(child);

        LayoutBuilderBehaviour nestedBuilder;
        if (IsRecursive && child.TryGetComponent(out nestedBuilder))
        {
            nestedBuilder.UpdateAllChildren();
        }

        // Pivot and anchors go to the starting corner (0 toward left or bottom, 1 toward right or
        // top), so anchoredPosition is the offset from that corner.
        var alignment = new Vector2(IsHorizontalDirectionToRight ? 0 : 1, IsVerticalDirectionToTop ? 0 : 1);
        child.pivot = CombineVectors(child.pivot, alignment, true);
        child.anchorMin = CombineVectors(child.anchorMin, alignment, true);
        child.anchorMax = CombineVectors(child.anchorMax, alignment, true);

        // Wrapping only applies when the primary axis is fixed and the line already holds an item.
        // The line length, child, spacing and far padding are summed: with paddings 10, spacing 5
        // and width 100, a line at x 50 cannot take a 40-wide child, since 50 + 40 + 5 + 10 = 105.
        if (!isLineEmprty && !CanResizePrimaryAxis)
        {
            float lineEnd = GetPrimary(currentCoordinates);
            if (IsPrimaryAxisInverted)
            {
                lineEnd = -lineEnd;
            }

            lineEnd += GetPrimary(child.rect.size + Spacings);
            lineEnd += PrimaryAxis == GridLayoutGroup.Axis.Vertical
                ? (IsVerticalDirectionToTop ? Paddings.top : Paddings.bottom)
                : (IsHorizontalDirectionToRight ? Paddings.right : Paddings.left);

            if (lineEnd > GetPrimary(this.GetRectTransform().rect.size))
            {
                StartNewLine();
            }
        }

        if (isLineEmprty)
        {
            isLineEmprty = false;
        }
        else
        {
            currentCoordinates += GetOffsetFromSize(GetPrimary(Spacings), 0);
        }

        child.anchoredPosition = CombineVectors(child.anchoredPosition, currentCoordinates, true);
        // The line's tallest secondary size is tracked, then the cursor moves past the child.
        maxSizeInLine = Mathf.Max(maxSizeInLine, GetSecondary(child.rect.size));
        currentCoordinates += GetOffsetFromSize(GetPrimary(child.rect.size), 0);

        if (doUpdateSize)
        {
            UpdateContainerSize();
        }
    }

    /// <summary>
    /// Only Text or TextMeshProUGUI children are resized, and Text wins when both exist.
    /// PreferredWidthThenHeight sets the height last, because a wrapped text's preferred height
    /// depends on its width.
    /// </summary>
    private void ResizeChild(RectTransform child)
    {
        if (ChildrenResizeMode == ResizeMode.None)
        {
            return;
        }

        Text text;
        child.TryGetComponent(out text);
        TextMeshProUGUI textMesh;
        child.TryGetComponent(out textMesh);

        if (text == null && textMesh == null)
        {
            return;
        }

        if (ChildrenResizeMode == ResizeMode.PreferredHeight || ChildrenResizeMode == ResizeMode.PreferredHeightThenWidth)
        {
            if (text != null)
            {
                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, text.preferredHeight);
            }
            else if (textMesh != null)
            {
                textMesh.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textMesh.preferredHeight);
            }
        }

        if (ChildrenResizeMode == ResizeMode.PreferredWidth || ChildrenResizeMode == ResizeMode.PreferredHeightThenWidth || ChildrenResizeMode == ResizeMode.PreferredWidthThenHeight)
        {
            if (text != null)
            {
                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, text.preferredWidth);
            }
            else if (textMesh != null)
            {
                textMesh.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textMesh.preferredWidth);
            }
        }

        if (ChildrenResizeMode == ResizeMode.PreferredWidthThenHeight)
        {
            if (text != null)
            {
                text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, text.preferredHeight);
            }
            else if (textMesh != null)
            {
                textMesh.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, textMesh.preferredHeight);
            }
        }
    }

    /// <summary>
    /// Drops the child from the replay list without destroying or reparenting it; with doUpdateAll
    /// the remaining items are laid out again.
    /// </summary>
    public void Remove(RectTransform child, bool doUpdateAll = true)
    {
        addedItems.Remove(child);
        if (doUpdateAll)
        {
            UpdateAddedItems();
        }
    }

    /// <summary>
    /// Records the finished line's length, moves the cursor past the line by its largest item plus
    /// secondary spacing, and resets the primary coordinate to the near padding.
    /// </summary>
    private void StartNewLine()
    {
        float lineSize = GetPrimary(currentCoordinates);
        if (IsPrimaryAxisInverted)
        {
            lineSize = -lineSize;
        }

        maxLineSize = Mathf.Max(maxLineSize, lineSize);
        currentCoordinates += GetOffsetFromSize(0, maxSizeInLine + GetSecondary(Spacings));

        if (PrimaryAxis == GridLayoutGroup.Axis.Vertical)
        {
            currentCoordinates.y = IsVerticalDirectionToTop ? Paddings.bottom : -Paddings.top;
        }
        else
        {
            currentCoordinates.x = IsHorizontalDirectionToRight ? Paddings.left : -Paddings.right;
        }

        maxSizeInLine = 0;
        isLineEmprty = true;
    }

    /// <summary>
    /// The primary size is the longer of the longest finished line and the current line; the
    /// secondary size is the cursor's secondary distance plus the current line's largest item. Both
    /// already include the near padding, so only the far paddings are added.
    /// </summary>
    public void UpdateContainerSize()
    {
        float lineSize = GetPrimary(currentCoordinates);
        if (IsPrimaryAxisInverted)
        {
            lineSize = -lineSize;
        }

        float primarySize = Mathf.Max(maxLineSize, lineSize);

        float secondarySize = GetSecondary(currentCoordinates);
        if (IsSecondaryAxisInverted)
        {
            secondarySize = -secondarySize;
        }

        secondarySize += maxSizeInLine;

        var size = PrimaryAxis == GridLayoutGroup.Axis.Vertical
            ? new Vector2(secondarySize, primarySize)
            : new Vector2(primarySize, secondarySize);
        size += new Vector2(IsHorizontalDirectionToRight ? Paddings.right : Paddings.left, IsVerticalDirectionToTop ? Paddings.top : Paddings.bottom);

        // Only one axis is set: the primary axis when CanResizePrimaryAxis is true, otherwise the
        // secondary one, because wrapping is measured against the fixed primary size.
        if (CanResizePrimaryAxis == (PrimaryAxis == GridLayoutGroup.Axis.Horizontal))
        {
            transform.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
            return;
        }

        transform.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
    }
}
