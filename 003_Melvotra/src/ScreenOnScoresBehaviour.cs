/*
 * Fades MyRawImage's alpha linearly toward a goal over a given time; the tint always stays white.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenOnScoresBehaviour : MonoBehaviour
{
    public RawImage MyRawImage;
    
    void Start()
    {

    }

    public void TweenScreenTransparency(float goalTransparency, float time)
    {
        StartCoroutine(TweenScreenTransparencyCoroutine(goalTransparency,time));
    }

    IEnumerator TweenScreenTransparencyCoroutine(float goalTransparency, float time)
    {
        float startTransparency = MyRawImage.color.a;
        float startTime = Time.time;
        
        while (Time.time < startTime + time)
        {
            // For example, fading from 0 to 1 over 0.25s gives alpha 0.4 after 0.1s. With a time
            // of zero the loop never runs, so nothing divides by zero.
            SetScreenTransparency(startTransparency + (goalTransparency - startTransparency) * (Time.time - startTime) / time);
            yield return null;
        }

        // Sets the exact goal alpha after the last frame. Calls that overlap run side by side, and
        // each one ends by setting its own goal.
        SetScreenTransparency(goalTransparency);
    }

    public void SetScreenTransparency(float transparency)
    {
        MyRawImage.color = new Color(1,1,1,transparency);
    }
}
