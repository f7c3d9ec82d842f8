/*
 * Four choices, valued 0 to 3, for which objects an area trigger responds to: none, players,
 * objects or all.
 */
namespace SFDGameScriptInterface
{
    public enum AreaTriggerEnabledObjects
    {
        None,
        Players,
        Objects,
        All
    }
}
