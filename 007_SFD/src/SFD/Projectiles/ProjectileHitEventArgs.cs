/*
 * Details of a projectile hit: the fixture and object struck, plus a CustomHandled flag that is
 * set at construction and can be changed by handlers.
 */
namespace SFD.Projectiles
{
    using Box2D.XNA;

    public class ProjectileHitEventArgs
    {
        public Fixture HitFixture { get; private set; }

        public ObjectData HitObject { get; private set; }

        public bool CustomHandled { get; set; }

        public ProjectileHitEventArgs(Fixture hitFixture, ObjectData hitObject, bool customHandled)
        {
            this.HitFixture = hitFixture;
            this.HitObject = hitObject;
            this.CustomHandled = customHandled;
        }
    }
}
