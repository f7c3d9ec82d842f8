/*
 * Four resize kinds: None is the zero default, then H, V and D.
 */
namespace SFDGameScriptInterface
{
    public enum SizeableType
    {
        None,
        H,
        V,
        D
    }
}
