/*
 * Records one synced method call on an object: which method, a timestamp and its arguments. The
 * Methods values are the distinct powers of two 1, 2, 4 and 8, so they can also be combined as bit
 * flags.
 */
namespace SFD
{
    public class ObjectDataSyncedMethod
    {
        public Methods Method;
        public float Timestamp;
        public object[] Args;

        public ObjectDataSyncedMethod(Methods method, float timestamp, params object[] args)
        {
            this.Method = method;
            this.Timestamp = timestamp;
            this.Args = args;
        }

        public enum Methods
        {
            AnimationSetFrame = 1,
            SetMass = 2,
            SetWeaponItemProperties = 4,
            SetStickyFeet = 8
        }
    }
}
