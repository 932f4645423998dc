/*
 * Runs a looping preloader animation on one RawImage. Each cycle shows the next texture from
 * TexturesToShow, grows it from zero to full scale, holds it, then enlarges it toward double size
 * while fading it out, and starts over. Update dispatches on State every frame. SwitchState is
 * where each state's start time is stamped and its visuals reset, and each Process method measures
 * elapsed time from that stamp. Enabling the component begins a fade-in; disabling it collapses
 * the image to zero scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ImagePreloaderBehaviour : MonoBehaviour
{

    private float FadeInDuration = 0.15f;
    private float WaitingDuration = 0.4f;
    private float FadeOutDuration = 0.15f;

    private float FadeInStartTime;
    private float WaitingStartTime;
    private float FadeOutStartTime;

    public RawImage MyRawImage;
    public RectTransform MyRawImageRect;
    public List<Texture2D> TexturesToShow;
    public int TextureIterator = 0;

    public ImagePreloaderStates State;

    public virtual void OnEnable()
    {
        SwitchState(ImagePreloaderStates.FadeIn);
    }
    public void OnDisable()
    {
        SwitchState(ImagePreloaderStates.Inactice);
    }

    public virtual void Update()
    {
        switch (State)
        {
            case ImagePreloaderStates.Waiting:
                ProcessWaitingAnimation();
                break;
            case ImagePreloaderStates.FadeIn:
                ProcessFadeInAnimation();
                break;
            case ImagePreloaderStates.FadeOut:
                ProcessFadeOutAnimation();
                break;
            case ImagePreloaderStates.Inactice: break;
        }
    }

    private void ProcessFadeInAnimation()
    {
        if (Time.time - FadeInStartTime < FadeInDuration)
        {
            // Scale grows linearly from 0 to 1; 0.075 s into the 0.15 s fade gives a scale of 0.5.
            MyRawImageRect.localScale = Vector2.one * ((Time.time - FadeInStartTime) / FadeInDuration);
        }
        else
        {
            // Snaps to exactly 1, since the last in-progress frame usually lands just short of it.
            MyRawImageRect.localScale = Vector2.one;

            SwitchState(ImagePreloaderStates.Waiting);
        }
    }

    private void ProcessWaitingAnimation()
    {
        if (Time.time - WaitingStartTime >= WaitingDuration)
        {
            SwitchState(ImagePreloaderStates.FadeOut);
        }
    }

    private void ProcessFadeOutAnimation()
    {
        if (Time.time - FadeOutStartTime < FadeOutDuration)
        {
            float progress = (Time.time - FadeOutStartTime) / FadeOutDuration;

            // Progress 0.5 gives scale 1.5 and alpha 0.5, so the image swells while it vanishes.
            MyRawImageRect.localScale = Vector2.one + Vector2.one * progress;
            MyRawImage.color = new Color(MyRawImage.color.r, MyRawImage.color.g, MyRawImage.color.b, 1 - progress);
        }
        else
        {
            SwitchState(ImagePreloaderStates.FadeIn);
        }
    }

    public void SwitchState(ImagePreloaderStates stateToSwitchTo)
    {
        switch (stateToSwitchTo)
        {
            case ImagePreloaderStates.Inactice:
                MyRawImageRect.localScale = Vector2.zero;
                break;
            case ImagePreloaderStates.Waiting:
                WaitingStartTime = Time.time;
                break;
            case ImagePreloaderStates.FadeIn:
                FadeInStartTime = Time.time;
                // Needs at least one texture; the current index is shown first and only then
                // advanced.
                MyRawImage.texture = TexturesToShow[TextureIterator];
                // Restores full alpha, which the previous fade-out drove toward zero.
                MyRawImage.color = new Color(MyRawImage.color.r, MyRawImage.color.g, MyRawImage.color.b, 1);
                MyRawImageRect.localScale = Vector2.zero;
                // Round-robin wrap: with 3 textures, index 2 goes back to 0.
                TextureIterator = TextureIterator >= TexturesToShow.Count - 1 ? 0 : TextureIterator + 1;
                break;
            case ImagePreloaderStates.FadeOut:
                FadeOutStartTime = Time.time;
                break;
        }
        // Set after the per-state setup so the next Update reads a fresh start time.
        State = stateToSwitchTo;
    }
}
