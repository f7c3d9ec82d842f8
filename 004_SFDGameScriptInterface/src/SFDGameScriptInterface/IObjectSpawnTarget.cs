/*
 * Object naming one target object, with an integer time and a SpawnTargetSpawnType setting, each
 * with its own getter and setter.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectSpawnTarget : IObject
    {
        public abstract IObject GetTargetObject();

        public abstract void SetTargetObject(IObject targetObject);

        public abstract int GetTime();

        public abstract void SetTime(int ms);

        public abstract SpawnTargetSpawnType GetSpawnType();

        public abstract void SetSpawnType(SpawnTargetSpawnType spawnType);
    }
}
