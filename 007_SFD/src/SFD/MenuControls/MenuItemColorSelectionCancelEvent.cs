/*
 * Handler signature whose only argument is a MenuItemColor instance.
 */
namespace SFD.MenuControls;

public delegate void MenuItemColorSelectionCancelEvent(MenuItemColor menuItem);
