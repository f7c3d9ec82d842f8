namespace SFD
{
    /// <summary>
    /// Horizontal placement of text: Left, Middle or Right.
    /// </summary>
    public enum TextAlignment
    {
        Left,
        Middle,
        Right
    }
}
