namespace SFD
{
    /// <summary>
    /// Where selected objects move in the draw order of their layer.
    /// </summary>
    public enum EditShiftOrder
    {
        /// <summary>
        /// Bottom and Top go to the ends; Down and Up step once.
        /// </summary>
        Bottom,
        Down,
        Up,
        Top
    }
}
