/*
 * Trigger variant holding the tile identifier it spawns, stored as a string.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectSpawnObjectTrigger : IObjectTrigger
    {
        public abstract string GetSpawnTileID();

        public abstract void SetSpawnTileID(string tileID);
    }
}
