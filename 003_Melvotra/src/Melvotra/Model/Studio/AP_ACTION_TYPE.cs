namespace Melvotra.Model.Studio
{
    /// <summary>
    /// <b>AP</b> stands for <b>Annotation Path</b>, this enum is used when creating a serialized annotation
    /// </summary>
    public enum AP_ACTION_TYPE
    {
        /// <summary>
        /// Create is 0, the default value for an action that is serialized without a type.
        /// </summary>
        Create,
        Delete,
        Move
    }
}
