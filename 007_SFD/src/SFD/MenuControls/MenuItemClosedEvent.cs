/*
 * Callback signature that receives the menu item that was closed.
 */
namespace SFD.MenuControls;

public delegate void MenuItemClosedEvent(MenuItem menuItem);
