public static class MixPanelEventRegistry
{
    /// <summary>
    /// Event types the native audio library reports through its Mixpanel callback.
    /// </summary>
    public enum MixPanelPublicEvent
    {
        AudioInitializationCompleted = 0
    }
}
