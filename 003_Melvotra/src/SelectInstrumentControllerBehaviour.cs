/*
 * Builds a grid of instrument option buttons and tracks the chosen instrument and sub-instrument.
 * InitIfNeeded creates the buttons once from the full instrument list, and later layout passes
 * only recentre the grid and resize it and the scroll area. A click goes through OnButtonSelected
 * to SelectInstrument, which marks the matching button Selected and every other button
 * NotSelected. If the instrument has sub-instruments, a sub-instrument panel opens and reports
 * back through SetSubInstrument. Both paths raise onSelectedEvent with the instrument id, the
 * sub-instrument id and whether the choice is final.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SelectInstrumentControllerBehaviour : MonoBehaviour, ISelectButtonController
{
	/// <summary>
	/// The arguments are instrument id, sub-instrument id and whether the choice is final.
	/// Serializable lets listeners be wired in the inspector.
	/// </summary>
	[Serializable]
	public class UnitySelectEvent : UnityEvent<int, int, bool>
	{
	}

	public enum InstrumentSelectType
	{
		Search = 0,
		Profile = 1
	}

	/// <summary>
	/// -1 means nothing is chosen. InitIfNeeded reads both ids to mark the initially selected
	/// button, so they must be set before the first init to take effect there.
	/// </summary>
	public int selectedInstrumentId = -1;

	public int selectedSubInstrumentId = -1;

	[Header("UI")]
	public ScrollRect Scroll;

	public SoloChildContentFitter ContainerLayout;

	public LayoutBuilderBehaviour Grid;

	public InstrumentOptionBehaviour InstrumentPrefab;

	public float PortraitPadding = 414f;

	public float LandscapePadding = 354f;

	public RectTransform CloseButton;

	public GameObject NextButton;

	private readonly List<InstrumentOptionBehaviour> buttons = new List<InstrumentOptionBehaviour>();

	private InstrumentOptionBehaviour selectedButton;

	public UnitySelectEvent onSelectedEvent;

	public SelectSubInstrumentPanelBehaviour SelectSubInstrumentPanel;

	public InstrumentSelectType InstrumentType;

	/// <summary>
	/// Guards InitIfNeeded so the buttons are built only once. ResetState does not clear it.
	/// </summary>
	private bool isInited;

	public void Start()
	{
		InitIfNeeded();
	}

	public void InitIfNeeded()
	{
		if (isInited)
		{
			return;
		}
		Grid.Clear();
		TransformUtils.DestroyChildren(Grid.transform);
		buttons.Clear();
		bool selectedHasSubInstrument = InstrumentDataConverter.InstrumentHasSubInstrument(selectedInstrumentId);
		int[] allInstrumentIds = InstrumentDataConverter.GetAllInstrumentIds().ToArray();
		foreach (int instrumentId in allInstrumentIds)
		{
			// Profile mode hides the band entry and id 0, while search mode lists every
			// instrument.
			if (InstrumentType == InstrumentSelectType.Search || (instrumentId != InstrumentDataConverter.BandID && instrumentId != 0))
			{
				InstrumentData instrumentData = InstrumentDataConverter.GetInstrumentData(instrumentId);
				InstrumentOptionBehaviour instrumentOptionBehaviour = UnityEngine.Object.Instantiate(InstrumentPrefab, Grid.transform);
				string name = instrumentData.Name.Get();
				// Id 0 is the all-instruments entry, widened to two cells plus one spacing. For
				// example, 200-wide cells with 20 spacing give 420, so it spans two columns.
				if (instrumentData.Id == 0)
				{
					TransformUtils.GetRectTransform(instrumentOptionBehaviour).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, TransformUtils.GetRectTransform(instrumentOptionBehaviour).rect.width * 2f + Grid.Spacings.x);
					name = VOCABULARY.AllInstrumentsOption.Get();
				}
				instrumentOptionBehaviour.SetData(instrumentId, name, instrumentData.Texture, this);
				bool isSelected = instrumentId == selectedInstrumentId;
				instrumentOptionBehaviour.MyState = ((!isSelected) ? VisualButtonBehaviour.State.Default : VisualButtonBehaviour.State.Selected);
				// The sub-instrument caption is applied only when a non-negative sub id is stored
				// and the selected instrument supports sub-instruments.
				if (isSelected && selectedHasSubInstrument && selectedSubInstrumentId >= 0)
				{
					instrumentOptionBehaviour.SetSubInstrument(selectedSubInstrumentId);
				}
				buttons.Add(instrumentOptionBehaviour);
			}
		}
		Grid.Paddings.left = GetHorizontalPaddings();
		Grid.Paddings.right = Grid.Paddings.left;
		foreach (InstrumentOptionBehaviour button in buttons)
		{
			Grid.Add(TransformUtils.GetRectTransform(button));
		}
		Grid.UpdateContainerSize();
		isInited = true;
	}

	[ContextMenu("UpdateLayout")]
	public void UpdateLayout()
	{
		UpdateLayout(true);
	}

	public void UpdateLayout(bool isImmediate)
	{
		StartCoroutine(UpdateLayoutCoroutine(isImmediate));
	}

	/// <summary>
	/// When not immediate, measuring waits for the end of the frame, so the rect sizes read below
	/// reflect that frame's layout.
	/// </summary>
	private IEnumerator UpdateLayoutCoroutine(bool isImmediate = false)
	{
		InitIfNeeded();
		if (!isImmediate)
		{
			yield return new WaitForEndOfFrame();
		}
		Grid.Paddings.left = GetHorizontalPaddings();
		Grid.Paddings.right = Grid.Paddings.left;
		if (!SETTINGS.PhoneMode)
		{
			float deltaLeft = (ScreenManager.DeviceIsPortrait() ? PortraitPadding : LandscapePadding);
			Grid.UpdateAddedItems();
			// With a centred vertical pivot, the grid is offset by half the difference between the
			// top and bottom container paddings. For example, top 100 and bottom 40 give y = 30.
			if (TransformUtils.GetRectTransform(Grid).pivot.y == 0.5f)
			{
				TransformUtils.GetRectTransform(Grid).anchoredPosition = new Vector2(0f, (ContainerLayout.Paddings.top - ContainerLayout.Paddings.bottom) / 2);
			}
			if (CloseButton != null)
			{
				CloseButton.anchoredPosition = VectorUtils.GetChanged(CloseButton.anchoredPosition, -deltaLeft);
			}
		}
		else
		{
			Grid.UpdateAddedItems();
		}
		if (Scroll != null)
		{
			// The scroll height is capped at the space left after the container paddings, and
			// scrolling is enabled only when the grid is taller. For example, 800 available and a
			// 1000-high grid give an 800-high scroll view with scrolling on.
			float availableHeight = TransformUtils.GetRectTransform(this).rect.height - (float)ContainerLayout.Paddings.vertical;
			float height = TransformUtils.GetRectTransform(Grid).rect.height;
			bool isEnabled = height > availableHeight;
			height = Mathf.Min(availableHeight, height);
			TransformUtils.GetRectTransform(Scroll).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
			SetScrollState(isEnabled);
		}
		if (ContainerLayout != null)
		{
			ContainerLayout.UpdateSize();
		}
	}

	/// <summary>
	/// columns = floor((gridWidth - 2*minPaddings + spacing) / (cellWidth + spacing)), and the
	/// padding is half the leftover width. For example, grid 1000, cell 200 and spacing 20 give
	/// floor(1020/220) = 4 columns, a row width of 860 and a padding of 70.
	/// </summary>
	private int GetHorizontalPaddings(int minPaddings = 0)
	{
		int columns = (int)Math.Floor((double)(TransformUtils.GetRectTransform(Grid).rect.width - (float)(minPaddings * 2) + Grid.Spacings.x) / (double)(TransformUtils.GetRectTransform(InstrumentPrefab).rect.width + Grid.Spacings.x));
		float rowWidth = TransformUtils.GetRectTransform(InstrumentPrefab).rect.width * (float)columns + Grid.Spacings.x * (float)(columns - 1);
		return Mathf.FloorToInt((TransformUtils.GetRectTransform(Grid).rect.width - rowWidth) / 2f);
	}

	private void SetScrollState(bool isEnabled)
	{
		if (Scroll != null)
		{
			Scroll.enabled = isEnabled;
			if (!isEnabled)
			{
				Scroll.verticalNormalizedPosition = 1f;
				Scroll.verticalScrollbar.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Clears both ids and sets every button to Default rather than NotSelected. The next button is
	/// hidden since nothing is chosen.
	/// </summary>
	public void ResetState()
	{
		selectedInstrumentId = -1;
		selectedSubInstrumentId = -1;
		selectedButton = null;
		foreach (InstrumentOptionBehaviour button in buttons)
		{
			button.MyState = VisualButtonBehaviour.State.Default;
		}
		if (NextButton != null)
		{
			NextButton.SetActive(false);
		}
	}

	/// <summary>
	/// If no button has the id, selectedButton stays null, and SetSubInstrument then ignores later
	/// reports. The next button is shown either way.
	/// </summary>
	public void SelectInstrument(int instrumentId, int subInstrumentId = 0)
	{
		selectedButton = null;
		selectedInstrumentId = instrumentId;
		selectedSubInstrumentId = subInstrumentId;
		foreach (InstrumentOptionBehaviour button in buttons)
		{
			button.MyState = ((button.Id != instrumentId) ? VisualButtonBehaviour.State.NotSelected : VisualButtonBehaviour.State.Selected);
			if (button.Id == instrumentId)
			{
				button.SetSubInstrument(subInstrumentId);
				selectedButton = button;
			}
		}
		if (NextButton != null)
		{
			NextButton.SetActive(true);
		}
	}

	public void OnButtonSelected(SelectOptionButtonBehaviour button)
	{
		OnButtonSelected(button.Id);
	}

	public void OnButtonSelected(int instrumentId)
	{
		// Switching to a different instrument resets the sub-instrument to 0, while clicking the
		// same instrument again keeps the stored sub-instrument.
		if (selectedInstrumentId != instrumentId)
		{
			selectedSubInstrumentId = 0;
		}
		SelectInstrument(instrumentId, selectedSubInstrumentId);
		bool isFinal = true;
		// Instruments with sub-instruments open the sub-instrument panel and report a non-final
		// choice, while other instruments finish at once. The event here always carries sub id 0.
		if (InstrumentDataConverter.InstrumentHasSubInstrument(instrumentId))
		{
			BasicObjects.Instance.ScreenManager.OpenPanel(SelectSubInstrumentPanel, false, true);
			SelectSubInstrumentPanel.SelectInstrumentPanel = this;
			SelectSubInstrumentPanel.SetSubInstruments(instrumentId, selectedSubInstrumentId);
			isFinal = false;
		}
		if (onSelectedEvent != null)
		{
			onSelectedEvent.Invoke(instrumentId, 0, isFinal);
		}
	}

	public void SetSubInstrument(int instrumentId, int subInstrumentId = 0, bool isFinal = false)
	{
		// Accepts a sub-instrument only for the currently selected button with the same id, so a
		// report for any other instrument is dropped.
		if (selectedButton != null && selectedButton.MyState == VisualButtonBehaviour.State.Selected && selectedButton.Id == instrumentId)
		{
			selectedSubInstrumentId = subInstrumentId;
			selectedButton.SetSubInstrument(subInstrumentId);
			if (onSelectedEvent != null)
			{
				onSelectedEvent.Invoke(instrumentId, subInstrumentId, isFinal);
			}
		}
	}
}
