/// <summary>
/// Two shop sections; Collections is zero and so the default.
/// </summary>
public enum SHOP_SECTION
{
    Collections,
    All,
}
