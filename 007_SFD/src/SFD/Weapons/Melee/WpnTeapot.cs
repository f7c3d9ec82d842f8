/*
 * Defines a one-handed metal melee weapon. The parameterless constructor fills in its stats,
 * durability costs and animation names. Destroyed plays metal breakage effects and scatters debris
 * at the owner. Copy builds a new instance that keeps the current durability. A thrown teapot
 * loses 15 percent of its spin and speed.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Weapons
{
    public class WpnTeapot : MWeapon
    {
        public WpnTeapot()
        {
            MWeaponProperties properties = new MWeaponProperties(50, "Teapot", 13f, 10f, "MeleeSwing", "MeleeHitBlunt", "HIT_B", "MeleeBlock", "HIT", "MeleeDraw", "Teapot00", false, WeaponCategory.Melee, true);
            properties.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
            properties.WeaponMaterial = MaterialDatabase.Get("metal");
            // These losses are subtracted from the durability meter, which starts at 100: three
            // hits on unblocking players subtract 105 in total.
            properties.DurabilityLossOnHitObjects = 25f;
            properties.DurabilityLossOnHitPlayers = 35f;
            // The integer 25 is implicitly converted to float, the same as the 25f used elsewhere.
            properties.DurabilityLossOnHitBlockingPlayers = 25;
            properties.ThrownDurabilityLossOnHitPlayers = 35f;
            properties.ThrownDurabilityLossOnHitBlockingPlayers = 35f;
            // Bullets are deflected both while blocking and while attacking, and each deflection
            // costs 25 durability through MWeapon.DecreaseDurabilityDuringProjectileDeflection.
            properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionDuringBlock.DurabilityLoss = 25f;
            properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionOnAttack.DurabilityLoss = 25f;

            MWeaponVisuals visuals = new MWeaponVisuals();
            //Visual Info:
            visuals.SetModelTexture("Teapot00");
            visuals.SetDrawnTexture("Teapot00D");
            visuals.SetSheathedTexture("");

            //Animation Info:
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

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroyMetal", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);

            // Debris spawns 16 units along Y from the owner's position, scattered with a scale of
            // 8.
            Vector2 spawnPosition = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16);
            string[] debrisNames = new string[] { "MetalDebris00A", "MetalDebris00B" };
            float spawnScale = 8f;
            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, spawnPosition, spawnScale, debrisNames);
        }

        public WpnTeapot(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override MWeapon Copy()
        {
            // This constructor leaves Durability at its full starting value, so the initializer
            // then overwrites CurrentValue with this weapon's current durability.
            return new WpnTeapot(this.Properties, this.Visuals)
            {
                Durability = { CurrentValue = this.Durability.CurrentValue }
            };
        }

        public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
        {
            // Scales spin and both velocity components by 0.85, so a velocity of (10, -4) becomes
            // (8.5, -3.4).
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * .85f);

            var linearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            linearVelocity.X *= .85f;
            linearVelocity.Y *= .85f;
            thrownWeaponItem.Body.SetLinearVelocity(linearVelocity);
        }
    }
}
