/*
 * Each change of the ScrollRect's scroll position requests a quarter second of full-rate
 * rendering. The listener is attached in Awake, and RemoveListener and AddListener let other code
 * detach and reattach it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewRenderRequesterBehaviour : MonoBehaviour {

    private         ScrollRect    MyScroll = null;
	// Use this for initialization
	void Awake () {

       MyScroll = GetComponent<ScrollRect>();
       if (MyScroll == null)
       {
           Debug.LogError("NO SCROLL VIEW ON " + gameObject.name);
           Debug.Break();
       }

        AddListener();

    }

    public void RemoveListener()
    {
        MyScroll.onValueChanged.RemoveListener(ScrollValueChangedListener);
    }

    public void AddListener()
    {
        MyScroll.onValueChanged.AddListener(ScrollValueChangedListener);
    }

    public void ScrollValueChangedListener(Vector2 pos)
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.25f);
    }

}
