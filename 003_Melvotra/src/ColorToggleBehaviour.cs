/*
 * Holds the Image reference that a colour toggle uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorToggleBehaviour : MonoBehaviour {

    public Image Image;
}
