/*
 * An explosive barrel that detonates 80 to 100 ms after a projectile hit, or after an explosion
 * empties its health. Destruction triggers an explosion and a fireplosion. A non-client also
 * spawns a wreck object, carried on with the barrel's velocity plus a random kick, and adds fire
 * nodes; a non-server plays the explosion sound. A DrawAsWhite property switches Draw to plain
 * white decals.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SFD.Projectiles;

namespace SFD.Objects
{
    public class ObjectBarrelExplosive : ObjectDestructible
    {
        public ObjectBarrelExplosive(ObjectDataStartParams startParams)
            : base(startParams, "", "MetalDebris00A")
        {
        }

        public override void Initialize()
        {
            // Update calls run the detonation countdown.
            this.EnableUpdateObject();
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.BarrelExplosive_Exploding, ObjectPropertyID.NONE);
        }

        public override void OnDestroyObject()
        {
            this.GameWorld.TriggerExplosion(this.GetWorldPosition(), 100f);
            this.GameWorld.TriggerFireplosion(this.GetWorldPosition(), 8f);

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // The wreck keeps the barrel's velocity plus a random kick of -3.5 to 3.5 in x and
                // 3.5 to 4.2 in y, with a spin between -4 and 4.
                Vector2 v = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-3.5f, 3.5f), 3.5f + Constants.RANDOM.NextFloat(0.0f, 0.7f));
                float angularVelocity = Constants.RANDOM.NextFloat(-4, 4);

                SpawnObjectInformation spawnInfo = new SpawnObjectInformation(this.GameWorld.CreateObjectData("BARRELWRECK"), this.GetWorldPosition(), this.GetAngle(), 1, v, angularVelocity);
                // The wreck is given this barrel's ObjectID to preserve joints from, and the
                // barrel's current spawn type.
                spawnInfo.PreserveJointsFromObjectID = this.ObjectID;
                spawnInfo.SpawnType = this.GetCurrentSpawnType();
                this.GameWorld.CreateTile(spawnInfo);

                this.GameWorld.FireGrid.AddFireNodes(this.Body.GetPosition(), 2.2f, 0.4f, 18, SFD.Fire.FireNodeTypeEnum.Default, this.Body.GetAverageLinearVelocity() * 0.04f);
            }

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("BarrelExplode", this.GameWorld);
            }

            base.OnDestroyObject();
        }

        /// <summary>
        /// 0 means not armed and above 0 is a countdown in ms. Once detonated it holds -999, so no
        /// later hit arms it again.
        /// </summary>
        private float time;

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // Energy canister projectiles are ignored. Any other hit applies default damage and
            // arms the countdown if it is not yet set.
            if (projectile.Properties.ProjectileID != ProjectileID.Canister_Energy)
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

            // Arms only when the explosion has left health at or below 0.
            if (this.GameOwner != GameOwnerEnum.Client && this.Health.Fullness <= 0 && this.time == 0)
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
            // No base update runs here. For example, 85 ms armed drops to 5 after five 16 ms
            // frames and detonates on the sixth.
            if (this.time > 0)
            {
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

            // Each decal's position and angle are pushed forward by the leftover simulation time
            // times the body's velocities, then drawn in white without flip effects.
            for (int i = 0; i < this.m_objectDecals.Count; i++)
            {
                var decalInfo = this.m_objectDecals[i];
                Vector2 position = decalInfo.HaveOffset ? this.Body.GetWorldPoint(decalInfo.LocalOffset) : this.Body.Position;

                position += this.GameWorld.DrawingBox2DSimulationTimestepOver * this.Body.GetLinearVelocity();
                Camera.ConvertBox2DToScreen(ref position, out position);

                float angle = -this.Body.GetAngle() - this.GameWorld.DrawingBox2DSimulationTimestepOver * Body.GetAngularVelocity();
                spriteBatch.Draw(decalInfo.Texture, position, null, Color.White, angle, decalInfo.TextureOrigin, Camera.Zoom, SpriteEffects.None, 0);
            }
        }
    }
}
