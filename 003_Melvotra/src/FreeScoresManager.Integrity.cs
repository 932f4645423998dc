/*
 * Checks that every free score id listed in the FreeScoresDict panels has hardcoded XML in
 * AllFreeIds with a usable cover image, and that AllFreeIds holds no id missing from every panel.
 * CheckIntegrity logs each problem but returns false only for missing or redundant XML. A missing
 * image tag or cover is logged without failing the check. GetMissingScoreIds returns the panel ids
 * that lack XML, once per appearance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Melvotra;
using Melvotra.Framework;
using UnityEngine;

public static partial class FreeScoresManager
{
    private static bool CheckIntegrity()
    {
        bool checksOut = true;
        // Each id found in a panel is removed from this copy, so whatever is left afterwards
        // appears in no panel. An id listed in two panels is checked twice, and its second Remove
        // does nothing.
        var allFreeIdsSet = new HashSet<int>(AllFreeIds);
        foreach (var panel in FreeScoresDict.Values)
            foreach (var id in panel)
            {
                if (AllFreeIds.Contains(id))
                {
                    allFreeIdsSet.Remove(id);
                    var imgTag = Regex.Match(xmlScores[id], @"<ImageAddress>(.*)<\/ImageAddress>");
                    if (imgTag.Success)
                    {
                        var coverImg = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetFreeScoreCover(imgTag.Groups[1].Value);
                        // A cover equal to ComposerUnknown counts as missing, just like null.
                        if (coverImg == null || coverImg == PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.ComposerUnknown)
                            Debug.LogError($"Free Score {id} Image Cover preview is missing");
                    }
                    else
                    {
                        Debug.LogError($"Free Score {id} Image Tag is missing in the hardcoded XML");
                    }
                }
                else
                {
                    checksOut = false;
                    Debug.LogError($"Free Score {id} hardcoded XML is missing");
                }
            }
        // Leftover ids have XML but no panel that lists them.
        foreach (var id in allFreeIdsSet)
        {
            Debug.LogError($"Free Score {id} hardcoded XML is redundant");
            checksOut = false;
        }
        if(checksOut)
            Debug.Log($"Free Scores integrity check Passed! {Application.identifier} v{Application.version}");
        return checksOut;
    }

    public static int[] GetMissingScoreIds()
    {
        var missingIds = new List<int>();
        foreach (var panel in FreeScoresDict.Values)
            foreach (var id in panel)
            {
                if (!AllFreeIds.Contains(id))
                    missingIds.Add(id);
            }
        return missingIds.ToArray();
    }
}
