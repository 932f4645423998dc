/*
 * Writes a log line when Unity enables or disables the component, when its RectTransform size
 * changes, and when OnToggleDisabled is called; Start does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class TestBehaviour : MonoBehaviour
{
    public RectTransform ScoresContainer;
    public Vector3 localPositionOnStartDrag;
    public Vector3 mousePositionOnStartDrag;


	void Start() {

    }

	public void OnToggleDisabled()
	{
		Debug.Log("Banner toggle disabled");
	}

	public void OnEnable()
	{
		Debug.Log("Enabled");
	}

	public void OnDisable()
	{
		Debug.Log("Disabled");
	}

	public void OnRectTransformDimensionsChange()
	{
		Debug.Log("RectTransformDimensionsChanged");
	}
}
