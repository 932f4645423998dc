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
	/// The welcome panel that holds these buttons (opened as a panel) is closed before the sign-in
	/// panel opens.
	/// </summary>
	private void NavigateNextPage(bool isRegistration) {
		BasicObjects.Instance.ScreenManager.ClosePanel(GetComponentInParent<PanelBase>());
		BasicObjects.Instance.ScreenManager.OpenPopup(isRegistration ? this.RegistrationPanel : this.LoginPanel);
	}

	public void OnOpened() {
		PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.WelcomeScreen2023, null);
	}
}
