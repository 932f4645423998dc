public enum RESTORE_PURCHASE_STATE
{
    /// <summary>
    /// None is the default value, used before a restore starts.
    /// </summary>
    None,
    WaitingForFirstPurchase,
    WaitingForOtherPurchases,
    /// <summary>
    /// Ends the wait; if the first purchase has not arrived yet, the restore counts as failed.
    /// </summary>
    Failed // Stop waiting, and if first not received yet, store restore failed
}
