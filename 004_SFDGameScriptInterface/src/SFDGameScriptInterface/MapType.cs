/*
 * Two map kinds that a game reports or is set to: Map or Editor.
 */
namespace SFDGameScriptInterface
{
    public enum MapType
    {
        Map,
        Editor
    }
}
