/*
 * Holds how a weapon handles bullets it meets: durability lost each time (5 by default), the
 * deflect type (None by default) and the cone width in radians.
 */
namespace SFD.Weapons
{
    public class DeflectionProperties
    {
        public float DurabilityLoss { get; set; }
        public DeflectBulletType DeflectType { get; set; }
        public float DeflectCone { get; set; }

        public DeflectionProperties(float deflectCone)
        {
            DurabilityLoss = 5f;
            DeflectCone = deflectCone;
            DeflectType = DeflectBulletType.None;
        }
    }
}
