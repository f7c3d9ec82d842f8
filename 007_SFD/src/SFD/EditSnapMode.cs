namespace SFD
{
    /// <summary>
    /// Which corner of an object snaps to the editor grid.
    /// </summary>
    public enum EditSnapMode
    {
        /// <summary>
        /// TopLeft is the only mode, so objects snap by that corner.
        /// </summary>
        TopLeft
    }
}
