/*
 * Abstract base for melee weapons, holding a property set, a visual set and a durability meter
 * that starts full at MAX_DURABILITY. Subclasses provide their data through
 * SetPropertiesAndVisuals and implement Copy. Texture requests are forwarded to Visuals. The
 * durability methods subtract amounts taken from Properties. Destroyed and OnSubAnimationEvent are
 * empty hooks for subclasses to override.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Materials;
using SFD.Projectiles;

namespace SFD.Weapons
{
    public abstract class MWeapon : WeaponThrowableMissile
    {
        public const float MAX_DURABILITY = 100f;

        public abstract MWeapon Copy();

        public MWeaponProperties Properties
        {
            get;
            private set;
        }

        public MWeaponVisuals Visuals
        {
            get;
            private set;
        }

        public BarMeter Durability
        {
            get;
            private set;
        }

        /// <summary>
        /// Leaves Properties and Visuals null; a subclass must call SetPropertiesAndVisuals before
        /// the texture or durability methods use them.
        /// </summary>
        public MWeapon()
        {
            Durability = new BarMeter(MAX_DURABILITY, MAX_DURABILITY);
        }

        public MWeapon(MWeaponProperties properties, MWeaponVisuals visuals)
        {
            Durability = new BarMeter(MAX_DURABILITY, MAX_DURABILITY);
            SetPropertiesAndVisuals(properties, visuals);
        }

        protected void SetPropertiesAndVisuals(MWeaponProperties properties, MWeaponVisuals visuals)
        {
            Properties = properties;
            Visuals = visuals;
        }

        public virtual void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
        }

        public virtual Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            return Visuals.GetDrawnTexture(ref args);
        }

        public virtual void CacheDrawnTextures(string[] postfixes)
        {
            Visuals.CacheDrawnTextures(postfixes);
        }

        public enum PlayerBulletDeflectionAction
        {
            /// <summary>
            /// Any value other than DuringBlock, including undeclared ones, takes the OnAttack
            /// branch below.
            /// </summary>
            DuringBlock = 1,
            OnAttack = 2
        }
        public virtual void DecreaseDurabilityDuringProjectileDeflection(Player ownerPlayer, Projectile projectile, PlayerBulletDeflectionAction playerBulletDeflectionAction)
        {
            float durabilityLoss = 0;
            if (playerBulletDeflectionAction == PlayerBulletDeflectionAction.DuringBlock)
            {
                durabilityLoss = Properties.DeflectionDuringBlock.DurabilityLoss;
            }
            else
            {
                durabilityLoss = Properties.DeflectionOnAttack.DurabilityLoss;
            }

            Durability.CurrentValue -= durabilityLoss;
        }

        public virtual void DecreaseDurabilityDuringBlock(Player ownerPlayer, float durabilityDamage)
        {
            Durability.CurrentValue -= durabilityDamage;
        }

        /// <summary>
        /// Applies only the single largest loss among the hit targets, not their sum. With teapot
        /// values, hitting a crate (25) and an unblocking player (35) costs 35. An empty sequence
        /// costs nothing.
        /// </summary>
        public virtual void DecreaseDurabilityOnHitTargets(Player ownerPlayer, IEnumerable<ObjectData> hitObjects)
        {
            float durabilityLoss = 0;
            foreach (ObjectData objectData in hitObjects)
            {
                if (objectData.IsPlayer)
                {
                    // Objects flagged IsPlayer are cast to Player through InternalData; the cast
                    // throws if it holds anything else.
                    Player player = (Player)objectData.InternalData;
                    if (player.CurrentAction == PlayerAction.Block)
                    {
                        durabilityLoss = System.Math.Max(durabilityLoss, Properties.DurabilityLossOnHitBlockingPlayers);
                    }
                    else
                    {
                        durabilityLoss = System.Math.Max(durabilityLoss, Properties.DurabilityLossOnHitPlayers);
                    }
                }
                else
                {
                    durabilityLoss = System.Math.Max(durabilityLoss, Properties.DurabilityLossOnHitObjects);
                }
            }
            Durability.CurrentValue -= durabilityLoss;
        }

        public virtual void Destroyed(Player ownerPlayer)
        {
        }

        public virtual void PlayDeflectBulletEffects(Player ownerPlayer, Projectile projectile, PlayerBulletDeflectionAction playerBulletDeflectionAction)
        {
            // The projectile side is always treated as metal, paired with the material of the
            // owner's current melee weapon, and both effects play at the projectile's position.
            Material.HandleMeleeVsMelee(MaterialDatabase.Get("metal"), ownerPlayer.GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, PlayerHitAction.Punch, projectile.Position, ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("Smack", projectile.Position, ownerPlayer.GameWorld);
        }
    }
}
