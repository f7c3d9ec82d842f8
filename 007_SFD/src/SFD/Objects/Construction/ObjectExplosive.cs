/*
 * A destructible object that blows up after a short delay once a projectile hits it or an
 * explosion empties its health. On a non-client, either hit arms a countdown of 80 to 100 ms and
 * sets the Exploding property. UpdateObject counts this down and calls Destroy, and
 * OnDestroyObject picks an explosion or a fireplosion by map object ID. A DrawAsWhite property
 * switches Draw to plain white decals.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SFD.Projectiles;

namespace SFD.Objects
{
    public class ObjectExplosive : ObjectDestructible
    {
        /// <summary>
        /// Passes an empty replacement ID and no debris IDs.
        /// </summary>
        public ObjectExplosive(ObjectDataStartParams startParams)
            : base(startParams, "")
        {
        }

        public ObjectExplosive(ObjectDataStartParams startParams, string replacementID, params string[] debrisIDs)
            : base(startParams, replacementID, debrisIDs)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Update calls are needed to run the detonation countdown.
            this.EnableUpdateObject();
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.BarrelExplosive_Exploding, ObjectPropertyID.NONE);
        }

        public override void OnDestroyObject()
        {
            // A gas can gives a fireplosion of 16 and, off the client, 18 fire nodes carried by a
            // fraction of the body's velocity. Lamps give a fireplosion of 4 with 2 nodes, a wreck
            // explodes at 70, and any other ID explodes at 100.
            if (this.MapObjectID == "GASCAN00")
            {
                this.GameWorld.TriggerFireplosion(this.GetWorldPosition(), 16f);
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    this.GameWorld.FireGrid.AddFireNodes(this.Body.GetPosition(), 2.6f, 0.4f, 18, SFD.Fire.FireNodeTypeEnum.Default, this.Body.GetAverageLinearVelocity() * 0.04f);
                }
            }
            else if (this.MapObjectID == "GASLAMP00" || this.MapObjectID == "PAPERLANTERN00")
            {
                this.GameWorld.TriggerFireplosion(this.GetWorldPosition(), 4f);
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    this.GameWorld.FireGrid.AddFireNodes(this.Body.GetPosition(), 0.5f, 0, 2, SFD.Fire.FireNodeTypeEnum.Default, this.Body.GetAverageLinearVelocity() * 0.04f);
                }
            }
            else if (this.MapObjectID == "BARRELWRECK")
            {
                this.GameWorld.TriggerExplosion(this.GetWorldPosition(), 70);
            }
            else
            {
                this.GameWorld.TriggerExplosion(this.GetWorldPosition(), 100f);
            }

            base.OnDestroyObject();
        }

        /// <summary>
        /// Countdown in ms: 0 means not armed and above 0 counts down to detonation. After
        /// detonation it holds -999, so later hits cannot arm it again, because arming needs
        /// exactly 0.
        /// </summary>
        private float time;

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // Energy canister projectiles are ignored entirely, as is every projectile while
            // projectile damage is off.
            if (this.DoTakeProjectileDamage && projectile.Properties.ProjectileID != ProjectileID.Canister_Energy)
            {
                ObjectDataMethods.DefaultProjectileHit(this, projectile, e);

                if (this.GameOwner != GameOwnerEnum.Client && this.time == 0)
                {
                    this.time = Constants.RANDOM.NextFloat(80, 100);
                    this.Properties.Get(ObjectPropertyID.BarrelExplosive_Exploding).Value = true;
                }
            }
        }

        public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            ObjectDataMethods.DefaultExplosionHit(this, explosionData, e);

            // The countdown is armed only by a hit that leaves health at or below 0, and only
            // while explosion damage is on.
            if (this.GameOwner != GameOwnerEnum.Client && this.DoTakeExplosionDamage && this.Health.Fullness <= 0 && this.time == 0)
            {
                this.time = Constants.RANDOM.NextFloat(80, 100);
                this.Properties.Get(ObjectPropertyID.BarrelExplosive_Exploding).Value = true;
            }
        }

        private bool m_drawAsWhite = false;
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.DrawAsWhite)
                this.m_drawAsWhite = (bool)propertyChanged.Value;
        }

        public override void UpdateObject(float ms)
        {
            // The base update runs on every call, whether or not a countdown is active.
            base.UpdateObject(ms);
            if (this.time > 0)
            {
                // With 90 ms armed and 16 ms frames, the sixth frame takes time to -6, destroys
                // the object and stops further updates.
                this.time -= ms;
                if (this.time <= 0)
                {
                    this.Destroy();
                    this.time = -999;
                    this.DisableUpdateObject();
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (this.m_drawAsWhite == false)
            {
                base.Draw(spriteBatch, ms);
                return;
            }

            // The angle and the position are pushed forward by the leftover simulation time times
            // the angular and linear velocities, so the white decals follow the body between
            // physics steps.
            float angle = -this.Body.GetAngle() - this.GameWorld.DrawingBox2DSimulationTimestepOver * Body.GetAngularVelocity();
            for (int i = 0; i < this.m_objectDecals.Count; i++)
            {
                var decalInfo = this.m_objectDecals[i];
                Vector2 position = decalInfo.HaveOffset ? this.Body.GetWorldPoint(decalInfo.LocalOffset) : this.Body.Position;

                position += this.GameWorld.DrawingBox2DSimulationTimestepOver * this.Body.GetLinearVelocity();
                Camera.ConvertBox2DToScreen(ref position, out position);

                spriteBatch.Draw(decalInfo.Texture, position, null, Color.White, angle, decalInfo.TextureOrigin, Camera.Zoom, SpriteEffects.None, 0);
            }
        }
    }
}
