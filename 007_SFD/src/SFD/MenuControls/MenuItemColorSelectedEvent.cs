/*
 * Callback signature giving a color menu item and its chosen color index.
 */
namespace SFD.MenuControls;

public delegate void MenuItemColorSelectedEvent(MenuItemColor menuItem, int colorIndex);
