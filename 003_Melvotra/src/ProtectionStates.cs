/// <summary>
/// Instead of having <c>protectionGraphicLoaded</c> and <c>protectionStarted</c> for each score, we try to keep everything in one enum.
/// </summary>
public enum ProtectionStates
{
    /// <summary>
    /// When protection is not active (only scores from the shop are protectable)
    /// </summary>
    Disabled =- 1, 

    /// <summary>
    /// Unknown is 0, the default value of the enum, so unset fields start here rather than in
    /// Disabled.
    /// </summary>
    Unknown, 
    
    PendingProtection,

    PendingCleanup,
    
    Protected 
}
