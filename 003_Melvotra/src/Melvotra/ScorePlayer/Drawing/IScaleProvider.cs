namespace Melvotra.ScorePlayer.Drawing
{
    /// <summary>
    /// Implementations supply the scale that the erasing tool uses for its line rendering.
    /// </summary>
    public interface IScaleProvider
    {
        /// <summary>
        /// This scale is only used inside of RopeTool to temporary change the scale on which the LineRenderer is rendered. This scaling is not reflected in the ScorePaging stored scaling, it's used inside of RopeTool to make the erasing feature more precise.
        /// </summary>
        float Scale { get; }
    }
}
