using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Materials;
using SFD.Objects;
using SFD.Projectiles;
using SFD;

namespace SFD.Weapons
{
	/// <summary>
	/// Defines the machete, weapon ID 8, as a one-handed metal melee weapon that spawns sheathed.
	/// Its durability losses and bullet deflection match the katana: 4 on objects and blocking
	/// players, 8 on players, 20 and 10 when thrown, and 4 per deflected bullet. Visuals set four
	/// textures and the one-handed animation set. A throw passes to the base logic with its
	/// velocity unchanged. Breaking spawns metal and machete debris at the owner.
	/// </summary>
	public class WpnMachete : MWeapon
	{
		public WpnMachete()
		{
			MWeaponProperties rwp = new MWeaponProperties(8, "Machete", 8.5f, 12.5f, "MeleeSlash", "MeleeHitSharp", "HIT_S", "MeleeBlock", "HIT", "MeleeDrawMetal", "WpnMachete", true, WeaponCategory.Melee, false);
			// OneHanded pairs with the 1H animation names below, UpperMelee1H1 to UpperMelee1H3.
			rwp.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
			rwp.WeaponMaterial = MaterialDatabase.Get("metal");
			rwp.DurabilityLossOnHitObjects = 4f;
			rwp.DurabilityLossOnHitPlayers = 8f;
			rwp.DurabilityLossOnHitBlockingPlayers = 4f;
			rwp.ThrownDurabilityLossOnHitPlayers = 20f;
			rwp.ThrownDurabilityLossOnHitBlockingPlayers = 10f;
			// Deflection is on for both blocking and attacking, each costing 4 durability per
			// bullet.
			rwp.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
			rwp.DeflectionDuringBlock.DurabilityLoss = 4f;
			rwp.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
			rwp.DeflectionOnAttack.DurabilityLoss = 4f;

			MWeaponVisuals rwv = new MWeaponVisuals();
			// The machete sets a holster texture, as the katana does.
			rwv.SetModelTexture("MacheteM");
			rwv.SetDrawnTexture("MacheteD");
			rwv.SetSheathedTexture("MacheteS");
			rwv.SetHolsterTexture("MacheteH");
			rwv.AnimBlockUpper = "UpperBlockMelee";
			rwv.AnimMeleeAttack1 = "UpperMelee1H1";
			rwv.AnimMeleeAttack2 = "UpperMelee1H2";
			rwv.AnimMeleeAttack3 = "UpperMelee1H3";
			rwv.AnimFullJumpAttack = "FullJumpAttackMelee";
			// The sheathed draw animation fits spawnsInSheath being true in the constructor call
			// above.
			rwv.AnimDraw = "UpperDrawMeleeSheathed";
			rwv.AnimCrouchUpper = "UpperCrouchMelee";
			rwv.AnimIdleUpper = "UpperIdleMelee";
			rwv.AnimJumpKickUpper = "UpperJumpKickMelee";
			rwv.AnimJumpUpper = "UpperJumpMelee";
			rwv.AnimJumpUpperFalling = "UpperJumpFallingMelee";
			rwv.AnimKickUpper = "UpperKickMelee";
			rwv.AnimStaggerUpper = "UpperStagger";
			rwv.AnimRunUpper = "UpperRunMelee";
			rwv.AnimWalkUpper = "UpperWalkMelee";
			rwv.AnimFullLand = "FullLandMelee";
			rwv.AnimToggleThrowingMode = "UpperToggleThrowing";

			SetPropertiesAndVisuals(rwp, rwv);
		}

		public WpnMachete(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// Copy passes this instance's Properties and Visuals to the new machete and carries
			// over the current durability value.
			return new WpnMachete(Properties, Visuals){ Durability = { CurrentValue = Durability.CurrentValue } };
		}

        public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
        {
            // The velocity is read and written back unchanged, so unlike the katana's 0.9 scaling
            // the machete keeps its full throw speed and spin.
            Vector2 vel = thrownWeaponItem.Body.GetLinearVelocity();
            thrownWeaponItem.Body.SetLinearVelocity(vel);
            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }

		//
		//Behaviour methods
		//

		public override void Destroyed(Player ownerPlayer)
		{
			SoundHandler.PlaySound("DestroyMetal", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);
			// The debris spawns 16 units off the owner's position on Y and lasts 8.
			Vector2 debrisPos = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
			string[] textures = { "", "MetalDebris00A", "MacheteDebris1" };
			float duration = 8f;
			ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisPos, duration, textures);
		}
	}
}
