/*
 * Two physics body kinds that IObject reports and sets: static or dynamic.
 */
namespace SFDGameScriptInterface
{
    public enum BodyType
    {
        Static,
        Dynamic
    }
}
