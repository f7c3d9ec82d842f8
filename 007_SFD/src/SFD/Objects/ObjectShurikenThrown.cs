/*
 * Handles a thrown shuriken's hits. Melee hits are cancelled while its player-hit delay is
 * positive. An accepted melee hit knocks it along the hitting player's facing with a spin. Impacts
 * play the tile's sound and effect everywhere except on a dedicated server.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using Box2D.XNA;


namespace SFD.Objects
{
    public class ObjectShurikenThrown : ObjectData
    {
        private bool drawOutlines = true;
        private float m_timeBeforeEnablePlayerHit = 100f;

         public ObjectShurikenThrown(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        #region Hit
        

        public override void BeforePlayerMeleeHit(Player player, PlayerBeforeHitEventArgs e)
        {
            if (m_timeBeforeEnablePlayerHit > 0f)
            {
                e.Cancel = true;

            }
        }

        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            // Friction times 10 makes a 0.9 scale on both launch velocities.
            const float Friction = 0.09f;

            float rand1 = Constants.RANDOM.NextFloat(-0.5f, 0.5f);
            float rand2 = Constants.RANDOM.NextFloat(-1f, 1f);

            // With weapon 11 and a punch the launch is stronger. Facing right with no random
            // offset gives (16, 10) × 0.9 = (14.4, 9) and spin -6; otherwise the result is (6.3,
            // 7.2) and spin -3.
            if (player.GetCurrentMeleeWeaponInUse().Properties.WeaponID == 11 && e.PlayerHitAction == PlayerHitAction.Punch)
            {
                Body.SetLinearVelocity(new Vector2((float)player.LastDirectionX * (16f + rand1), 10f + rand1) * Friction * 10.0f);
                // The spin's sign is opposite to the facing direction, and up to one unit of
                // random spin either way is added.
                Body.SetAngularVelocity(-player.LastDirectionX * 6f + rand2);
            }
            else
            {
                Body.SetLinearVelocity(new Vector2((float)player.LastDirectionX * (7f + rand1), 8f + rand1) * Friction * 10.0f);
                Body.SetAngularVelocity(-player.LastDirectionX * 3f + rand2);
            }

            // Reporting a hit marks the swing as having struck this object.
            e.HitSomething = true;
        }

        public override void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            base.ImpactHit(otherObject, e);

            if (GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound(Tile.ImpactSound, GetWorldPosition(), GameWorld);
                EffectHandler.PlayEffect(Tile.ImpactEffect, GetWorldPosition(), GameWorld);
            }
        }

        #endregion Hit
    }
}
