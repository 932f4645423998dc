/*
 * Places RectTransforms in a grid of fixed cell size, spacing and padding, and resizes itself
 * along the expanding axis to fit them. RecalculateSizes derives from the current rect how many
 * cells fit on each fixed line and the alignment shift; PlaceCell turns a cell's list index into a
 * column and row and positions it; FitGridSize sets the grid's length from the line count. After
 * the rect or settings change, UpdateAddedCells or UpdateAllChildren must lay the cells out again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CustomGridBehaviour : MonoBehaviour
{
    public bool IsIgnoringDisabled;
    public bool doAutoAddChildren;

    public RectOffset padding;
    public Vector2 cellSize;
    public Vector2 spacing;
    public float cellScale = 1;

    public GridLayoutGroup.Axis expandingAxis = GridLayoutGroup.Axis.Vertical;
    /// <summary>
    /// Cells per row when expanding vertically, or per column when expanding horizontally; 0 until
    /// RecalculateSizes runs, which keeps it at least 1.
    /// </summary>
    public int CellsPerFixedLine { get; private set; }
    public int CellsPerLastFixedLine { get; private set; }

    public readonly List<RectTransform> addedCells = new List<RectTransform>();
    public int CellCount => addedCells.Count;
    public bool isStretching;
    public TextAnchor childAlignment;

    /// <summary>
    /// Spare space along the fixed axis after the cells, zeroed or halved by childAlignment and
    /// added to every cell's start position.
    /// </summary>
    private float aligningOffsetRegular;
    private float aligningOffsetForLastLine;

    private void Awake()
    {
        // Clear runs RecalculateSizes, which must precede placing cells or FitGridSize since both
        // divide by CellsPerFixedLine.
        Clear();
        if (doAutoAddChildren)
        {
            AddAllChildren();
        }
    }

    public void Clear()
    {
        addedCells.Clear();
        RecalculateSizes();
        FitGridSize();
    }

    private void RecalculateSizes()
    {
        // Stretched cells fill the fixed axis, so each line holds one cell and no alignment shift
        // applies.
        if (isStretching)
        {
            CellsPerFixedLine = 1;
            aligningOffsetRegular = 0;
            return;
        }

        if (expandingAxis == GridLayoutGroup.Axis.Vertical)
        {
            // Width minus padding plus one spacing, divided by one cell plus spacing: width 500,
            // horizontal padding 20, spacing 10 and 100-wide cells at scale 1 give floor(490 /
            // 110) = 4 per row.
            CellsPerFixedLine = Mathf.Max(1, Mathf.FloorToInt((this.GetRectTransform().rect.size.x - padding.horizontal + spacing.x) / (cellSize.x * cellScale + spacing.x)));
            aligningOffsetRegular = this.GetRectTransform().rect.size.x - padding.horizontal;

            if (CellsPerFixedLine > 0)
            {
                // Continuing the example, 480 minus 4 cells of 100 and 3 gaps of 10 leaves 50
                // spare.
                aligningOffsetRegular -= cellSize.x * cellScale * CellsPerFixedLine + spacing.x * (CellsPerFixedLine - 1);
            }
        }
        else
        {
            CellsPerFixedLine = Mathf.Max(1, Mathf.FloorToInt((this.GetRectTransform().rect.size.y - padding.vertical + spacing.y) / (cellSize.y * cellScale + spacing.y)));
            aligningOffsetRegular = this.GetRectTransform().rect.size.y;

            if (CellsPerFixedLine > 0)
            {
                aligningOffsetRegular -= padding.vertical + (cellSize.y * cellScale * CellsPerFixedLine + spacing.y * (CellsPerFixedLine - 1));
            }
        }

        // Top Left, Center Left, Bottom Left
        if (expandingAxis == GridLayoutGroup.Axis.Vertical && (childAlignment == TextAnchor.UpperLeft || childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.LowerLeft) ||
            expandingAxis == GridLayoutGroup.Axis.Horizontal && (childAlignment == TextAnchor.UpperRight || childAlignment == TextAnchor.UpperCenter || childAlignment == TextAnchor.UpperLeft))
        {
            // Left-aligned rows when expanding vertically, or top-aligned columns when expanding
            // horizontally, start right at the padding edge.
            aligningOffsetRegular = 0;
            return;
        }

        // Left center direction alignment
        if (expandingAxis == GridLayoutGroup.Axis.Vertical && (childAlignment == TextAnchor.UpperCenter || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.LowerCenter) ||
            expandingAxis == GridLayoutGroup.Axis.Horizontal && (childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.MiddleRight))
        {
            // Centered alignment splits the spare space, 50 becoming 25; the remaining alignments
            // keep the full 50 and push cells to the far edge.
            aligningOffsetRegular /= 2;
        }
    }

    public void AddCell(RectTransform cell)
    {
        AddCells(new RectTransform[] { cell });
    }

    /// <summary>
    /// Each cell takes the next free index and is placed before being appended, using the
    /// CellsPerFixedLine from the last RecalculateSizes; the grid is refitted once per batch.
    /// </summary>
    public void AddCells(IEnumerable<RectTransform> cells)
    {
        foreach (RectTransform cell in cells)
        {
            int newCellIndex = addedCells.Count;
            PlaceCell(cell, newCellIndex);
            addedCells.Add(cell);
        }

        FitGridSize();
    }

    private void PlaceCell(RectTransform cell, int index)
    {
        if (cell.parent != this.GetRectTransform())
        {
            cell.SetParent(this.GetRectTransform());
        }

        // Scale goes into localScale while the sizes set below use the unscaled cellSize, so a
        // cell appears cellSize times cellScale.
        cell.localScale = new Vector3(cellScale, cellScale, 1);
        // Non-stretched cells are anchored at the top-left corner; stretched cells get anchors
        // spanning the fixed axis and take that size from the padding offsets.
        cell.anchorMin = new Vector2(0, (isStretching  && expandingAxis == GridLayoutGroup.Axis.Horizontal)? 0 : 1);
        cell.anchorMax = new Vector2(isStretching && expandingAxis == GridLayoutGroup.Axis.Vertical ? 1 : 0, 1);

        if (isStretching && expandingAxis == GridLayoutGroup.Axis.Vertical)
        {
            cell.offsetMin = new Vector2(padding.left, cell.offsetMin.y);
            cell.offsetMax = new Vector2(-padding.right, cell.offsetMax.y);
        }
        else
        {
            cell.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, cellSize.x);
        }

        if (isStretching && expandingAxis == GridLayoutGroup.Axis.Horizontal)
        {
            cell.offsetMin = new Vector2(cell.offsetMin.x, padding.bottom);
            cell.offsetMax = new Vector2(cell.offsetMax.x, -padding.top);
        }
        else
        {
            cell.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, cellSize.y);
        }

        int column, row;
        if (expandingAxis == GridLayoutGroup.Axis.Vertical)
        {
            // Vertical expansion fills rows left to right: at 4 per row, index 6 lands at column
            // 2, row 1; horizontal expansion fills columns top to bottom.
            column = index % CellsPerFixedLine;
            row = index / CellsPerFixedLine;
        }
        else
        {
            column = index / CellsPerFixedLine;
            row = index % CellsPerFixedLine;
        }

        Vector2 localPosition = new Vector2((cellSize.x * cellScale + spacing.x) * column, -(cellSize.y * cellScale + spacing.y) * row);

        // Sum of the padding corner, the alignment shift on the fixed axis, a pivot correction so
        // the cell's top-left corner lands on its slot, and the grid step; a 100 by 100 cell with
        // centre pivot gets a correction of (50, -50).
        Vector3 startCellOffset = new Vector2(padding.left, -padding.top)
            + (expandingAxis == GridLayoutGroup.Axis.Vertical ? new Vector2(aligningOffsetRegular, 0) : new Vector2(0, -aligningOffsetRegular))
            + (new Vector2(cellSize.x * cell.pivot.x * cellScale, cellSize.y * (cell.pivot.y - 1) * cellScale))
            + localPosition;

        if (isStretching)
        {
            // A stretched cell keeps its anchor-driven coordinate on the fixed axis and moves only
            // along the expanding axis.
            if (expandingAxis == GridLayoutGroup.Axis.Vertical)
            {
                cell.anchoredPosition3D = new Vector3(cell.anchoredPosition3D.x, startCellOffset.y);
            }
            else
            {
                cell.anchoredPosition3D = new Vector3(startCellOffset.x, cell.anchoredPosition3D.y);
            }
        }
        else
        {
            cell.anchoredPosition3D = startCellOffset;
        }
    }

    private void AddAllChildren()
    {
        foreach (Transform child in transform)
        {
            // Skipped children get no index, so the remaining ones pack together without gaps.
            if (IsIgnoringDisabled && !child.gameObject.activeSelf)
            {
                continue;
            }

            AddCell(child.transform as RectTransform);
        }
    }

    [ContextMenu("UpdateAllChildren")]
    public void UpdateAllChildren()
    {
        Clear();
        AddAllChildren();
    }

    [ContextMenu("UpdateAddedCells")]
    public void UpdateAddedCells()
    {
        // Recomputes line capacity from the current rect and repositions every stored cell in its
        // stored order.
        RecalculateSizes();
        for (int cellIndex = 0; cellIndex < addedCells.Count; cellIndex++)
        {
            RectTransform cell = addedCells[cellIndex];
            PlaceCell(cell, cellIndex);
        }

        FitGridSize();
    }

    public void FitGridSize()
    {
        // Lines are the cell count rounded up: 10 cells at 4 per line need 3, and an empty grid
        // needs 0.
        int sideSize = addedCells.Count / CellsPerFixedLine;
        if (addedCells.Count % CellsPerFixedLine > 0)
        {
            sideSize += 1;
        }

        if (expandingAxis == GridLayoutGroup.Axis.Vertical)
        {
            // Padding plus lines of scaled cells plus gaps between lines: 3 lines of 100 with
            // spacing 10 and vertical padding 20 give 340.
            this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, padding.vertical + cellSize.y * cellScale * sideSize + spacing.y * Mathf.Max(sideSize - 1, 0));
        }
        else
        {
            this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, padding.horizontal + cellSize.x * cellScale * sideSize + spacing.x * Mathf.Max(sideSize - 1, 0));
        }
    }

}
