/*
 * A flare that arcs down under gravity ramping in over its first 500 ms, ignites burnable objects
 * it touches, and spawns fire on a real hit. CheckProjectileHit also accepts burnable objects.
 * BeforeHitObject sets them to maximum fire and, when the fixture would not normally stop
 * projectiles, marks the hit custom-handled and clears HitFlag so the flare keeps flying.
 * HitObject and HitPlayer then ignite the target and call SpawnFire, which adds fire nodes and
 * plays a sound only on non-client worlds. Drawing alternates between two 24-pixel frames every 50
 * ms of lifetime, without rotation.
 */
using System;
using System.Linq;
using System.Web;
using SFD.Tiles;
using SFD.States;
using SFD.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD.Projectiles
{
    public class ProjectileFlare : Projectile
    {
        /// <summary>
        /// Also passed into this flare's ProjectileProperties in the parameterless constructor.
        /// </summary>
        internal const float EXPLOSION_DAMAGE = 100f;
        private const int TOTAL_RANDOM_INDEXES = 10;
        private float rotation;
        /// <summary>
        /// Accumulated ms, driving both the gravity ramp and the animation frame.
        /// </summary>
        private float lifetime;
        private short m_frame;
        
        public ProjectileFlare()
        {
            this.Visuals = new ProjectileVisuals(Textures.GetTexture("Flare"), Textures.GetTexture("Flare"), new Vector2(12, 12));
            this.Properties = new ProjectileProperties(27, 300.0f, 0, 10.0f, 1.0f, ProjectileFlare.EXPLOSION_DAMAGE, 1f, 15f, 0.5f);
            this.Properties.DodgeChance = 0.0f;
            this.Properties.CanBeAbsorbedOrBlocked = false;
        }

        public ProjectileFlare(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv)
        {
        }

        public override void Update(float ms)
        {
            this.lifetime += ms;

            // Gravity ramps linearly to full strength at 500 ms. At lifetime 250 with ms 16, Y
            // drops by 16 × 0.33 × 0.5 = 2.64.
            float lifetimeFactor = Math.Min(this.lifetime / 500, 1);
            this.Velocity -= Vector2.UnitY * ms * 0.33f * lifetimeFactor;
        }

        public override float SlowmotionFactor
        {
            get
            {
                // Halves the slow-motion effect and ignores the owner and world factors. A
                // modifier of 0.2 gives 1 − 0.8 × 0.5 = 0.6.
                return 1.0f - (1.0f - GameWorld.SlowmotionHandler.SlowmotionModifier) * 0.5f;
            }
        }

        public override bool CheckProjectileHit(ObjectData od, Box2D.XNA.Fixture fixture)
        {
            return fixture.ProjectileHit || od.CanBurn;
        }

        public override void BeforeHitObject(ProjectileHitEventArgs args)
        {
            if (args.HitObject.CanBurn)
            {
                args.HitObject.SetMaxFire();
            }

            // A burnable object whose fixture does not stop projectiles has already been ignited
            // above; the flare passes through it.
            if (!args.HitFixture.ProjectileHit)
            {
                args.CustomHandled = true;
                HitFlag = false;
            }
        }

        public override void HitObject(ObjectData objectData, ProjectileHitEventArgs e)
        {
            // Proceeds only if BeforeHitObject left HitFlag set, or the object is already being
            // terminated. In that case HitFlag is forced true so the flare counts as hit.
            if (HitFlag || objectData.TerminationInitiated)
            {
                HitFlag = true;

                if (GameOwner != GameOwnerEnum.Client)
                {
                    objectData.SetMaxFire();
                }
                
                SpawnFire();
            }
        }

        /// <summary>
        /// The player's object is ignited and fire spawned before the default damage, sound and
        /// effects.
        /// </summary>
        public override void HitPlayer(Player player, ObjectData playerObjectData)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                playerObjectData.SetMaxFire();
            }

            SpawnFire();

            DefaultHitPlayer(player, playerObjectData);
        }

        private void SpawnFire()
        {
            if (this.GameWorld.GameOwner != GameOwnerEnum.Client)
            {
                // Fire is placed 3 world units back along the flight direction, with a starting
                // velocity of one tenth of the flare's Box2D velocity.
                this.GameWorld.FireGrid.AddFireNodes(Converter.WorldToBox2D(Position - Direction * 3), 1.0f, 0.4f, 6, SFD.Fire.FireNodeTypeEnum.FlareGun, Converter.WorldToBox2D(Velocity) * 0.1f);

                SoundHandler.PlaySound("Flamethrower", Position, this.GameWorld);
            }
        }

        /// <summary>
        /// Uses the current, gravity-altered velocity so the collision sweep matches actual
        /// movement.
        /// </summary>
        public override float GetSpeed()
        {
            return Velocity.Length();
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            this.rotation = 0;

            int interval = 50;
            // Lifetime 0–49 ms gives frame 0, 50–99 gives frame 1, 100 gives frame 0 again. The
            // frame selects the source rectangle at x = frame × 24.
            if ((lifetime / interval) % 2 < 1)
            {
                m_frame = 0; 
            }
            else
            {
                m_frame = 1;
            }

            if (m_lastHitState != this.HitFlag || !this.HitFlag)
            {
                m_lastHitState = this.HitFlag;
                spriteBatch.Draw(Visuals.BulletTraceTexture, Camera.ConvertWorldToScreen(this.Position), new Rectangle(m_frame * 24, 0, 24, 24), new Color(0.6f, 0.6f, 0.6f, 1f), rotation, Visuals.BulletTraceOrigin, Camera.Zoom, SpriteEffects.None, 0f);
            }
        }

        public override Projectile Copy()
        {
            Projectile result = new ProjectileFlare(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
