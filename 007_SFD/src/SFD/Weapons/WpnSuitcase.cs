/*
 * Defines the suitcase, ID 38, as a wooden melee weapon that wears out quickly and absorbs
 * bullets; it uses the animation names marked 2H for most upper-body poses. The constructor builds
 * and applies properties and visuals. Destroyed plays a sound with three effects and scatters two
 * suitcase debris pieces. Copy rebuilds it through the second constructor with the current
 * durability.
 */
using SFD.Effects;
using SFD.Materials;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD.Weapons
{
    public class WpnSuitcase : MWeapon
    {
        public WpnSuitcase()
        {
            MWeaponProperties properties = new MWeaponProperties(38,
                "Suitcase",
                8.5f,
                22f,
                "MeleeSwing",
                "MeleeHitBlunt",
                "HIT_B",
                "MeleeBlock",
                "HIT",
                "MeleeDraw",
                "Suitcase00",
                false, WeaponCategory.Melee, true);

            properties.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
            properties.WeaponMaterial = MaterialDatabase.Get("wood");

            // Wears much faster than the other melee weapons here: 35 per hit on objects or
            // blocking players and 100 per unguarded player, with the same values for thrown hits.
            properties.DurabilityLossOnHitObjects = 35;
            properties.DurabilityLossOnHitPlayers = 100;
            properties.DurabilityLossOnHitBlockingPlayers = 35f;

            properties.ThrownDurabilityLossOnHitPlayers = 100;
            properties.ThrownDurabilityLossOnHitBlockingPlayers = 35;

            // Absorbing a bullet costs 30 durability, whether blocking or attacking.
            properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
            properties.DeflectionDuringBlock.DurabilityLoss = 30;

            properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
            properties.DeflectionOnAttack.DurabilityLoss = 30;

            MWeaponVisuals visuals = new MWeaponVisuals();
            visuals.SetModelTexture("Suitcase00");
            visuals.SetDrawnTexture("Suitcase00D");
            visuals.SetSheathedTexture("");
            visuals.SetHolsterTexture("");
            
            // Block, attack, idle, crouch, jump, run and walk use the 2H animation names. Draw,
            // kick, stagger, full jump attack, landing and throwing toggle share the common melee
            // ones.
            visuals.AnimBlockUpper = "UpperBlockMelee2H";
            visuals.AnimMeleeAttack1 = "UpperMelee2H1";
            visuals.AnimMeleeAttack2 = "UpperMelee2H2";
            visuals.AnimMeleeAttack3 = "UpperMelee2H3";
            visuals.AnimFullJumpAttack = "FullJumpAttackMelee";
            visuals.AnimDraw = "UpperDrawMelee";
            visuals.AnimCrouchUpper = "UpperCrouchMelee2H";
            visuals.AnimIdleUpper = "UpperIdleMelee2H";
            visuals.AnimJumpKickUpper = "UpperJumpKickMelee";
            visuals.AnimJumpUpper = "UpperJumpMelee2H";
            visuals.AnimJumpUpperFalling = "UpperJumpFallingMelee2H";
                
            visuals.AnimKickUpper = "UpperKickMelee";
            visuals.AnimStaggerUpper = "UpperStagger";
            visuals.AnimRunUpper = "UpperRunMelee2H";
            visuals.AnimWalkUpper = "UpperWalkMelee2H";
            visuals.AnimFullLand = "FullLandMelee";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Plays the DestroySmall sound with concrete, cloth and paper hit effects at the player.
        /// It then spawns debris from the two suitcase textures within radius 8 of a point offset
        /// 16 units on Y from the player.
        /// </summary>
        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroySmall", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyConcrete", ownerPlayer.Position, ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("BulletHitCloth", ownerPlayer.Position, ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("BulletHitPaper", ownerPlayer.Position, ownerPlayer.GameWorld);
            Vector2 debrisCenter = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
            string[] textureIDs = new string[] { "Suitcase00Debris1", "Suitcase00Debris2" };
            float debrisRadius = 8f;
            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisCenter, debrisRadius, textureIDs);
        }

        /// <summary>
        /// Used by Copy to rebuild from existing properties and visuals.
        /// </summary>
        public WpnSuitcase(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            // Sets CurrentValue on the new instance's Durability so the wear carries over.
            return new WpnSuitcase(Properties, Visuals) { Durability = { CurrentValue = Durability.CurrentValue } };
        }
    }
}
