/*
 * Holds references to a dark background, safe-area image and free-trial image; its open, close and
 * per-frame handlers have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;

public class SafeAreaDarkBackdroundEnablerBehaviour : MonoBehaviour
{

    public Image MyDarkBackground;
    public Image SafeAreaImage;
    public bool ForceUpdateBackground;
    public bool IsFullScreen;

    public GameObject SafeAreaFreeTrialImage;
    private bool SafeAreaFreeTrialImageStateOnOpen;

    public void OnOpened()
    {

    }

    public void OnClosed()
    {

    }


    Color WhiteTransparent = new Color(1, 1, 1, 0);

    void Update()
    {
    }
}
