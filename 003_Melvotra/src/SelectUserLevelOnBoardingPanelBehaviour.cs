/*
 * Onboarding panel for choosing a playing level. The choice is stored in the registration
 * component as it changes. On Next, the panel requires connectivity, then sends the level and
 * instrument choices as an encrypted form request while the main preloader is shown. On success it
 * saves them in the settings manager, updates the analytics profile, reads the style list from the
 * response, and hands over to the style selection panel. On failure it shows an alert and tracks a
 * sign-up or login failure.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;

public class SelectUserLevelOnBoardingPanelBehaviour : PanelBase
{
	/// <summary>
	/// Its verbose flag controls logging of the raw and encrypted request data.
	/// </summary>
	private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);
	public CompleteRegistrationBehaviour CompleteRegistration;
	public SelectStylesPanelBehaviour SelectStylesPanel;

	public SelectUserLevelControllerBehaviour SelectLevelController;

	public override void OnOpened()
	{
		base.OnOpened();

        SelectLevelController.ResetState();

		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.OnBoardingLevelSelectionShown);
	}

	public void OnUselLevelChanged(int userLevelId)
	{
		CompleteRegistration.SelectedUserLevel = userLevelId;
	}

	public void OnNextClicked()
	{
        // These values were filled in by OnUselLevelChanged and by earlier registration steps.
        int userLevelId = CompleteRegistration.SelectedUserLevel;
		int instrumentId = CompleteRegistration.SelectedInstrumentId;
		int subInstrumentId = CompleteRegistration.SelectedSubInstrumentId;

		// Offline users get an alert, and no request or preloader is started.
		if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
		{
			NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.NoInternetConnection.Get());
			return;
		}

        StartCoroutine(SetLevelInstrument(userLevelId, instrumentId, subInstrumentId));
    }

    private IEnumerator SetLevelInstrument(int userLevelId, int instrumentId, int subInstrumentId = 0)
	{
		string email = BasicObjects.Instance.SettingsManager.GetUserEmail();
		// Space-separated in the order email, instrument, level, sub-instrument; instrument 3,
		// level 2 and sub 0 give the email followed by "3 2 0".
		string rawData = string.Format("{0} {1} {2} {3}", email, instrumentId, userLevelId, subInstrumentId);
		string crypted = SETTINGS.EncryptRJ128(rawData);

		MelvotraWWWForm tform = new MelvotraWWWForm();
		tform.AddField("action", "iSetUserLevelInstrument");
		tform.AddField("data", crypted);
		tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

		if (debug.IsVerbose)
		{
			Debug.Log("action = iSetUserLevelInstrument\ndata = " + crypted + "\nrawData = " + rawData);
		}

		MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 15f, "iSetUserLevelInstrument", true);
		// The preloader covers the wait and is closed once the request coroutine finishes,
		// whatever the outcome.
		BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
		yield return tr.coroutine;
		BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

		string result;
		// A null list means the request or its response failed; result still receives the raw
		// response text.
		JSONObject list = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out result, debug.IsVerbose);
		
		if (list == null)
		{
			BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

			// Test-token builds show the raw data, the serialized request, the response and any
			// error; others show the generic no-internet alert.
			if (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test)
			{
				string message = string.Format("data: \"{0}\"\n\nrequest:\n{1}\n\nresponse: {2}", rawData, tform.Serialize(), result);
				if (!string.IsNullOrWhiteSpace(tr.Error))
				{
					message += "\n\nerror: " + tr.Error;
				}
				NativeWrapper.ShowAlert("Server error", message);
			}
            else
            {
				NativeWrapper.ShowAlert(VOCABULARY.InternetConnectionRequired.Get(), VOCABULARY.NoInternetConnection.Get());
			}

			// The event depends on whether the flow is a registration or a login, and the reason
			// is fixed.
			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(AuthenticationPanelBehaviour.IsRegistration ? MixPanelEvents.SignUpFail : MixPanelEvents.LoginFail, new Dictionary<string, string>() { { "Email", email }, { "Platform", AuthenticationPanelBehaviour.CurrentSocialPlatform.ToString() }, { "Reason", "Configuration Failed" } });
			Debug.Log("CompleteRegistrationBehaviour/SetLevelInstrument Error: " + tr.Error);
			tr.Dispose();
		}
		else
		{
			// Disposed here because the parsed list no longer depends on the request.
			tr.Dispose();
			if (debug.IsVerbose)
			{
				Debug.Log("iSetUserLevelInstrument:\n" + result);
			}

			// A level id of -1 skips starting the registration email coroutine.
			if (userLevelId != -1)
			{
				ExternalAnalyticsManagerBehaviour.StartWebHookRegistarionEmailCoroutine();
			}

			// Instrument and level are written to the settings manager only after the server
			// accepted them.
			BasicObjects.Instance.SettingsManager.SetUserInstrumentWithoutRequest(instrumentId, subInstrumentId, UILocation.AccountSetup);
			BasicObjects.Instance.SettingsManager.SetUserLevelWithoutRequest(userLevelId);

			PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>() { { "$instrument", instrumentId.ToString() }, { "$level", userLevelId.ToString() } });
			// The fifth element of the response is an object whose keys are style ids and whose
			// values are style names.
			JSONObject lessons = list.list[4];
			OrderedDictionary<int, string> styles = new OrderedDictionary<int, string>();

			foreach (string key in lessons.keys)
			{
				int id;
				// Keys that are not integers are skipped.
				if (int.TryParse(key, out id))
				{
					styles.Add(id, lessons[key].str);
				}
			}

			BasicObjects.Instance.ScreenManager.ClosePanel(this);
			BasicObjects.Instance.ScreenManager.OpenPanel(SelectStylesPanel);
			// Fills the styles panel after it has been opened.
			SelectStylesPanel.FillData(styles);
		}
	}
}
