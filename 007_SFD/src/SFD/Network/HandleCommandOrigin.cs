/*
 * Tells where a command came from: startup, the server or a user.
 */
namespace SFD
{
    public enum HandleCommandOrigin
    {
        Startup,
        Server,
        User
    }
}
