/*
 * Which side runs a game world: local game, server or client.
 */
namespace SFD
{
    public enum GameOwnerEnum
    {
        Local,
        Server,
        Client
    }
}
