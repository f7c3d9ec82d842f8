/*
 * Defines the baton as a one-handed wooden melee weapon. The constructor fills MWeaponProperties
 * with ID 41, sound and effect IDs, durability costs and bullet absorption. It then sets the
 * model, drawn and sheathed textures plus the standard one-handed melee animation names, and
 * passes both to SetPropertiesAndVisuals. Copy rebuilds a baton through the second constructor
 * with the same properties, visuals and current durability. Destroyed plays the breaking sound and
 * effect and scatters debris.
 */
using SFD.Effects;
using SFD.Materials;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnBaton : MWeapon
    {
        public WpnBaton()
        {
            MWeaponProperties properties = new MWeaponProperties(41,
                "Baton",
                9.5f,
                10.5f,
                "MeleeSwing",
                "MeleeHitBlunt",
                "HIT_B",
                "MeleeBlock",
                "HIT",
                "MeleeDraw",
                "WpnBaton",
                false, WeaponCategory.Melee, false);

            properties.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
            properties.WeaponMaterial = MaterialDatabase.Get("wood");

            // Each melee hit costs 4 durability against objects or blocking players and 8 against
            // unguarded players; thrown hits cost 20 and 10.
            properties.DurabilityLossOnHitObjects = 4;
            properties.DurabilityLossOnHitPlayers = 8;
            properties.DurabilityLossOnHitBlockingPlayers = 4;

            properties.ThrownDurabilityLossOnHitPlayers = 20;
            properties.ThrownDurabilityLossOnHitBlockingPlayers = 10;

            // Bullets met while blocking or attacking are absorbed rather than deflected, at 4
            // durability each.
            properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
            properties.DeflectionDuringBlock.DurabilityLoss = 4;

            properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
            properties.DeflectionOnAttack.DurabilityLoss = 4;

            MWeaponVisuals visuals = new MWeaponVisuals();
            visuals.SetModelTexture("BatonM");
            visuals.SetDrawnTexture("BatonD");
            visuals.SetSheathedTexture("BatonS");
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
        /// Used by Copy to build a baton from existing properties and visuals without rebuilding
        /// them.
        /// </summary>
        public WpnBaton(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            // The nested initializer sets CurrentValue on the new instance's own Durability object
            // instead of replacing it, so the wear carries over.
            return new WpnBaton(Properties, Visuals) { Durability = { CurrentValue = Durability.CurrentValue } };
        }

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroySmall", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyWood", ownerPlayer.Position, ownerPlayer.GameWorld);
            // Debris spreads within radius 8 around a point offset 16 units on Y from the player's
            // position.
            Vector2 debrisCenter = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
            string[] textureIDs = new string[] { "", "BatonDebris1", "BatonDebris2" };
            float debrisRadius = 8f;
            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisCenter, debrisRadius, textureIDs);
        }
    }
}
