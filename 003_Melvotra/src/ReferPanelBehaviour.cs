/*
 * Fetches the user's referral link when the panel opens and lets the user share or copy it.
 * OnOpened shows the preloader and starts the request coroutine. On success the coroutine puts the
 * returned URL into the input field and ReferralUrl and hides the preloader. On failure it shows a
 * no-connection alert and leaves the preloader running. Share uses the native share sheet on
 * mobile and copying on desktop, and copying shows a toast that fades out.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReferPanelBehaviour : PanelBase {
	public InputField LinkIF;
	public PreloaderWithDelayBehaviour Preloader;
	public Text ButtonText;
	public GameObject Toast;
	public Image ToastBackground;
	public RawImage ToastIcon;
	public TMP_Text ToastText;
	
	/// <summary>
	/// Stays empty until the request succeeds, so sharing or copying before then passes an empty
	/// string.
	/// </summary>
	private string ReferralUrl = "";

	public override void OnOpened() {
		base.OnOpened();
		this.Toast.SetActive(false);
		this.Preloader.StartWithDelay(PreloaderDelayType.NoDelay);
		// On desktop the action button copies the link instead of sharing it, so its label is
		// switched.
		if(MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR) {
			this.ButtonText.text = VOCABULARY.CopyLink.Get();
		}

		this.StartCoroutine(this.GetReferralLinkCoroutine());
	}

	private IEnumerator GetReferralLinkCoroutine() {
		WWWForm form = new WWWForm();
		form.AddField("action", "iGetReferralLink");
		// The email comes from stored preferences and is empty when none was saved.
		form.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
		MelvotraRequest request = new MelvotraRequest(this, form, "", 25f, "iGetReferralLink", true);
		yield return request.coroutine;

		if(ProductDownloaderBehaviour.WWWRHasError(request, true, false)) {
			NativeWrapper.ShowAlert(VOCABULARY.NoInternetConnection.Get(), VOCABULARY.InternetConnectionRequired.Get());  
			yield break;
		}

		JSONObject jsonResponse = new JSONObject(DownloadManager.FixCharacterEncoding(request.Response), -2, false, false);
		// The URL is taken from the second entry of the parsed JSON object, by position rather
		// than by key.
		string url = jsonResponse.list[1].str;
		Debug.Log(request.Response);
		this.LinkIF.text = url;
		this.ReferralUrl = url;
		this.Preloader.FadeOutAndDisable();
	}

	public void OnRedirectToWebsiteClick() {
		BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("https://scores.example/my-account/referral", false);
	}

	public void OnShareClick() {
		if(MyPlatform.IOS || MyPlatform.ANDROID) {
			NativeWrapper.ShareUrl(this.ReferralUrl);
			return;
		}
		if(MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR) {
			this.OnCopyLinkClick();
		}
	}

	public void OnCopyLinkClick() {
		GUIUtility.systemCopyBuffer = this.ReferralUrl;
		StartCoroutine(this.ShowToastCoroutine());
	}

	private IEnumerator ShowToastCoroutine() {
		this.Toast.SetActive(true);
		this.SetToastTransparency(1);
		yield return new WaitForSeconds(1.5f);
		// After 1.5 s fully visible, alpha steps down from 1 by 1/60 per frame to 1 - 59/60, and
		// then the toast is hidden.
		for(int i = 0; i < 60; i++) {
			this.SetToastTransparency(1 - i/60f);
			yield return null;
		}

		this.Toast.SetActive(false);
	}

	private void SetToastTransparency(float alpha) {
		// Only alpha changes; each element keeps its existing RGB.
		this.ToastBackground.color = new Color(this.ToastBackground.color.r, this.ToastBackground.color.g, this.ToastBackground.color.b, alpha);
		this.ToastIcon.color = new Color(this.ToastIcon.color.r, this.ToastIcon.color.g, this.ToastIcon.color.b, alpha);
		this.ToastText.color = new Color(this.ToastText.color.r, this.ToastText.color.g, this.ToastText.color.b, alpha);
		// Each alpha step also sends a render request to the frame-rate manager.
		BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
	}

	public void ClosePopUp() {
		BasicObjects.Instance.ScreenManager.ClosePanel(this);
	}
}
