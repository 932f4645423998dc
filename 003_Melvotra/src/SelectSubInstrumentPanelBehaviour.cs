/*
 * SetSubInstruments titles the panel with the parent instrument's name, destroys the buttons of
 * any earlier call, and builds one button per sub-instrument from InstrumentDataConverter. The
 * button whose id matches the current choice is marked selected. Each button gets this panel as
 * its controller, so a tap returns through OnButtonSelected. That method closes the panel and
 * passes the instrument id and the tapped button's Id to SelectInstrumentPanel, which the opener
 * must assign first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Second step of choosing an instrument that has sub-instruments (saxophones, recorders, …):
/// one button per sub-instrument, "all" included. The choice goes back to the instrument
/// selector that opened the panel, as a final selection.
/// </summary>
public class SelectSubInstrumentPanelBehaviour : PanelBase, ISelectButtonController
{
    public SelectOptionButtonBehaviour SubInstrumentButtonPrefab;
    public RectTransform Content;
    public Text TitleText;
    public Text SubtitleText;

    [HideInInspector] public SelectInstrumentControllerBehaviour SelectInstrumentPanel;

    private int instrumentId;
    private readonly List<SelectOptionButtonBehaviour> buttons = new List<SelectOptionButtonBehaviour>();

    public void SetSubInstruments(int instrumentId, int selectedSubInstrumentId)
    {
        this.instrumentId = instrumentId;
        TitleText.text = InstrumentDataConverter.GetInstrumentName(instrumentId);
        SubtitleText.text = VOCABULARY.SelectSubInstrumentSubTitle.Get();

        // Destroy takes effect only at the end of the frame. Clear drops the references now, so
        // the list holds only the new buttons.
        foreach (var button in buttons)
            Destroy(button.gameObject);
        buttons.Clear();

        foreach (var subInstrument in InstrumentDataConverter.GetSubInstrumentsData(instrumentId))
        {
            var button = Instantiate(SubInstrumentButtonPrefab, Content);
            button.SetData(subInstrument.Id, subInstrument.ShortName.Get(), subInstrument.Texture, this);
            // If no sub-instrument has selectedSubInstrumentId, every button stays unselected.
            if (subInstrument.Id == selectedSubInstrumentId)
                button.MyState = VisualButtonBehaviour.State.Selected;
            buttons.Add(button);
        }
    }

    public void OnButtonSelected(SelectOptionButtonBehaviour button)
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
        // The panel is closed before the selector is told, and instrumentId is the value stored by
        // the last SetSubInstruments call.
        SelectInstrumentPanel.SetSubInstrument(instrumentId, button.Id, true);
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
