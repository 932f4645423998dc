/*
 * Drives the two-option video on/off switch: Init places the highlighter instantly from the saved
 * choice, while the tap handlers change the mode through RecordingSettingsBehaviour and then
 * animate the highlighter over 0.25s.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RecordingSettingsModeSelectorBehaviour : MonoBehaviour
{
    public RecordingSettingsBehaviour RecordingSettings;

    public Text VideoOn;
    public Text VideoOff;

    public RectTransform SelectionHighlighter;

    /// <summary>
    /// Blocks further taps while the highlighter is moving.
    /// </summary>
    bool AnimationInProgress = false;
    
    public void Init(bool withVideo)
    {
        SetSelection(withVideo, true);
    }

    public void TurnOffVideo()
    {
        // Taps on the option that is already selected are ignored.
        if(AnimationInProgress || !RecordingSettingsBehaviour.VideoRecordingOn) return;

        RecordingSettings.TurnOffVideo();
        SetSelection(false, false);
    }

    public void TurnOnVideo()
    {
        if(AnimationInProgress || RecordingSettingsBehaviour.VideoRecordingOn) return;

        // If the camera is not ready, the highlighter stays put and the camera-access popup opens
        // instead.
        if(RecordingSettings.TurnOnVideo())
            SetSelection(true, false);
        else
            RecordingSettings.RedirectToCameraAccessPopUp();
    }

    /// <summary>
    /// The selected label turns white and the other is dimmed to 0.6 gray. The highlighter moves to
    /// fixed positions and sizes, either instantly or tweened.
    /// </summary>
    void SetSelection(bool withVideo, bool instantly)
    {
        if(withVideo)
        {
            VideoOn.color = new Color(1, 1, 1, 1);
            VideoOff.color = new Color(0.6f, 0.6f, 0.6f, 1);

            if(instantly)
            {
                SelectionHighlighter.anchoredPosition = new Vector2(-514.7f, 0);
                SelectionHighlighter.sizeDelta = new Vector2(1242.2f, 320);
            }
            else
            {
                SelectionHighlighter.DOAnchorPos(new Vector2(-514.7f, 0),0.25f);
                SelectionHighlighter.DOSizeDelta(new Vector2(1242.2f, 320), 0.25f);
                StartCoroutine(AnimtationCoroutine(0.25f));
            }
        }
        else
        {
            VideoOff.color = new Color(1, 1, 1, 1);
            VideoOn.color = new Color(0.6f, 0.6f, 0.6f, 1);

            if(instantly)
            {
                SelectionHighlighter.anchoredPosition = new Vector2(599, 0);
                SelectionHighlighter.sizeDelta = new Vector2(1065, 320);
            }
            else
            {
                SelectionHighlighter.DOAnchorPos(new Vector2(599, 0),0.25f);
                SelectionHighlighter.DOSizeDelta(new Vector2(1065, 320), 0.25f);
                StartCoroutine(AnimtationCoroutine(0.25f));
            }
        }
    }

    /// <summary>
    /// Holds the flag for the same 0.25s the tweens take.
    /// </summary>
    IEnumerator AnimtationCoroutine(float time)
    {
        AnimationInProgress = true;
        yield return new WaitForSeconds(time);
        AnimationInProgress = false;
    }
}
