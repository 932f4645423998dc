/*
 * Shows one purchased song as a selectable row. FillData copies the song fields, writes the title
 * into either a combined TextMeshPro label or two separate labels, and scales the instrument icon
 * to a fixed box. Selection changes are mirrored into the static selected-id list on the purchases
 * panel, which is then told to refresh. FillData must run before any selection change, because it
 * stores the panel reference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PurchaseLineBehaviour : SynchronisationLineBehaviour {
	public Text PurchaseComposerName;
	public Text PurchaseSongName;

	public TextMeshProUGUI CombinedTMPText;
	public RawImage InstrumentIcon;

	public int SongId;
	public string ComposerName;
	public string SongName;
	public bool BySubscription;

	public float InstrumentImageSize = 120;

	private int InstrumentId;
	public bool AlreadyImported;

	/// <summary>
	/// Unpacks the data object and forwards every field to the overload below.
	/// </summary>
	public void FillData(PurchaseLineData purchaseLineData, AllPurchasesPanelBehaviour allPurchasesPanel) {
		this.FillData(purchaseLineData.SongId, purchaseLineData.ComposerName, purchaseLineData.SongName, purchaseLineData.InstrumentId,
			purchaseLineData.BySubscription, allPurchasesPanel);
	}

	public void FillData(int songId, string composerName, string songName, int instrumentId, bool bySubscription, AllPurchasesPanelBehaviour allPurchasesPanel) {
		SongId = songId;
		ComposerName = composerName;
		SongName = songName;
		InstrumentId = instrumentId;
		BySubscription = bySubscription;
		this.allPurchasesPanel = allPurchasesPanel;

		// When the combined label is assigned it is used; the two separate labels are touched only
		// when it is not.
		if(CombinedTMPText != null)
			CombinedTMPText.text = ShoppingItemBehaviour.CombineTitle(ComposerName, SongName);
		else {
			PurchaseComposerName.text = composerName;
			PurchaseSongName.text = songName;
		}

		var instrumentData = InstrumentDataConverter.GetInstrumentData(InstrumentId);
		InstrumentIcon.texture = instrumentData.Texture;
		// SetNativeSize makes sizeDelta equal the texture's pixel size, so the longer side can be
		// read back next.
		InstrumentIcon.SetNativeSize();
		var isTextureWider = InstrumentIcon.rectTransform.sizeDelta.x >
		                     InstrumentIcon.rectTransform.sizeDelta.y;
		// Scales the longer side to InstrumentImageSize. For example, a 240x120 icon with size 120
		// gets coeff 0.5 and is drawn at 120x60.
		var coeff = this.InstrumentImageSize / (isTextureWider ? InstrumentIcon.rectTransform.sizeDelta.x : InstrumentIcon.rectTransform.sizeDelta.y);
		InstrumentIcon.rectTransform.localScale = new Vector3(coeff, coeff, coeff);
	}

	/// <summary>
	/// Keeps the static list free of duplicates: the id is added only when selected and absent, and
	/// removed only when unselected and present.
	/// </summary>
	public override void UpdateSelectedList() {
		if(this.State == SelectState.Selected) {
			if(!AllPurchasesPanelBehaviour.SelectedSongIds.Contains(this.SongId))
				AllPurchasesPanelBehaviour.SelectedSongIds.Add(this.SongId);
		} else {
			if(AllPurchasesPanelBehaviour.SelectedSongIds.Contains(this.SongId))
				AllPurchasesPanelBehaviour.SelectedSongIds.Remove(this.SongId);
		}

		// Uses the panel stored by FillData.
		this.allPurchasesPanel.OnSelectedChanged();
	}

	public override void UnloadTextures() {
		base.UnloadTextures();
		InstrumentIcon.texture = null;
	}
}
