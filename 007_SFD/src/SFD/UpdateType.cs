/*
 * Three update scopes, from only required through Full to All.
 */
namespace SFD
{
    public enum UpdateType
    {
        OnlyRequired,
        Full,
        All
    }
}
