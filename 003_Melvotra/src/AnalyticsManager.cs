/*
 * Unity component with an event-logging entry point; both method bodies are empty.
 */
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
    void Start()
    {
    }

    public void LogAnalyticsEvent(string eventName)
    {
    }
}
