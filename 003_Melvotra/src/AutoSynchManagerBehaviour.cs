/*
 * Runs at startup as a one-time repair of each score's subscription and trial flags, and then as
 * an optional import of newly bought scores and folders. PreAutoSynchCoroutine waits for the
 * repair, FixScoresBySubscriptionCoroutine, while its PlayerPrefs completion flag is not yet 1. It
 * then starts AutoSynchCoroutine without waiting for it. That coroutine asks the server for
 * purchases since the last saved check time and passes new ids to SongImporterBehaviour.
 * AutoSynchSongsImported is the import's completion callback, and it reads the timing and count
 * fields that AutoSynchCoroutine set. Analytics events are sent through MixPanelManagerBehaviour.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;


public class AutoSynchManagerBehaviour : MonoBehaviour
{
    DebugConfig debug = new DebugConfig(IsVerbose: DebugConfig.VerboseMode.Enabled);

    /// <summary>
    /// Set from the iCheckNewPurchases response; AutoSynchSongsImported shows the cabinet message
    /// once and then clears it.
    /// </summary>
    private bool HasMoreSongs;

    /// <summary>
    /// Filled by AutoSynchCoroutine so the finish event can report the elapsed time and the import
    /// counts.
    /// </summary>
    private float AutoSynchStartTime;
    private float AutoSynchSongs;
    private float AutoSynchFolders;

    public bool IsAutoSynch()
    {
        // A missing key returns the default of 1, so auto synch is on until SetAutoSynch(false) is
        // called.
        return PlayerPrefs.GetInt("AutoSynchMyScores", 1) == 1;
    }

    public void SetAutoSynch(bool isOn)
    {
        PlayerPrefs.SetInt("AutoSynchMyScores", isOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    private int NumberOfFoldersToImport = 100;
    private int NumberOfSongsToImport = 500;

    /// <summary>
    /// The returned Coroutine ends when the repair step ends, not when the auto synch started
    /// inside it ends.
    /// </summary>
    public Coroutine AutoSynch()
    {
        return StartCoroutine(PreAutoSynchCoroutine());
    }

    private IEnumerator PreAutoSynchCoroutine()
    {
        if (debug.IsVerbose)
        {
            Debug.Log("A U T O  S Y N C H  " + (IsAutoSynch() ? "ON" : "OFF"));
        }

        if (PlayerPrefs.GetInt("IsBySubscription503Fixed") != 1)
        {
            yield return StartCoroutine(FixScoresBySubscriptionCoroutine());
        }

        if (IsAutoSynch())
        {
            StartCoroutine(AutoSynchCoroutine());
        }
    }

    /// <summary>
    /// Checks cabinet items downloaded after a fixed cutoff date in two steps. Free scores are
    /// fixed locally. All other scores become suspects, and the server is asked for their
    /// bySubscription values.
    /// </summary>
    private IEnumerator FixScoresBySubscriptionCoroutine()
    {
        var cabinetSondIds = ProductDownloaderBehaviour.Instance.GetCabinetItems();

        List<int> suspectScores = new List<int>();

        int maxBatchSize = 50;

        DateTime since503 = new DateTime(2024, 03, 12);

        int fixedFreeScoreCount = 0;

        foreach (var song in cabinetSondIds)
        {
            // Items whose DownloadDate does not parse with SETTINGS.DATE_FORMAT are skipped, so
            // they are never fixed and never become suspects.
            if (DateTime.TryParseExact(song.DownloadDate, SETTINGS.DATE_FORMAT, null, System.Globalization.DateTimeStyles.None, out var date))
            {
                if (date > since503)
                {
                    if (FreeScoresManager.CheckIfScoreIsFree(song.SongId))
                    {
                        // A free score must end up with BySubscription false and IsTrial true, and
                        // is only counted when one of the two was wrong.
                        if (song.BySubscription || !song.IsTrial)
                        {
                            song.BySubscription = false;
                            song.IsTrial = true;

                            fixedFreeScoreCount++;

                            if (debug.IsVerbose)
                            {
                                Debug.Log("Fix503: Fixed Free Score ID " + song.SongId);
                            }
                        }
                        else
                        {
                            if (debug.IsVerbose)
                            {
                                Debug.Log("Fix503: Fine Free Score ID " + song.SongId);
                            }
                        }
                    }
                    else
                    {
                        suspectScores.Add(song.SongId);
                    }
                }
            }
        }

        if (debug.IsVerbose)
        {
            Debug.Log("Fix503: Fixed Free Score count " + fixedFreeScoreCount);
            Debug.Log("Fix503: Suspect Score count " + suspectScores.Count);
        }

        // Ids are removed from this set only once the server gives a valid answer, so whatever is
        // left marks the repair as incomplete.
        var scoresToCheck = new HashSet<int>(suspectScores);

        int fixedCount = 0;

        int batchCount = 0;

        // Walks the suspects in slices of up to 50: with 120 ids, i is 0, 50 and 100, giving
        // lengths 50, 50 and 20. No suspects means no requests at all.
        for (int i = 0; i < suspectScores.Count; i += maxBatchSize)
        {
            int length = Math.Min(maxBatchSize, suspectScores.Count - i);
            var ids = suspectScores.GetRange(i, length);

            var idsString = String.Join("|", ids);

            var action = "iGetSongs";

            var tform = new MelvotraWWWForm(action);
            tform.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            tform.AddField("ids", idsString);
            tform.AddField("retina", 0);

            if (debug.IsVerbose)
            {
                Debug.Log(tform.Serialize());
            }

            // The batch number is added to the request name so that each batch is logged under its
            // own label.
            var tr = new MelvotraRequest(this, tform.Form, "", action + batchCount);

            yield return tr.coroutine;

            {
                var response = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var responseText, isVerbose: debug.IsVerbose, saveTodiskIfSuccess: false);

                // On a failed batch only an error is logged, and its ids stay in scoresToCheck.
                if (response == null)
                {
                    Debug.LogError(action + batchCount + ": " + tr.Error);
                }
                else
                {
                    if (debug.IsVerbose)
                    {
                        Debug.Log(action + batchCount + ": " + CustomDebug.Truncate(responseText, 1000, includeMidle: false));
                    }

                    // The second element of the response holds the song array, and each song's
                    // first element is its id as a string.
                    var songsJSONList = response.list[1];

                    foreach (JSONObject song in songsJSONList.list)
                    {
                        if (int.TryParse(song.list[0].str, out var songId))
                        {
                            // Ids missing from CurrentShoppingItems or without a boolean
                            // bySubscription field stay in scoresToCheck.
                            if (ProductDownloaderBehaviour.Instance.CurrentShoppingItems.ContainsKey(songId))
                            {
                                var item = ProductDownloaderBehaviour.Instance.CurrentShoppingItems[songId];

                                if (song.HasField("bySubscription") && song["bySubscription"].IsBool)
                                {
                                    var isBySubscription = song["bySubscription"].b;

                                    scoresToCheck.Remove(songId);

                                    if (isBySubscription != item.BySubscription)
                                    {
                                        item.BySubscription = isBySubscription;
                                        fixedCount++;

                                        if (debug.IsVerbose)
                                        {
                                            Debug.Log("Fix503: Fixed Score ID " + item.SongId);
                                        }
                                    }
                                    else
                                    {
                                        if (debug.IsVerbose)
                                        {
                                            Debug.Log("Fix503: Fine Score ID " + item.SongId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            batchCount++;
        }

        // The shopping XML is saved and the scores list reloaded only when at least one flag
        // changed.
        if (fixedCount > 0 || fixedFreeScoreCount > 0)
        {
            ProductDownloaderBehaviour.Instance.UpdateXMLWithCurrentXMLShoppingItems();
            BasicObjects.Instance.ScreenManager.Scores.Reload();

            if (debug.IsVerbose)
            {
                Debug.Log("Fix503: My Scores Reloaded");
            }
        }


        // The flag is set only when every suspect got an answer, so the repair runs again on the
        // next start after any failure. An empty suspect list also counts as complete.
        if (scoresToCheck.Count == 0)
        {
            PlayerPrefs.SetInt("IsBySubscription503Fixed", 1);
            PlayerPrefs.Save();
            if (debug.IsVerbose)
            {
                Debug.Log("Fix503: Mark as completed");
            }
        }

        MixPanelManagerBehaviour.Instance.TrackEvent("BySubscription503Fixed", new() { { "Completed", scoresToCheck.Count == 0 ? "1" : "0" },
            { "Suspect Score Count", "" + suspectScores.Count() },
            { "Batches Count", "" + batchCount },
            { "Fixed Score Count", "" + fixedCount },
            { "Fixed Free Score Count", "" + fixedFreeScoreCount}
        });
    }

    /// <summary>
    /// For Testing Purpose Only
    /// </summary>
    public Coroutine ForceAutoSynch(Action<int[]> callback = null)
    {
        // isOneTime is passed in but AutoSynchCoroutine does not read it. Unlike AutoSynch, this
        // call skips both the repair step and the IsAutoSynch check.
        return StartCoroutine(AutoSynchCoroutine(isOneTime: true, callback));
    }

    private IEnumerator AutoSynchCoroutine(bool isOneTime = false, Action<int[]> callback = null)
    {
        // Resets the run statistics first, because a run that imports nothing reports zero counts
        // in its finish event.
        AutoSynchStartTime = Time.time;
        AutoSynchFolders = 0;
        AutoSynchSongs = 0;

        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.AutoSynchStart);

        // Waits eight frames before building the request.
        for (int i = 0; i < 8; i++)
        {
            //frames counting
            yield return null;
        }

        // An empty value is sent when no check has ever succeeded.
        string lastCheckDate = PlayerPrefs.GetString("NewPurchasesLastCheckDate", "");

        if (debug.IsVerbose)
        {
            Debug.Log("AS lastCheckDate = " + lastCheckDate);
        }

        MelvotraWWWForm tform = new MelvotraWWWForm("iCheckNewPurchases");
        tform.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        tform.AddField("lastCheckDate", lastCheckDate);
        tform.AddField("includeFolders", 1);
        tform.AddField("take", 20);

        if (debug.IsVerbose)
        {
            Debug.Log(tform.Serialize());
        }

        // tform.ActionName is passed as the request's name.
        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 15f, tform.ActionName);
        yield return tr.coroutine;

        var response = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out var responseText, isVerbose: debug.IsVerbose, saveTodiskIfSuccess: false);
        if (debug.IsVerbose)
        {
            Debug.Log("iCheckNewPurchases: " + tr.Response);
        }


        if (response != null)
        {
            if (debug.IsVerbose)
            {
                Debug.Log(tform.ActionName + ":\n" + responseText);
            }

            // The response is read by position: index 2 holds song ids, index 3 folder objects and
            // index 4 the has-more flag.
            HasMoreSongs = response.list[4].b;

            // The check time is saved in UTC only after a valid response, so the next run sends it
            // as lastCheckDate. After a failed run the old date is sent again.
            ResetNewPurchasesSynchTime(DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT));

            List<int> mySongIds = new List<int>();
            List<int> myFolderIds = new List<int>();

            for (int i = 0; i < response.list[2].list.Count; i++)
            {
                // int.Parse throws if an id string is not numeric, which stops the coroutine
                // before the callback and tr.Dispose run.
                mySongIds.Add(int.Parse(response.list[2].list[i].str));
            }

            for (int i = 0; i < response.list[3].list.Count; i++)
            {
                // A folder's first key is its numeric id and its first value is the name. Folders
                // whose name already matches a root folder node key are not imported again.
                if (response.list[3].list[i].keys.Count != 0
                    && int.TryParse(response.list[3].list[i].keys[0], out var folderId))
                {
                    var folderName = response.list[3].list[i].list[0].str;
                    if (!FoldersManagerBehaviour.RootFolderNode.Nodes.Any(n => n.Key == folderName))
                    {
                        //Synching Folders
                        myFolderIds.Add(folderId);
                    }
                }
            }

            if (mySongIds.Count > 0 || myFolderIds.Count > 0)
            {
                AutoSynchSongs = mySongIds.Count;
                AutoSynchFolders = myFolderIds.Count;
                // The finish event is sent from AutoSynchSongsImported when the import calls back,
                // not here.
                Melvotra.Framework.PersistentSingletonPrefab<SongImporterBehaviour>.Instance.ImportToCabinet(mySongIds, myFolderIds, AutoSynchSongsImported);
            }
            else
            {

                MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.AutoSynchFinish, new() { { "Time", Mathf.Round(Time.time - AutoSynchStartTime).ToString() },
                { "FoldersImported", "" + AutoSynchFolders },
                { "SongsImported", "" + AutoSynchSongs } });
            }

            // Invoked right after ImportToCabinet returns, with the song ids only. A failed
            // request passes null instead.
            callback?.Invoke(mySongIds.ToArray());
        }
        else
        {
            MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.AutoSynchFail);

            callback?.Invoke(null);
        }

        tr.Dispose();
    }

    /// <summary>
    /// Callback for ImportToCabinet. The time is rounded to whole seconds, so a run of 3.6 s is
    /// reported as "4".
    /// </summary>
    public void AutoSynchSongsImported()
    {
        if (debug.IsVerbose)
        {
            Debug.Log("AutoSynchSongsImported Callback");
        }

        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.AutoSynchFinish, new() { { "Time", Mathf.Round(Time.time - AutoSynchStartTime).ToString() },
                { "FoldersImported", "" + AutoSynchFolders },
                { "SongsImported", "" + AutoSynchSongs } });

        // Reloads the scores list only when it is open. The null check keeps this callback from
        // failing when no ScreenManager exists.
        if (BasicObjects.Instance.ScreenManager != null && BasicObjects.Instance.ScreenManager.Scores.IsOpened)
        {
            BasicObjects.Instance.ScreenManager.Scores.Reload();
        }

        if (HasMoreSongs)
        {
            HasMoreSongs = false;

            if (BasicObjects.Instance.ScreenManager != null)
            {
                BasicObjects.Instance.ScreenManager.Scores.ShowAutoSynchMessageWhenInCabinet();
            }
        }
    }

    /// <summary>
    /// Stores the given string as the lower bound for the next iCheckNewPurchases request; it is
    /// public and static, so code outside this class can reset it too.
    /// </summary>
    public static void ResetNewPurchasesSynchTime(string date)
    {
        PlayerPrefs.SetString("NewPurchasesLastCheckDate", date);
        PlayerPrefs.Save();
    }


}
/// <summary>
/// Plain holder that ties a song id to a folder name and the song's position in that folder; the
/// constructor stores the values as given.
/// </summary>
public class SongInFolderData
{
    public int SongId;
    public string FolderName;
    public int PositionInFolder;

    public SongInFolderData(int songId, string folderName, int positionInFolder)
    {
        this.SongId = songId;
        this.FolderName = folderName;
        this.PositionInFolder = positionInFolder;
    }
}
