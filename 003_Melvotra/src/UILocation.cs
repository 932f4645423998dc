/// <summary>
/// Sixteen UI locations numbered from zero, with None as the default value.
/// </summary>
public enum UILocation
{
    None,
    Profile,
    MyScores,
    Search,
    Wishlist,
    AccountSetup,
    Discover,
    StudioPrintings,
    SharedAnnotation,
    SharedRecording,
    DeepLink,
    WebShop,
    MusicTheory,
    AppStart,
    Studio,
    Shopping
}
