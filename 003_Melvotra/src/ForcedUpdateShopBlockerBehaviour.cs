/*
 * Handles a click by sending the user to this app's store page through the shared
 * background-coroutine redirector, using the itms-apps scheme on iOS and a market link on Android;
 * other platforms do nothing.
 */
using UnityEngine;

public class ForcedUpdateShopBlockerBehaviour : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}

    public void OnClick() {
        if (MyPlatform.IOS) {
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(
                "itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID", 
                false);
        } else if (MyPlatform.ANDROID) {                                                                    
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(   
                "market://details?id=YOUR_ANDROID_PACKAGE_ID",
                false);
        }

    }
	// Update is called once per frame
	void Update () {
	
	}
}
