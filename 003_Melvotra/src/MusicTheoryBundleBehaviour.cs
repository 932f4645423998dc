/*
 * Drives one music-theory bundle tile in the shop: Set fills its title, subtitle, part count,
 * free-score badge, cover and price label from a ShoppingItem. The buy button branches on
 * ownership and subscription state to open the bundle in the cabinet, save it there, show the
 * preview popup, go to the web shop on desktop, or start a store purchase on mobile. Set and
 * OnEnable start the cover download, Update retries it, and OnDisable clears the texture.
 * GetMTPriceCodeWithSubscriptionStatus feeds both the shown price and the bought product, so the
 * two stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class MusicTheoryBundleBehaviour : MonoBehaviour
	{
		public ShoppingItem Item;
		public TMPro.TMP_Text Title;
		public TMPro.TMP_Text Subtitle;
		public Text PriceTxt;
		public RawImage Cover;
		public GameObject FreeScoreIndicator;
		public TextWrapperBehaviour PartsIndicator;
		/// <summary>
		/// True while DownloadSongDetailsCoroutine runs, so a second call returns at once instead
		/// of sending an overlapping request.
		/// </summary>
		public bool LoadingDetailsNow;
		private MelvotraRequest SongDetailsRequest;

		/// <summary>
		/// When true, OnBuyButtonClick skips the free-score preview branch and goes straight to
		/// buying. Only that purchase branch sets it back to false.
		/// </summary>
		[HideInInspector]
		public bool BuyButtonFromPopupPressed;

		private void Start()
		{
		}

		/// <summary>
		/// Registers this tile as the selected bundle before opening the preview popup, so the
		/// popup reads this tile's Item.
		/// </summary>
		public void OnOpenClick()
		{
			BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour = this;


			MixPanelManagerBehaviour mixpanelInstance = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
			mixpanelInstance.TrackEvent(MixPanelEvents.MusicTheoryImage, new Dictionary<string, string> { { "Bundle Name", Item.SongName.Get() }, { "Bundle ID", Item.SongId.ToString(CultureInfo.InvariantCulture) } });
			mixpanelInstance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string> { { "Number of Music Theory image pressed", "1" } });

			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheoryBundlePreviewPopup, false, false);
		}

		/// <summary>
		/// Reads a stored expiry date string and returns true only if it lies after the current UTC
		/// time. An empty string returns false. If parsing fails, dt stays DateTime.MinValue, so
		/// the result is also false.
		/// </summary>
		public static bool MTSubIsActive(string mtSubscriptionActive)
		{
			string s = mtSubscriptionActive;
			if (s != "")
			{
				DateTime dt;

				DateTime.TryParseExact(s, SETTINGS.DATE_FORMAT, new CultureInfo("en-us"), DateTimeStyles.None, out dt);

				return dt > DateTime.UtcNow;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// Checks run in this order: owned or music-theory subscription, then bundle with a free
		/// score, then purchase.
		/// </summary>
		public void OnBuyButtonClick()
		{
			if (Item == null)
			{
				return;
			}

			MixPanelManagerBehaviour mixpanelInstance = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
			mixpanelInstance.TrackEvent(MixPanelEvents.ShopBuyButton, new Dictionary<string, string> {
				{"Song ID", Item.SongId.ToString(CultureInfo.InvariantCulture)},
				{"Song Name", Item.SongName.Get()},
				{"Composer Name", Item.ComposerName.Get()},
				{"Instrument", Item.Instrument.Get()},
				{"Music Theory", "true"}
				});

			string songId;

			if (IAPManager.IsPurchased(Item.SongId) || AccessManager.Instance.Subscription.IsMusicTheoryActive)
			{
				// When every part is stored, focuses the cabinet on the first bundle item instead
				// of downloading again.
				if (CheckIfAllBundleItemsAreStored())
				{
					FindObjectOfType<MyCabinetMenuBehaviour>().FocusCabinetOnItem(Item.BundleItemsData[0].SongId);
				}
				else
				{
					BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
					BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);

					// cost is true only when the bundle is not bought, meaning it is being saved
					// through the subscription.
					bool cost = IAPManager.IsPurchased(Item.SongId) ? false : true;
					PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveSongToCabinet(Item.SongId, cost, OnShoppingItemAddedToCabinet, Item.IsBundle);

					if (MTSubIsActive(PlayerPrefs.GetString("MTSubscriptionActive", "")))
					{
						PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LogSubscriptionDownload(Item.SongId);
					}
				}
			}
			else if (!BuyButtonFromPopupPressed && CheckIfBundleHasFreeScore())
			{
				OnOpenClick();
			}
			else
			{
				BuyButtonFromPopupPressed = false;

				if (MyPlatform.MAC || MyPlatform.PC || MyPlatform.EDITOR)
				{
					BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);
					BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(InstrumentDataConverter.GetInstrumentId(Item.Instrument.English).ToString(CultureInfo.InvariantCulture), Item.SongId);
				}
				else
				{
					// A purchase needs the store to be at least Ready. Otherwise the user only
					// sees an alert.
					if (PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
					{
						NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get());
					}
					else
					{
						songId = GetMTPriceCodeWithSubscriptionStatus(Item.PriceCode);

						PersistentSingletonPrefab<IAPManager>.Instance.BuyConsumable(songId, Item.SongId, InstrumentDataConverter.GetInstrumentId(Item.Instrument.Get()), Item.ComposerName.English + " - " + Item.SongName.English, Item.IsBundle, null, false, new PurchaseSource(UILocation.Discover, false));
					}
				}
			}
		}

		/// <summary>
		/// Callback passed to SaveSongToCabinet. A single song goes on to its full download. A
		/// bundle only reloads the cabinet, and only when the cabinet is open.
		/// </summary>
		public void OnShoppingItemAddedToCabinet(bool success, bool isBundle, int songId)
		{
			BasicObjects.Instance.FrameRateManager.RequestRender();

			BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

			if (!isBundle)
			{
				PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(songId);
			}
			else
			{
				MyCabinetMenuBehaviour cabinetMenu = FindObjectOfType<MyCabinetMenuBehaviour>();
				if (cabinetMenu.IsOpened)
				{
					cabinetMenu.Reload();
				}
			}
		}

		/// <summary>
		/// A null item is ignored. Item is assigned first because every helper called below reads
		/// it.
		/// </summary>
		public void Set(ShoppingItem item)
		{
			if (item == null)
			{
				return;
			}
			Item = item;
			Title.text = VOCABULARY.BundleNameBeginning.Get();
			Subtitle.text = item.GetMusicTheoryShortSongName();
			FreeScoreIndicator.SetActive(CheckIfBundleHasFreeScore());
			PartsIndicator.SetText(string.Format(VOCABULARY.Parts.Get(), Item.BundleItemsData.Count));
			DownloadBundleCover();
			UpdatePrice();
		}

		/// <summary>
		/// Update retries the cover download while this is 0 and the internet is available.
		/// DownloadBundleCover sets it to 1 before starting, so Update triggers it once until it is
		/// set back to 0.
		/// </summary>
		public int BundleCoverLoadingState;

		public void DownloadBundleCover()
		{
			BundleCoverLoadingState = 1;

			// An item with no image URL gets state 1 but starts no download.
			if (!string.IsNullOrEmpty(Item.ImageURL))
			{
				Item.DownloadId = PersistentSingletonPrefab<DownloadManager>.Instance.Download(DownloadManager.MakeFriendlyURL(Item.ImageURL, true), Item.OnDowloadCompleted);
			}
		}

		private void OnDisable()
		{
			if (Cover != null && Cover.texture != null)
			{
				Cover.texture = null;
			}

			if (Item != null)
			{
				if (Item.Image != null)
				{
					Debug.Log("UNKNOWN CASE !!!");
					// destroy it asap
					DestroyImmediate(Item.Image);

					Resources.UnloadAsset(Item.Image);
				}
			}

			StopAllCoroutines();
		}

		/// <summary>
		/// Restarts the cover download when OnDisable has cleared the texture.
		/// </summary>
		private void OnEnable()
		{
			if (Item != null && Cover != null && Cover.texture == null)
			{
				DownloadBundleCover();
			}
		}

		public void SetTexture(Texture2D texture)
		{
			if (Cover != null)
			{
				Cover.texture = texture;
				BasicObjects.Instance.FrameRateManager.RequestRender();
			}
		}

		/// <summary>
		/// Label priority: owned (Play or Restore), stored subscription date (Play or Download),
		/// free score, fixed desktop label, then the store price on mobile.
		/// </summary>
		public void UpdatePrice()
		{
			if (Item == null)
			{
				return;
			}
			BasicObjects.Instance.FrameRateManager.RequestRender();
			if (IAPManager.IsPurchased(Item.SongId))
			{
				if (CheckIfAllBundleItemsAreStored())
				{
					PriceTxt.text = VOCABULARY.Play.Get();
				}
				else
				{
					PriceTxt.text = VOCABULARY.Restore.Get();
				}
			}
			else if (MTSubIsActive(PlayerPrefs.GetString("MTSubscriptionActive", "")))
			{
				if (CheckIfAllBundleItemsAreStored())
				{
					PriceTxt.text = VOCABULARY.Play.Get();
				}
				else
				{
					PriceTxt.text = VOCABULARY.Download.Get();
				}
			}
			else if (CheckIfBundleHasFreeScore())
			{
				PriceTxt.text = VOCABULARY.TryForFree.Get();
			}
			else if (MyPlatform.MAC || MyPlatform.PC || MyPlatform.EDITOR)
			{
				if (AccessManager.Instance.Subscription.IsSubscriptionActive && !AccessManager.Instance.Subscription.IsFreeTrial)
				{
					PriceTxt.text = "10.49 €";
				}
				else
				{
					PriceTxt.text = "20.99 €";
				}
			}
			else
			{
				string mtPriceCode = GetMTPriceCodeWithSubscriptionStatus(Item.PriceCode);

				// The product id is the prefix plus the adjusted code. For example, code "15" with
				// a paid subscription becomes prefix + "8".
				string price = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString("com.rensavia.melvotra.ism" + mtPriceCode);
				PriceTxt.text = price;
			}
		}

		/// <summary>
		/// A paid, non-trial subscription halves the code and rounds up: "15" gives 15/2f = 7.5,
		/// which becomes "8". Otherwise Android subtracts one, so "15" becomes "14". All other
		/// cases return the code unchanged. A non-numeric code makes int.Parse throw.
		/// </summary>
		public static string GetMTPriceCodeWithSubscriptionStatus(string originalPriceCode)
		{

			if (AccessManager.Instance.Subscription.IsSubscriptionActive && !AccessManager.Instance.Subscription.IsFreeTrial)
			{
				return (Mathf.CeilToInt(int.Parse(originalPriceCode) / 2f)).ToString(CultureInfo.InvariantCulture);
			}
			else if (MyPlatform.ANDROID)
			{
				return (int.Parse(originalPriceCode) - 1).ToString(CultureInfo.InvariantCulture);
			}
			return originalPriceCode;

		}

		/// <summary>
		/// An empty bundle returns false.
		/// </summary>
		public bool CheckIfBundleHasFreeScore()
		{
			foreach (BundleItemData item in Item.BundleItemsData)
			{
				if (item.SongId == FreeScoresManager.FreeMusicTheorySongId)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty bundle returns true, because no item fails the check.
		/// </summary>
		private bool CheckIfAllBundleItemsAreStored()
		{
			foreach (BundleItemData item in Item.BundleItemsData)
			{
				if (!PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(item.SongId))
				{
					return false;
				}
			}
			return true;
		}

		public void DownloadSongDetails()
		{
			StartCoroutine(DownloadSongDetailsCoroutine());
		}

		/// <summary>
		/// The request is awaited before parsing. The finally block clears LoadingDetailsNow even
		/// when parsing throws.
		/// </summary>
		private IEnumerator DownloadSongDetailsCoroutine()
		{
			if (LoadingDetailsNow)
			{
				yield break;
			}
			LoadingDetailsNow = true;

			WWWForm form = new WWWForm();
			form.AddField("action", "iGetQuickSongDetails");
			form.AddField("id", Item.SongId.ToString(CultureInfo.InvariantCulture));
			form.AddField("lang", VOCABULARY.GetCurrentWebLangCode());
			form.AddField("isBundle", Item.IsBundle.ToString(CultureInfo.InvariantCulture));
			SongDetailsRequest = new MelvotraRequest(this, form, "", 10f, "iGetQuickSongDetails", true);
			yield return SongDetailsRequest.coroutine;

			BasicObjects.Instance.FrameRateManager.RequestRender();

			try
			{
				JSONObject result = new JSONObject(DownloadManager.FixCharacterEncoding(SongDetailsRequest.Response));
				List<BundleItemData> bundleItems = new List<BundleItemData>();
				// Each entry becomes a BundleItemData: the first element is parsed as the int song
				// id, the next four are passed as strings, and the sixth argument is empty. The
				// list replaces BundleItemsData only after every entry has parsed.
				foreach (JSONObject item in result.list[3].list)
				{
					bundleItems.Add(new BundleItemData(int.Parse(item.list[0].str), item.list[1].str, item.list[2].str, item.list[3].str, item.list[4].str, ""));
				}
				Item.BundleItemsData = bundleItems;
			}
			finally
			{
				LoadingDetailsNow = false;
			}
		}

		/// <summary>
		/// Each frame, a tile that has an Item but whose cover was never started retries the
		/// download once the network is available.
		/// </summary>
		private void Update()
		{
			if (Item != null)
			{
				if (BundleCoverLoadingState == 0 && PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
				{
					DownloadBundleCover();
				}
			}
		}
	}
