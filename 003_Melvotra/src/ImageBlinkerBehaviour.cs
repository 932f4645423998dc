/*
 * Flashes the Image on this GameObject twice with DOTween. A coroutine fades it to a fixed tint
 * and back to white, and waits after each fade so that each one finishes before the next starts.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ImageBlinkerBehaviour : MonoBehaviour
{
    public void BlickActiveZone()
    {
        StartCoroutine(BlickActiveZoneCoroutine());
    }

    private IEnumerator BlickActiveZoneCoroutine()
    {
        var blinkArea = GetComponent<Image>();
        float k = 1.1f;
        var target = new Color(0.6039216f * k, 0.6470588f * k, 0.6901961f * k);
        blinkArea.DOColor(target, 0.05f);
        yield return new WaitForSeconds(0.1f);
        blinkArea.DOColor(Color.white, 0.05f);
        yield return new WaitForSeconds(0.051f);
        blinkArea.DOColor(target, 0.05f);
        yield return new WaitForSeconds(0.1f);
        blinkArea.DOColor(Color.white, 0.05f);
    }
}
