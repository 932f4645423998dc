/*
 * Variant preloader that stays hidden for InitialDelay seconds after being enabled before starting
 * the fade-in cycle. It also caps the image alpha at AlphaLimit after every base update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ImagePreloaderBehaviourWithAphaLimitBehaviour : ImagePreloaderBehaviour
{

    [RangeAttribute(0f, 5f)]
    public float InitialDelay = 0.4f;
    [HideInInspector]
    public float AlphaLimit = 1;

    public override void Update()
    {
        base.Update();

        // Runs after base.Update, so the cap overrides the full alpha the base sets at each
        // fade-in.
        if (MyRawImage.color.a > AlphaLimit)
        {
            MyRawImage.color = new Color(MyRawImage.color.r, MyRawImage.color.g, MyRawImage.color.b, AlphaLimit);
        }
    }

    public override void OnEnable()
    {
        // Replaces the base OnEnable, keeping the image at zero scale until the delay coroutine
        // starts the cycle.
        SwitchState(ImagePreloaderStates.Inactice);
        StartCoroutine(InitialDelayCoroutine());
    }

    private IEnumerator InitialDelayCoroutine()
    {
        yield return new WaitForSeconds(InitialDelay);
        SwitchState(ImagePreloaderStates.FadeIn);
    }
}
