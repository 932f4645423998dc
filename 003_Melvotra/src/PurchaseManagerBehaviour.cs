/*
 * Holds plain value records for purchases: one for a song line, carrying its id, composer, title,
 * instrument and whether it comes by subscription, and one for a folder with its id, name and
 * shared flag.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Purchasing;

public struct PurchaseLineData
{
	public int SongId;
	public string ComposerName;
	public string SongName;
	public int InstrumentId;
	public bool BySubscription;

	/// <summary>
	/// Leaves ComposerName and SongName null and InstrumentId at -1, so readers of a line built
	/// here must treat these as unset.
	/// </summary>
	public PurchaseLineData(int songId, bool bySubscription)
	{
		this.SongId = songId;
		this.ComposerName = null;
		this.SongName = null;
		this.InstrumentId = -1;
		this.BySubscription = bySubscription;
	}

	public PurchaseLineData(int songId, string composer, string songName, int instrumentId, bool bySubscription)
	{
		this.SongId = songId;
		this.ComposerName = composer;
		this.SongName = songName;
		this.InstrumentId = instrumentId;
		this.BySubscription = bySubscription;
	}
}

public struct PurchaseFolderData
{
	public int FolderId;
	public string FolderName;
    public bool IsShared;

    public PurchaseFolderData(int folderId, string folderName, bool isShared)
	{
		this.FolderId = folderId;
		this.FolderName = folderName;
        this.IsShared = isShared;
	}
}
