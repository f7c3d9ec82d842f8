/*
 * Callback signature giving a color menu item and its highlighted color index.
 */
namespace SFD.MenuControls;

public delegate void MenuItemColorHighlightedEvent(MenuItemColor menuItem, int colorIndex);
