/*
 * One line of a bundle's contents: SetData shows the composer and title and optionally the
 * separator, and ClickHandler raises onClicked with the stored item.
 */
using System;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BundleItemLineRedesignBehaviour : MonoBehaviour
{
    [Serializable]
    public class UnityBundleItemDataEvent : UnityEvent<BundleItemData>
    {
    }
    
    #region

    public TextMeshProUGUI ComposerText;
    public TextMeshProUGUI SongNameText;
    public GameObject Separator;

    private BundleItemData data;

    public UnityBundleItemDataEvent onClicked;

    #endregion

    #region Functions

    public void SetData(BundleItemData data, bool isSeparatorEnabled = true)
    {
        this.data = data;
        ComposerText.text = data.Composer;
        SongNameText.text = data.Title;
        // Separator is optional and is skipped when it is unassigned.
        if (Separator != null)
        {
            Separator.SetActive(isSeparatorEnabled);
        }
    }
    
    /// <summary>
    /// Passes whatever SetData last stored, so a click before SetData sends null.
    /// </summary>
    public void ClickHandler()
    {
        onClicked?.Invoke(data);
    }

    #endregion
}
