using Melvotra.Framework;
using UnityEngine;

public class RegistrationInfoBehaviour : MonoBehaviour {
	public Animator LoginPanel;
	public Animator RegistrationPanel;

	public void LoginClickHandler() {
		this.NavigateNextPage(false);
	}

	public void RegisterClickHandler() {
		this.NavigateNextPage(true);
	}

	/// <summary>
	/// The current popup is closed before the next one opens, because only one popup is tracked at
	/// a time.
	/// </summary>
	private void NavigateNextPage(bool isRegistration) {
		BasicObjects.Instance.ScreenManager.CloseCurrentPopup();
		BasicObjects.Instance.ScreenManager.OpenPopup(isRegistration ? this.RegistrationPanel : this.LoginPanel);
	}

	public void OnOpened() {
		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.WelcomeScreen2023, null);
	}
}
