/*
 * Callback signature for a lobby slot reporting its new integer value.
 */
namespace SFD.MenuControls;

public delegate void LobbySlotValueChanged(LobbySlot sender, int value);
