/*
 * Coordinates panels, popups and screen geometry for the UI. PanelBase panels are tracked on a
 * stack of entries that record whether each was opened with blur. Opening pushes an entry, closing
 * removes it from anywhere in the stack, and the blur then moves under the topmost entry that
 * asked for it or is hidden. Older Animator panels and popups use an animator bool plus
 * OnOpened/OnClosed messages and stay outside the stack. Each LateUpdate compares screen size and
 * device orientation with the last seen values, then retargets the canvas scaler, raises events
 * and relayouts every stacked panel at end of frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Melvotra.ScorePlayer.Tuner;
using UnityEngine.Events;
using UnityEngine.UI;

public class ScreenManager : MonoBehaviour {

	/// <summary>
	/// Mode used by SetFullScreen whenever it switches into fullscreen.
	/// </summary>
	private const FullScreenMode SpecificFullScreenMode = FullScreenMode.FullScreenWindow;

	public static bool FullScreenModeOn { get; private set; } = true;
	/// <summary>
	/// Stays true until LateUpdate sees Screen.fullScreen match FullScreenModeOn, so a pending
	/// switch is not mistaken for an outside change.
	/// </summary>
	private static bool IsFullScreenToggleInProcess = true;
	
	/// <summary>
	/// Animator bool parameter that marks a panel, popup or the blur as open; the Animator overload
	/// of IsOpened reads it directly.
	/// </summary>
	public static readonly string IsOpenedKey = "IsOpened";

	public CanvasScaler FixedWidthCanvasScaler;
	public SafeZoneBehaviour FixedWidthCanvasSafeZone;
	public CanvasScaler ExpandCanvasScaler;
	public SafeZoneBehaviour ExpandCanvasSafeZone;
	public Camera RedesignCamera;

	[Header("Panels")]
	public Animator Blur = null;
	public UniversalPopupBehaviour UniversalPopup = null;
	public PanelBase MainPreloader = null;

	public DiscoverPanelBehaviour Discover = null;
	public SearchPanelBehaviour Search = null;
	public MyCabinetMenuBehaviour Scores = null;
	public ProfilePanelBehaviour Profile = null;
	public MusicTheoryPanelBehaviour MusicTheory = null;
	public MusicTheoryDetailsPopupBehaviour MusicTheoryBundlePreviewPopup = null;
	public MasterpiecePanelBehaviour MasterpieceDetails = null;
	public ProductPagePanelBehaviour ScoreProductPage = null;
	public ProductPagePanelBehaviour BundleProductPage = null;
	public ProductPagePanelBehaviour BandProductPage = null;
	public MasterpieceProductPanelBehaviour ScoreMasterpieceProductPage = null;
	public MasterpieceProductPanelBehaviour BundleMasterpieceProductPage = null;
	public MasterpieceProductPanelBehaviour BandMasterpieceProductPage = null;
	public TunerControllerBehaviour TunerPanel = null;

	public PanelBase LoginPanel;
	public RecordingsPanelBehaviour RecordingsPanel;
	public PosterBehaviour PosterPanel;
	public GoPremiumPanelBehaviour GoPremium = null;

	//non-redesigned
	public PanelBase ContactUsPanel;
	public PanelBase NoInternetBlocker;
	public ForcedUpdateShopBlockerBehaviour ForceUpdateBlocker;

	[Obsolete("Use MainPreloader with blur instead")]
	public Animator CabinetBlockingPreloader;
	public Animator ContactUsPopup;
	public Animator SubscriptionDetailsPopup;
	public Animator CustomPopup;

	[Space]
	public Animator OpenedPanel; // Animator
	public Animator OpenedPopup; // Animator
	/// <summary>
	/// Deactivated in Awake except those also listed in AlwaysActivePanels; AllBasePanels likewise,
	/// except those flagged IsAlwaysActive.
	/// </summary>
	public Animator[] AllPanels;
	public PanelBase[] AllBasePanels;
	public Animator[] AlwaysActivePanels;

	public Resolution LastResolution;
	/// <summary>
	/// Fullscreen state recorded at the last resize, used to spot the first fullscreen frame after
	/// a flip.
	/// </summary>
	public bool isPrevFrameFullScreen;
	private DeviceOrientation LastOrientationRaw;
	/// <summary>
	/// The bottom entry counts as the base screen: AllPopupsClosed and CheckIfHasOpenedPanels
	/// compare the count with 1.
	/// </summary>
	private Stack<PanelWithContext> openedPanelsStack = new Stack<PanelWithContext>();
	/// <summary>
	/// Starts true, so a first landscape frame counts as a flip and gets the landscape tablet
	/// width.
	/// </summary>
	private bool isLastResolutionPortrait = true;

	public UnityEvent onResolutionChanged;
	public UnityEvent onOrientationChanged;

	/// <summary>
	/// Reference widths written into the fixed-width canvas scaler's x when the screen flips
	/// between portrait and landscape.
	/// </summary>
	private const int TabletPortraitWidth = 3072;
	private const int TabletLandscapeWidth = 4098;

	#region Screen and Window Resolutions

	/// <summary>
	/// Takes the last entry of Screen.resolutions as the largest.
	/// </summary>
	private static Resolution MaxScreenResolution => Screen.resolutions[Screen.resolutions.Length - 1];

	private static Resolution cachedWindowResolution;
	/// <summary>
	/// The getter falls back from the cache to the stored pair, then to GetMaxWindowResolution when
	/// either side is not positive. The setter ignores values matching the getter, and a
	/// non-positive size deletes the stored keys instead of saving them.
	/// </summary>
	private static Resolution SavedWindowResolution {
		get {
			Resolution result = cachedWindowResolution;
			if(result.width <= 0 || result.height <= 0) {
				result.width = PlayerPrefs.GetInt("SavedWindowWidth", -1);
				result.height = PlayerPrefs.GetInt("SavedWindowHeight", -1);

				if(result.width <= 0 || result.height <= 0) {
					result = GetMaxWindowResolution();
				}
			}

			return result;
		}
		set {
			if(SavedWindowResolution.Equals(value))
				return;

			cachedWindowResolution = value;

			if(value.width > 0 && value.height > 0) {
				PlayerPrefs.SetInt("SavedWindowWidth", value.width);
				PlayerPrefs.SetInt("SavedWindowHeight", value.height);
				PlayerPrefs.Save();
			} else {
				PlayerPrefs.DeleteKey("SavedWindowHeight");
				PlayerPrefs.DeleteKey("SavedWindowWidth");
			}
		}
	}

	#endregion Screen and Window Resolutions

	public float GetTabletWidth() {
		return DeviceIsPortrait() ? TabletPortraitWidth : TabletLandscapeWidth;
	}

	/// <summary>
	/// Android first leaves fullscreen. Phone mode locks to portrait, directly on Android and
	/// elsewhere through autorotation limited to portrait; otherwise all four orientations may
	/// autorotate.
	/// </summary>
	private void HandleScreenOrientation() {
		if(MyPlatform.ANDROID)
			Screen.fullScreen = false;

		if(SETTINGS.PhoneMode) {
			if(MyPlatform.ANDROID) {
				Screen.orientation = ScreenOrientation.Portrait;
			} else {
				Screen.autorotateToLandscapeLeft = false;
				Screen.autorotateToLandscapeRight = false;
				Screen.autorotateToPortraitUpsideDown = false;
				Screen.autorotateToPortrait = true;
				Screen.orientation = ScreenOrientation.AutoRotation;
			}
		} else {
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortraitUpsideDown = true;
			Screen.autorotateToPortrait = true;
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
	}

	void Awake() {
		this.HandleScreenOrientation();
		// Records the real fullscreen state so LateUpdate's first comparison does not start a
		// toggle.
		FullScreenModeOn = Screen.fullScreen;

		Blur.gameObject.SetActive(false);

		// Every registered panel starts hidden, except always-active ones, before anything opens.
		for(int i = 0; i < this.AllPanels.Length; i++) {
			if(this.AllPanels[i] != null)
				SetPanelActive(this.AllPanels[i], false);
		}
		for(int i = 0; i < this.AllBasePanels.Length; i++) {
			if(this.AllBasePanels[i] != null)
				SetPanelActive(this.AllBasePanels[i], false);
		}

		// First layout pass, run at end of frame as if both resolution and orientation had
		// changed.
		StartCoroutine(UpdatePanelsResolution(true, true));
	}

	/// <summary>
	/// Activation always applies; deactivation is skipped for panels in AlwaysActivePanels, so they
	/// stay active while closed.
	/// </summary>
	private void SetPanelActive(Animator panel, bool activeState) {
		if(activeState) {
			panel.gameObject.SetActive(activeState);
			return;
		}

		bool isAlwaysActive = false;
		for(int i = 0; i < this.AlwaysActivePanels.Length; i++) {
			if(panel == this.AlwaysActivePanels[i]) {
				isAlwaysActive = true;
				break;
			}
		}

		if(!isAlwaysActive) {
			panel.gameObject.SetActive(activeState);
		}
	}

	public bool AllPopupsClosed() {
		return this.openedPanelsStack.Count <= 1;
	}

    [Obsolete("Use OpenPanel with PanelBase")]
	public void OpenPanel(Animator panel, bool shouldClosePopup = true) {
		if(panel == null)
			return;

		if(OpenedPanel != null) {
			OpenedPanel.SetBool(IsOpenedKey, false);
			OpenedPanel.SendMessage("OnClosed", SendMessageOptions.DontRequireReceiver);
			SetPanelActive(this.OpenedPanel, false);
		}

		if(shouldClosePopup)
            CloseCurrentPopup();

		if(panel != null && !panel.GetBool(IsOpenedKey)) {
			SetPanelActive(panel, true);
			panel.SetBool(IsOpenedKey, true);
			panel.SendMessage("OnOpened", SendMessageOptions.DontRequireReceiver);
		}

		OpenedPanel = panel;
	}

    [Obsolete("Use OpenPanel with PanelBase")]
	public void OpenPopup(Animator popup) {
		CloseCurrentPopup();

		if(!popup.GetBool(IsOpenedKey)) {
			SetPanelActive(popup, true);
			popup.SetBool(IsOpenedKey, true);
			popup.SendMessage("OnOpened", SendMessageOptions.DontRequireReceiver);
		}

		OpenedPopup = popup;
	}

    [Obsolete("Use ClosePanel with PanelBase")]
	public void CloseCurrentPopup() {
		if(OpenedPopup != null) {
			OpenedPopup.SetBool(IsOpenedKey, false);
			OpenedPopup.SendMessage("OnClosed", SendMessageOptions.DontRequireReceiver);
			SetPanelActive(this.OpenedPopup, false);
		}

		OpenedPopup = null;
	}

    [Obsolete("Use OpenPanel with PanelBase")]
	public void OpenAnimator(Animator animator) {
		if(animator.GetBool(IsOpenedKey))
			return;

		SetPanelActive(animator, true);
		animator.SetBool(IsOpenedKey, true);
		animator.SendMessage("OnOpened", SendMessageOptions.DontRequireReceiver);
	}

    [Obsolete("Use ClosePanel with PanelBase")]
	public void CloseAnimator(Animator animator) {
		if(!animator.GetBool(IsOpenedKey))
			return;

		animator.SetBool(IsOpenedKey, false);
		animator.SendMessage("OnClosed", SendMessageOptions.DontRequireReceiver);
		SetPanelActive(animator, false);
	}

	/// <summary>
	/// An already open panel only gets OnOpened again, with no stack or blur change; any other
	/// panel goes through OpenPanel.
	/// </summary>
	public void ReOpenPanel(PanelBase panel, bool doCloseOthers = false, bool doSetBlur = false, bool animate = true, bool add = true) {
		if(IsOpened(panel)) {
			panel.OnOpened();
			return;
		}

		this.OpenPanel(panel, doCloseOthers, doSetBlur, animate, add);
	}

	/// <summary>
	/// Keeps only the base entry and opens the panel on top of it.
	/// </summary>
	public void OpenPanelAsSecond(PanelBase panel, bool doSetBlur = false) {
		this.CloseAllTopPanels();
		this.OpenPanel(panel, false, doSetBlur);
	}

	/// <summary>
	/// With doCloseOthers (or add false) the whole stack is emptied, the base included. A panel
	/// already open is not pushed a second time, but blur can still be moved under it, and
	/// _bringToFront draws it above its siblings. Without animate the animator jumps to the end.
	/// </summary>
	public void OpenPanel(PanelBase panel, bool doCloseOthers = false, bool doSetBlur = false, bool animate = true, bool add = true, bool _bringToFront = false) {
		if(panel == null)
			throw new ArgumentNullException(nameof(panel));
		
		if(doCloseOthers || !add) {
			while(this.openedPanelsStack.Count > 0)
				this.CloseTopPanel();
		}

		if(!IsOpened(panel)) {
			this.SetPanelActive(panel, true);

			if(panel.GetAnimator() != null) {
				panel.GetAnimator().SetBool(IsOpenedKey, true);
				if(!animate)
					panel.GetAnimator().Update(1f);
			}

			// A failing OnOpened is logged and the entry is still pushed, so the stack matches the
			// active panel.
			try {
				panel.OnOpened();
			} catch(Exception ex) {
				Debug.LogException(ex);
			}

			PanelWithContext entry = new PanelWithContext(){panel = panel, hasBlur = doSetBlur};
			this.openedPanelsStack.Push(entry);
		}
		
		if(_bringToFront)
			panel.transform.SetAsLastSibling();

		// Blur is placed after the push and any reordering, so it ends directly below the panel's
		// final position.
		if(doSetBlur) 
			this.SetBlurUnderPanel(panel);
	}

	/// <summary>
	/// The entry is popped before closing, so ClosePanel is told not to search the stack for it
	/// again.
	/// </summary>
	private void CloseTopPanel() {
		if(this.openedPanelsStack.Count > 0) {
			PanelWithContext entry = this.openedPanelsStack.Pop();
			this.ClosePanel(entry, false);
		}
	}

	/// <summary>
	/// Closes from the top down and leaves the base entry in place.
	/// </summary>
	public void CloseAllTopPanels() {
		while(this.openedPanelsStack.Count > 1) {
			PanelWithContext entry = this.openedPanelsStack.Pop();
			this.ClosePanel(entry, false);
		}
	}

	/// <summary>
	/// Entry variant used by the pop loops. It skips panels already closed, and recomputes blur
	/// only when this entry had it.
	/// </summary>
	private void ClosePanel(PanelWithContext entry, bool doRemoveFromStack = true) {
		if(entry == null)
			return;

		if(IsOpened(entry.panel)) {
			this.ClosePanelWithoutBlur(entry.panel);
			if(doRemoveFromStack)
				this.RemovePanelFromStack(entry.panel);

			if(entry != null && entry.hasBlur)
				this.UpdateBlur();
		}
	}

	/// <summary>
	/// Closes an open panel, removes its entry wherever it sits in the stack, and recomputes blur
	/// if that entry owned it. Panels that are not open are ignored.
	/// </summary>
	public void ClosePanel(PanelBase panel) {
		if(panel == null)
			return;

		if(IsOpened(panel)) {
			this.ClosePanelWithoutBlur(panel);

			PanelWithContext entry = this.RemovePanelFromStack(panel);
			if(entry != null && entry.hasBlur)
				this.UpdateBlur();
		}
	}

	private void ClosePanelWithoutBlur(PanelBase panel) {
		if(IsOpened(panel)) {
			if(panel.GetAnimator() != null)
				panel.GetAnimator().SetBool(IsOpenedKey, false);

			// A failing OnClosed is logged and the panel is still deactivated.
			try {
				panel.OnClosed();
			} catch(Exception ex) {
				Debug.LogException(ex);
			}

			this.SetPanelActive(panel, false);
		}
	}

	/// <summary>
	/// PanelBase counterpart of the Animator overload; the always-active rule comes from the
	/// panel's IsAlwaysActive flag.
	/// </summary>
	private void SetPanelActive(PanelBase panel, bool state) {
		if(!panel.IsAlwaysActive)
			panel.gameObject.SetActive(state);
	}

	/// <summary>
	/// Pops entries into a buffer until the panel is found, then pushes the buffer back, so the
	/// rest keep their order. For stack A,B,C with C on top, removing B pops C then B, and pushing
	/// C back leaves A,C. If the panel is missing, an error is logged, the whole stack is restored
	/// and null is returned.
	/// </summary>
	private PanelWithContext RemovePanelFromStack(PanelBase panel) {
		Stack<PanelWithContext> buffer = new Stack<PanelWithContext>();
		PanelWithContext entry = null;
		while(this.openedPanelsStack.Count > 0) {
			PanelWithContext item = this.openedPanelsStack.Pop();
			if(item.panel == panel) {
				entry = item;
				break;
			}
			buffer.Push(item);
		}

		if(entry == null) 
			Debug.LogError($"Can't find {panel.gameObject.name} panel in opened panels stack[{buffer.Count}]");

		while(buffer.Count > 0) 
			this.openedPanelsStack.Push(buffer.Pop());

		return entry;
	}

	public bool CheckIfHasOpenedPanels() {
		return this.openedPanelsStack.Count > 1;
	}

	/// <summary>
	/// Moves the blur to the panel's parent when needed and stretches it to fill, then places it
	/// just below the panel.
	/// </summary>
	private void SetBlurUnderPanel(PanelBase panel) {
		if(this.Blur.gameObject.transform.parent != panel.gameObject.transform.parent) {
			this.Blur.gameObject.transform.SetParent(panel.gameObject.transform.parent);
			this.Blur.transform.GetRectTransform().localScale = Vector3.one;
			this.Blur.transform.GetRectTransform().offsetMin = Vector2.zero;
			this.Blur.transform.GetRectTransform().offsetMax = Vector2.zero;
		}

		// With blur at 2 and the panel at 5, blur goes to 4 and the panel shifts back to 5. With
		// blur at 6, blur takes index 5 and the panel moves up to 6.
		if(Blur.gameObject.transform.GetSiblingIndex() < panel.gameObject.transform.GetSiblingIndex()) {
			this.Blur.gameObject.transform.SetSiblingIndex(panel.gameObject.transform.GetSiblingIndex() - 1);
		} else {
			Blur.gameObject.transform.SetSiblingIndex(panel.gameObject.transform.GetSiblingIndex());
		}
		
		if(!this.Blur.gameObject.activeSelf)
			this.Blur.gameObject.SetActive(true);

		Blur.SetBool(IsOpenedKey, true);
	}

	private void Unblur() {
		Blur.gameObject.SetActive(false);
	}

	/// <summary>
	/// The stack enumerates from top to bottom, so the blur follows the highest entry opened with
	/// blur; with none left it is hidden.
	/// </summary>
	private void UpdateBlur() {
		PanelBase panel = null;
		foreach(PanelWithContext entry in this.openedPanelsStack) {
			if(entry.hasBlur) {
				panel = entry.panel;
				break;
			}
		}

		if(panel != null) {
			SetBlurUnderPanel(panel);
		} else {
			Unblur();
		}
	}

	/// <summary>
	/// Reads the animator bool directly, with no null check, unlike the PanelBase overload.
	/// </summary>
	public static bool IsOpened(Animator animator) {
		return animator.GetBool(IsOpenedKey);
	}

	public static bool IsOpened(PanelBase panel) {
		if(panel == null)
			return false;

		return panel.IsOpened;
	}

	/// <summary>
	/// Stack entry pairing a panel with whether it was opened with blur.
	/// </summary>
	private class PanelWithContext {
		public PanelBase panel;
		public bool hasBlur;
		public object context;
	}

	public static void SetFullScreen(bool isFullScreen) {
		// Entering fullscreen from a window first saves the window size, so a later return to
		// windowed mode restores it.
		if(!Screen.fullScreen & isFullScreen) {
			SavedWindowResolution = new Resolution() {
				height = Screen.height,
				width = Screen.width
			};
		}

		FullScreenModeOn = isFullScreen;
		// Marks a toggle as pending, so LateUpdate waits for Screen.fullScreen to catch up instead
		// of calling back in.
		IsFullScreenToggleInProcess = true;
		var resolution = isFullScreen ? MaxScreenResolution : SavedWindowResolution;
		Screen.SetResolution(resolution.width, resolution.height, isFullScreen ? SpecificFullScreenMode : FullScreenMode.Windowed);
	}

	/// <summary>
	/// Default window size: 70% of the monitor height, with width from SETTINGS.LANDSCAPE_RATIO.
	/// For example, 1080 gives height 756, and a ratio of 1.5 gives width 1134.
	/// </summary>
	private static Resolution GetMaxWindowResolution() {
		var resolution = Screen.currentResolution;

		float maxScreenScale = 0.7f;
		resolution.width = Mathf.RoundToInt(resolution.height * maxScreenScale * SETTINGS.LANDSCAPE_RATIO);
		resolution.height = Mathf.RoundToInt(resolution.height * maxScreenScale);

		return resolution;
	}

	public static bool DeviceIsPortrait() {
		return Screen.height > Screen.width; // in ios base to check would be Screen.orientation, but we use it for desktop as well
	}

	void Update() {
		// On Android the back key quits only when the stack holds at most the base entry.
		if(MyPlatform.ANDROID && Input.GetKeyUp(KeyCode.Escape) && !this.CheckIfHasOpenedPanels())
			Application.Quit();
	}

	void LateUpdate() {
		// Phone mode skips all of this, including resize handling.
		if(SETTINGS.PhoneMode)
			return;

		if(MyPlatform.PC || MyPlatform.MAC) {
			// When the real fullscreen state differs from the requested one and no toggle is
			// pending, it is passed to SetFullScreen as an outside change. Once they match, the
			// pending flag is cleared.
			if(FullScreenModeOn != Screen.fullScreen) {
				if(!IsFullScreenToggleInProcess)
					SetFullScreen(Screen.fullScreen);
			} else {
				IsFullScreenToggleInProcess = false;
			}
		}

		var isOrientationChanged = false;
		// Face-up, face-down and unknown readings are ignored, so only the four upright
		// orientations count as a change.
		if(Input.deviceOrientation == DeviceOrientation.Portrait || Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown ||
		   Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
			if(Input.deviceOrientation != this.LastOrientationRaw) {

				isOrientationChanged = true;
				this.LastOrientationRaw = Input.deviceOrientation;
			}
		}

		var resolution = new Resolution() {
			width = Screen.width,
			height = Screen.height,
		};
		if(!resolution.Equals(this.LastResolution) || isOrientationChanged) {
			// A flip is decided from width against height, separately from the raw device
			// orientation above.
			var hasScreenOrientationChanged = this.isLastResolutionPortrait != DeviceIsPortrait();
			if(hasScreenOrientationChanged) {
				if(!SETTINGS.PhoneMode) {
					this.FixedWidthCanvasScaler.referenceResolution = this.FixedWidthCanvasScaler.referenceResolution.GetChanged(x: this.GetTabletWidth());
					// On the first fullscreen frame after a flip, the previous size, once known,
					// is stored as the windowed size.
					if(Screen.fullScreen && !this.isPrevFrameFullScreen && this.LastResolution.width > 0 && this.LastResolution.height > 0)
						SavedWindowResolution = this.LastResolution;
				}

				this.isLastResolutionPortrait = DeviceIsPortrait();
			}

			this.onResolutionChanged?.Invoke();
			if(hasScreenOrientationChanged || isOrientationChanged) {
				this.onOrientationChanged?.Invoke();
			}

			this.LastResolution = resolution;
			this.isPrevFrameFullScreen = Screen.fullScreen;
			// Layout refresh is queued after the events have fired.
			StartCoroutine(this.UpdatePanelsResolution(true, hasScreenOrientationChanged));
		}
	}

	public void OnSafeZoneChanged() {
		StartCoroutine(this.UpdatePanelsResolution(true, false));
	}

	private IEnumerator UpdatePanelsResolution(bool hasResolutionChanged = false, bool hasOrientationChanged = false) {
		// Runs at the end of the frame, updating the safe zones before the panels lay out.
		yield return new WaitForEndOfFrame();
		if(this.FixedWidthCanvasSafeZone != null) {
			this.FixedWidthCanvasSafeZone.UpdateSafeZone();
		}
		if(this.ExpandCanvasSafeZone != null) {
			this.ExpandCanvasSafeZone.UpdateSafeZone();
		}
		// Reverse gives bottom-to-top order and the new Stack reverses it again, so the loop
		// visits panels top to bottom over a copy. Panels opened or closed during UpdateLayout do
		// not disturb it.
		var stack = new Stack<PanelWithContext>(this.openedPanelsStack.Reverse());
		foreach(PanelWithContext panelWithContext in stack) {
			panelWithContext.panel.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
		}
	}

	/// <summary>
	/// The source comes from the first open panel in the order Profile, Search, Discover,
	/// MusicTheory, Scores; with none open, the default source is returned. In Discover, section
	/// type and id are filled only when its section panel is open.
	/// </summary>
	public PurchaseSource GetBasicPurchaseSource() {
		var source = new PurchaseSource();
		if(IsOpened(this.Profile)) {
			source.Location = UILocation.Profile;
		} else if(IsOpened(this.Search)) {
			source.Location = UILocation.Search;
			source.IsCollectionsOnlyShopTab = this.Search.CollectionsOnlyToggle.IsOn;
		} else if(ScreenManager.IsOpened(this.Discover)) {
			var hasDiscoverCollection = ScreenManager.IsOpened(this.Discover.SectionPanel);
			source = PurchaseSource.FromDiscover(
				hasDiscoverCollection, 
				hasDiscoverCollection ? this.Discover.SectionPanel.CurrentSectionType : DiscoverPanelBehaviour.SectionType.Melvotra_Collection, 
				hasDiscoverCollection ? this.Discover.SectionPanel.CurrentSectionId : "",
				false
			);
		} else if(ScreenManager.IsOpened(this.MusicTheory)) {
			source.Location = UILocation.MusicTheory;
		} 
		else if(ScreenManager.IsOpened(this.Scores)) {
			source.Location = UILocation.MyScores;
		}

		return source;
	}
}

public static class ResolutionExtention {
	/// <summary>
	/// Two resolutions match when width, height and refresh rate all agree.
	/// </summary>
	public static bool Equals(this Resolution a, Resolution b) {
		if(a.width == b.width && a.height == b.height) {
			return a.refreshRateRatio.CompareTo(b.refreshRateRatio) == 0;
		}

		return false;
	}
}
