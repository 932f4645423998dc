/*
 * Handles a deep-link callback: after logging its arguments it builds a string dictionary of link
 * data and, only when the stored UserLoggedIn preference is 1, passes it straight to a
 * ShopBehaviour found in the scene or leaves it in the static DeepLinkDataDictionary; the other
 * cases only log.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melvotra
{
	public class FirebaseInitBehaviour : MonoBehaviour
	{
		public static Dictionary<string, string> DeepLinkDataDictionary;
		public static bool FirebaseInitialized;

		void Awake()
		{
		}

		public void CallbackWithBranchUniversalObject (object universalObject, object linkProperties, string error)
		{
			Debug.Log ("CallbackWithBranchUniversalObject");

			// Any error text ends the callback right after logging, before the two objects are
			// used or any dictionary is handed on.
			if (error != null)
			{
				Debug.LogError ("Branch Error: " + error);
				return;
			}

			Debug.Log ("Universal Object: " + universalObject.ToString ());
			Debug.Log ("Link Properties: " + linkProperties.ToString ());

			Dictionary<string, string> deepLinkDataDictionary =
				new Dictionary<string, string> ();

			if (deepLinkDataDictionary == null) {
				Debug.Log ("BranchInitBehaviour: deepLinkDataDictionary is null.");
				return;
			}

			if (PlayerPrefs.GetInt("UserLoggedIn") == 1) {
				// If we have ShopBehaviour in a scene already,
				// we can handle deeplink immediately, otherwise
				// we will do it in ShopBehaviour
				ShopBehaviour shop = FindObjectOfType<ShopBehaviour>();
				if (shop != null) {
					shop.HandleDeepLinkDictionary (deepLinkDataDictionary);
				} else {
					DeepLinkDataDictionary = deepLinkDataDictionary;
				}
			}
			else
			{
				Debug.Log("BranchInitBehaviour: DeepLink callback when user is not logged in");
			}
		}
	}
}
