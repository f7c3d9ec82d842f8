/*
 * Team choices; Independent is 0 and None comes last with value 5.
 */
namespace SFD
{
    public enum Team
    {
        Independent,
        Team1,
        Team2,
        Team3,
        Team4,
        None
    }
}
