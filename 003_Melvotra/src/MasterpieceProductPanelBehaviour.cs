/*
 * Drives a product page that pairs a masterpiece selector panel with a product details panel, and
 * moves one shared image group between the two sides depending on screen orientation. SetData and
 * the two SetDataBy… entry points start the left preloader, hide the selectors and clear old info.
 * They then wait for MasterpiecePanel to load before OnMasterpieceReady fits the name header and,
 * once details exist, hides the preloader. OnInfoResized can finish loading the same way.
 * openTimestamp is set in OnOpened and cleared after the first analytics event, so TrackLoaded
 * reports once per opening. Awake captures the scene's portrait positions that SetImageState later
 * restores.
 */
using System.Collections;
using System.Globalization;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class MasterpieceProductPanelBehaviour : PanelBase {

	/// <summary>
	/// Computed and cached on first read as the gap between the composer name's bottom edge and the
	/// song name's top edge. Later reads return the cached value even after UpdateNamePart has
	/// moved the texts.
	/// </summary>
	public float NameVerticalSpacing => _nameVerticalSpacing ?? (float)(_nameVerticalSpacing = ProductPagePanel.ComposerName.rectTransform.offsetMin.y - ProductPagePanel.SongName.rectTransform.offsetMax.y);
	private float? _nameVerticalSpacing;
	/// <summary>
	/// Cached on first read: container height plus the song name's bottom offset, i.e. the space
	/// left under the song name. For example, a container 200 high with SongName.offsetMin.y at
	/// -150 gives a padding of 50.
	/// </summary>
	public float NameBottomPadding => _nameBottomPadding ?? (float)(_nameBottomPadding = NameContainer.rect.height + ProductPagePanel.SongName.rectTransform.offsetMin.y);
	private float? _nameBottomPadding;

	private void Awake() {

		// Stores the right-side image Y and the portrait top offset of the right scroll before
		// SetImageState can change them, so portrait mode can restore them later.
		rightImageY = ImageGroup.anchoredPosition.y;
		portraitRightScrollOffsetY = ProductPagePanel.Scroll.GetRectTransform().offsetMax.y;
	}

	#region Events

	public override void OnOpened() {

		base.OnOpened();

		MasterpiecePanel.isAutoSelectingSoloScore = true;
		MasterpiecePanel.OnOpened();			// IMPORTANT: Assign this value BEFORE setting data

		ProductPagePanel.OnOpened();

		// Each opening starts as non-solo; UpdateLayout(true, true) forces the full relayout,
		// including the bottom buttons.
		isSoloMasterpiece = false;
		UpdateLayout(true, true);

		// Start of the loading-time measurement that TrackLoaded reports and then clears.
		openTimestamp = Time.realtimeSinceStartup;
	}

	public override void OnClosed() {

		base.OnClosed();

		MasterpiecePanel.Clear();
		ProductPagePanel.OnClosed();
	}

	public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false) {
		
		base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

		// Landscape puts the image into the left scroll; portrait keeps it in the right part.
		SetImageState(!ScreenManager.DeviceIsPortrait());

		if (hasOrientationChanged) {
			ProductPagePanel.PPBottomButtons.UpdateLayout();
		}

		ProductPagePanel.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

		UpdateLeftScrollSize();
		// After relayout the right scroll is reset to its top.
		ProductPagePanel.Scroll.verticalNormalizedPosition = 1f;
	}

	private void SetImageState(bool isLeft) {

		// Reparenting only happens on a change of side. isImageAtLeft starts false, so a first
		// portrait call leaves the image where the scene put it.
		if (isImageAtLeft != isLeft) {
			
			// Landscape uses LandscapeRightScrollOffsetY for the right scroll's top edge and the
			// negated value for the mask. Portrait restores the offset captured in Awake, with 0
			// for the mask.
			ProductPagePanel.Scroll.GetRectTransform().offsetMax = ProductPagePanel.Scroll.GetRectTransform().offsetMax.GetChanged(y: isLeft? LandscapeRightScrollOffsetY : portraitRightScrollOffsetY);
			RightScrollViewportMask.offsetMax = RightScrollViewportMask.offsetMax.GetChanged(y: isLeft? -LandscapeRightScrollOffsetY : 0f);

			if (isLeft) {
				ImageGroup.SetParent(LeftScroll.content.transform);
				ImageGroup.localScale = Vector3.one;
				ImageGroup.anchoredPosition = new Vector2(0f, 0f);
				// Made the first child of the left scroll content.
				ImageGroup.SetSiblingIndex(0);
			} else {
				ImageGroup.SetParent(RightPartContainer);
				ImageGroup.localScale = Vector3.one;
				// Restores the Y captured in Awake.
				ImageGroup.anchoredPosition = new Vector2(0f, rightImageY);
			}
			isImageAtLeft = isLeft;
		}

		// Runs whether or not the image moved.
		LeftScrollLayout.UpdateAllChildren();
	}

	public void OnCloseClicked() {

		BasicObjects.Instance.ScreenManager.ClosePanel(this);
	}

	#endregion

	#region Public API

	public Coroutine SetDataByScoreId(int scoreId, int instrumentId) {

		return StartCoroutine(SetDataByScoreIdCoroutine(scoreId, instrumentId));
	}

	public IEnumerator SetDataByScoreIdCoroutine(int scoreId, int instrumentId) {
		LeftPreloader.StartWithDelay(PreloaderDelayType.ShortDelay);

		MasterpiecePanel.SelectorsLayout.gameObject.SetActive(false);
		ProductPagePanel.ClearUnsetInfo();

		UpdateLeftScrollSize();

		// OnMasterpieceReady runs only after the masterpiece panel's own coroutine has finished.
		yield return StartCoroutine(MasterpiecePanel.GetMasterpieceByScoreId(scoreId, instrumentId));
		OnMasterpieceReady();
	}

	public Coroutine SetDataByMasterpieceId(int masterpieceId) {

		return StartCoroutine(SetDataByMasterpieceIdCoroutine(masterpieceId));
	}

	IEnumerator SetDataByMasterpieceIdCoroutine(int masterpieceId) {
		LeftPreloader.StartWithDelay(PreloaderDelayType.ShortDelay);

		MasterpiecePanel.SelectorsLayout.gameObject.SetActive(false);
		ProductPagePanel.ClearUnsetInfo();

		UpdateLeftScrollSize();

		yield return MasterpiecePanel.GetDetails(masterpieceId);
		OnMasterpieceReady();
	}

	/// <summary>
	/// Items with MasterpieceId &gt; 0 follow the masterpiece path. With a SongId the item is a
	/// solo masterpiece loaded by that score; without one it comes from the cart and goes to
	/// MasterpiecePanel.SetData with the preselected score. Other items are plain scores, loaded by
	/// score and by the instrument ID derived from the item's English instrument name.
	/// </summary>
	public void SetData(ShoppingItem shoppingItem, int preselectedScoreId = -1) {

		var isMasterpiece = shoppingItem.MasterpieceId > 0;
		LeftPreloader.StartWithDelay(PreloaderDelayType.ShortDelay);
		MasterpiecePanel.SelectorsLayout.gameObject.SetActive(false);

		if (isMasterpiece) {
			ProductPagePanel.AudioStreamButton.gameObject.SetActive(!shoppingItem.IsBundle);

			if (!shoppingItem.IsBundle) {
				ProductPagePanel.AudioStreamButton.SetState(AudioButtonState.Loading);
			}

			if (shoppingItem.SongId > 0) {
				//Masterpiece with predefined scores selected; its masterpiece part, loaded by that score, plays the preview
				isSoloMasterpiece = true;
				ProductPagePanel.SetShoppingItem(shoppingItem, false);
				MasterpiecePanel.Clear();
				UpdateLeftScrollSize();
				SetDataByScoreId(shoppingItem.SongId, -1);
			} else {
				//Item came from cart; masterpiece modal
				isSoloMasterpiece = false;
				// Shown info is kept only when the current item already has the preselected score.
				if (ProductPagePanel.CurrentShoppingItem == null || ProductPagePanel.CurrentShoppingItem.SongId != preselectedScoreId) {
					ProductPagePanel.ClearUnsetInfo();
				}
				MasterpiecePanel.SetData(shoppingItem, preselectedScoreId, -1);
			}
		} else {
			ProductPagePanel.SetShoppingItem(shoppingItem, false);
			MasterpiecePanel.Clear();
			if (MasterpiecePanel.ImagePreloader != null) {
				MasterpiecePanel.ImagePreloader.SetActive(true);
			}


			UpdateRightScrollViewportBottomOffset();
			// OnOpened turns auto-selection on; plain scores turn it off before loading.
			MasterpiecePanel.isAutoSelectingSoloScore = false;
			SetDataByScoreId(shoppingItem.SongId, InstrumentDataConverter.GetInstrumentId(shoppingItem.Instrument.English));
		}

		// Fits the header to the current texts right away; OnMasterpieceReady fits it again after
		// loading.
		UpdateNamePart();
	}

	private void OnMasterpieceReady() {

		UpdateNamePart();

		//This could be for example false when there are no accompanied scores resulting in custom message in right part.
		if (ProductPagePanel.HasDetails) {
			LeftPreloader.FadeOutAndDisable();
			TrackLoaded();
		}
	}

	/// <summary>
	/// Called from both OnMasterpieceReady and a final OnInfoResized; whichever comes first sends
	/// the event, and zeroing openTimestamp makes the other call do nothing. Source is fetched from
	/// the screen manager only if nothing assigned it. Loading time is in seconds, written in
	/// invariant culture, e.g. "1.25".
	/// </summary>
	private void TrackLoaded() {
		if (openTimestamp > 0f) {
			if (Source == null) {
				Source = BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource();
			}

			MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.MasterpieceProductPageOpened, Source.AppendParameters(new Dictionary<string, string>
			{
				{ "Loading Time", (Time.realtimeSinceStartup - openTimestamp).ToString(CultureInfo.InvariantCulture) },
				{ "Masterpiece ID", MasterpiecePanel.MasterItem != null ? MasterpiecePanel.MasterItem.MasterpieceId.ToString() : "" },
				{ "Preselected Song ID", MasterpiecePanel.PreselectedScoreId.ToString() },
				{ "Song ID", ProductPagePanel.CurrentShoppingItem.SongId.ToString() },
			}));

			openTimestamp = 0;
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// Shows the newly selected item, then refits the header, the left scroll and the right scroll
	/// bottom in that order.
	/// </summary>
	public void OnMasterpieceSelectorsChanged(ShoppingItem selectedShoppingItem) {

		ProductPagePanel.SetShoppingItem(selectedShoppingItem, false);
		UpdateNamePart();
		UpdateLeftScrollSize();
		UpdateRightScrollViewportBottomOffset();
	}

	/// <summary>
	/// Non-final calls only resize the left scroll. A final call hides the preloader for a solo
	/// masterpiece, or once the master item is present.
	/// </summary>
	public void OnInfoResized(bool isFinal = false) {
		UpdateLeftScrollSize();

		//Final size != temporary size. Hide preloader.
		if (isFinal) {
			
			if (isSoloMasterpiece || MasterpiecePanel.HasMasterItem) {
				LeftPreloader.FadeOutAndDisable();
				TrackLoaded();
			}
		}
	}

	#endregion

	#region Context menu

	[ContextMenu("UpdateNamePart")]
	public void UpdateNamePart() {

		// Reading these first means their cached values come from the layout before the texts
		// below are moved.
		float offsetMinY = NameVerticalSpacing;
		var bottomPadding = NameBottomPadding;

		var yPos = 0f;
		// An active combined name is a single text. Otherwise the composer name is sized, the song
		// name is placed one spacing below it and sized, and yPos ends at the lowest text's
		// bottom.
		if (ProductPagePanel.CombinedName != null && ProductPagePanel.CombinedName.gameObject.activeSelf) {
			ResizeText(ProductPagePanel.CombinedName);
			yPos = ProductPagePanel.CombinedName.rectTransform.offsetMin.y;
		} else {
			ResizeText(ProductPagePanel.ComposerName);
			yPos = ProductPagePanel.ComposerName.rectTransform.offsetMin.y;
			// For example, composer bottom at -60 with spacing 10 puts the song name's anchored Y
			// at -70.
			yPos -= offsetMinY;
			ProductPagePanel.SongName.rectTransform.anchoredPosition = ProductPagePanel.SongName.rectTransform.anchoredPosition.GetChanged(y: yPos);

			ResizeText(ProductPagePanel.SongName);
			yPos = ProductPagePanel.SongName.rectTransform.offsetMin.y;
		}

		// For example, a lowest bottom of -150 and padding 50 give a container height of 200.
		NameContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, -yPos + bottomPadding);

		// The left scroll's top edge follows the container's bottom, so the scroll starts under
		// the names.
		LeftScroll.GetRectTransform().offsetMax = LeftScroll.GetRectTransform().offsetMax.GetChanged(y: NameContainer.offsetMin.y);
	}

	/// <summary>
	/// Sets the height to what the text needs at its current width.
	/// </summary>
	private void ResizeText(Text text) {

		text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, text.preferredHeight);
	}

	#endregion

	#region Layout

	/// <summary>
	/// After a rebuild and reset to top, scrolling is turned off when the content is no taller than
	/// the viewport, equal heights included.
	/// </summary>
	private void UpdateLeftScrollSize() {

		LeftScrollLayout.UpdateAllChildren();
		LeftScroll.verticalNormalizedPosition = 1f;
		LeftScroll.enabled = LeftScroll.content.rect.height > LeftScroll.viewport.rect.height;
	}

	/// <summary>
	/// Does nothing without a current item. A negative scoreId always updates; otherwise only a
	/// scoreId matching the current item's SongId does.
	/// </summary>
	public void UpdateBottomButtons(int scoreId) {

		if (ProductPagePanel.CurrentShoppingItem == null) return;
		if (scoreId < 0 || ProductPagePanel.CurrentShoppingItem.SongId == scoreId) {

			ProductPagePanel.UpdateBottomPart(scoreId);
			UpdateRightScrollViewportBottomOffset();
		}
	}

	/// <summary>
	/// Puts the right scroll's bottom edge at the top of the bottom buttons and gives the mask the
	/// negated value.
	/// </summary>
	private void UpdateRightScrollViewportBottomOffset() {

		ProductPagePanel.Scroll.GetRectTransform().offsetMin = ProductPagePanel.Scroll.GetRectTransform().offsetMin.GetChanged(y: ProductPagePanel.PPBottomButtons.GetRectTransform().offsetMax.y);
		RightScrollViewportMask.offsetMin = RightScrollViewportMask.offsetMin.GetChanged(y: -ProductPagePanel.PPBottomButtons.GetRectTransform().offsetMax.y);
	}

	#endregion

	#region Private fields

	private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

	public MasterpiecePanelBehaviour MasterpiecePanel;
	public ProductPagePanelBehaviour ProductPagePanel;
	
	[Space] public ScrollRect LeftScroll;
	public RectTransform NameContainer;
	public LayoutBuilderBehaviour LeftScrollLayout;
	public PreloaderWithDelayBehaviour LeftPreloader;

	[Header("Image")]
	public RectTransform ImageGroup;
	public Transform RightPartContainer;
	public RectTransform RightScrollViewportMask;
	private float rightImageY;
	public float LandscapeRightScrollOffsetY = -240f;	//Value specifically selected for an imge with 1350 height and padding: 0, 85
	private float portraitRightScrollOffsetY;
	
	/// <summary>
	/// Starts false, so the image begins treated as being in the right part.
	/// </summary>
	private bool isImageAtLeft;
	private bool isSoloMasterpiece;
	/// <summary>
	/// Can be assigned from outside; otherwise filled on the first TrackLoaded.
	/// </summary>
	public PurchaseSource Source;

	/// <summary>
	/// A value above 0 means the open event has not yet been sent for this opening.
	/// </summary>
	float openTimestamp;

	#endregion
}
