/*
 * Same names and values as PlayerTeam: Independent is zero, then four teams.
 */
namespace SFDGameScriptInterface
{
    public enum TeamType
    {
        Independent,
        Team1,
        Team2,
        Team3,
        Team4
    }
}
