namespace SFD.MenuControls
{
    /// <summary>
    /// The horizontal alignment of a label's text
    /// </summary>
    public enum Align
    {
        Left,
        Center,
        Right
    }
}
