namespace SFD.MapEditor
{
    /// <summary>
    /// The mouse cursors of the map editor.
    /// </summary>
    public enum EditorCurors
    {
        /// <summary>
        /// None and any unlisted value show the default cursor.
        /// </summary>
        None,
        Cross,
        Move,
        Rotate,
        DragDrop,
        Loading,
        SizeWE,
        SizeNS,
        SizeNESW,
        SizeNWSE
    }
}
