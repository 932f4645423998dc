/*
 * Panel around the instrument controller. On opening it clears the selection, preselects the
 * stored search or profile instrument from settings and runs a layout pass. Next writes the chosen
 * ids back to the matching settings entry and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectInstrumentPanelBehaviour : PanelBase
{
	public bool IsAutoConfirming;

	public SelectInstrumentControllerBehaviour Controller;

	public override void OnOpened()
	{
		base.OnOpened();
		Controller.ResetState();
		int instrumentId = ((Controller.InstrumentType != SelectInstrumentControllerBehaviour.InstrumentSelectType.Search) ? BasicObjects.Instance.SettingsManager.GetUserInstrumentId() : BasicObjects.Instance.SettingsManager.GetShopInstrumentId());
		// The stored sub-instrument id is passed only for instruments that have sub-instruments.
		// Otherwise SelectInstrument's default sub id of 0 applies.
		if (InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId))
		{
			int subInstrumentId = ((Controller.InstrumentType != SelectInstrumentControllerBehaviour.InstrumentSelectType.Search) ? BasicObjects.Instance.SettingsManager.GetUserSubInstrumentId() : BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId());
			Controller.SelectInstrument(instrumentId, subInstrumentId);
		}
		else
		{
			Controller.SelectInstrument(instrumentId);
		}
		UpdateLayout(true, true);
	}

	public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
	{
		base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
		Controller.UpdateLayout();
	}

	public void OnCloseClicked()
	{
		BasicObjects.Instance.ScreenManager.ClosePanel(this);
	}

	public void OnNextClicked()
	{
		if (Controller.InstrumentType == SelectInstrumentControllerBehaviour.InstrumentSelectType.Search)
		{
			BasicObjects.Instance.SettingsManager.SetShopInstrument(Controller.selectedInstrumentId, Controller.selectedSubInstrumentId, UILocation.Search);
		}
		else
		{
			BasicObjects.Instance.SettingsManager.SetUserInstrument(Controller.selectedInstrumentId, Controller.selectedSubInstrumentId, UILocation.Profile);
		}
		BasicObjects.Instance.ScreenManager.ClosePanel(this);
	}

	/// <summary>
	/// Copies the ids straight into the controller. With IsAutoConfirming on, a final choice saves
	/// and closes at once, while a non-final choice waits for Next.
	/// </summary>
	public void UpdateSubInstrument(int instrumentId, int subIsntrumentId, bool isFinal = true)
	{
		Controller.selectedInstrumentId = instrumentId;
		Controller.selectedSubInstrumentId = subIsntrumentId;
		if (IsAutoConfirming && isFinal)
		{
			OnNextClicked();
		}
	}
}
