/// <summary>
/// Button actions; the default value is Settings, since None sits last at four.
/// </summary>
public enum ProfileSubscriptionButtonAction
{ 
    Settings, 
    MelvotraWebsite, 
    AppleWebsite, 
    GooglePlayWebsite, 
    None
}
