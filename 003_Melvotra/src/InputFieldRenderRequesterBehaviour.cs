/*
 * While the InputField on this object has focus, requests full-rate rendering every frame; Awake
 * logs an error and pauses the editor if no InputField is present.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputFieldRenderRequesterBehaviour : MonoBehaviour {

   	private         InputField    MyIF = null;

	// Use this for initialization
	void Awake () {

       MyIF = GetComponent<InputField>();
       if (MyIF == null)
       {
           Debug.LogError("NO INPUT FIELD VIEW ON " + gameObject.name);
           Debug.Break();
       }

    }
	
	// Update is called once per frame
	void Update () {

        if (MyIF.isFocused)
        {
            BasicObjects.Instance.FrameRateManager.RequestRender();
        }
	}
}
