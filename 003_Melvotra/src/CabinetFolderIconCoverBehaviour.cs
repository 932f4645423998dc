using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Folder icon made of the covers of the first scores in the folder, subfolders included. Slots
/// without a score are hidden.
/// </summary>
public class CabinetFolderIconCoverBehaviour : MonoBehaviour, IFolderCover
{
    public List<RawImage> Covers;

    public void SetFolderCovers(FolderNode node)
    {
        var scores = new List<ShoppingItem>();
        foreach (var folderScores in node.GetPlainData().Values)
        {
            scores.AddRange(folderScores);
            if (scores.Count >= Covers.Count)
                break;
        }

        for (int i = 0; i < Covers.Count; i++)
        {
            bool hasScore = i < scores.Count;
            Covers[i].gameObject.SetActive(hasScore);
            if (hasScore)
                BasicObjects.Instance.CoverImageLoader.SetRawImageTexture(Covers[i], scores[i].ImageURL);
        }
    }
}
