/// <summary>
/// Search lifecycle stages, numbered zero through five in declaration order.
/// </summary>
public enum SearchState
{
    Empty,
    Idle,
    Restoring,
    GettingRequest,
    CreatingItems,
    CreationComplete
}
