/*
 * Builds and maintains the scrolling Discover shop screen. Refresh clears the layout, shows the
 * current shop instrument or sub-instrument on the instrument button, and starts a coroutine that
 * posts a server request and creates one section prefab per entry in the response, adding each to
 * the layout builder. The isDirty and isWishlistDirty flags record work that could not run because
 * the panel was inactive, the user was not logged in or configuration was running, and OnOpened
 * replays that work. UpdateLayout fits the header, top banner and scroll area around the bottom
 * banners and safe zone. SaveDiscoverState and RestoreDiscoverState carry the scroll position and
 * open section through ShopStateBehaviour.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Melvotra.Discover;

using Melvotra.Framework;


#pragma warning disable CS0219


/// <summary>
/// Creates all the other elements
/// </summary>
public class DiscoverPanelBehaviour : PanelBase, IGoToTop, IInternetSensible
{
	/// <summary>
	/// GetSectionsCoroutine maps server type strings to the first six values and falls back to
	/// Unknown, and RestoreDiscoverState uses Unknown as the cleared section type.
	/// </summary>
	public enum SectionType
	{
		Banners,
		Categories,
		Songs,
		Wishlist,
		Masterpieces,
		FreeScores,
		Unknown,
		Searched,
		Melvotra_Collection,
	}

	#region Attributes

	#region Bound

	public SafeZoneBehaviour SafeZone;
	public SectionPanelBehaviour SectionPanel;
	public SelectInstrumentPanelBehaviour SelectInstrumentPanel;

	#endregion

	#region UI

	[HeaderAttribute("UI")] [SerializeField]
	NavigationBarBehaviour navigationBar = null;
	public ScrollRect Scroll;

	[SerializeField]
	LayoutBuilderBehaviour layout;

	public TextWrapperBehaviour instrumentButton;
	public RawImage instrumentIcon;

	#endregion

	#region Prefabs

	[HeaderAttribute("Prefabs")]
	public BannerSectionBehaviour BannerSectionPrefab;
	public SectionBehaviour CategorySectionPrefab;
	public ShoppingItemSectionBehaviour ShoppingItemSectionPrefab;
	public MasterpieceSectionBehaviour MasterpieceSectionPrefab;

	#endregion

	#region Banners

	[HeaderAttribute("Banners")]
	public float TopBannerSpacing;
	public RectTransform TopBanner;
	public FreeTrialBannerBehaviour BottomBanner;
	public CountdownBannerBehaviour CountdownBanner;

	#endregion

	#region ScrollManager

	[SpaceAttribute]
	public float ScrollPadding;
	public RectTransform Header;
	public RectTransform ScrollMask;
	
	public BasicScrollBehaviour ScrollManager;

	#endregion

	#region Private

	List<SectionBehaviour> sections = new List<SectionBehaviour>();

	/// <summary>
	/// Set by AddSection when a wishlist section is created and cleared by ClearContent and
	/// RemoveSection; UpdateWishlistSection reloads only this section when it exists.
	/// </summary>
	public ShoppingItemSectionBehaviour WishlistSection { get; private set; }
	public BannerSectionBehaviour BannerSection;

	/// <summary>
	/// OnOpened checks isDirty before isWishlistDirty, so a pending full refresh also covers a
	/// pending wishlist update; both flags are cleared only when GetSectionsCoroutine finishes.
	/// </summary>
	private bool isDirty = false;
	private bool isWishlistDirty = false;

	DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);

	#endregion

	#endregion

	#region Methods

	#region Open - Close

	/// <summary>
	/// Tracks the open event only when the panel was not already open, shows or hides the
	/// no-internet blocker to match connectivity, and catches up on deferred work before laying
	/// out. If the shop redirect points at Discover, it then restores the saved scroll position and
	/// section.
	/// </summary>
	public override void OnOpened()
	{
		if (!IsOpened) // IsOpened is true for a very short time before OnClose for testing
		{
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.DiscoverOpen);

			PersistentSingletonPrefab<ShopStateBehaviour>.Instance.LastOpenedTab = UILocation.Discover;
		}
		
		base.OnOpened();
		
		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.AddCounterToUserProperty(MixPanelEvents.NumberOfOpenDiscover);

		navigationBar.HighlightTab(NavigationBarBehaviour.NavigationTab.Discover);
		
		if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
		{
			BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.NoInternetBlocker);
		}
		else
		{
			BasicObjects.Instance.ScreenManager.OpenPanelAsSecond(BasicObjects.Instance.ScreenManager.NoInternetBlocker, false);
		}
		
		if (isDirty)
		{
			Refresh();
		}
		else if (isWishlistDirty)
		{
			UpdateWishlistSection();
		}
		
		UpdateLayout();
		
		if (PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage == ShopStateBehaviour.ShopPage.Discover)
		{
			RestoreDiscoverState();
		}
	}

	public override void OnClosed()
	{
		base.OnClosed();
	}

	#endregion

	public void GoToTop()
	{
		Scroll.verticalNormalizedPosition = 1;
	}
	
	/// <summary>
	/// Initial load; if the user is not logged in yet, Refresh only marks the panel dirty for the
	/// next OnOpened.
	/// </summary>
	public void Start()
	{
		Refresh();
	}
	
	public void Refresh()
	{
		ClearContent();

		// isDirty stays set until a load completes, so OnOpened calls Refresh again after a load
		// that closing the panel stopped. Refresh is deferred while the panel is inactive, the user
		// is not logged in, or configuration is running. ClearContent has already run, so the list
		// stays empty until then.
		isDirty = true;
		if(!gameObject.activeInHierarchy || PlayerPrefs.GetInt("UserLoggedIn") != 1 || PlayerPrefs.GetInt("IsConfigurationInProcess") == 1)
		{
			return;
		}
		
		UpdateLayout();
		
		int shopInstrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();

		InstrumentData instrumentData = InstrumentDataConverter.GetInstrumentData(shopInstrumentId);

		string name;
		Texture texture;

		int shopSubInstrumentId = BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId();

		// The sub-instrument's name and icon are used only when the instrument has sub-instruments
		// and a positive sub-instrument id is stored; with id 0 the base instrument's name and
		// icon are shown.
		if (instrumentData.SubInstruments.Count > 0 && shopSubInstrumentId > 0)
		{
			SubInstrumentData subInstrumentData = InstrumentDataConverter.GetSubInstrumentData(shopInstrumentId, shopSubInstrumentId, true);
			name = subInstrumentData.FullName.Get();
			texture = subInstrumentData.Texture;
		}
		else
		{
			name = instrumentData.Name.Get();
			texture = instrumentData.Texture;
		}

		instrumentButton.SetText(name);
		instrumentIcon.texture = texture;

		GetSections();
	}

	#region LinkedInternetManager

	public void OnInternetNotAvailable()
	{
	}

	/// <summary>
	/// Reconnection rebuilds the whole list, because a failed request leaves it empty.
	/// </summary>
	public void OnInternetAvailable()
	{
		Refresh();
	}

	#endregion

	#region Content

	/// <summary>
	/// Drops the banner and wishlist references, empties the layout builder and destroys every
	/// layout child except Header and TopBanner, which sit in the same container, then scrolls back
	/// to the top.
	/// </summary>
	public void ClearContent()
	{
		BannerSection = null;
		WishlistSection = null;
		layout.Clear();
		TransformUtils.DestroyChildren(layout.transform, new[] { Header, TopBanner });
		
		Scroll.verticalNormalizedPosition = 1;
	}

	[ContextMenu("GetSections")]
	public Coroutine GetSections()
	{
		// Stopping all coroutines first cancels any load still adding sections, so two loads never
		// interleave their sections in the layout.
		StopAllCoroutines();
		return StartCoroutine(GetSectionsCoroutine());
	}
	private IEnumerator GetSectionsCoroutine()
	{
		string action = "iGetQuickSections";
		int instrumentId = BasicObjects.Instance.SettingsManager.GetShopInstrumentId();

		MelvotraWWWForm twf = new MelvotraWWWForm(action);
		twf.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
		twf.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
		twf.AddField("instrumentId", instrumentId);
		twf.AddField("subInstrumentId", BasicObjects.Instance.SettingsManager.GetShopSubInstrumentId());
		// -2 is the value sent when no user level has been stored.
		twf.AddField("userLevelId", PlayerPrefs.GetString("UserLevelId", "-2"));
		twf.AddField("isSubscribed", AccessManager.Instance.Subscription.IsSubscriptionActive, false);
		twf.AddField("localPurchasesForInstrument", PersistentSingletonPrefab<IAPManager>.Instance.HasLocalInstrumentPurchaseForInstrument(instrumentId) ? "1" : "0");

		if(debug.IsVerbose) Debug.Log(twf.Serialize());

		float startTime = Time.realtimeSinceStartup;
		MelvotraRequest tr = new MelvotraRequest( this, twf.Form, "", "");

		yield return tr.coroutine;

		JSONObject jo;
		string log;
		// A null result makes the coroutine stop with isDirty still set, so the next OnOpened
		// tries the load again.
		jo = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out log, debug.IsVerbose, false);
		tr.Dispose();
		if(jo == null)
		{
			Debug.LogError(action + ":\nError = " + tr.Error);
			yield break;
		}
		else
		{
			if(debug.IsVerbose) Debug.Log(action + ":\n" + log);
		}
		
		// The response is read by position: element 1 holds the section list, and each section is
		// an array of id, type string and title, in that order.
		JSONObject sectionsJO = jo.list[1];
		
		foreach (JSONObject jsonObject in sectionsJO.list)
		{
			string id = jsonObject.list[0].str;
			string sectionType = jsonObject.list[1].str;
			string sectionTitle = jsonObject.list[2].str;
		
			SectionType type;

			switch (sectionType)
			{
				case "banners":
					type = SectionType.Banners;
					break;
				case "categories":
					type = SectionType.Categories;
					break;
				case "free_scores":
					type = SectionType.FreeScores;
					break;
				case "songs_and_bundles":
					type = SectionType.Songs;
					break;
				case "wishlist":
					type = SectionType.Wishlist;
					break;
				case "masterpieces":
					type = SectionType.Masterpieces;
					break;
				default:
					type = SectionType.Unknown;
					break;
			}
		
			// Unknown types still go to AddSection, which finds no prefab for them and logs an
			// error instead of creating anything.
			if (type == SectionType.Unknown)
			{
				Debug.LogError(action + ": Unknown Section Type: " + sectionType);
			}

			AddSection(id, type, sectionTitle);
	
			// Waiting two frames after each section spreads the instantiation work across frames
			// instead of creating every section in one frame.
			yield return null;

			yield return null;
		}

		// Container size and visible items are updated once, after the last section has been
		// added.
		layout.UpdateContainerSize();

		ScrollManager.UpdateViewItems(true);

		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.DiscoverLoaded, new Dictionary<string, string>()
		{
			{"Loading Time", (Time.realtimeSinceStartup - startTime).ToString(CultureInfo.InvariantCulture)},
			{"Section Names", string.Join(", ", sectionsJO.list.Select(s => s.list[2].str))}
		});

		// Reached only after a complete load; a stopped or failed load leaves both flags set.
		isDirty = false;
		isWishlistDirty = false;
	}

	/// <summary>
	/// Songs and Wishlist share the shopping item prefab, and Masterpieces and FreeScores share the
	/// masterpiece prefab; every other type returns null.
	/// </summary>
	private SectionBehaviour GetSectionPrefab(SectionType type)
	{
		switch (type)
		{
			case SectionType.Banners:
				return BannerSectionPrefab;
				
			case SectionType.Categories:
				return CategorySectionPrefab;

			case SectionType.Songs:
				return ShoppingItemSectionPrefab;

			case SectionType.Wishlist:
				return ShoppingItemSectionPrefab;
				
			case SectionType.Masterpieces:
				return MasterpieceSectionPrefab;

			case SectionType.FreeScores:
				return MasterpieceSectionPrefab;

			default:
				return null;
		}
	}

	/// <summary>
	/// Instantiates the type's prefab under the layout, casts it to the matching section class to
	/// call SetSection, and registers its RectTransform with the layout builder.
	/// </summary>
	public void AddSection(string id, SectionType type, string title)
	{
		if (GetSectionPrefab(type) != null)
		{
			SectionBehaviour newSection = Instantiate(GetSectionPrefab(type), layout.transform);

			if (type == SectionType.Banners)
			{
				BannerSection = newSection as BannerSectionBehaviour;

				// BannerSection must be assigned before this call, because
				// UpdateNotificationBanner does nothing while it is null.
				UpdateNotificationBanner();

				BannerSection.SetSection(id, title);
			}
			else if (type == SectionType.Categories)
			{
				(newSection as CategorySectionBehaviour).SetSection(id, title);
			}
			else if (type == SectionType.Songs || type == SectionType.Wishlist)
			{
				ShoppingItemSectionBehaviour itemSection = newSection as ShoppingItemSectionBehaviour;
				itemSection.SetSection(id, title);

				if (type == SectionType.Wishlist)
				{
					WishlistSection = itemSection;
				}
			}
			else if (type == SectionType.Masterpieces || type == SectionType.FreeScores)
			{
				(newSection as MasterpieceSectionBehaviour).SetSection(id, title);
			}

			layout.Add(TransformUtils.GetRectTransform(newSection));
		}
		else
		{
			Debug.LogError(string.Format("Can't create section id {0} with type {1}", id, type));
		}
	}

	/// <summary>
	/// Clears the banner or wishlist reference that points at the removed section, so later updates
	/// do not reach a destroyed object, then removes it from the layout and destroys it.
	/// </summary>
	public void RemoveSection(SectionBehaviour section)
	{
		if (WishlistSection == section)
		{
			WishlistSection = null;
		}

		if (BannerSection == section)
		{
			BannerSection = null;
		}
		
		layout.Remove(TransformUtils.GetRectTransform(section), true);
		Destroy(section.gameObject);
	}

	#endregion

	#region ButtonActions

	public void OnInstrumentClick()
	{
		BasicObjects.Instance.ScreenManager.OpenPanel(SelectInstrumentPanel, false, false);

		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.DiscoverChangeInstrument);
	}
	
	#endregion

	public void UpdateNotificationBanner()
	{
		if (BannerSection != null)
		{
			BannerSection.ShowNotificationBanner(NotificationManagerBehaviour.IsRequestNeeded);
		}
	}
	
	#region ScrollManager & Layout

	[ContextMenu("UpdateLayout")]
	public override void UpdateLayout(bool hasResolutionChanged = false, bool hasOrientationChanged = false)
	{
		base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

		float scrollMinOffsetY = 0;
		RectTransform bottomRectTransform = null;

		// A free-trial banner that is active but not set up is hidden, so it neither shows nor
		// reserves space below the scroll.
		if (BottomBanner != null && BottomBanner.gameObject.activeSelf && !BottomBanner.IsSet)
		{
			BottomBanner.gameObject.SetActive(false);
		}

		if (CountdownBanner != null && CountdownBanner.gameObject.activeSelf)
		{
			bottomRectTransform = TransformUtils.GetRectTransform(CountdownBanner);
			CountdownBanner.UpdateLayout();
		}
		else if (BottomBanner != null && BottomBanner.gameObject.activeSelf)
		{
			bottomRectTransform = TransformUtils.GetRectTransform(BottomBanner);
			BottomBanner.UpdateLayout();
		}

		if (bottomRectTransform != null)
		{
			// Example: a bottom banner with offsetMax.y 120 and a ScrollPadding of 10 lift the
			// scroll's bottom edge to 130, and the mask receives the opposite offset of -130.
			scrollMinOffsetY = bottomRectTransform.offsetMax.y + ScrollPadding;
		}

		TransformUtils.GetRectTransform(Scroll).offsetMin = new Vector2(TransformUtils.GetRectTransform(Scroll).offsetMin.x, scrollMinOffsetY);
		ScrollMask.offsetMin = new Vector2(ScrollMask.offsetMin.x, -scrollMinOffsetY);

		if (SafeZone != null)
		{
			Header.anchoredPosition = Header.anchoredPosition.GetChanged(y: -SafeZone.LocalSafeZonePaddings.top);
		}
		// Negating the header's bottom offset turns it into a downward distance; an offsetMin.y of
		// -200 gives 200.
		float topBannerTopBorder = -Header.offsetMin.y;

		if (TopBanner != null && TopBanner.gameObject.activeSelf)
		{
			if (SafeZone != null)
			{
				// With a safe zone, the top banner is placed TopBannerSpacing below the header's
				// bottom edge, and its own bottom edge then replaces the header's as the top
				// border.
				TopBanner.anchoredPosition = TopBanner.anchoredPosition.GetChanged(y: -topBannerTopBorder - TopBannerSpacing);
			}
			topBannerTopBorder = -TopBanner.offsetMin.y;
		}

		if (ScrollManager != null)
		{
			ScrollManager.UpdateScrollSize();
		}

		if (layout != null)
		{
			RectOffset padding = layout.Paddings;
			// Only the top padding changes; UpdateAddedItems then repositions the sections already
			// added.
			padding.top = Mathf.RoundToInt(topBannerTopBorder);
			layout.Paddings = padding;
			layout.UpdateAddedItems();
		}
	}
	#endregion

	/// <summary>
	/// Refreshes an open wishlist section page right away. It then reloads the wishlist section
	/// here, defers the work under the same conditions Refresh checks, or falls back to a full
	/// Refresh when no wishlist section exists.
	/// </summary>
	public void UpdateWishlistSection()
	{
		if (ScreenManager.IsOpened(SectionPanel) && SectionPanel.IsWishlistSection)
		{
			SectionPanel.Refresh();
		}
		
		if(!gameObject.activeInHierarchy || PlayerPrefs.GetInt("UserLoggedIn") != 1 || PlayerPrefs.GetInt("IsConfigurationInProcess") == 1)
		{
			isWishlistDirty = true;
			return;
		}
		
		if (WishlistSection != null)
		{
			WishlistSection.GetSectionData();
		}
		else
		{
			Refresh(); // If there is no wishlist section, probably user just logged in and opened Discover tab
		}
	}

	/// <summary>
	/// Records that the shop should return to Discover, along with the scroll position and, if the
	/// section page is open, its id, title and type; the next OnOpened reads these through
	/// RestoreDiscoverState.
	/// </summary>
	public void SaveDiscoverState()
	{
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.Discover;
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedScrollProgress = Scroll.verticalNormalizedPosition;

		if (SectionPanel.IsOpened)
		{
			PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionId = SectionPanel.CurrentSectionId;
			PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionTitle = SectionPanel.TitleText;
			PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionType = SectionPanel.CurrentSectionType;
		}
		
		BasicObjects.Instance.Shop.SaveOnlyDetailsPageState();
	}
	
	public void RestoreDiscoverState()
	{
		// The redirect is cleared first so that it is consumed only once.
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.None;
		Scroll.verticalNormalizedPosition = PersistentSingletonPrefab<ShopStateBehaviour>.Instance.SavedScrollProgress;
		
		// A blank id means no section page was open when the state was saved.
		if (!string.IsNullOrWhiteSpace(PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionId))
		{
			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover.SectionPanel, false, false);
			BasicObjects.Instance.ScreenManager.Discover.SectionPanel.SetData(
				PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionId,
				PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionTitle,
				PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionType);
		}

		// Saved section fields are reset whether or not a section page was reopened, so a later
		// restore does not reopen it.
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionId = "";
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionTitle = "";
		PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectDiscoverSectionType = SectionType.Unknown;

		BasicObjects.Instance.Shop.RestoreOnlyDetailsPageState();
	}
	
	#endregion
}
