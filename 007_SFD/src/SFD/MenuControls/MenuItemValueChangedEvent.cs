/*
 * Handler signature passing the MenuItem sender and no other data.
 */
namespace SFD.MenuControls;

public delegate void MenuItemValueChangedEvent(MenuItem sender);
