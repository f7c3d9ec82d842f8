/*
 * Makes a balloon object float upward and pop. Before each physics step it pushes the body up by
 * an impulse scaled by its cached mass while its upward speed stays below 6. A projectile hit
 * destroys it, and on destruction any non-client owner spawns BALLOON00_D at its centre.
 */
using System;
using SFD.Effects;
using SFD.Weapons;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
    public class ObjectBalloon : ObjectData
    {
        private float m_mass;

        public ObjectBalloon(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void Initialize()
        {
            EnableUpdateObject();
            // Mass is read only once here, so later mass changes do not alter the lift.
            m_mass = Body.GetMass();
            Body.SetAngularDamping(1.5f);
        }

        public override void ProjectileHit(Projectiles.Projectile projectile, Projectiles.ProjectileHitEventArgs e)
        {
            Destroy();
            e.CustomHandled = true;
        }

        public override void UpdateObjectBeforeBox2DStep(float timestep)
        {
            if (Body.GetLinearVelocity().Y < 6f)
            {
                // An impulse of mass·45·timestep changes velocity by 45·timestep, e.g. 0.72 at a
                // timestep of 0.016. It is applied 2 world units along the body's local Y axis, so
                // it also adds torque when the balloon is tilted.
                Body.ApplyLinearImpulse(new Vector2(0f, m_mass * 45f * timestep), Body.GetWorldPoint(new Vector2(0f, Converter.WorldToBox2D(2f))));
            }
        }

        public override void OnDestroyObject()
        {
            if(GameOwner != GameOwnerEnum.Client)
            {
                // The angle is random within ±π/6 (±30°), the balloon's velocity carries over, and
                // angular velocity starts at 0.
                SpawnObjectInformation spawnBalloonMeleeWeapon = new SpawnObjectInformation(
                    this.GameWorld.CreateObjectData("BALLOON00_D"), 
                    GetWorldCenterPosition(), 
                    Constants.RANDOM.NextFloat(-((float)Math.PI / 6f), (float)Math.PI / 6f), 
                    1,
                    Body.GetLinearVelocity(), 
                    0f);
                spawnBalloonMeleeWeapon.Colors = ColorsCopy;
                GameWorld.CreateTile(spawnBalloonMeleeWeapon);
            }
        }
    }
}
