namespace Melvotra.ScorePlayer.Drawing.Annotations
{
    /// <summary>
    /// Disabled is 0, the default value, so annotations are not editable until another mode is set.
    /// </summary>
    public enum EditingMode
    {
        Disabled, // the default mode, used when annotations are in BakedMode
        DefaultEdit, // the ScorePage is in PageByPage mode and annotations don't require user interaction, used in Page by Page mode
        DraggingAnnotation, // Inside this mode, the AnnotationSheet's Update function will manage the dragging of an Annotation
        ReadyToPaint, // The moment when the SurfaceDraw's drawing color has just changed, prepares a new layer...
        /// <summary>
        /// Painting only follows ReadyToPaint, after that mode has made the new layer.
        /// </summary>
        Painting, // After the ReadyToPaint mode, after a new layer generation, the player is ready to draw and this if Editable objects are active the player can drag them around...
        DeletingAnnotations
    }
}
