/*
 * Bar kinds; Health is the only one, with value zero.
 */
namespace SFD
{
    public enum BarType
    {
        Health
    }
}
