/*
 * Keeps the app rendering at full rate only while something needs it, and drops to a low render
 * frame interval otherwise. Other components call RequestRender to push RenderUntilTime forward.
 * Update also pushes it forward itself for key presses, mouse movement over the window, and while
 * the studio player is playing. Each frame Update compares Time.time with RenderUntilTime and
 * either renders every frame or starts StopRenderingCoroutine to lower the rate. The RawImage on
 * the same object is an on-screen marker of full-rate rendering and is visible only with the Test
 * token type.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Utils;

public class FrameRateManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// With targetFrameRate 60, this interval of 60 renders about one frame per second on
    /// non-Android platforms, and the Android value of 15 renders about four.
    /// </summary>
    private         int iOSLowRFI     = 60;
    private         int AndroidLowRFI = 15;
    public          float RenderUntilTime;
    private         RawImage MyIndicator;
    private         bool RenderAllTheTime;

    private void Start()
    {
        Application.targetFrameRate = 60;

        OnDemandRendering.renderFrameInterval = 1;

        // Renders at full rate for the first two seconds after start.
        RenderUntilTime = Time.time + 2;

        MyIndicator = GetComponent<RawImage>();
        MyIndicator.enabled = true;

        if (MixPanelManagerBehaviour.MixpanelTokenType != MIXPANEL_TOKEN.Test)
        {
          // Fully transparent, so the marker never shows outside the Test token type.
          MyIndicator.color = new Color(0, 0, 0, 0);
        }
        else
        {
          MyIndicator.GetComponent<RectTransform>().sizeDelta = Vector2.one * 15;
        }
    }
    // -----------------------------------------------------------------------------------------------------------------
    private void OnDestroy()
    {
        Application.targetFrameRate = 60;
        OnDemandRendering.renderFrameInterval = 1;
    }
    // -----------------------------------------------------------------------------------------------------------------
    public void RequestRender(float timeInSeconds = 0.55f)
    {
        float newTime = Time.time + timeInSeconds;

        // Max keeps a longer pending window: at Time.time 10 with RenderUntilTime 12, a default
        // request gives 10.55 and 12 stays.
        RenderUntilTime = Mathf.Max(RenderUntilTime, newTime);
    }
    // -----------------------------------------------------------------------------------------------------------------
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            RequestRender();
        }
        else
        {
            // On losing focus the rate is lowered at once, unless the studio player is playing.
            if (StudioPlayerBehaviour.Instance == null || !StudioPlayerBehaviour.Instance.IsPlaying)
            {
                if (!RenderAllTheTime)
                {
                    OnDemandRendering.renderFrameInterval = MyPlatform.ANDROID ? AndroidLowRFI : iOSLowRFI;
                }

                if (MyIndicator != null) MyIndicator.enabled = false;
            }
        }
    }
    // -----------------------------------------------------------------------------------------------------------------
    private System.Collections.IEnumerator StopRenderingCoroutine()
    {
        if (MyIndicator != null) MyIndicator.enabled = false;

        // The interval is lowered only one frame after the marker is hidden.
        yield return null;

        if (!RenderAllTheTime)
        {
            OnDemandRendering.renderFrameInterval = MyPlatform.ANDROID ? AndroidLowRFI : iOSLowRFI;
        }
    }
    // -----------------------------------------------------------------------------------------------------------------
    private void Update()
    {
        if (Input.anyKey)
        {
            RequestRender();
        }

        if(MouseUtils.HasPlatformMouse && MouseUtils.IsMouseOverGameWindow && MouseUtils.IsMouseMoving())
          RequestRender();

        if (StudioPlayerBehaviour.Instance != null && StudioPlayerBehaviour.Instance.IsPlaying)
        {
            RequestRender();
        }

        if (Time.time < RenderUntilTime)
        {
            OnDemandRendering.renderFrameInterval = 1;
            MyIndicator.enabled = true;
        }
        else
        {
            StartCoroutine(StopRenderingCoroutine());
        }
    }
    // -----------------------------------------------------------------------------------------------------------------
}
