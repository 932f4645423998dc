/*
 * Fits the camera's viewport to the screen's safe area in portrait phone mode, and shows or hides
 * the native status bar to match. ModifySafeArea starts SafeAreaCoroutine. That coroutine applies
 * the viewport now, on the next frame and three frames after that, then settles the status bar.
 * The static StatusBarVisibile flag is shared by all instances, so native calls are made only when
 * the state actually changes.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class SafeAreaAdjusterBehaviour : MonoBehaviour
{
    private Camera Me;
    public static bool StatusBarVisibile;
    public bool AutoAdjustOnStart;

    private void Start()
    {
        if (AutoAdjustOnStart)
        { 
            ModifySafeArea();
        }
    }

    public void ModifySafeArea()
    {
        Me = GetComponent<Camera>();

        StartCoroutine(SafeAreaCoroutine());
    }

    private IEnumerator SafeAreaCoroutine()
    {
        ApplySafeArea();
        yield return null;
        ApplySafeArea();

        yield return null;
        yield return null;
        yield return null;

        ApplySafeArea();

        if (!SETTINGS.PhoneMode)
        {
            NativeWrapper.ShowStatusBar(false);
            yield break;
        }

        if (Screen.height > Screen.width)
        {
            // A safe area shorter than the screen shows the status bar; otherwise, and in
            // landscape, it is hidden.
            if (Screen.safeArea.height < Screen.height)
            {
                if (!StatusBarVisibile)
                {
                    NativeWrapper.ShowStatusBar(true);
                    StatusBarVisibile = true;
                }
            }
            else
            {
                if (StatusBarVisibile)
                {
                    NativeWrapper.ShowStatusBar(false);
                    StatusBarVisibile = false;
                }
            }
        }
        else
        {
            if (StatusBarVisibile)
            {
                NativeWrapper.ShowStatusBar(false);
                StatusBarVisibile = false;
            }
        }
    }

    private void ApplySafeArea()
    {
        if (!SETTINGS.PhoneMode)
        {
            Me.rect = new Rect(0, 0, 1, 1);
            return;
        }

        Rect safeArea = Screen.safeArea;
        if (Screen.height > Screen.width)
        {
            // Example: screen height 2436 with safe area y 102 and height 2202 gives a viewport y
            // of 0.042 and height of 0.904.
            Me.rect = new Rect(0, safeArea.y / Screen.height, 1, safeArea.height / Screen.height);
            if (MyPlatform.IOS)
            {
                // On iOS only half the bottom inset is removed: for the same screen, y becomes
                // 51/2436 and height (2202+51)/2436.
                Me.rect = new Rect(0, safeArea.y / 2 / Screen.height, 1, (safeArea.height + safeArea.y / 2) / Screen.height);
            }

            if (MyPlatform.EDITOR)
            {
                Me.rect = new Rect(0, 0.02f, 1, 0.95f);
            }
        }
        else
        {
            Me.rect = new Rect(0, 0, 1, 1);
        }
    }
}
