/*
 * Three bot kinds, with None as the zero default.
 */
namespace SFDGameScriptInterface
{
    public enum BotType
    {
        None,
        Robot,
        Fake
    }
}
