/*
 * Stage a client is at: menu, lobby, loading or in game.
 */
namespace SFD
{
    public enum ServerClientState
    {
        None,
        Menu,
        Lobby,
        Loading,
        Game
    }
}
