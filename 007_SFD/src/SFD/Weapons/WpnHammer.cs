/*
 * Defines the hammer as a one-handed metal melee weapon with ID 31 that deflects bullets while
 * blocking and attacking, using the standard one-handed melee animations. The constructor builds
 * properties and visuals and applies them through SetPropertiesAndVisuals. Copy builds a new
 * hammer from them with the current durability. Destroyed plays the DestroyWood sound and effect
 * and spawns hammer and wood debris around the player.
 */
using SFD.Effects;
using SFD.Materials;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnHammer : MWeapon
    {
        public WpnHammer()
        {
            MWeaponProperties properties = new MWeaponProperties(31,
                "Hammer",
                7.5f,
                11.5f,
                "MeleeSwing",
                "MeleeHitBlunt",
                "HIT_B",
                "MeleeBlock",
                "HIT",
                "MeleeDraw",
                "WpnHammer",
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

            // Each deflected bullet, whether blocking or attacking, costs 4 durability.
            properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionDuringBlock.DurabilityLoss = 4;

            properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionOnAttack.DurabilityLoss = 4;

            MWeaponVisuals visuals = new MWeaponVisuals();
            visuals.SetModelTexture("HammerM");
            visuals.SetDrawnTexture("HammerD");
            visuals.SetSheathedTexture("HammerS");
            visuals.AnimBlockUpper = "UpperBlockMelee";
            visuals.AnimMeleeAttack1 = "UpperMelee1H1";
            visuals.AnimMeleeAttack2 = "UpperMelee1H2";
            visuals.AnimMeleeAttack3 = "UpperMelee1H3";
            visuals.AnimFullJumpAttack = "FullJumpAttackMelee";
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
        }

        /// <summary>
        /// Used by Copy; takes existing properties and visuals without rebuilding them.
        /// </summary>
        public WpnHammer(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            // Carries the wear over by setting CurrentValue on the new weapon's Durability through
            // a nested object initializer.
            return new WpnHammer(Properties, Visuals) { Durability = { CurrentValue = Durability.CurrentValue } };
        }

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroyWood", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyWood", ownerPlayer.Position, ownerPlayer.GameWorld);
            // The debris centre is offset 16 units on Y from the player, and pieces spread within
            // radius 8.
            Vector2 debrisCenter = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
            string[] textureIDs = new string[] { "", "HammerDebris1", "WoodDebris00A" };
            float debrisRadius = 8f;
            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisCenter, debrisRadius, textureIDs);
        }
    }
}
