/*
 * Team icon kinds, matching Team up to Team4, plus a Server icon.
 */
namespace SFD
{
    public enum TeamIcon
    {
        Independent,
        Team1,
        Team2,
        Team3,
        Team4,
        Server
    }
}
