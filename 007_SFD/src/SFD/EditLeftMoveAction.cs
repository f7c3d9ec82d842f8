namespace SFD
{
    /// <summary>
    /// What a left mouse drag does in the map editor.
    /// </summary>
    public enum EditLeftMoveAction
    {
        /// <summary>
        /// None is used when a left drag has no editing action.
        /// </summary>
        None,
        Select,
        Move,
        Resize
    }
}
