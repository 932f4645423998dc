/*
 * Sends a click to the hosting web page's DoTrialRegistration function, passing along the given
 * flag.
 */
using UnityEngine;

public class TrialRegistrationButton : MonoBehaviour {
	void Start () {
		
	}
	
	void Update () {
		
	}
	
	public void OnMouseDown(bool button)
	{
		Application.ExternalCall("DoTrialRegistration", button);
	}
}
