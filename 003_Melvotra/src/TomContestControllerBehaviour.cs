/*
 * Shows a contest popup for the current song when that song is in a fixed id list and the current
 * UTC date falls in a hard-coded window. Awake removes the controller and its popup when that
 * check fails. Start opens the popup automatically once per song, and OnClick opens it on demand.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Melvotra.Framework;
using System;
using System.Security.Cryptography;
using System.Linq;
using TMPro;

public class TomContestControllerBehaviour : MonoBehaviour
{
    public Canvas TomContestPopUp;

    // Controller should be active only for this songs
    private List<int> TomContestSongIds = new List<int>() {1153653, 1162313, 1153659, 1153665, 1153671, 1153707, 1162235, 1162241, 1153677, 1169076,
    1153683, 1153689, 1162259, 1162265, 1162271, 1162277, 1153695, 1153701, 1159901, 1159907, 1159913, 1159919, 1162307, 1159925, 1154481, 1169095,
    1169101, 1170636, 1170686, 1210257};

    private void Awake()
    {
        // With no ProductDownloaderBehaviour instance nothing is destroyed, and Start opens
        // nothing either.
        if (ProductDownloaderBehaviour.Instance != null && !TomContestActive())
        {
            Destroy(this.gameObject);
            Destroy(TomContestPopUp.gameObject);
        }
    }

    /// <summary>
    /// Both the song id and the year, month and day checks must pass.
    /// </summary>
    private bool TomContestActive()
    {
        //Check if song is part of contest
        if (TomContestSongIds.Contains(ProductDownloaderBehaviour.Instance.CurrentSongId))
        {
            //Check current date
            if (DateTime.UtcNow.Year == 2021 && DateTime.UtcNow.Month == 12 && DateTime.UtcNow.Day < 21)
            {
                return true;
            }
        }
        return false;
    }
    private void Start()
    {
        // A per-song PlayerPrefs key limits the automatic opening to once per song; it is also
        // skipped when the studio finished with auto play at the end.
        if (ProductDownloaderBehaviour.Instance != null && TomContestActive() && !StudioDataHolderBehaviour.Instance.FinishedWithAutoPlayAtTheEnd
            && PlayerPrefs.GetInt("OpenedTomContest2021ForSongWithId2" + ProductDownloaderBehaviour.Instance.CurrentSongId.ToString()) != 1)
        {
            OnClick();
        }
    }

    public void OnClick()
    {
        // The flag is written before the popup opens, so a manual click also stops the automatic
        // opening later.
        PlayerPrefs.SetInt("OpenedTomContest2021ForSongWithId2" + ProductDownloaderBehaviour.Instance.CurrentSongId.ToString(), 1);
        PlayerPrefs.Save();
        BasicObjects.Instance.PopupInitializer.OpenPopup(TomContestPopUp);
    }
}
