/// <summary>
/// Bowed string types; the default value is Violin, the member at zero.
/// </summary>
public enum ViolinType
{
    Violin, 
    Viola,
    Cello
}
