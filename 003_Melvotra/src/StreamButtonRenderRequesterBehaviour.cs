/*
 * While the Animator's "Loading" bool is true, requests full-rate rendering every frame so the
 * loading animation is drawn each frame. Awake logs an error and pauses the editor if there is no
 * Animator.
 */
using UnityEngine;

public class StreamButtonRenderRequesterBehaviour : MonoBehaviour {

   	private         Animator    MyAnimator = null;

	// Use this for initialization
	void Awake () {

       MyAnimator = GetComponent<Animator>();
       if (MyAnimator == null)
       {
           Debug.LogError("NO ANIMATOR VIEW ON " + gameObject.name);
           Debug.Break();
       }
   
    }
	
	// Update is called once per frame
	void Update () {

        if (MyAnimator.GetBool("Loading"))
        {
            BasicObjects.Instance.FrameRateManager.RequestRender();
        }

    }
}
