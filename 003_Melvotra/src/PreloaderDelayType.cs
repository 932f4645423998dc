/// <summary>
/// Named preloader delay levels; no durations are attached to them here.
/// </summary>
public enum PreloaderDelayType
{
    NoDelay,
    ShortDelay,
    MediumDelay,
    LongDelay
}
