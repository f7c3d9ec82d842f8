/*
 * Defines the katana, weapon ID 3, as a two-handed metal melee weapon that spawns sheathed. It
 * loses durability on hits and deflects bullets both while blocking and while attacking. Its
 * visuals set model, drawn, sheathed and holster textures plus two-handed animations. Throwing it
 * scales its spin and speed down before the base throw logic runs. When it breaks, it plays metal
 * destruction sound and effects and spawns debris at its owner.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Materials;
using SFD.Objects;
using SFD.Projectiles;
using SFD;

namespace SFD.Weapons
{
	public class WpnKatana : MWeapon
	{
		public WpnKatana()
		{
			MWeaponProperties rwp = new MWeaponProperties(3, "Katana", 10.5f, 15f, "MeleeSlash", "MeleeHitSharp", "HIT_S", "MeleeBlock", "HIT", "MeleeDrawMetal", "WpnKatana", true, WeaponCategory.Melee, false);
			// TwoHanded selects the 2H animation set below, such as UpperMelee2H1 to
			// UpperMelee2H3.
			rwp.MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded;
			rwp.WeaponMaterial = MaterialDatabase.Get("metal");
			// Hitting objects and blocking players costs 4, hitting players 8. A thrown hit costs
			// more, 20 on a player and 10 on a blocking one.
			rwp.DurabilityLossOnHitObjects = 4f;
			rwp.DurabilityLossOnHitPlayers = 8f;
			rwp.DurabilityLossOnHitBlockingPlayers = 4f;
			rwp.ThrownDurabilityLossOnHitPlayers = 20f;
			rwp.ThrownDurabilityLossOnHitBlockingPlayers = 10f;
			// Each deflected bullet costs 4 durability, whether it is deflected while blocking or
			// while attacking.
			rwp.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
			rwp.DeflectionDuringBlock.DurabilityLoss = 4f;
			rwp.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
			rwp.DeflectionOnAttack.DurabilityLoss = 4f;

			MWeaponVisuals rwv = new MWeaponVisuals();
			// All four texture names are resolved through the visuals' setters at construction
			// time.
			rwv.SetModelTexture("SwordM");
			rwv.SetDrawnTexture("SwordD");
			rwv.SetSheathedTexture("SwordS");
			rwv.SetHolsterTexture("SwordH");
			rwv.AnimBlockUpper = "UpperBlockMelee2H";
			rwv.AnimMeleeAttack1 = "UpperMelee2H1";
			rwv.AnimMeleeAttack2 = "UpperMelee2H2";
			rwv.AnimMeleeAttack3 = "UpperMelee2H3";
			rwv.AnimFullJumpAttack = "FullJumpAttackMelee";
			rwv.AnimDraw = "UpperDrawMeleeSheathed";
			rwv.AnimCrouchUpper = "UpperCrouchMelee2H";
			rwv.AnimIdleUpper = "UpperIdleMelee2H";
			rwv.AnimJumpKickUpper = "UpperJumpKickMelee";
			rwv.AnimJumpUpper = "UpperJumpMelee2H";
			rwv.AnimJumpUpperFalling = "UpperJumpFallingMelee2H";
			rwv.AnimKickUpper = "UpperKickMelee";
			rwv.AnimStaggerUpper = "UpperStagger";
			rwv.AnimRunUpper = "UpperRunMelee2H";
			rwv.AnimWalkUpper = "UpperWalkMelee2H";
			rwv.AnimFullLand = "FullLandMelee";
			rwv.AnimToggleThrowingMode = "UpperToggleThrowing";

			SetPropertiesAndVisuals(rwp, rwv);
		}

		public WpnKatana(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			return new WpnKatana(Properties, Visuals){ Durability = { CurrentValue = Durability.CurrentValue } };
		}

        /// <summary>
        /// Angular and linear velocity are both multiplied by 0.9 before base.OnThrowWeaponItem
        /// runs, so the base logic sees the reduced values. For example, a throw at (10, -5) leaves
        /// at (9, -4.5).
        /// </summary>
        public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
        {
            //Katana is so light that it loses rotation and speed imediatley when thrown
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.9f);
            Vector2 vel = thrownWeaponItem.Body.GetLinearVelocity();
            vel.X *= 0.9f;
            vel.Y *= 0.9f;
            thrownWeaponItem.Body.SetLinearVelocity(vel);
            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }

		//
		//Behaviour methods
		//

		public override void Destroyed(Player ownerPlayer)
		{
			// Sound and effect are placed at the owner's position, because the weapon is in the
			// owner's hands when it breaks.
			SoundHandler.PlaySound("DestroyMetal", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);
			// The debris origin is the owner's position shifted by 16 on Y. The debris lasts the
			// given duration of 8.
			Vector2 debrisPos = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
			string[] textures = { "", "MetalDebris00A", "SwordDebris1" };
			float duration = 8f;
			ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisPos, duration, textures);
		}
	}
}
