/*
 * On start, sets the scroll sensitivity of the ScrollRect on this object to the fixed value 100
 * held in PCScrollSensitivity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewAdjusterBehaviour : MonoBehaviour {

    private         int             MacScrollSensitivity = 25;
    private         readonly int    PCScrollSensitivity = 100;

    // Use this for initialization
    void Start () {
        ScrollRect scroll = GetComponent<ScrollRect>();
        scroll.scrollSensitivity = PCScrollSensitivity;
    }
}
