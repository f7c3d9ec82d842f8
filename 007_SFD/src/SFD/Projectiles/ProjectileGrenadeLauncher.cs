/*
 * A launcher grenade that arcs under gravity and explodes on impact. Update ramps gravity to
 * double strength by 500 ms and, on non-server worlds, spawns trail effects on a timer scaled by
 * Constants.EFFECT_LEVEL. HitObject first plays the base material effects, lets a fixed set of map
 * objects pass through by clearing HitFlag, and otherwise triggers an explosion on non-client
 * worlds. HitPlayer explodes at the grenade position and applies default player damage, only off
 * the client. Drawing shows a gray 8×8 sprite without rotation.
 */
using System;
using System.Web;
using SFD.Tiles;
using SFD.States;
using SFD.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD.Projectiles
{
    public class ProjectileGrenadeLauncher : Projectile
    {
        /// <summary>
        /// Used both in this grenade's ProjectileProperties and as the explosion strength in both
        /// hit handlers.
        /// </summary>
        internal const float EXPLOSION_DAMAGE = 100.0f;
        private const int TOTAL_RANDOM_INDEXES = 10;
        private float rotation = 0.0f;
        private float lifetime = 0.0f;
        /// <summary>
        /// Countdown in ms to the next trail effect. It starts at 0, so the first client-side
        /// update spawns one immediately.
        /// </summary>
        private float m_nextTraceSpawn;

        public ProjectileGrenadeLauncher()
        {
            this.Visuals = new ProjectileVisuals(
                Textures.GetTexture("GLauncherGrenade"), 
                Textures.GetTexture("GLauncherGrenade"), 
                new Vector2(4.0f, 4.0f)
                );

            this.Properties = new ProjectileProperties(29, 400.0f, 0.0f, 10.0f, 1.0f, ProjectileGrenadeLauncher.EXPLOSION_DAMAGE, 10f, 15f, 0.5f);
            this.Properties.DodgeChance = 0.0f;
            this.Properties.CanBeAbsorbedOrBlocked = false;
        }

        public ProjectileGrenadeLauncher(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv) 
        {
        }

        public override float SlowmotionFactor
        {
            get
            {
                return 1.0f - (1.0f - GameWorld.SlowmotionHandler.SlowmotionModifier) * 0.5f;
            }
        }

        public override void Update(float ms)
        {
            this.lifetime += ms;
            // The factor grows from 0 to 1 at 250 ms and caps at 2 from 500 ms. At lifetime 100 it
            // is 0.4.
            float lifeFactor = Math.Min(this.lifetime / 250, 2);
            this.Velocity -= Vector2.UnitY * (float)ms * 0.33f * lifeFactor;

            if (GameOwner != GameOwnerEnum.Server)
            {
                this.m_nextTraceSpawn -= ms;

                if (this.m_nextTraceSpawn <= 0)
                {
                    // The timer is reset even when the effect level is too low to play the effect.
                    if (Constants.EFFECT_LEVEL > 1)
                    {
                        SFD.Effects.EffectHandler.PlayEffect("TR_S", this.Position, this.GameWorld);
                    }

                    // Effect level 3 spawns a trail effect every 10 ms; any other level every 20
                    // ms.
                    switch (Constants.EFFECT_LEVEL)
                    {
                        case 3:
                            this.m_nextTraceSpawn = 10.0f;
                            break;
                        default:
                            this.m_nextTraceSpawn = 20.0f;
                            break;
                    }
                }
            }
        }

        public override void HitObject(ObjectData objectData, ProjectileHitEventArgs e)
        {
            // The base handler plays material hit effects before any explosion logic.
            base.HitObject(objectData, e);

            // These objects do not stop the grenade: the hit is marked custom-handled and HitFlag
            // cleared, which also skips the explosion below.
            if (objectData.MapObjectID.StartsWith("PADLOCK") || objectData.MapObjectID == "LAMP00" || objectData.MapObjectID == "LAMP01"
                || objectData.MapObjectID == "PULLEY00WEAK" || objectData.MapObjectID == "HANGINGLAMP00" || objectData.MapObjectID == "DOVE00")
            {
                e.CustomHandled = true;
                HitFlag = false;
            }

            if (GameOwner != GameOwnerEnum.Client && HitFlag)
            {
                // The explosion point is pulled 2 world units back along the direction of travel.
                this.GameWorld.TriggerExplosion(
                    this.Position - this.Direction * 2.0f,
                    ProjectileGrenadeLauncher.EXPLOSION_DAMAGE,
                    true
                    );
            }
        }

        /// <summary>
        /// The whole handler runs only off the client, so on a client this method plays nothing.
        /// </summary>
        public override void HitPlayer(Player player, ObjectData playerObjectData)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                this.GameWorld.TriggerExplosion(
                    this.Position,
                    ProjectileGrenadeLauncher.EXPLOSION_DAMAGE,
                    true
                    );

                DefaultHitPlayer(player, playerObjectData);
            }
        }

        public override float GetSpeed()
        {
            // Follows the gravity-altered velocity so collision sweeps match actual movement.
            return Velocity.Length();
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            this.rotation = 0;

            if (m_lastHitState != this.HitFlag || !this.HitFlag)
            {
                m_lastHitState = this.HitFlag;
                spriteBatch.Draw(Visuals.BulletTraceTexture, Camera.ConvertWorldToScreen(this.Position), new Rectangle(0, 0, 8, 8), Color.Gray, rotation, Visuals.BulletTraceOrigin, Camera.Zoom, SpriteEffects.None, 0f);
            }
        }

        public override Projectile Copy()
        {
            Projectile result = new ProjectileGrenadeLauncher(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
