/*
 * Defines the knife as a one-handed metal melee weapon with ID 49 that deflects bullets, draws
 * from a sheath, has holster and throwing textures, and flies faster when thrown. The constructor
 * builds and applies properties and visuals. OnThrowWeaponItem boosts the thrown item's physics
 * body before the shared throw handling runs. Copy keeps durability, and Destroyed plays metal
 * sound and effect and scatters metal and knife debris.
 */
using SFD.Effects;
using SFD.Materials;
using Microsoft.Xna.Framework;
using SFD.Objects;

namespace SFD.Weapons
{
    public class WpnKnife : MWeapon
    {
        public WpnKnife()
        {
            MWeaponProperties properties = new MWeaponProperties(49,
                "Knife",
                7f,
                12f,
                "MeleeSlash",
                "MeleeHitSharp",
                "HIT_S",
                "MeleeBlock",
                "HIT",
                "MeleeDrawMetal",
                "WpnKnife",
                true, WeaponCategory.Melee, false);
            properties.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
            properties.WeaponMaterial = MaterialDatabase.Get("metal");

            // Melee hits cost 4 durability on objects and blocking players and 8 on players;
            // thrown hits cost 20 and 10.
            properties.DurabilityLossOnHitObjects = 4;
            properties.DurabilityLossOnHitPlayers = 8;
            properties.DurabilityLossOnHitBlockingPlayers = 4;

            properties.ThrownDurabilityLossOnHitPlayers = 20;
            properties.ThrownDurabilityLossOnHitBlockingPlayers = 10;

            // Bullets met while blocking or attacking are deflected for 4 durability each.
            properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionDuringBlock.DurabilityLoss = 4;

            properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
            properties.DeflectionOnAttack.DurabilityLoss = 4;

            MWeaponVisuals visuals = new MWeaponVisuals();
            visuals.SetModelTexture("KnifeM");
            visuals.SetDrawnTexture("KnifeD");
            visuals.SetSheathedTexture("KnifeS");
            // Besides the model, drawn and sheathed textures, the knife registers holster and
            // throwing textures, and its draw animation is the sheathed variant.
            visuals.SetHolsterTexture("KnifeH");
            visuals.SetThrowingTexture("KnifeThrowing");
            visuals.AnimBlockUpper = "UpperBlockMelee";
            visuals.AnimMeleeAttack1 = "UpperMelee1H1";
            visuals.AnimMeleeAttack2 = "UpperMelee1H2";
            visuals.AnimMeleeAttack3 = "UpperMelee1H3";
            visuals.AnimFullJumpAttack = "FullJumpAttackMelee";
            visuals.AnimDraw = "UpperDrawMeleeSheathed";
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

        public WpnKnife(MWeaponProperties rwp, MWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Doubles the spin and scales linear velocity by 1.5 on X and 1.25 on Y, so a throw at
        /// (10, -4) leaves at (15, -5). The body is changed before base.OnThrowWeaponItem runs, so
        /// anything the base does with it sees the boosted values.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
        {
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 2f);
            Vector2 linearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            linearVelocity.X *= 1.5f;
            linearVelocity.Y *= 1.25f;
            thrownWeaponItem.Body.SetLinearVelocity(linearVelocity);

            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }

        public override MWeapon Copy()
        {
            // The nested initializer copies the current durability into the new knife's existing
            // Durability object.
            return new WpnKnife(Properties, Visuals) { Durability = { CurrentValue = Durability.CurrentValue } };
        }

        public override void Destroyed(Player ownerPlayer)
        {
            SoundHandler.PlaySound("DestroyMetal", ownerPlayer.GameWorld);
            EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);
            // Debris lands within radius 8 of a point offset 16 units on Y from the player.
            Vector2 debrisCenter = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
            string[] textureIDs = new string[] { "", "MetalDebris00A", "KnifeDebris1" };
            float debrisRadius = 8f;
            ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisCenter, debrisRadius, textureIDs);
        }
    }
}
