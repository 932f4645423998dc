/*
 * Sends an analytics event when About Us is pressed, carrying the seconds since start rounded to a
 * whole number and formatted with invariant culture.
 */
using Melvotra.Framework;
using System.Globalization;
using UnityEngine;

public class HelpPanelBehaviour : MonoBehaviour
{
    public void OnAboutUsPressed()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.OurValues, new System.Collections.Generic.Dictionary<string, string> { { "Time Since Start", Mathf.RoundToInt(Time.time).ToString(CultureInfo.InvariantCulture) } });
    }
}
