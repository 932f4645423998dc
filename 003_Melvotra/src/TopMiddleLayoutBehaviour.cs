/*
 * Arranges rect cells in a top-anchored grid, centring each full row and separately centring a
 * shorter last row, then sets its own height to fit. LayoutCells uses the first cell's size for
 * all cells, reparents the cells and records them. UpdateAddedCells replays the recorded list, and
 * AddAndUpdateChildren rebuilds it from the current children. Clear only forgets the list and
 * leaves the objects in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TopMiddleLayoutBehaviour : MonoBehaviour
{
    public RectOffset Paddings;
    public Vector2 Spacings;
    private readonly List<RectTransform> addedCells = new List<RectTransform>();
    private Vector2 cellSize;
    private int cellsPerLine;
    private int lineCount;

    public void Clear()
    {
        addedCells.Clear();
    }

    public void LayoutCells(IEnumerable<RectTransform> cells)
    {
        RectTransform rectTransform = TransformUtils.GetRectTransform(this);
        int cellCount = cells.Count();
        lineCount = 0;
        if (cellCount > 0)
        {
            cellSize = cells.First().rect.size;
            float availableWidth = rectTransform.rect.size.x - (float)Paddings.horizontal;
            // For example, 700 available width, 200-wide cells and 20 spacing give floor(720/220)
            // = 3 cells per line. There is at least 1 per line even when a cell is wider than the
            // area.
            cellsPerLine = Mathf.Max(1, Mathf.FloorToInt((availableWidth + Spacings.x) / (cellSize.x + Spacings.x)));
            // This is zero when the rows divide evenly, so isLastLine is false for every cell and
            // all rows use the full-row offset. With 7 cells at 3 per line it is 1, and the
            // seventh cell is centred alone.
            float lastLineCount = cellCount % cellsPerLine;
            float fullLineOffset = (availableWidth - (cellSize.x * (float)cellsPerLine + Spacings.x * (float)(cellsPerLine - 1))) / 2f;
            float lastLineOffset = (availableWidth - (cellSize.x * lastLineCount + Spacings.x * (lastLineCount - 1f))) / 2f;
            int index = 0;
            foreach (RectTransform cell in cells)
            {
                bool isLastLine = index >= cellCount - lastLineCount;
                if (cell.parent != base.transform)
                {
                    cell.SetParent(rectTransform);
                }
                int column = index % cellsPerLine;
                int row = index / cellsPerLine;
                Vector2 cellOffset = new Vector2((cellSize.x + Spacings.x) * (float)column, (0f - (cellSize.y + Spacings.y)) * (float)row);
                // A top-left anchor plus the pivot term in the position keeps each cell's top-left
                // corner at the computed spot whatever its pivot. Rows step downward, hence the
                // negative y.
                cell.anchorMin = new Vector2(0f, 1f);
                cell.anchorMax = cell.anchorMin;
                // The left edge uses Paddings.left; the row offset already centres within the
                // width that excludes both paddings.
                Vector3 position = new Vector2(Paddings.left, -Paddings.top) + new Vector2(isLastLine ? lastLineOffset : fullLineOffset, 0f) + new Vector2(cellSize.x * cell.pivot.x, cellSize.y * (cell.pivot.y - 1f)) + cellOffset;
                cell.anchoredPosition = position;
                addedCells.Add(cell);
                index++;
                // A line is counted when its first column is placed, so a partial last line still
                // counts.
                if (column == 0)
                {
                    lineCount++;
                }
            }
        }
        else
        {
            cellSize = Vector2.zero;
            cellsPerLine = 0;
            lineCount = 0;
        }
        UpdateSize();
    }

    private void UpdateSize()
    {
        // height = vertical paddings + lines*cellHeight + (lines-1)*spacing. For example, 3 lines
        // of 100 with 20 spacing and 40 total padding give 380.
        float height = Paddings.vertical;
        if (lineCount > 0)
        {
            height += (float)lineCount * cellSize.y + (float)(lineCount - 1) * Spacings.y;
        }
        TransformUtils.GetRectTransform(this).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    [ContextMenu("UpdateAddedCells")]
    public void UpdateAddedCells()
    {
        // The list is copied first because Clear empties the list that LayoutCells refills.
        List<RectTransform> cells = new List<RectTransform>(addedCells);
        Clear();
        LayoutCells(cells);
    }

    [ContextMenu("AddAndUpdateChildren")]
    public void AddAndUpdateChildren()
    {
        Clear();
        List<RectTransform> list = new List<RectTransform>();
        foreach (Transform item in base.transform)
        {
            list.Add(item as RectTransform);
        }
        LayoutCells(list);
    }
}
