/*
 * Handler signature passing the MenuItem sender plus an integer index.
 */
namespace SFD.MenuControls;

public delegate void MenuItemValueIndexChangedEvent(MenuItem sender, int index);
