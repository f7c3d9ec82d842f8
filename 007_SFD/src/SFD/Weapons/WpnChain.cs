/*
 * Defines the chain as a one-handed metal melee weapon that deflects bullets and has its own
 * third-attack and jump-attack animations. The constructor fills and applies properties and
 * visuals, then caches drawn textures for the Extended and Curved postfixes. GetDrawnTexture later
 * picks between these by sub-animation and frame. Copy reuses the same properties and visuals with
 * the current durability, and Destroyed plays a sound and a metal effect without debris.
 */
using SFD.Effects;
using SFD.Materials;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnChain : MWeapon
    {
        public WpnChain()
        {
            MWeaponProperties properties = new MWeaponProperties(46,
                "Chain",
                11f,
                11f,
                "ChainSwing",
                "MeleeHitBlunt",
                "HIT_B",
                "MeleeBlock",
                "HIT",
                "MeleeDraw",
                "WpnChain",
                false, WeaponCategory.Melee, false);

            properties.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
            properties.WeaponMaterial = MaterialDatabase.Get("metal");

            // Melee hits cost 4 durability on objects and blocking players and 8 on players;
            // thrown hits cost 20 and 10.
            properties.DurabilityLossOnHitObjects = 4;
            properties.DurabilityLossOnHitPlayers = 8;
            properties.DurabilityLossOnHitBlockingPlayers = 4;

            properties.ThrownDurabilityLossOnHitPlayers = 20;
            properties.ThrownDurabilityLossOnHitBlockingPlayers = 10;

            // Bullets met while blocking or attacking are deflected, each costing 4 durability.
            properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionDuringBlock.DurabilityLoss = 4;

            properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionOnAttack.DurabilityLoss = 4;

            MWeaponVisuals visuals = new MWeaponVisuals();
            visuals.SetModelTexture("ChainM");
            visuals.SetDrawnTexture("ChainD");
            visuals.SetSheathedTexture("ChainS");
            visuals.AnimBlockUpper = "UpperBlockMelee";
            visuals.AnimMeleeAttack1 = "UpperMelee1H1";
            visuals.AnimMeleeAttack2 = "UpperMelee1H2";
            visuals.AnimMeleeAttack3 = "UpperMelee1H3Chain";
            visuals.AnimFullJumpAttack = "FullJumpAttackMeleeChain";
            visuals.AnimDraw = "UpperDrawMelee";
            visuals.AnimCrouchUpper = "UpperCrouchMelee";
            visuals.AnimIdleUpper = "UpperIdleMelee";
            visuals.AnimJumpKickUpper = "UpperJumpKickMelee";
            visuals.AnimJumpUpper = "UpperJumpMelee";
            visuals.AnimJumpUpperFalling = "UpperJumpFallingMelee";
            visuals.AnimKickUpper = "UpperKickMelee";
            visuals.AnimStaggerUpper = "UpperStagger";
            visuals.AnimRunUpper = "UpperRunMelee";
            visuals.AnimWalkUpper = "UpperWalkMelee";
            visuals.AnimFullLand = "FullLandMelee";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";
            
            SetPropertiesAndVisuals(properties, visuals);

            // Prepares the two postfixed textures that GetDrawnTexture can request; the second
            // constructor, used by Copy, does not repeat this call.
            CacheDrawnTextures(new string[] {"Extended", "Curved"});
        }

        /// <summary>
        /// Used by Copy to rebuild from existing properties and visuals.
        /// </summary>
        public WpnChain(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            // The nested initializer writes the current wear into the new chain's existing
            // Durability object.
            return new WpnChain(Properties, Visuals) { Durability = { CurrentValue = Durability.CurrentValue } };
        }

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroySmall", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);
        }

        /// <summary>
        /// Picks a texture variant by writing Postfix into the ref args before the base lookup.
        /// From subframe 2 of the listed one-handed attack sub-animations the chain is drawn
        /// Extended: UpperMelee1H2 at subframe 1 keeps the incoming postfix, while subframe 3 gets
        /// Extended. Blocking always draws it Curved, and other sub-animations pass through
        /// unchanged.
        /// </summary>
        public override Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            switch (args.SubAnimation)
            {
                case "UpperMelee1H1":
                case "UpperMelee1H2":
                case "UpperMelee1H3":
                    if (args.SubFrame >= 2)
                    {
                        args.Postfix = "Extended";
                    }
                    break;
                case "UpperBlockMelee":
                    args.Postfix = "Curved";
                    break;
            }
            
            return base.GetDrawnTexture(ref args);
        }
    }
}
