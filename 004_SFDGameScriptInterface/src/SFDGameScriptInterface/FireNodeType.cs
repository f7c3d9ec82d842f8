/*
 * Fire node kinds; Normal is an alias of Default, so both are zero and Flamethrower is one.
 */
namespace SFDGameScriptInterface
{
    public enum FireNodeType
    {
        Default,
        Normal = Default,
        Flamethrower
    }
}
