/*
 * Server's answer to a join request: allow, spectate, or refuse with a reason.
 */
namespace SFD
{
    public enum ServerResponse
    {
        AllowConnect,
        SpectatorMode,
        RefuseConnect,
        RefuseConnectVersionDiffer,
        RefuseConnectKicked,
        RefuseConnectFullLobby
    }
}
