/*
 * Handler type raised when a menu item is chosen, with the item as sender.
 */
namespace SFD.MenuControls.ControlEvents
{
    public delegate void ChooseEvent(object sender);
}
