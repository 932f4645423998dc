/*
 * Shows a bottom promotional banner whose content arrives through SetContent. SetContent stores
 * the banner data, turns the object on, fills the text and button, picks the pink or orange look,
 * shows the close button if allowed and then redoes the layout. A banner enabled without data
 * hides itself, and every enable asks the banner manager to update the page. A click builds a
 * purchase source from Location and colour, then routes by redirect type to subscription settings,
 * a web page, a desktop login link, or a premium screen, logging an analytics event on most paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class FreeTrialBannerBehaviour : MonoBehaviour
{
	[FormerlySerializedAs("Source")]
	public UILocation Location;
	public float Spacing;

	[Header("UI")] public RawImage Background;
	public TextMeshProUGUI MainText;
	public TextWrapperBehaviour ButtonWithText;
	public RawImage ButtonArrow;
	public GameObject CloseButton;

	[Header("Colors")] public Color PinkColor;
	public Texture OrangeTexture;
	public Color OrangeColor;

	[Header("References")] 
	private BannerManagerBehaviour.RedirectType redirectType;
	/// <summary>
	/// Holds the data's URL only when redirectType is Url, otherwise an empty string.
	/// </summary>
	private string redirectUrl;
	/// <summary>
	/// Null until SetContent runs; OnClick and OnClosePresed read it directly, so they must only
	/// run after SetContent.
	/// </summary>
	private BottomBannerData bannerData;
	
	public bool IsSet => bannerData != null;

	public void OnEnable()
	{
		// A banner enabled before SetContent stays hidden until SetContent turns it back on.
		if (bannerData == null)
		{
			gameObject.SetActive(false);
		}
		
		BasicObjects.Instance.BannerManager.UpdatePage(true);
	}

	[Obsolete("FreeTrialBannerBehaviour is no more in charge of it's content and visibility")]
	public bool UpdateBanner()
	{
		return gameObject.activeSelf; 
	}
	
	private void SetText(string message, string button = "")
	{
		// A null, empty or whitespace label hides the button, though the label is still passed on.
		bool setButton = !string.IsNullOrWhiteSpace(button);
		MainText.text = message;
		if (ButtonWithText != null)
		{
			ButtonWithText.gameObject.SetActive(setButton);
			ButtonWithText.SetText(button);
		}
	}

	/// <summary>
	/// Sets the text's right inset so it stops before the button. For example, a button offsetMin.x
	/// of -200 and a Spacing of 20 give 220, so the text's offsetMax.x becomes -220. With the
	/// button hidden, the right inset copies the left one.
	/// </summary>
	[ContextMenu("UpdateLayout")]
	public void UpdateLayout()
	{
		if (ButtonWithText == null)
			return;

		float rightOffsetMin;
		if (ButtonWithText.gameObject.activeSelf == true)
		{
			// The button width is refreshed first so its left offset is current before it is read.
			ButtonWithText.UpdateWidth(); // update the text width
			rightOffsetMin = -TransformUtils.GetRectTransform(ButtonWithText).offsetMin.x + Spacing;
		}
		else
		{
			rightOffsetMin = MainText.rectTransform.offsetMin.x;
		}

		MainText.rectTransform.offsetMax = new Vector2(-rightOffsetMin, MainText.rectTransform.offsetMax.y);
	}

	/// <summary>
	/// Pink is a flat tint with no texture, while orange shows the orange texture under a white
	/// tint. The button text and arrow take the matching accent colour.
	/// </summary>
	private void SetColorMode(bool isPink)
	{
		if (isPink)
		{
			Background.color = PinkColor;
			Background.texture = null;
		}
		else
		{
			Background.color = Color.white;
			Background.texture = OrangeTexture;
		}

		Color buttonColor = isPink ? PinkColor : OrangeColor;

		if (ButtonWithText != null)
			ButtonWithText.ButtonText.color = buttonColor;

		if (ButtonArrow != null)
			ButtonArrow.color = buttonColor;
	}
	
	/// <summary>
	/// This is the only place bannerData and the redirect fields are set. The layout runs last
	/// because it depends on the button visibility that SetText chooses.
	/// </summary>
	public void SetContent(BottomBannerData data)
	{
		bannerData = data;

		gameObject.SetActive(true);
		SetText(data.Message, data.ButtonText);
		SetColorMode(data.IsPink);
		if (CloseButton != null)
		{
			CloseButton.SetActive(data.CanClose);
		}
		redirectType = data.RedirectType;
		redirectUrl = redirectType == BannerManagerBehaviour.RedirectType.Url ? data.RedirectUrl : "";
		UpdateLayout();
	}

	private bool FillText()
	{
		return gameObject.activeSelf;
	}

	public IEnumerator OpenFreeTrialPopupWhenReadyCoroutine()
	{
		// Polls once per frame until the store state reaches at least Ready.
		while (IAPManager.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
		{
			Debug.Log("Store not ready.");
			yield return null;
		}
		Debug.Log("Store is ready now.");
		OpenGoPremium();
	}

	#region Custom

	public void OnClick()
	{
		PurchaseSource is_source = PurchaseSource.FromBanner(Location, bannerData.IsPink ? PurchaseSource.BannerType.Pink : PurchaseSource.BannerType.Orange);

		// Subscription settings take priority over every other route.
		if (redirectType == BannerManagerBehaviour.RedirectType.SubscriptionSettings)
		{
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FreeTrialBannerClick,
				is_source.AppendParameters(new Dictionary<string, string>
				{
					{"Redirect", "Subsciption Settings"},
				}, "Source"));
			NativeWrapper.OpenManageSubscriptions();
			return;
		}

		// redirectUrl is non-empty only for the Url type, so every Url banner takes this branch,
		// even one with a blank address.
		if (redirectType == BannerManagerBehaviour.RedirectType.Url || !string.IsNullOrWhiteSpace(redirectUrl))
		{
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(redirectUrl);
			return;
		}
		
		// Desktop opens the web free-trial page through a login link that carries the stored auth
		// token and platform name.
		if(MyPlatform.PC || MyPlatform.MAC)
		{
			string urlAddress = "https://melvotra.example/" + VOCABULARY.GetCurrentWebLangCode() + "/desktop/login/?token=" + PlayerPrefs.GetString("AuthToken", "") + "&platform=" + MyPlatform.GetCurrentPlatformString().ToLower() + "&redirectUrl=premium/details/free-trial";
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(urlAddress);
			return;
		}
		
		// Set before any panel opens, so the premium screens can read where the purchase started.
		GoPremiumPanelBehaviour.Source = is_source;

		// Offline, the free-trial check is skipped and the user goes straight to Go Premium.
		// Wishlist uses this class's own popup path, and other locations go through the scores
		// screen.
		if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
		{
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FreeTrialBannerClick,
				is_source.AppendParameters(new Dictionary<string, string>
				{
					{"Redirect", "GoPremium"},
				}, "Source"));
			if (Location == UILocation.Wishlist)
			{
				OpenOwnGoPremiumPopup();
			}
			else
			{
				BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick();
			}

			return;
		}
		// If the store is not ready, the click does nothing and logs no event.
		if (IAPManager.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
		{
			return;
		}

		if (AccessManager.Instance.Subscription.IsFreeTrialAvailable())
		{
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FreeTrialBannerClick,
				is_source.AppendParameters(new Dictionary<string, string>
				{
					{"Redirect", "FreeTrialPopUp"},
				}, "Source"));
			OpenGoPremium();
		}
		else
		{
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FreeTrialBannerClick,
				is_source.AppendParameters(new Dictionary<string, string>
				{
					{"Redirect", "GoPremium"},
				}, "Source"));
			if (Location == UILocation.Wishlist)
			{
				OpenOwnGoPremiumPopup();
			}
			else
			{
				BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick(is_source);
			}
		}
	}

	/// <summary>
	/// Offline shows an alert, desktop opens the web shop, and mobile users without a paid
	/// subscription get the premium screen. Paid users get nothing.
	/// </summary>
	public void OpenOwnGoPremiumPopup()
	{
		if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
		{
			NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.InternetConnectionRequired.Get());
		}
		else if (MyPlatform.PC || MyPlatform.MAC)
		{
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop("", 0);
		}
		else if (!AccessManager.Instance.Subscription.IsPaidSubscription)
		{
			OpenGoPremium();
		}
	}

	public void OpenSubscriptionSettings()
	{
		if (!NetworkManagerBehaviour.Instance.IsInternetAvailable)
		{
			NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.InternetConnectionRequired.Get());
		}
		else if (MyPlatform.PC || MyPlatform.MAC)
		{
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop("", 0);
		}
		else if (!AccessManager.Instance.Subscription.IsPaidSubscription)
		{
			OpenGoPremium();
		}
	}

	private void OpenGoPremium()
	{
		if (MyPlatform.PC || MyPlatform.MAC)
		{
			string urlAddress = "https://melvotra.example/" + VOCABULARY.GetCurrentWebLangCode() + "/desktop/login/?token=" +
			                    PlayerPrefs.GetString("AuthToken", "") + "&platform=" +
			                    MyPlatform.GetCurrentPlatformString().ToLower() + "&redirectUrl=premium";
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(urlAddress);
		}
		else
		{
			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.GoPremium, false, false);
		}
	}

	/// <summary>
	/// Called when the close btn is pressed
	/// </summary>
	public void OnClosePresed()
	{
		// Flags the stored data object as closed before the manager recomputes its banners.
		bannerData.IsClosed = true;
		
		BasicObjects.Instance.BannerManager.UpdateCurrentBanners();
	}
	#endregion

	public class BottomBannerData : BannerManagerBehaviour.BannerData
	{
		public BottomBannerData(LANGUAGE_CODE langCode, bool isPink, string message, string buttonText, BannerManagerBehaviour.RedirectType redirectType, string redirectUrl, HashSet<UILocation> screens, bool canClose)
		{
			LangCode = langCode;
			IsPink = isPink;
			Message = message;
			ButtonText = buttonText;
			RedirectType = redirectType;
			RedirectUrl = redirectUrl;
			Screens = screens;
			CanClose = canClose;
		}
		
		public bool IsPink { get; private set; }

		/// <summary>
		/// Compares every content field except Screens, so banners aimed at different screens still
		/// match. Throws if other is null.
		/// </summary>
		public bool CheckIfSame(BottomBannerData other)
		{
			return LangCode == other.LangCode && 
			       Message == other.Message && 
			       ButtonText == other.ButtonText && 
			       RedirectType == other.RedirectType && 
			       RedirectUrl == other.RedirectUrl && 
			       IsPink == other.IsPink &&
			       CanClose == other.CanClose;
		}
	}
}
