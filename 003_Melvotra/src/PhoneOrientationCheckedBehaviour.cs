/*
 * In phone mode, waits three frames, then turns the screen to portrait if it is wider than tall.
 * If ForcePortrait is off, it turns the screen to LandscapeLeft when it is taller than wide. The
 * same check runs again two frames later.
 */
using UnityEngine;
using System.Collections;

public class PhoneOrientationCheckedBehaviour : MonoBehaviour
{
    public bool ForcePortrait = true;

    void Start()
    {
        if (SETTINGS.PhoneMode)
        {
            StartCoroutine(CheckOrientationCoroutine());
        }
    }

    private IEnumerator CheckOrientationCoroutine()
    {
        yield return null;
        yield return null;
        yield return null;

        ApplyOrientation();

        yield return null;
        yield return null;

        ApplyOrientation();
    }

    private void ApplyOrientation()
    {
        if (ForcePortrait)
        {
            if (Screen.width > Screen.height)
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
        }
        else if (Screen.height > Screen.width)
        {
            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }
    }
}
