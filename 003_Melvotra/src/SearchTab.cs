/// <summary>
/// Search tab choices, with None at zero as the default.
/// </summary>
public enum SearchTab
{
    None,
    All,
    CollectionsOnly
}
