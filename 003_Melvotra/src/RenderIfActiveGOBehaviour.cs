using UnityEngine;

/// <summary>
/// Requests rendering every frame while this object is active, which keeps the app at full rate.
/// </summary>
public class RenderIfActiveGOBehaviour : MonoBehaviour {

    // Update is called once per frame
    void Update () {

        BasicObjects.Instance.FrameRateManager.RequestRender();
        
	}
}
