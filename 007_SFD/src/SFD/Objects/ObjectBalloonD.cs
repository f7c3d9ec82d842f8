/*
 * Defines a balloon object that keeps a fixed rotation and is destroyed by any projectile hit
 * after taking that projectile's damage.
 */
using SFD.Effects;
using SFD.Projectiles;

namespace SFD.Objects
{
    public class ObjectBalloonD : ObjectData
    {
        public ObjectBalloonD(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            this.TakeProjectileDamage(projectile);
            this.Destroy();
            e.CustomHandled = true;
        }

        public override void Initialize()
        {
            this.Body.SetFixedRotation(true);
            // Resets the angle to 0 at the current position so the fixed rotation holds it
            // upright.
            this.Body.SetTransform(this.Body.GetPosition(), 0f);
        }
    }
}
