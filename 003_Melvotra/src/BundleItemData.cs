/*
 * Holds one song's catalogue entry: its numeric id, its title and composer text, and the URLs for
 * its audio, cover image and score preview.
 */
using System.Xml.Serialization;
using UnityEngine;
using UniTask = Cysharp.Threading.Tasks.UniTask;

public class BundleItemData
{
    public int SongId;

    public string Title;
    public string Composer;

    public string AudioURL;

    public string CoverImageURL;
    public string ScorePreviewURL;


    /// <summary>
    /// Each argument is stored in its matching field, with no checks.
    /// </summary>
    public BundleItemData(int songId, string title, string composer, string audioURL, string coverImageURL, string scorePreviewUrl)
    {
        SongId = songId;
        Title = title;

        Composer = composer;
        AudioURL = audioURL;

        CoverImageURL = coverImageURL;
        ScorePreviewURL = scorePreviewUrl;
    }
}
