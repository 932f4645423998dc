/*
 * Builds a scrollable list of folders that the songs and folders picked in the cabinet can be
 * copied or moved into. StudioDataHolderBehaviour.Instance.MoveNotCopy chooses between copy and
 * move. OnOpened sets the copy or move wording, then GenerateItems rebuilds the rows from the
 * folder tree: it leaves out the selected folders and removes the checkbox from destinations that
 * are the source or too deep. Clicking a row toggles its entry in selectedFolders, and
 * UpdateBottomButtons keeps the action and new-folder buttons in step with that list. The action
 * button runs OnSelectedClickCoroutine, which fills each chosen destination and then refreshes
 * covers and the open folder view.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class CopyToFolderPanelBehaviour : PanelBase
{
    [Header("References")]
    public SelectCabinetSongsButtonBehaviour SelectCabinetSongsButton;
    public ViewFolderPanelBehaviour ViewFolder;

    [Header("UI")]
    public Text CopyMoveMainText;
    public Text TitleText;
    public Text CountText;
    public InputField SearchText;

    public ScrollRect Scroll;

    public ButtonColorDisableBehaviour NewFolderButton;

    /// <summary>
    /// topOffset is the space above the fixed rows, and bottomOffset is the space after the last
    /// folder row; GenerateItems adds both to the content height.
    /// </summary>
    public float topOffset;
    public float bottomOffset;

    public ChooseFolderLineBehaviour LinePrefab;

    [Header("Default lines")]
    public ChooseFolderLineBehaviour CabinetCopyMoveLine;
    public Text CabinetCopyMoveText;
    public GameObject NewFolderLine;
    public RectTransform NewFolderCopyMoveLine;
    public Text NewFolderCopyMoveText;


    [Header("Select Button")]
    public GameObject InactiveButton;
    public GameObject ActiveButton;

    public Image ActiveButtonImage;
    public Sprite CopyIcon;
    public Sprite MoveIcon;
    public TextWrapperBehaviour ActiveButtonText;

    /// <summary>
    /// Full names of the checked destination folders, in click order; an empty string stands for
    /// the root.
    /// </summary>
    List<string> selectedFolders = new List<string>();
    /// <summary>
    /// Rows created by GenerateItems; Clear destroys their objects and empties this list before
    /// each rebuild.
    /// </summary>
    public List<ChooseFolderLineBehaviour> LinesInside = new List<ChooseFolderLineBehaviour>();

    bool canCreateFolder = true;

    public override void OnOpened()
    {
        base.OnOpened();

        Scroll.verticalNormalizedPosition = 1;
            
        if(CopyMoveMainText != null)
        {
            CopyMoveMainText.text = StudioDataHolderBehaviour.Instance.MoveNotCopy ? VOCABULARY.MoveToFolderMainText.Get() : VOCABULARY.CopyToFolderMainText.Get();
        }

        if(CabinetCopyMoveText != null)
        {
            CabinetCopyMoveText.text = StudioDataHolderBehaviour.Instance.MoveNotCopy ? VOCABULARY.Move.Get() : VOCABULARY.Copy.Get();
        }

        if(NewFolderCopyMoveText != null)
        {
            NewFolderCopyMoveText.text = StudioDataHolderBehaviour.Instance.MoveNotCopy ? VOCABULARY.Move.Get() : VOCABULARY.Copy.Get();
        }

        ActiveButtonImage.sprite = StudioDataHolderBehaviour.Instance.MoveNotCopy ? MoveIcon : CopyIcon;

        // Clearing the search before GenerateItems runs means the panel always opens with the
        // full, unfiltered list.
        SearchText.text = "";

            
        UpdateCountText();
        GenerateItems();
        UpdateBottomButtons();
            

        selectedFolders.Clear();
    }

    /// <summary>
    /// Top-level folders are the root's direct children and every deeper folder counts as a
    /// subfolder. With two top folders and three folders below them, GetAllFolderNodes gives six
    /// nodes including the root, so the subfolder count is 6 - 1 - 2 = 3.
    /// </summary>
    public void UpdateCountText()
    {
        var root = FoldersManagerBehaviour.RootFolderNode;
        var foldersCount = root.Nodes.Count;
        var subFoldersCount = FoldersManagerBehaviour.GetAllFolderNodes(root).Count - 1 - foldersCount;

        SetCountText(foldersCount, subFoldersCount);
    }

    /// <summary>
    /// Does nothing when no count label is assigned; the format string receives the folder count as
    /// its first argument and the subfolder count as its second.
    /// </summary>
    public void SetCountText(int folderCount, int subFolderCount)
    {

        if (CountText != null)
        {
            CountText.text = string.Format(VOCABULARY.FolderAndSubfolderCount.Get(), folderCount, subFolderCount);
        }
    }

    /// <summary>
    /// Destroys the rows and drops the selection so nothing carries over to the next opening.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();

        Clear();
        selectedFolders.Clear();

        SearchText.text = "";
    }

    /// <summary>
    /// The cabinet row is not in LinesInside, so it survives the destroy loop and is unchecked here
    /// instead.
    /// </summary>
    public void Clear()
    {
        foreach (var line in LinesInside)
        {
            Destroy(line.gameObject);
        }

        LinesInside.Clear();
        selectedFolders.Clear();

        CabinetCopyMoveLine.ImageChecker.IsChecked = false;
    }

    /// <summary>
    /// Rebuilds every row, so any current selection is lost. The depth limit is maxAllowedLevel = 3
    /// - (deepestLevel - moveFromLevel): with a deepestLevel of 3 and a source at level 1 it is 1,
    /// and rows at level 2 or deeper get no checkbox.
    /// </summary>
    public void GenerateItems()
    {
        Clear();

        var deepestLevel = 0;
        foreach (var folder in SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders)
        {
            deepestLevel = Mathf.Max(deepestLevel, FoldersManagerBehaviour.GetSubfoldersMaxLevel(folder));
        }

        var moveFromLevel = FolderNode.GetFolderLevel(StudioDataHolderBehaviour.Instance.MoveFrom);
        var maxAllowedLevel = 3 - (deepestLevel - moveFromLevel);

        var searchString = SETTINGS.ProcessSearch(SearchText.text);

        var isSearchEmpty = false;
        HashSet<string> filteredFolderNames = default;
        var node = FoldersManagerBehaviour.RootFolderNode;

        // Sorts the root node in place: its children are reversed, and every level below them is
        // sorted by key, which sets the row order.
        node.SortNodesByRecent();

        // Detaches each selected folder from its parent in the tree, so neither it nor its
        // subfolders are offered as a destination.
        foreach (var folder in SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders)
        {
            var n = node.GetFolderNode(folder);
            n.Parent.Nodes.Remove(n.Key);
        }

        // A search keeps only nodes whose full names appear in the filtered tree; when the filter
        // returns nothing, isSearchEmpty suppresses every folder row.
        if (searchString != "")
        {
            var oldNode = FoldersManagerBehaviour.FilterNodes(node, searchString);
            if (oldNode != null)
            {
                filteredFolderNames = new HashSet<string>(oldNode.GetPlainData().Keys);
            }
            else
            {
                filteredFolderNames = new HashSet<string>();
                isSearchEmpty = true;
            }
        }

        // The cabinet row appears only when the items come from a named folder, and the new-folder
        // row only when songs alone, with no folders, are selected.
        var shouldHaveCheckbox = StudioDataHolderBehaviour.Instance.MoveFrom != "";
        var shouldHaveNewFolder = SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders.Count == 0;

        var lineHeight = LinePrefab.GetComponent<RectTransform>().rect.height;
        // totalHeight collects the heights of the fixed rows above the list. With topOffset 10 and
        // both fixed rows 50 high it reaches 110, so with a line height of 40 the folder rows sit
        // at -110, -150 and -190.
        float totalHeight = topOffset;

        CabinetCopyMoveLine.gameObject.SetActive(shouldHaveCheckbox);
            
        if (shouldHaveCheckbox && CabinetCopyMoveLine != null)
        {
            totalHeight += CabinetCopyMoveLine.GetRectTransform().sizeDelta.y;
        }

        if(NewFolderCopyMoveLine != null)
        {
            NewFolderCopyMoveLine.gameObject.SetActive(shouldHaveNewFolder);
        }
            

        if (shouldHaveNewFolder && NewFolderCopyMoveLine != null)
        {
            NewFolderCopyMoveLine.localPosition = new Vector2(NewFolderCopyMoveLine.localPosition.x, -totalHeight);
            
            totalHeight += NewFolderCopyMoveLine.sizeDelta.y;
                
        }

        canCreateFolder = shouldHaveNewFolder;

        var i = 0;
        if (node != null && !isSearchEmpty)
        {
            foreach (var folderLine in FoldersManagerBehaviour.GetAllFolderNodes(node))
            {
                if (filteredFolderNames != null && !filteredFolderNames.Contains(folderLine.Key)) { continue; }
                // The root node has an empty key and never gets a row of its own.
                if (folderLine.Key == "") { continue; }

                var child = Instantiate(LinePrefab, Scroll.content);
                var rectTransform = child.GetComponent<RectTransform>();

                child.Set(folderLine, this);

                // The source folder and folders deeper than maxAllowedLevel stay listed but have
                // no checkbox, which OnFolderClick treats as not selectable.
                if (folderLine.Key == StudioDataHolderBehaviour.Instance.MoveFrom)
                {
                    child.IsCheckerVisible = false;
                }

                if (FolderNode.GetFolderLevel(folderLine.Key) > maxAllowedLevel)
                {
                    child.IsCheckerVisible = false;
                }

                rectTransform.localPosition = new Vector2(rectTransform.localPosition.x, -totalHeight - (lineHeight * i++));
                LinesInside.Add(child);
            }
        }

        // Three rows of 40 after 110 of fixed rows, with a bottomOffset of 20, give a content
        // height of 250.
        var size = (i * lineHeight) + totalHeight + bottomOffset;
        Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
    }

    /// <summary>
    /// Rows without a checkbox ignore clicks. Otherwise the check state flips and the folder name
    /// is added or removed to match, so the list mirrors the checked rows.
    /// </summary>
    public void OnFolderClick(ChooseFolderLineBehaviour folderLine)
    {
        if (folderLine.IsCheckerVisible == false) { return; }


        folderLine.ImageChecker.IsChecked = !folderLine.ImageChecker.IsChecked;

        if (folderLine.ImageChecker.IsChecked == true)
        {
            selectedFolders.Add(folderLine.FolderName);
        }
        else if(selectedFolders.Contains(folderLine.FolderName))
        {
            selectedFolders.Remove(folderLine.FolderName);
        }

        UpdateBottomButtons();
    }

    /// <summary>
    /// With any destination chosen, the active button replaces the inactive one and the new-folder
    /// button is disabled; the label is only set in that case.
    /// </summary>
    public void UpdateBottomButtons()
    {
        var has = selectedFolders.Count > 0;

        ActiveButton.SetActive(has);
        InactiveButton.SetActive(!has);
        NewFolderButton.IsInteractable = !has;

        if(has)
        {
            var text = StudioDataHolderBehaviour.Instance.MoveNotCopy ? VOCABULARY.Move.Get() : VOCABULARY.Copy.Get();
            ActiveButtonText.SetText(text);
        }
    }

    /// <summary>
    /// When moving, with the folder view closed and the root as the only destination, the panel
    /// just closes and nothing is copied or moved.
    /// </summary>
    public void OnSelectedClickHandler()
    {
        if (StudioDataHolderBehaviour.Instance.MoveNotCopy && !ViewFolder.gameObject.activeSelf)
        {
            if (selectedFolders.Count == 1 && selectedFolders[0] == "")
            {
                CloseMyself();
                return;
            }
        }

        StartCoroutine(OnSelectedClickCoroutine(selectedFolders));
    }
    /// <summary>
    /// Destinations are handled in turn, and each waits for the previous folder copies and update
    /// request to finish. The preloader is shown only when whole folders are being copied.
    /// </summary>
    IEnumerator OnSelectedClickCoroutine(List<string> folderNames)
    {
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders.Count > 0)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }

        var isBatchProccessing = folderNames.Count > 1;
        var foldersToUpdateCover = new HashSet<string>();
        var isRootReloadNeeded = false;

        var counter = 0;
        foreach (var folderName in folderNames)
        {
            // When moving, the folder copy receives true only on the last destination, so a move
            // to three folders passes false, false, then true.
            var isLastOperation = counter == folderNames.Count - 1;

            ProductDownloaderBehaviour.Instance.AddStoredSongsToFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds, folderName);
            ProductDownloaderBehaviour.Instance.AddStoredSongsToFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents, folderName);

            foreach (var studioOriginFolder in SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders)
            {
                yield return StartCoroutine(BasicObjects.Instance.FoldersManager.CopyFolderCoroutine(studioOriginFolder, folderName, isLastOperation && StudioDataHolderBehaviour.Instance.MoveNotCopy));
            }

            // The root has no update request; a root destination sets isRootReloadNeeded instead,
            // and named folders are queued for a cover refresh.
            if (!string.IsNullOrEmpty(folderName))
            {
                yield return BasicObjects.Instance.FoldersManager.SendFolderUpdateRequest(folderName);                    
            }

            if (!string.IsNullOrEmpty(folderName))
            {
                foldersToUpdateCover.Add(folderName);
            }
            else
            {
                isRootReloadNeeded = true;
            }
            counter++;
        }

        // After every destination is filled, a move takes the songs out of the source folder; this
        // update request is not waited on, unlike the ones in the loop.
        if(StudioDataHolderBehaviour.Instance.MoveNotCopy)
        {
            ProductDownloaderBehaviour.Instance.RemoveSongsFromFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds, StudioDataHolderBehaviour.Instance.MoveFrom);
            ProductDownloaderBehaviour.Instance.RemoveSongsFromFolder(SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents, StudioDataHolderBehaviour.Instance.MoveFrom);

            if (StudioDataHolderBehaviour.Instance.MoveFrom != "")
            {
                BasicObjects.Instance.FoldersManager.SendFolderUpdateRequest(StudioDataHolderBehaviour.Instance.MoveFrom);

                foldersToUpdateCover.Add(StudioDataHolderBehaviour.Instance.MoveFrom);
            }
            else
            {
                isRootReloadNeeded = true;
            }
        }

        // Covers are refreshed once for every touched folder, then the preloader, edit mode and
        // this panel are closed.
        BasicObjects.Instance.ScreenManager.Scores.UpdateFolderCovers(foldersToUpdateCover);
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        SelectCabinetSongsButton.SetEditMode(false);
        CloseMyself();

        // With several destinations, the open folder view is refilled only if it shows one of
        // them. With one destination, the view follows it: it closes for the root, and otherwise
        // opens or refills on that folder.
        if (isBatchProccessing)
        {
            if (ScreenManager.IsOpened(ViewFolder) && foldersToUpdateCover.Contains(ViewFolder.CurrentFolderName))
            {
                ViewFolder.RefillPopUp();
            }
        }
        else if (folderNames.Count > 0)
        {
            string foldername = folderNames[0];
            if (foldername == "")
            {
                if (ScreenManager.IsOpened(ViewFolder))
                {
                    BasicObjects.Instance.ScreenManager.ClosePanel(ViewFolder);
                }
            }
            else
            {
                if (!ScreenManager.IsOpened(ViewFolder))
                {
                    BasicObjects.Instance.FoldersManager.OpenFolder(foldername);
                }
                else
                {
                    ViewFolder.FillPopUp(foldername);
                }
            }
        }

        // The root list is reloaded last, after any change to the folder view.
        if (isRootReloadNeeded)
        {
            BasicObjects.Instance.ScreenManager.Scores.Reload();
        }
    }

    /// <summary>
    /// This panel closes first, and the creation panel is told whether it serves a move or a copy.
    /// </summary>
    public void OnCreateFolderClick()
    {
        CloseMyself();
        BasicObjects.Instance.FoldersManager.OpenFolderCreationPanel(true, StudioDataHolderBehaviour.Instance.MoveNotCopy ? FoldersManagerBehaviour.FolderCreationLocation.MoveTo : FoldersManagerBehaviour.FolderCreationLocation.CopyTo);
    }

    public void CloseMyself()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    /// <summary>
    /// Search reruns the whole rebuild, which also clears the current selection.
    /// </summary>
    public void SearchClickEventHandler()
    {
        GenerateItems();
    }
}
