/*
 * Drives the free-trial popup. OnOpened sizes the layout, sets the checkmark texts, logs an
 * analytics event with the purchase source, and starts a coroutine that asks the server for the
 * user's discount type, waits for the store and fills in the prices and button captions. A second
 * coroutine rebuilds container sizes after waiting frames, and Update repeats this when
 * orientation flips. UserType decides whether the buy button purchases at full price, purchases at
 * the discounted price, or falls back to the Go Premium panel.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FreeTrialPopupBehaviour : MonoBehaviour
{
	public RectTransform MainCanvas;
	public RectTransform Scaler;
	public RectTransform TopContainer;
	public RectTransform BottomContainer;
	public RectTransform Container;
	public RectTransform BottomMainText;
	public RectTransform BottomGoPremiumButton;

	public ScrollRect BigScrolls;

	public GameObject Preloader;

	private bool PortraitMode = true;

	public RectTransform CheckmarksContainer;
	public Text Check1;
	public Text Check2;
	public Text Check3;
	public Text Check4;
	public Text Check5;

	public Text BigText;
	public Text PriceText;
	public List<Text> ButtonCaptions;
	/// <summary>
	/// -1 means unknown; only a successful price request overwrites it.
	/// </summary>
	int UserType = -1;

	int CheckmarksFontSize = 34;
	int CheckmarksFontSizeJP = 28;



	IEnumerator UpdatePriceCoroutine()
	{
		PriceText.text = "";
		UserType = -1;

		Preloader.SetActive(true);

		// On desktop the coroutine ends here, leaving the preloader visible and UserType at -1.
		if (MyPlatform.MAC || MyPlatform.PC)
			yield break;

		yield return null;


		WWWForm Form = new WWWForm();

		Form.AddField("action", "iCheckDiscount");
		Form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
		Form.AddField("platform", MyPlatform.GetCurrentPlatformString());

		MelvotraRequest tr = new MelvotraRequest(this, Form, "", 15f, "iCheckDiscount", true);

		// Waits for both the finished request and a Ready store, since the prices come from the
		// store.
		while (tr.Result == UnityWebRequest.Result.InProgress || IAPManager.Instance.StoreInitState != STORE_INITIALIZATION_STATE.Ready)
			yield return null;

		yield return tr.coroutine;

		if (tr.Result != UnityWebRequest.Result.Success)
			yield break;

		Debug.Log("iCheckDiscount: \n" + tr.Response);

		JSONObject array = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
		// Element 1 of the response is the user type and element 3 holds the button captions. The
		// local BigText shadows the field, hence this.BigText below.
		UserType = Mathf.RoundToInt(array.list[1].n);
		JSONObject BigText = array.list[3];
		tr.Dispose();


		yield return null;


		string currency = IAPManager.Instance.GetCurrency(IAPManager.Instance.YearlyDiscSubName);
		decimal YearlyPrice = IAPManager.Instance.GetLocalisedPriceDecimal(IAPManager.Instance.YearlySubName);
		decimal YearlyDiscountedPrice = IAPManager.Instance.GetLocalisedPriceDecimal(IAPManager.Instance.YearlyDiscSubName);
		// Types 0 and 2 get the full yearly price, and any other type gets the discounted one.
		float OutputPrice = (UserType == 0 || UserType == 2) ? (float)YearlyPrice : (float)YearlyDiscountedPrice;
		// Monthly price rounded to cents: for example, 59.99 / 12 = 4.99916, times 100 is 499.916,
		// which rounds to 500, giving 5.
		float MonthPrice = Mathf.Round(OutputPrice / 12 * 100) / 100;
		string text = VOCABULARY.FTBottom1.Get() + currency + " " + OutputPrice + VOCABULARY.FTBottom2.Get() + currency + " " + MonthPrice + VOCABULARY.FTBottom3.Get();
		PriceText.text = text;
		Check5.text = VOCABULARY.FTCheck51.Get() + currency + " " + OutputPrice + VOCABULARY.FTCheck52.Get();
		// The XY placeholder in the localized template becomes the currency and price.
		this.BigText.text = this.BigText.GetComponent<TranslateBehaviour>().GetLocalizedText().Replace("XY", currency + " " + OutputPrice);

		if(MyPlatform.ANDROID)
			this.BigText.text = this.BigText.text.Replace("iTunes", "Google Play").Replace("Apple ID", "Google Play");

		VocabularyTerm VT = new VocabularyTerm(BigText.list, true);
		foreach (Text t in ButtonCaptions)
			t.text = VT.Get();

		// The preloader is hidden only here, so any earlier exit leaves it on.
		Preloader.SetActive(false);
	}




	public void OnOpened()
	{
		UpdateScalerSize();
		UpdateCheckmarksFontSize();
		ResetTopContainer();
		Check1.text = VOCABULARY.FTCheck1.Get();
		Check2.text = VOCABULARY.FTCheck2.Get();
		Check3.text = VOCABULARY.FTCheck3.Get();
		Check4.text = VOCABULARY.FTCheck4.Get();
		Check5.text = "";

		PurchaseSource source = GoPremiumPanelBehaviour.Source;
		if (source == null)
		{
			source = new PurchaseSource();
		}
		// Falls back to an empty source when none was set.
		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FreeTrialPopupOpened, source.AppendParameters("Source"));

		StartCoroutine(UpdatePriceCoroutine());
	}


	void UpdateCheckmarksFontSize()
	{
		if (!SETTINGS.PhoneMode)
			return;

		int FontSize = CheckmarksFontSize;

		if (VOCABULARY.GetCurrentLangCode() == LANGUAGE_CODE.Ja)
			FontSize = CheckmarksFontSizeJP;

		Check1.fontSize = FontSize;
		Check2.fontSize = FontSize;
		Check3.fontSize = FontSize;
		Check4.fontSize = FontSize;
		Check5.fontSize = FontSize;
	}




	/// <summary>
	/// Grows the scaler vertically so it still spans the canvas after scaling. For example, with
	/// scale 0.8 and height 1000, the offset is (1.25 - 1) * 1000 / 2 = 125, so the height grows by
	/// 250 and 1250 * 0.8 = 1000.
	/// </summary>
	void UpdateScalerSize()
	{
		if (!SETTINGS.PhoneMode || Scaler == null || MainCanvas == null) 
			return;

		float CanvasHeight = MainCanvas.sizeDelta.y;
		float NewOffsetY = ((1 / Scaler.localScale.y) - 1) * CanvasHeight / 2;

		Scaler.offsetMin = new Vector2(Scaler.offsetMin.x, -NewOffsetY);
		Scaler.offsetMax = new Vector2(Scaler.offsetMax.x, NewOffsetY);
	}
		
	private void ResetTopContainer()
	{
		// Stored so Update can notice an orientation change and call this again.
		PortraitMode = Screen.height > Screen.width;

		BigScrolls.verticalNormalizedPosition = 1;

		if (!SETTINGS.PhoneMode)
		{
			// Outside phone mode, landscape enlarges the top container by a fixed factor, and the
			// bottom container starts at its scaled height.
			TopContainer.localScale = Vector3.one * (PortraitMode ? 1f : 1.333334f);
			BottomContainer.anchoredPosition = new Vector2(0, -TopContainer.sizeDelta.y * TopContainer.localScale.y);
		}
		else if (VOCABULARY.GetCurrentLangCode() == LANGUAGE_CODE.De)
		{
			CheckmarksContainer.localPosition = new Vector2(CheckmarksContainer.localPosition.x, -270);
		}


		StartCoroutine(FinishResettingContainerCoroutine());
	}

	IEnumerator FinishResettingContainerCoroutine()
	{
		// Five frames pass before Container's width is read so the layout can settle, and five
		// more pass before the bottom text and button sizes are read.
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		BottomContainer.sizeDelta = new Vector2(Container.rect.width, BottomContainer.sizeDelta.y);

		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		BottomContainer.sizeDelta = new Vector2(BottomContainer.sizeDelta.x,
			BottomMainText.sizeDelta.y - BottomMainText.offsetMax.y - BottomGoPremiumButton.anchoredPosition.y * 1.7f);

		// Places Container's bottom edge below the scaled top and the new bottom height so the
		// content can scroll through both.
		Container.offsetMin = new Vector2(0, -TopContainer.sizeDelta.y * TopContainer.localScale.y - BottomContainer.sizeDelta.y);
	}

	public void OnBuySubscriptionClick()
	{
		// Paid users are taken to their account page instead of buying.
		if (AccessManager.Instance.Subscription.IsPaidSubscription)
		{
			BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());

			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);

			FindObjectOfType<MyCabinetMenuBehaviour>().OnMyAccountButtonClick();
		}
		else if (MyPlatform.MAC || MyPlatform.PC)
		{
			BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());

			string urlAddress = "https://melvotra.example/" + VOCABULARY.GetCurrentWebLangCode() + "/desktop/login/?token=" + PlayerPrefs.GetString("AuthToken", "") + "&platform=" + MyPlatform.GetCurrentPlatformString().ToLower() + "&redirectUrl=premium/details/free-trial";
			BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(urlAddress);
		}
		else if (UserType == -1 || !NetworkManagerBehaviour.Instance.IsInternetAvailable)
		{
			BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());

			BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);

			BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick(GoPremiumPanelBehaviour.Source);
		}
		else
		{
			// BuySubscription's second argument follows UserType: false for 0 and 2, matching the
			// full-price choice above, and true otherwise.
			if (UserType == 0 || UserType == 2)
				IAPManager.Instance.BuySubscription(false, false, AccessManager.Instance.Subscription.IsFreeTrialAvailable(), GoPremiumPanelBehaviour.Source);
			else
				IAPManager.Instance.BuySubscription(false, true, AccessManager.Instance.Subscription.IsFreeTrialAvailable(), GoPremiumPanelBehaviour.Source);
		}
	}

	public void OnCloseClick()
	{
		BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());
	}

	public void OnClosed()
	{
		// Stops the price and layout coroutines once the popup closes.
		StopAllCoroutines();
	}

	private void Update()
	{
		// Requests a render every frame while the preloader is shown.
		if (Preloader.activeSelf)
			BasicObjects.Instance.FrameRateManager.RequestRender();

		// Closes the popup if the connection drops while it is still loading.
		if (!NetworkManagerBehaviour.Instance.IsInternetAvailable && Preloader.activeSelf)
		{
			BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());
			return;
		}

		if (PortraitMode != (Screen.height > Screen.width))
			ResetTopContainer();
	}
}
