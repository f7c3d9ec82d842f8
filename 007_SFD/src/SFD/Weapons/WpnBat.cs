/*
 * Defines the baseball bat as a two-handed wooden melee weapon, built the same way as the axe: the
 * constructor's settings go through SetPropertiesAndVisuals, Copy rebuilds from the current
 * Properties and Visuals and keeps durability, and destruction plays a sound and effect and spawns
 * debris at the owner. Unlike the axe it doesn't override throwing, so the base throw handling
 * applies unchanged.
 */
using System;
using SFD.Materials;
using SFD.Objects;
using SFD.Effects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Weapons
{
    public class WpnBat : MWeapon
    {
        public WpnBat() : base()
        {
            // Range 10 and damage 11.5, so it reaches farther than the axe but hits lighter; its
            // durability losses match the axe's.
            MWeaponProperties tProp = new MWeaponProperties(WeaponItem.ID.BAT, "Baseball_Bat", 10f, 11.5f, "MeleeSwing", "MeleeHitBlunt", "HIT_B", "MeleeBlock", "HIT", "MeleeDraw", "WpnBat", false, WeaponCategory.Melee, false)
            {
                MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded,
                WeaponMaterial = MaterialDatabase.Get("wood"),
                DurabilityLossOnHitObjects = 4f,
                DurabilityLossOnHitPlayers = 8f,
                DurabilityLossOnHitBlockingPlayers = 4f,
                ThrownDurabilityLossOnHitPlayers = 20f,
                ThrownDurabilityLossOnHitBlockingPlayers = 10f
            };
            // Absorb instead of Deflect for both block and attack, each costing 4 durability; the
            // cones stay at the constructor's 180 and 30 degrees.
            tProp.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
            tProp.DeflectionDuringBlock.DurabilityLoss = 4f;
            tProp.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
            tProp.DeflectionOnAttack.DurabilityLoss = 4f;

            MWeaponVisuals tVis = new MWeaponVisuals()
            {
                AnimBlockUpper = "UpperBlockMelee2H",
                AnimMeleeAttack1 = "UpperMelee2H1",
                AnimMeleeAttack2 = "UpperMelee2H2",
                AnimMeleeAttack3 = "UpperMelee2H3",
                AnimFullJumpAttack = "FullJumpAttackMelee",
                AnimDraw = "UpperDrawMelee",
                AnimCrouchUpper = "UpperCrouchMelee2H",
                AnimIdleUpper = "UpperIdleMelee2H",
                AnimJumpKickUpper = "UpperJumpKickMelee",
                AnimJumpUpper = "UpperJumpMelee2H",
                AnimJumpUpperFalling = "UpperJumpFallingMelee2H",
                AnimKickUpper = "UpperKickMelee",
                AnimStaggerUpper = "UpperStagger",
                AnimRunUpper = "UpperRunMelee2H",
                AnimWalkUpper = "UpperWalkMelee2H",
                AnimFullLand = "FullLandMelee",
                AnimToggleThrowingMode = "UpperToggleThrowing",
            };

            tVis.SetModelTexture("BatM");
            // Also becomes the throwing texture, since none was set before this call.
            tVis.SetDrawnTexture("BatD");
            tVis.SetSheathedTexture("BatS");
            tVis.SetHolsterTexture("BatH");

            SetPropertiesAndVisuals(tProp, tVis);
        }

        public WpnBat(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            MWeapon tReturn = new WpnBat(Properties, Visuals);
            // Set by hand because the two-argument constructor doesn't take durability.
            tReturn.Durability.CurrentValue = Durability.CurrentValue;

            return tReturn;
        }

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroyMetal", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);

            // Same 16-unit Y offset from the owner as the axe's debris.
            Vector2 position = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);

            String[] debrisTextures = new String[] { "", "WoodDebris00A", "WoodDebris00B" };
            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, position, 8f, debrisTextures);
        }
    }
}
