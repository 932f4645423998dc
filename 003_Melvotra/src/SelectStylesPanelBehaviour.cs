/*
 * Onboarding panel that lists music styles as toggle buttons. FillData turns an ordered id-to-name
 * map into button instances inside the scroll content, lays them out, and sends an analytics
 * event. Users may select up to MaxSelectedCount buttons; their ids live in selectedButtonIds, and
 * createdItems keeps the layout order. OnDoneClick passes the chosen ids to the registration
 * component and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class SelectStylesPanelBehaviour : PanelBase, ISelectButtonController 
{
	public int MaxSelectedCount = 5;

	[Header("Layout")]
	public int ColumnCountPortrait = 3;
	public int ColumnCountLandscape = 3;

	public Vector2 Spacings = new Vector2(2.4f, 2.4f);
	public bool IsOffsettingOddColumns = true;
	public float YOffset = -45f;

	/// <summary>
	/// Layout order of the buttons; it is separate from the selection state.
	/// </summary>
	private List<RectTransform> createdItems = new List<RectTransform>();
	private HashSet<int> selectedButtonIds = new HashSet<int>();

	public IconsManagerBehaviour IconsManager;
	public CompleteRegistrationBehaviour CompleteRegistration;

	[Header("Local")]
	public Text Message;
	public ScrollRect Scroll;
	public SelectOptionButtonBehaviour StylePrefab;
	public GameObject ButtonNext;
	public GameObject BottomGradient;
	public RectOffset Paddings;

	public void FillData(OrderedDictionary<int, string> styles)
	{
		Clear();
		ButtonNext.SetActive(false);
		Message.text = VOCABULARY.SelectStylesMessage.Get();

		foreach (int id in styles.Keys)
		{
			SelectOptionButtonBehaviour button = Instantiate<SelectOptionButtonBehaviour>(StylePrefab, Scroll.content);
			button.SetData(id, styles[id], GetTexture(id), this);

			createdItems.Add(button.GetRectTransform());
		}

		UpdateLayout();

		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.OnBoardingStyleSelectionShown, new Dictionary<string, string>() 
		{
			{ "Style Count", styles.Count.ToString() },
			{ "Style IDs", string.Join(", ", styles.Keys) },
			{ "Style Names", string.Join(", ", styles.Values) },
		});
	}

	public void Clear() 
	{
		createdItems.Clear();
		TransformUtils.DestroyChildren(Scroll.content);
		selectedButtonIds.Clear();
	}

	/// <summary>
	/// Rebuilds createdItems from the active children in hierarchy order and lays them out again.
	/// </summary>
	[ContextMenu("UpdateAllChildren")]
	public void UpdateAllChildren() 
	{
		createdItems.Clear();
		selectedButtonIds.Clear();

		foreach (Transform t in Scroll.content)
		{
			if (t.gameObject.activeSelf)
			{
				createdItems.Add(t as RectTransform);
			}
		}
		UpdateLayout();
	}

	public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
	{
		base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

		int columnCount = ScreenManager.DeviceIsPortrait() ? ColumnCountPortrait : ColumnCountLandscape;
		Vector2 buttonSize = StylePrefab.GetRectTransform().rect.size;
		// Centres the columns on x = 0. With 3 columns the first sits one button-plus-spacing left
		// of centre, and the top row's centre sits half a button below the top padding.
		Vector2 leftTopAnchoredPosition = new Vector2(-(buttonSize.x + Spacings.x) * (columnCount - 1) / 2f, -(Paddings.top + buttonSize.y / 2f));

		int index = 0;
		float lastY = 0f;
		// A positive YOffset raises the staggered columns, and a negative one lowers them.
		bool offsetPositiveRows = YOffset > 0;
		int rowsCount = Mathf.CeilToInt((float)createdItems.Count / columnCount);
		// 7 items in 3 columns give 3 rows and 7 % 3 = 1 item in the last row; a full last row
		// counts as columnCount.
		int lastRowItemCount = createdItems.Count % columnCount;

		if (lastRowItemCount == 0)
		{
			lastRowItemCount = columnCount;
		}

		// With the defaults (odd columns staggered, YOffset -45) and 3 columns, this is floor(1.5)
		// = 1, so only a single-item last row is shifted.
		int minimumColumnsCountToOffsetLastRow = IsOffsettingOddColumns == offsetPositiveRows
			? Mathf.CeilToInt(columnCount / 2f)
			: Mathf.FloorToInt(columnCount / 2f);

		bool shouldOffsetLastRow = lastRowItemCount <= minimumColumnsCountToOffsetLastRow;

		foreach (RectTransform createdItem in createdItems)
		{
			int columnId = index % columnCount;
			int rowId = index / columnCount;

			bool isLastRow = rowId + 1 == rowsCount;
			bool isColumnToOffset = columnId % 2 == (IsOffsettingOddColumns ? 0 : 1);

			// Trace for 7 items: item 6 lands in column 0, which is staggered and lowered. It
			// moves to column 1, so it sits centred and unstaggered, and index also shifts any
			// later items in that row.
			if (isLastRow && shouldOffsetLastRow && (isColumnToOffset != offsetPositiveRows))
			{
				columnId++;
				index++;
				isColumnToOffset = columnId % 2 == (IsOffsettingOddColumns ? 0 : 1);
			}

			float yPosition = -(buttonSize.y + Spacings.y) * (rowId) + (isColumnToOffset ? YOffset : 0);
			float xPosition = (buttonSize.x + Spacings.x) * (columnId);

			Vector2 buttonAnchoredPosition = leftTopAnchoredPosition + new Vector2(xPosition, yPosition);

			createdItem.anchoredPosition = buttonAnchoredPosition;
			lastY = buttonAnchoredPosition.y;
			index++;
		}

		// Content height runs from the top to the bottom edge of the last placed button, plus the
		// bottom padding.
		float scrollHeight = -lastY + buttonSize.y / 2f + Paddings.bottom;
		Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, scrollHeight);

		// Scrolling and the bottom gradient are turned on only when the content is taller than the
		// viewport.
		bool enableScroll = Scroll.content.rect.height > Scroll.viewport.rect.height;
		Scroll.enabled = enableScroll;

		if (BottomGradient != null)
		{
			BottomGradient.SetActive(enableScroll);
		}
	}

	public Texture2D GetTexture(int id)
	{
		return IconsManager.GetStyleImage(id);
	}

	public void OnButtonSelected(SelectOptionButtonBehaviour button)
	{
		// Toggle: an unselected button is selected only while under the limit; clicks past the
		// limit do nothing.
		if (button.MyState != VisualButtonBehaviour.State.Selected)
		{
			if (selectedButtonIds.Count < MaxSelectedCount)
			{
				button.MyState = VisualButtonBehaviour.State.Selected;
				selectedButtonIds.Add(button.Id);
			}
		}
		else
		{
			button.MyState = VisualButtonBehaviour.State.Default;
			selectedButtonIds.Remove(button.Id);
		}

		if (selectedButtonIds.Count > 0)
		{
			// The message shows the count against the limit, and Next appears once at least one
			// style is chosen.
			Message.text = string.Format(VOCABULARY.StylesSelectedCountMessage.Get(), selectedButtonIds.Count, MaxSelectedCount);
			ButtonNext.gameObject.SetActive(true);
		}
		else
		{
			Message.text = VOCABULARY.SelectStylesMessage.Get();
			ButtonNext.gameObject.SetActive(false);
		}
	}

	public void OnDoneClick()
	{
		// Copies the ids so later panel changes don't touch the registration data.
		CompleteRegistration.SelectedStyles = new List<int>(selectedButtonIds);
		CompleteRegistration.CompleteRegistration();

		BasicObjects.Instance.ScreenManager.ClosePanel(this);
	}
}
