/*
 * File cabinets play paper effects when hit. On non-server owners, explosions always trigger one.
 * Projectile hits are throttled by a countdown that UpdateObject runs down and PlayEffect resets,
 * so at most one bullet-paper effect shows per 250 ms.
 */
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using SFD.Effects;
using Microsoft.Xna.Framework;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;


namespace SFD.Objects
{
    public class ObjectFilecab : ObjectData
    {
        /// <summary>
        /// The timer starts full, so hits in the first 250 ms of updates show no effect.
        /// </summary>
        private float impactTimer = 250.0f;

        public ObjectFilecab(ObjectDataStartParams startParams) : base(startParams) { }

        public override void Initialize()
        {
            // Updates drive the throttle; without them the timer never runs down and bullet
            // effects never play.
            EnableUpdateObject();
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            base.ProjectileHit(projectile, e);

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                PlayEffect();
            }
        }

        public override void UpdateObject(float ms)
        {
            base.UpdateObject(ms);

            if (this.impactTimer > 0.0f)
            {
                // The countdown stops once the timer reaches zero or below, leaving it slightly
                // negative until the next effect resets it.
                this.impactTimer -= ms;
            }
        }

        public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            base.ExplosionHit(explosionData, e);

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("PPR_D", GetWorldPosition(), GameWorld);
            }
        }

        private void PlayEffect()
        {
            if (this.impactTimer <= 0.0f)
            {
                EffectHandler.PlayEffect("BulletHitPaper", GetWorldPosition(), GameWorld);
                // Restarting at 250 ms blocks the next effect until that much update time has
                // passed.
                this.impactTimer = 250.0f;
            }
        }
    }
}
