/*
 * Two spawn target kinds: ladder or bridge.
 */
namespace SFDGameScriptInterface
{
    public enum SpawnTargetSpawnType
    {
        Ladder,
        Bridge
    }
}
