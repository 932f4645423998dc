/*
 * Instrument option button that, when selected, can swap its single label for a name label plus a
 * sub-instrument caption. Every state change copies the base label's font and colour to the name
 * label and drops back to single-label mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InstrumentOptionBehaviour : SelectOptionButtonBehaviour
{
	public Text InstrumentTextDual;

	public TextMeshProUGUI SubInstrumentText;

	public override void SetData(int id, string name, Texture2D texture, ISelectButtonController controller)
	{
		base.SetData(id, name, texture, controller);
		InstrumentTextDual.text = name;
	}

	protected override void SetState(State state)
	{
		base.SetState(state);
		InstrumentTextDual.font = MyText.font;
		InstrumentTextDual.color = MyText.color;
		SetSubInstrument(-1);
	}

	public void SetSubInstrument(int subInstrumentId)
	{
		if (MyState == State.Selected)
		{
			// A negative id, or an instrument without sub-instruments, leaves only the base label
			// showing.
			bool hasSubInstrument = subInstrumentId >= 0 && InstrumentDataConverter.InstrumentHasSubInstrument(Id);
			if (hasSubInstrument)
			{
				string text = VOCABULARY.AllSubInstrumentsShortText.Get();
				// Id 0 keeps the all-sub-instruments caption, and a positive id shows its short
				// name in brackets, so a short name X appears as "(X)".
				if (subInstrumentId > 0)
				{
					string shortName = InstrumentDataConverter.GetSubInstrumentData(Id, subInstrumentId, true).ShortName.Get();
					text = "(" + shortName + ")";
				}
				SetSubinstrumentText(text);
			}
			SetSubInstrumentMode(hasSubInstrument);
		}
		else
		{
			SetSubInstrumentMode(false);
		}
	}

	private void SetSubinstrumentText(string text = "")
	{
		bool isEmpty = string.IsNullOrWhiteSpace(text);
		SetSubInstrumentMode(isEmpty);
		SubInstrumentText.text = text;
	}

	private void SetSubInstrumentMode(bool state)
	{
		MyText.gameObject.SetActive(!state);
		InstrumentTextDual.gameObject.SetActive(state);
		SubInstrumentText.gameObject.SetActive(state);
	}
}
