/*
 * Defines the kick weapon with weapon ID 22 as a melee weapon that never wears out. All durability
 * losses and both deflection modes are zero or None. Its visuals object has no textures or
 * animation names set. Every durability-decrease override, and Destroyed, does nothing.
 */
using Microsoft.Xna.Framework;
using SFD.Materials;
using SFD.Objects;
using SFD.Projectiles;
using SFD;
using System.Collections.Generic;

namespace SFD.Weapons
{
	public class WpnFeet : MWeapon
	{
		public WpnFeet()
		{
			MWeaponProperties rwp = new MWeaponProperties(22, "FEET", 7f, 5.5f, "MeleeSwing", "MeleePunch", "HIT_U", "MeleeBlock", "HIT", "MeleeDraw", "wpn_test", false, WeaponCategory.Melee, false);
			rwp.MeleeWeaponType = MeleeWeaponTypeEnum.Feet;
			rwp.WeaponMaterial = MaterialDatabase.Get("default");
			rwp.DurabilityLossOnHitObjects = 0f;
			rwp.DurabilityLossOnHitPlayers = 0f;
			rwp.DurabilityLossOnHitBlockingPlayers = 0f;
			rwp.ThrownDurabilityLossOnHitPlayers = 0f;
			rwp.ThrownDurabilityLossOnHitBlockingPlayers = 0f;
			rwp.DeflectionDuringBlock.DeflectType = DeflectBulletType.None;
			rwp.DeflectionOnAttack.DeflectType = DeflectBulletType.None;

			// Left at defaults: feet set no model textures and no upper-body animation names.
			MWeaponVisuals rwv = new MWeaponVisuals();

			SetPropertiesAndVisuals(rwp, rwv);
		}

		public WpnFeet(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// The object initializer sets CurrentValue on the new instance's Durability after
			// construction. This carries over the current durability along with this instance's
			// Properties and Visuals.
			return new WpnFeet(Properties, Visuals) { Durability = { CurrentValue = Durability.CurrentValue } };
		}

		//
		//Behavior methods
		//
		public override void DecreaseDurabilityDuringProjectileDeflection(Player ownerPlayer, Projectile projectile, PlayerBulletDeflectionAction playerBulletDeflectionAction)
		{
			//No durability loss while using feet
		}
		/// <summary>
		/// An empty override means a block never reduces durability for feet.
		/// </summary>
		public override void DecreaseDurabilityDuringBlock(Player ownerPlayer, float durabilityDamage)
		{
			//No durability loss while using feet
		}
		/// <summary>
		/// An empty override means hitting objects never costs durability.
		/// </summary>
		public override void DecreaseDurabilityOnHitTargets(Player ownerPlayer, IEnumerable<ObjectData> hitObjects)
		{
			//No durability loss while using feet
		}
		public override void Destroyed(Player ownerPlayer)
		{
			//Do nothing when feet are destroyed
		}
	}
}
