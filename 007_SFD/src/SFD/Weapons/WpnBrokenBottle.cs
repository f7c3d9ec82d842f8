/*
 * Builds the broken bottle, ID 35, which is the weapon an intact bottle turns into when its
 * durability runs out. The constructor fills the stat block and visuals, then passes them to
 * SetPropertiesAndVisuals. Unlike the intact bottle, it names no replacement weapon, uses the
 * slash swing sound and the HIT_S hit effect, and loses less durability on a clean player hit.
 * Destroyed plays the glass-break sound and effect, Copy clones the weapon with its durability,
 * and throws leave 25 percent faster horizontally.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Objects;
using SFD.Materials;

namespace SFD.Weapons
{
	public class WpnBrokenBottle : MWeapon
	{

		#region Constructor

		public WpnBrokenBottle()
		{
			// Throwing is 14, above the intact bottle's 10, while melee Damage is 7, slightly
			// below it.
			MWeaponProperties properties = new MWeaponProperties
				(
					35,								//ID
					"Broken_Bottle",						//Name


					7f,								//Damage
					14f,							//Throwing
					"MeleeSlash",					//Sound melee swing
					"MeleeHitBlunt",				//Sound melee hit
					"HIT_S",						//Sound melee hit effect
					"MeleeBlock",					//Sound melee block
					"HIT",							//Sound melee block effect
					"MeleeDraw",					//sound melee draw weapon
					"Bottle00Broken",				//Texture name
					false,							//Can snag projectiles
					WeaponCategory.Melee,			//Category
					true							//Allow aim while running
				);

			properties.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
			properties.WeaponMaterial = MaterialDatabase.Get("glass");
			properties.DurabilityLossOnHitObjects = 100f;
			// A clean player hit costs 35 durability instead of the intact bottle's 100. A
			// blocking player costs 50 and an object 100, so being blocked wears it more than
			// landing a hit.
			properties.DurabilityLossOnHitPlayers = 35f;
			properties.DurabilityLossOnHitBlockingPlayers = 50f;
			properties.ThrownDurabilityLossOnHitPlayers = 35f;
			properties.ThrownDurabilityLossOnHitBlockingPlayers = 50f;

			// Bullets are absorbed both while blocking and while attacking, and each costs 100
			// durability.
			properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionDuringBlock.DurabilityLoss = 100f;
			properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionOnAttack.DurabilityLoss = 100f;

			MWeaponVisuals visuals = new MWeaponVisuals();

			#region Visuals

			//Textures
			visuals.SetModelTexture("Bottle00Broken");		//In game texture
			visuals.SetDrawnTexture("Bottle00BrokenD");			//When player draws it
			visuals.SetSheathedTexture("");					//When player sheathes it

			//Animation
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

			#endregion

			// Every field is set before this single hand-off to the base class.
			SetPropertiesAndVisuals(properties, visuals);

		}

		#endregion

		#region Destroyed

		public override void Destroyed(Player ownerPlayer)
		{
			// Same glass sound and effect as the intact bottle, placed at the owner's position in
			// the owner's GameWorld.
			SoundHandler.PlaySound("DestroyGlass", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyGlass", ownerPlayer.Position, ownerPlayer.GameWorld);
		}

		#endregion

		#region Cloning

		public WpnBrokenBottle(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			this.SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// The clone gets this instance's Properties and Visuals through the cloning
			// constructor. Its durability is then set to the current value.
			MWeapon w = new WpnBrokenBottle(this.Properties, this.Visuals);
			w.Durability.CurrentValue = this.Durability.CurrentValue;
			return w;
		}

		#endregion

		#region Overridden methods
		public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
		{
			// Horizontal speed is multiplied by 1.25 and vertical speed is left unchanged, so (12,
			// -6) becomes (15, -6).
			Vector2 CurrentVelocity = thrownWeaponItem.Body.GetLinearVelocity();
			CurrentVelocity.X = CurrentVelocity.X * 1.25f;
			CurrentVelocity.Y = CurrentVelocity.Y * 1.00f;
			thrownWeaponItem.Body.SetLinearVelocity(CurrentVelocity);
		}
		#endregion
	}
}
