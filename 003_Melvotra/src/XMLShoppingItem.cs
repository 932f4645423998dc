/*
 * XML-serializable catalog and library entry for one purchasable song. It records ids, localized
 * names and labels, download and trial state, sharing and printing flags, sub-instrument ids,
 * recordings, videos and folder memberships. The folder methods keep Folders as a list of
 * ItemFolderData entries matched by exact, case-sensitive FolderName. Adding to a folder updates
 * an existing entry's position instead of adding a second one, and removal and lookup act on the
 * first match. XMLCabinetData keys these items by SongId.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Melvotra.Model.Studio;
using UnityEngine;

[System.Serializable]
public class XMLShoppingItem
{
    [XmlElement("SongId")]
    public int SongId;
    [XmlElement("ProductId")]
    public string ProductId;
    [XmlElement("ImageAddress")]
    public string ImageAddress;
    [XmlElement("SongName")]
    public VocabularyTerm SongName;
    [XmlElement("ComposerName")]
    public VocabularyTerm ComposerName;
    [XmlElement("AccompanimentName")]
    public VocabularyTerm AccompanimentName;
    [XmlElement("AccompanimentNameShort")]
    public VocabularyTerm AccompanimentNameShort;
    [XmlElement("MusicStyle")]
    public VocabularyTerm MusicStyle;
    [XmlElement("DifficultyLevel")]
    public VocabularyTerm DifficultyLevel;
    [XmlElement("DifficultyLevelShort")]
    public VocabularyTerm DifficultyLevelShort;
    [XmlElement("Credits")]
    public VocabularyTerm Credits;
    [XmlElement("IsProductDownloaded")]
    public bool IsProductDownloaded;
    [XmlElement("IsDownloadingNow")]
    public bool IsDownloadingNow;
    [XmlElement("DownloadDate")]
    public string DownloadDate;
    [XmlElement("Instrument")]
    public VocabularyTerm Instrument;
    [XmlElement("SubInstrumentIds")]
    public List<int> SubInstrumentIds;
    [XmlElement("IsTrial")]
    public bool IsTrial;
    [XmlElement("Partnership")]
    public string Partnership;
    [XmlElement("BySubscription")]
    public bool BySubscription;
    [XmlElement("IsPrintingBlocked")]
    public bool IsPrintingBlocked;
    [XmlElement("Recordings")]
    public List<RecordingData> Recordings;
    [XmlElement("Videos")]
    public List<VideoData> Videos;
    [XmlElement("ProtectionState")]
    public int ProtectionState;
    /// <summary>
    /// Each entry pairs a folder name with the item's position in that folder; an entry named "" is
    /// created automatically by AddToFolder.
    /// </summary>
    [XmlElement("Folders")]
    public List<ItemFolderData> Folders;


    /// <summary>
    /// Only SubInstrumentIds is created here; Recordings, Videos and Folders remain null unless the
    /// XML supplies them, and the folder methods need Folders non-null.
    /// </summary>
    public XMLShoppingItem()
    {
        this.SubInstrumentIds = new List<int>();
    }

    public XMLShoppingItem(int songId, string imageAddress, VocabularyTerm songName, VocabularyTerm composerName, VocabularyTerm accompanimentName, VocabularyTerm accompanimentNameShort,
        VocabularyTerm musicStyle, VocabularyTerm difficultyLevel, VocabularyTerm difficultyLevelShort, VocabularyTerm credits, VocabularyTerm instrument, bool isTrial, string partnership, bool bySubscription, List<int> subInstrumentIds, bool isPrintingBlocked, string downloadDate)
    { 
        // A newly built item always starts as not downloaded and not downloading, with an empty
        // ProductId, whatever the arguments.
        this.IsProductDownloaded = false;
        this.IsDownloadingNow = false;
        this.SongId = songId;
        this.ImageAddress = imageAddress;
        this.SongName = songName;
        this.ComposerName = composerName;
        this.AccompanimentName = accompanimentName;
        this.AccompanimentNameShort = accompanimentNameShort;
        this.MusicStyle = musicStyle;
        this.DifficultyLevel = difficultyLevel;
        this.DifficultyLevelShort = difficultyLevelShort;
        this.ProductId = "";
        this.Credits = credits;
        this.Instrument = instrument;
        // The caller's list is stored directly, not copied.
        this.SubInstrumentIds = subInstrumentIds;
        this.IsTrial = isTrial;
        this.Partnership = partnership;
        this.BySubscription = bySubscription;
        this.IsPrintingBlocked = isPrintingBlocked;
        this.DownloadDate = downloadDate;
        this.Recordings = new List<RecordingData>();
        this.Videos = new List<VideoData>();
        this.Folders = new List<ItemFolderData>();
    }

    public void AddToFolder(string folderName, int positionInFolder)
    {
        // On an empty list, an entry with name "" is inserted first. For example,
        // AddToFolder("Jazz", 3) on an empty list leaves two entries, ("", 3) and ("Jazz", 3),
        // while AddToFolder("", 5) leaves just ("", 5) because the search below finds and updates
        // it.
        if (Folders.Count == 0)
        {
            Folders.Add(new ItemFolderData("", positionInFolder));
        }

        bool isInList = false;
        for (int i=0;i<Folders.Count; i++)
        {
            // The match uses string ==, so it is ordinal and case-sensitive: "Jazz" and "jazz" are
            // different folders.
            if (Folders[i].FolderName == folderName)
            {
                // An existing entry only has its position replaced; calling AddToFolder("Jazz", 8)
                // after the example above changes ("Jazz", 3) to ("Jazz", 8) without adding an
                // entry.
                Folders[i].PositionInFolder = positionInFolder;
                isInList = true;
                break;
            }
        }
        if (!isInList)
        {
            Folders.Add(new ItemFolderData(folderName, positionInFolder));
        }
    }

    public ItemFolderData RemoveFromFolder(string folderName)
    {
        int folderIndex = -1;
        for (int i=0;i<Folders.Count;i++)
        {
            if (Folders[i].FolderName == folderName)
            {
                folderIndex = i;
                break;
            }
        }

        // Returns the removed entry so the caller can read its former position; returns null when
        // the name is not present. Only the first matching entry is removed.
        if (folderIndex != -1)
        {
            ItemFolderData itemFolderData = Folders[folderIndex];
            Folders.RemoveAt(folderIndex);
            return itemFolderData;
        }

        return null;
    }

    public bool CheckIfInFolder(string folderName)
    {
        foreach (ItemFolderData itemFolderData in Folders)
        {
            if (itemFolderData.FolderName == folderName)
            {
                return true;
            }
        }
        return false;
    }

    public int GetIndexInFolder(string folderName)
    {
        foreach (ItemFolderData itemFolderData in Folders)
        {
            if (itemFolderData.FolderName == folderName)
            {
                return itemFolderData.PositionInFolder;
            }
        }
        // -1 means the item is not in that folder.
        return -1;
    }

}
