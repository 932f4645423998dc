/*
 * Fades the stream overlay in and out as a scrolling cursor moves across the lines of the scores.
 * This happens only while the player is playing, showing the stream is enabled and the camera is
 * recording. Each time the cursor jumps left onto a new line, the overlay fades in, and the code
 * decides whether this line reaches the overlay.
 */
using Melvotra.Framework;
using UnityEngine;

public class ScrollModeCursorWebCamTrackerBehaviour : MonoBehaviour
{
    /// <summary>
    /// This large starting value makes the first tracked frame count as a new line. It is reset
    /// whenever tracking stops.
    /// </summary>
    float PrevX = 10000;
    bool NeedToHideScreenOnThisLine;

    public RectTransform Me;
    public RecordingSettingsBehaviour RecordingSettings;

    void Start()
    {
        
    }

    void Update()
    {
        if(SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying 
        && RecordingSettingsBehaviour.ShowVideoWhileRecording
        && BasicObjects.Instance.WebCamManager.IsRecording)
        {
            if(Me.anchoredPosition.x < PrevX)
            {
                Vector3[] MyCorners = new Vector3[4];
                Me.GetWorldCorners(MyCorners);
                Vector3[] ScreenCorners = new Vector3[4];
                RecordingSettings.WebCamStreamScreenOnScoresRect.GetWorldCorners(ScreenCorners);
                // Corner 0 is the cursor's bottom-left and corner 1 the overlay's top-left, both
                // in world space. The line counts as overlapping when the cursor's bottom sits
                // below the overlay's top plus 50.
                NeedToHideScreenOnThisLine = MyCorners[0].y < ScreenCorners[1].y + 50;

                RecordingSettings.WebCamStreamScreenOnScoresRect.GetComponent<ScreenOnScoresBehaviour>().TweenScreenTransparency(1, SETTINGS.PhoneMode ? 0.5f : 0.25f);
            }

            PrevX = Me.anchoredPosition.x;
                    
            // On an overlapping line, the overlay fades out once the cursor passes half of
            // CAMERA_SCREEN_WIDTH, and only once per line.
            if(NeedToHideScreenOnThisLine && Me.localPosition.x > SETTINGS.CAMERA_SCREEN_WIDTH/2)
            {
                NeedToHideScreenOnThisLine = false;
                RecordingSettings.WebCamStreamScreenOnScoresRect.GetComponent<ScreenOnScoresBehaviour>().TweenScreenTransparency(0, 0.25f);                
            }
        }
        else
        {
            PrevX = 10000;
        }
    }
}
