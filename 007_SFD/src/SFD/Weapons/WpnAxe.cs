/*
 * Defines the fire axe as a two-handed metal melee weapon: its constructor builds the stats,
 * deflection settings, animations and textures, then hands them to SetPropertiesAndVisuals. Copy
 * rebuilds the weapon from the current Properties and Visuals and carries over durability.
 * Throwing damps the thrown item's spin and speed before the base handling runs, and destruction
 * plays a sound and effect and spawns debris at the owner.
 */
using System;
using SFD.Materials;
using SFD.Objects;
using SFD.Effects;
using SFD.Tiles;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Weapons
{
    public class WpnAxe : MWeapon
    {
        public WpnAxe()
            : base()
        {
            // Range 8.5 and damage 14; thrown hits cost more durability (20 on players, 10 on
            // blocking players) than swung hits (8 and 4).
            MWeaponProperties tProp = new MWeaponProperties(WeaponItem.ID.AXE, "Fire_Axe", 8.5f, 14f, "MeleeSlash", "MeleeHitSharp", "HIT_S", "MeleeBlock", "HIT", "MeleeDrawMetal", "WpnAxe", false, WeaponCategory.Melee, false)
            {
                MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded,
                WeaponMaterial = MaterialDatabase.Get("metal"),
                DurabilityLossOnHitObjects = 4f,
                DurabilityLossOnHitPlayers = 8f,
                DurabilityLossOnHitBlockingPlayers = 4f,
                ThrownDurabilityLossOnHitPlayers = 20f,
                ThrownDurabilityLossOnHitBlockingPlayers = 10f
            };
            // Set after construction because the deflection objects have private setters but
            // mutable contents; both block (180-degree cone) and attack (30-degree cone) deflect
            // bullets, each costing 4 durability instead of the default 5.
            tProp.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
            tProp.DeflectionDuringBlock.DurabilityLoss = 4f;
            tProp.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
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

            tVis.SetModelTexture("AxeM");
            // No throwing texture was set, so this call also makes "AxeD" the throwing texture.
            tVis.SetDrawnTexture("AxeD");
            tVis.SetSheathedTexture("AxeS");
            tVis.SetHolsterTexture("AxeH");

            SetPropertiesAndVisuals(tProp, tVis);
        }

        /// <summary>
        /// Used by Copy to build a weapon from existing settings rather than fresh ones.
        /// </summary>
        public WpnAxe(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            MWeapon tReturn = new WpnAxe(Properties, Visuals);
            // Durability is set after construction because the two-argument constructor takes only
            // properties and visuals.
            tReturn.Durability.CurrentValue = this.Durability.CurrentValue;

            return tReturn;
        }

        public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
        {
            // Scales spin and both velocity components by 0.85 before the base handling; a
            // velocity of (10, -4) becomes (8.5, -3.4).
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.85f);
            Vector2 linearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            linearVelocity.X *= 0.85f;
            linearVelocity.Y *= 0.85f;
            thrownWeaponItem.Body.SetLinearVelocity(linearVelocity);

            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroyWood", ownerPlayer.GameWorld);

            EffectHandler.PlayEffect("DestroyWood", ownerPlayer.Position, ownerPlayer.GameWorld);
            // Debris starts from the owner's position shifted 16 units along Y.
            Vector2 position = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
            String[] debrisTextures = new String[] { "", "AxeDebris1", "WoodDebris00A" };

            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, position, 8f, debrisTextures);
        }
    }
}
