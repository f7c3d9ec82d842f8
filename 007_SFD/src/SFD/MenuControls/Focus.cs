namespace SFD.MenuControls
{
    /// <summary>
    /// The input focus of an element or menu item
    /// </summary>
    public enum Focus
    {
        None,
        Selected,
        HardFocus
    }
}
