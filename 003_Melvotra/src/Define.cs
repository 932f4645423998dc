public static class Define
{
    /// <summary>
    /// Hand setting of the visual fretboards, as stored in their hand mode preference (0 is the
    /// default, not mirrored).
    /// </summary>
    public enum EPlayableHand
    {
        RIGHT = 0,
        LEFT = 1
    }
}
