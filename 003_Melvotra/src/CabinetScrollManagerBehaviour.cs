using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds My Scores in one scroll view, section by section: a header, then cells that flow in
/// columns (one column in list view). Cells far outside the view are deactivated once the build
/// turns IsDisableInvisible back on.
/// </summary>
public class CabinetScrollManagerBehaviour : BasicScrollBehaviour
{
    public enum ElementType
    {
        Song,
        Folder,
        Recent
    }

    [Header("Prefabs")]
    public Text HeaderPrefab;
    /// <summary>
    /// Header of the Folders and Recent sections; letter and date groups use HeaderPrefab.
    /// </summary>
    public Text SectionHeaderPrefab;
    public CabinetItemBehaviour SongPrefab;
    public CabinetFolderBehaviour FolderPrefab;

    [Header("Layout")]
    public RectOffset Paddings;
    public Vector2 Spacing;

    public List<CabinetItemBehaviour> RecentCells = new List<CabinetItemBehaviour>();
    public List<CabinetItemBehaviour> SongsCells = new List<CabinetItemBehaviour>();
    public List<CabinetFolderBehaviour> FoldersCells = new List<CabinetFolderBehaviour>();

    private float cursorY;
    private int column;
    private float rowHeight;

    private float ContentWidth => Scroll.content.rect.width - Paddings.left - Paddings.right;

    public void AddHeader(string title, ElementType type = ElementType.Song)
    {
        CompleteSection();

        var header = Instantiate(type == ElementType.Song ? HeaderPrefab : SectionHeaderPrefab, Scroll.content);
        header.text = title;
        float height = header.rectTransform.rect.height;
        Place(header.rectTransform, Paddings.left, ContentWidth, height);
        cursorY += height + Spacing.y;
    }

    /// <summary>
    /// A recent cell is selected separately from the same score in the list, and does not
    /// replace the list cell as the item's view.
    /// </summary>
    public void AddSong(ShoppingItem item, bool isRecent = false)
    {
        var cell = Instantiate(SongPrefab, Scroll.content);
        cell.Set(item, false);
        cell.IsRecent = isRecent;

        if (isRecent)
        {
            BasicObjects.Instance.CoverImageLoader.SetRawImageTexture(cell.Image, item.ImageURL);
            RecentCells.Add(cell);
        }
        else
        {
            item.CabinetItemBeh = cell;
            item.UpdateTexture();
            SongsCells.Add(cell);
        }

        cell.UpdateSelectionMode();
        AddCell(cell.GetRectTransform());
    }

    /// <summary>
    /// The folder cell reads the folder's scores from its node, not from the given list.
    /// </summary>
    public void AddFolder(string folderName, List<ShoppingItem> scores)
    {
        var node = FoldersManagerBehaviour.GetFolderNode(folderName);
        if (node == null)
            return;

        var cell = Instantiate(FolderPrefab, Scroll.content);
        cell.Set(node);
        cell.UpdateSelectionMode();
        FoldersCells.Add(cell);
        AddCell(cell.GetRectTransform());
    }

    public void RenameFolder(string oldFolderName, string newFolderName)
    {
        var node = FoldersManagerBehaviour.GetFolderNode(newFolderName);
        foreach (var cell in FoldersCells)
        {
            if (cell.FolderName == oldFolderName && node != null)
                cell.Set(node);
        }
    }

    /// <summary>
    /// Cells flow left to right; in list view each takes the full width.
    /// </summary>
    private void AddCell(RectTransform cell)
    {
        bool isGrid = BasicObjects.Instance.ScreenManager.Scores.IsGridView;
        float width = isGrid ? cell.rect.width : ContentWidth;
        float height = cell.rect.height;
        int columns = isGrid ? Mathf.Max(1, Mathf.FloorToInt((ContentWidth + Spacing.x) / (width + Spacing.x))) : 1;

        if (column >= columns)
        {
            cursorY += rowHeight + Spacing.y;
            column = 0;
            rowHeight = 0;
        }

        Place(cell, Paddings.left + column * (width + Spacing.x), width, height);
        rowHeight = Mathf.Max(rowHeight, height);
        column++;
    }

    private void Place(RectTransform element, float x, float width, float height)
    {
        element.anchorMin = new Vector2(0, 1);
        element.anchorMax = new Vector2(0, 1);
        element.pivot = new Vector2(0, 1);
        element.localScale = Vector3.one;
        element.sizeDelta = new Vector2(width, height);
        element.anchoredPosition = new Vector2(x, -(Paddings.top + cursorY));
    }

    /// <summary>
    /// Closes the current row, so the next header or cell starts on a new line.
    /// </summary>
    public void CompleteSection()
    {
        if (column > 0)
            cursorY += rowHeight + Spacing.y;
        column = 0;
        rowHeight = 0;
        UpdateContentSize();
    }

    public override void UpdateContentSize()
    {
        Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Paddings.top + cursorY + Paddings.bottom);
    }

    public CabinetItemBehaviour GetCreatedSongElementById(int songId)
    {
        return SongsCells.FirstOrDefault(cell => cell.Item != null && cell.Item.SongId == songId);
    }

    /// <summary>
    /// Centre of the score's list cell, measured from the top of the content; null when the score
    /// has no cell.
    /// </summary>
    public Vector2? GetSongPosition(int songId)
    {
        var cell = GetCreatedSongElementById(songId);
        if (cell == null)
            return null;

        var rect = cell.GetRectTransform();
        return new Vector2(rect.anchoredPosition.x + rect.rect.width / 2, -rect.anchoredPosition.y + rect.rect.height / 2);
    }

    public override void UpdateViewItems(bool doModify = true)
    {
        if (IsDisableInvisible)
        {
            Rect rangeRect = new Rect(Vector2.zero, sizeToCreate);
            rangeRect.center = GetScrollViewCenter() + maskCenterOffset;

            foreach (Transform child in Scroll.content.transform)
            {
                bool isVisible = CheckIfInRange(child as RectTransform, rangeRect.min, rangeRect.max);
                if (child.gameObject.activeSelf != isVisible)
                    child.gameObject.SetActive(isVisible);
            }
        }

        if (doModify)
            isDirty = false;
    }

    public override void ClearViewItems()
    {
        // Items keep no link to cells that are going away.
        foreach (var cell in SongsCells)
        {
            if (cell.Item != null && cell.Item.CabinetItemBeh == cell)
                cell.Item.CabinetItemBeh = null;
        }

        TransformUtils.DestroyChildren(Scroll.content, false);
        RecentCells.Clear();
        SongsCells.Clear();
        FoldersCells.Clear();
    }

    public override void ResetState()
    {
        ClearViewItems();
        cursorY = 0;
        column = 0;
        rowHeight = 0;
        UpdateContentSize();
    }
}
