/*
 * Runs a multi-select edit mode for songs, recent items and folders: it swaps the navigation bar
 * for an edit bar and enables the delete, copy and move buttons according to what is chosen. The
 * selection lives in static sets, so item and folder rows can toggle entries through the static
 * Change methods without holding a reference. Those methods then refresh the buttons through the
 * instance stored in Awake. SetEditMode flips the mode, clears every set on exit, and asks the
 * scores screen and any open folder panel to redraw.
 */
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class SelectCabinetSongsButtonBehaviour : MonoBehaviour
{
    public ViewFolderPanelBehaviour ViewFolderPanel;
    public RectTransform CabinetScrollRect, FoldertScrollRect;
    public float CabinetScrollRectOffsetMinYOnEnable;

    [Header("Legacy")]
    public static bool CurrentlySelecting = false;
    public static HashSet<int> CurrentlySelectedIds = new HashSet<int>();
    public static HashSet<int> CurrentlySelectedRecents = new HashSet<int>();
    public static HashSet<string> CurrentlySelectedFolders = new HashSet<string>();
    /// <summary>
    /// Caches, per folder name, whether that folder reached the depth limit. It is cleared only
    /// when edit mode ends, so a folder is measured at most once per session.
    /// </summary>
    private static Dictionary<string, bool> folderToMaxLevelDict = new Dictionary<string, bool>();

    /// <summary>
    /// Toggles membership: an id already selected is removed, otherwise it is added. recentsItem
    /// picks the recents set, so one id can be selected separately in each list.
    /// </summary>
    public static void ChangeSelectionForItem ( int songId , bool recentsItem )
    {
        if ( recentsItem == false )
        {
            if ( CurrentlySelectedIds.Contains ( songId ) )
            {
                CurrentlySelectedIds.Remove ( songId );
            }
            else
            {
                CurrentlySelectedIds.Add ( songId );
            }
        }
        else
        {
            if ( CurrentlySelectedRecents.Contains ( songId ) )
            {
                CurrentlySelectedRecents.Remove ( songId );
            }
            else
            {
                CurrentlySelectedRecents.Add ( songId );
            }
        }
        // Before any Awake the instance is null, so the selection still changes but no buttons are
        // refreshed.
        if ( instance != null ) instance.UpdateEditBarButtons ( );
    }

    public static void ChangeSelectionForFolder ( string folderName )
    {
        if ( CurrentlySelectedFolders.Contains ( folderName ) )
        {
            CurrentlySelectedFolders.Remove ( folderName );
        }
        else
        {
            CurrentlySelectedFolders.Add ( folderName );
        }
        if ( instance != null ) instance.UpdateEditBarButtons ( );
    }

    /// <summary>
    /// Set in Awake; if several copies awaken, the last one is used.
    /// </summary>
    private static SelectCabinetSongsButtonBehaviour instance;
    public Sprite RegularImage, CurrentlySelectingImage;
    public GameObject NavigationBar, EditBar;
    public EditBarButtonBehaviour DeleteButton, CopyButton, MoveButton;

    private void Awake ( )
    {
        instance = this;
        CurrentlySelecting = false;
        NavigationBar.SetActive ( !CurrentlySelecting );
        EditBar.SetActive ( CurrentlySelecting );

        // All three start faded because nothing is selected yet.
        CopyButton.Fade ( );
        MoveButton.Fade ( );
        DeleteButton.Fade ( );
    }

    public void OnClick ( )
    {
        SetEditMode ( !CurrentlySelecting );
    }

    public void SetEditMode ( bool state )
    {
        CurrentlySelecting = state;
        UpdateEditBarTexts ( );
        // Leaving edit mode drops every selection and the depth cache, so the next session starts
        // empty.
        if ( !CurrentlySelecting )
        {
            CurrentlySelectedIds.Clear ( );
            CurrentlySelectedFolders.Clear ( );
            CurrentlySelectedRecents.Clear ( );
            folderToMaxLevelDict.Clear ( );
        }
        BasicObjects.Instance.ScreenManager.Scores.UpdateSelectionMode ( );
        NavigationBar.SetActive ( !CurrentlySelecting );
        EditBar.SetActive ( CurrentlySelecting );
        if ( ViewFolderPanel.gameObject.activeSelf ) ViewFolderPanel.UpdateSelectionModeGraphics ( );
        UpdateEditBarButtons ( );
    }
    public void UpdateEditBarButtons ( )
    {
        // Outside edit mode the buttons are left untouched, since the edit bar is hidden.
        if ( CurrentlySelecting )
        {
            // For example, 0 songs, 0 folders and 0 recents fade all three buttons, while any
            // single selection shows Delete.
            if ( ( CurrentlySelectedIds.Count + CurrentlySelectedFolders.Count + CurrentlySelectedRecents.Count ) == 0 )
            {
                DeleteButton.Fade ( );
                CopyButton.Fade ( );
                MoveButton.Fade ( );
            }
            else
            {
                DeleteButton.Show ( true );
                // True as soon as one folder is selected, despite the name.
                bool moreThanOneFolder = CurrentlySelectedFolders.Count > 0;
                bool maxLevelFolder = false;
                // The depth check is skipped while the folder panel is open.
                if ( moreThanOneFolder && !ScreenManager.IsOpened ( ViewFolderPanel ) )
                {
                    maxLevelFolder = CheckIfMaxLevelFolderSelected ( );
                }
                // For example, two songs chosen offline still show copy and move, but one folder
                // chosen offline fades them.
                if ( ( moreThanOneFolder && !NetworkManagerBehaviour.Instance.IsInternetAvailable ) || maxLevelFolder )
                {
                    CopyButton.Fade ( );
                    MoveButton.Fade ( );
                }
                else
                {
                    CopyButton.Show ( true );
                    MoveButton.Show ( true );
                }
            }
        }
    }

    public void UpdateEditBarTexts ( )
    {
        // Saved folder names are one PlayerPrefs string split on SETTINGS.Separator. With none
        // saved, the labels offer a new folder; inside an open folder view they say "another".
        var folders = PlayerPrefs.GetString ( "FoldersName" , "" ).Split ( SETTINGS.Separator , System.StringSplitOptions.RemoveEmptyEntries );

        if ( folders.Length == 0 )
        {
            CopyButton.MyText.text = VOCABULARY.CopyToNewFolder.Get ( );
            MoveButton.MyText.text = VOCABULARY.MoveToNewFolder.Get ( );
        }
        else
        {
            CopyButton.MyText.text = ViewFolderPanel.gameObject.activeSelf ? VOCABULARY.CopyToAnotherFolder.Get ( ) : VOCABULARY.CopyToFolder.Get ( );
            MoveButton.MyText.text = ViewFolderPanel.gameObject.activeSelf ? VOCABULARY.MoveToAnotherFolder.Get ( ) : VOCABULARY.MoveToFolder.Get ( );
        }
    }

    private bool CheckIfMaxLevelFolderSelected ( )
    {
        // Returns at the first folder over the limit, so later folders may stay uncached.
        foreach ( var key in CurrentlySelectedFolders )
        {
            bool isMax = false;
            if ( folderToMaxLevelDict.ContainsKey ( key ) )
            {
                isMax = folderToMaxLevelDict [ key ];
            }
            else
            {
                // For example, a folder whose subfolders reach level 3 counts as max, while level
                // 2 does not.
                isMax = FoldersManagerBehaviour.GetSubfoldersMaxLevel ( key ) >= 3;
                folderToMaxLevelDict.Add ( key , isMax );
            }
            if ( isMax )
            {
                return true;
            }
        }
        return false;
    }
}
