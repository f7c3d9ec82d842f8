/*
 * Defines the bare-handed melee weapon with weapon ID 7. It takes no durability loss from hits,
 * blocks, throws or deflections, and it deflects no bullets. Unlike feet, it names a full set of
 * upper-body animations for punching, blocking, drawing and moving, but still sets no textures.
 * The durability-decrease overrides and Destroyed are empty, so the fists never wear down and
 * leave nothing behind.
 */
using Microsoft.Xna.Framework;
using SFD.Materials;
using SFD.Objects;
using SFD.Projectiles;
using SFD;
using System.Collections.Generic;

namespace SFD.Weapons
{
	public class WpnFists : MWeapon
	{
		public WpnFists()
		{
			// Uses the "wpn_test" model ID and spawnsInSheath false, the same as feet.
			MWeaponProperties rwp = new MWeaponProperties(7, "FISTS", 6f, 8.5f, "MeleeSwing", "MeleePunch", "HIT_U", "MeleeBlock", "HIT", "MeleeDraw", "wpn_test", false, WeaponCategory.Melee, false);
			rwp.MeleeWeaponType = MeleeWeaponTypeEnum.Fists;
			rwp.WeaponMaterial = MaterialDatabase.Get("default");
			rwp.DurabilityLossOnHitObjects = 0f;
			rwp.DurabilityLossOnHitPlayers = 0f;
			rwp.DurabilityLossOnHitBlockingPlayers = 0f;
			rwp.ThrownDurabilityLossOnHitPlayers = 0f;
			rwp.ThrownDurabilityLossOnHitBlockingPlayers = 0f;
			// With both deflection types None, fists neither deflect bullets while blocking nor
			// while attacking, whatever loss value is set.
			rwp.DeflectionDuringBlock.DeflectType = DeflectBulletType.None;
			rwp.DeflectionOnAttack.DeflectType = DeflectBulletType.None;

			// Attack animations rotate through UpperPunch1 to UpperPunch3. No
			// AnimToggleThrowingMode is set, unlike the bladed weapons.
			MWeaponVisuals rwv = new MWeaponVisuals();
			rwv.AnimBlockUpper = "UpperBlock";
			rwv.AnimMeleeAttack1 = "UpperPunch1";
			rwv.AnimMeleeAttack2 = "UpperPunch2";
			rwv.AnimMeleeAttack3 = "UpperPunch3";
			rwv.AnimFullJumpAttack = "FullJumpAttack";
			rwv.AnimDraw = "UpperDrawMelee";
			rwv.AnimCrouchUpper = "UpperCrouch";
			rwv.AnimIdleUpper = "UpperIdleMelee";
			rwv.AnimJumpKickUpper = "UpperJumpKickMelee";
			rwv.AnimJumpUpper = "UpperJumpMelee";
			rwv.AnimJumpUpperFalling = "UpperJumpFallingMelee";
			rwv.AnimKickUpper = "UpperKickMelee";
			rwv.AnimStaggerUpper = "UpperStagger";
			rwv.AnimRunUpper = "UpperRunMelee";
			rwv.AnimWalkUpper = "UpperWalkMelee";
			rwv.AnimFullLand = "FullLand";

			SetPropertiesAndVisuals(rwp, rwv);
		}

		public WpnFists(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// Copy passes this instance's Properties and Visuals to the new fists and carries over
			// the current durability value.
			return new WpnFists(Properties, Visuals){ Durability = { CurrentValue = Durability.CurrentValue } };
		}

		//
		//Behaviour methods
		//
		public override void DecreaseDurabilityDuringProjectileDeflection(Player ownerPlayer, Projectile projectile, PlayerBulletDeflectionAction playerBulletDeflectionAction)
		{
			// No durability loss on hit for fists
		}
		/// <summary>
		/// An empty override means blocking with fists never reduces durability.
		/// </summary>
		public override void DecreaseDurabilityDuringBlock(Player ownerPlayer, float durabilityDamage)
		{
			// No durability loss on hit for fists
		}
		/// <summary>
		/// An empty override means punches never cost durability.
		/// </summary>
		public override void DecreaseDurabilityOnHitTargets(Player ownerPlayer, IEnumerable<ObjectData> hitObjects)
		{
			// No durability loss on hit for fists
		}
		public override void Destroyed(Player ownerPlayer)
		{
			// Do nothing if fists are destroyed
		}
	}
}
