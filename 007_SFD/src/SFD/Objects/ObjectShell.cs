/*
 * Spawns a short-lived ejected shell casing. Initialize takes its body out of world syncing, stops
 * projectiles from hitting or being absorbed by any of its fixtures, keeps the body awake as a
 * bullet for continuous collision, and turns on per-frame updates. UpdateObject counts down a 1500
 * ms lifetime and then removes the object. Each impact plays a bounce sound on non-server owners.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Code;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.States;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectShell : ObjectData
    {
        /// <summary>
        /// Remaining lifetime in milliseconds, reduced by the frame time in UpdateObject.
        /// </summary>
        float time = 1500f;
        
        public ObjectShell(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void Initialize()
        {
            // Taken out of the world's body sync set, so its physics is not synced.
            this.GameWorld.RemoveBodyToSync(this.BodyData);

            this.DoImpactHit = true;
            Fixture fixture = this.Body.GetFixtureList();
            while (fixture != null)
            {
                fixture.ProjectileHit = false;
                fixture.AbsorbProjectile = false;
                fixture = fixture.GetNext();
            }
            // Sleeping is disabled and the body is marked as a bullet, so it keeps simulating and
            // uses continuous collision while it moves fast.
            this.Body.AllowSleeping(false);
            this.Body.SetBullet(true);
            this.DoFireHit = false;

            // Low thresholds let even light contacts count as impacts, so ImpactHit fires and
            // plays the bounce sound.
            this.ImpactTresholdValue = 0.1f;
            this.ImpactDamageTresholdValue = 0.01f;

            this.EnableUpdateObject();
        }

        public override void UpdateObject(float ms)
        {
            time -= ms;
            if (time <= 0f)
            {
                // Updates are disabled after Remove, so Remove is not called again on later frames
                // while the timer stays negative.
                this.Remove();
                this.DisableUpdateObject();
            }
        }

        public override void OnRemoveObject()
        {
            base.OnRemoveObject();
        }

        public override void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            base.ImpactHit(otherObject, e);

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("ShellBounce", this.GetWorldPosition(), this.GameWorld);
            }
        }
    }
}
