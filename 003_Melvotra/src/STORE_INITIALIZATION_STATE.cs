/// <summary>
/// Store setup progress, ordered None, Initializing, then Ready at two.
/// </summary>
public enum STORE_INITIALIZATION_STATE
{
    None,
    Initializing,
    Ready
}
