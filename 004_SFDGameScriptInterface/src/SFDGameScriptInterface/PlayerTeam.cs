/*
 * Independent is the zero default, followed by four numbered teams.
 */
namespace SFDGameScriptInterface
{
    public enum PlayerTeam
    {
        Independent,
        Team1,
        Team2,
        Team3,
        Team4
    }
}
