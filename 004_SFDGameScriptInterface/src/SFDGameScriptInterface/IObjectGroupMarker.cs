/*
 * Trigger variant with a Spawn call and a read-only SpawnOnLoad flag.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectGroupMarker : IObjectTrigger
    {
        public abstract void Spawn();

        public abstract bool SpawnOnLoad
        {
            get;
        }
    }
}
