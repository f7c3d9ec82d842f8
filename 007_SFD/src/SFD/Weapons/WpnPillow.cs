/*
 * Builds the pillow, a two-handed melee weapon with ID 47 and its own pillow material. The
 * constructor sets its stats and its paper and block sounds, and charges 10 durability for every
 * kind of hit and absorbed bullet. It names no replacement weapon, then fills the visuals and
 * passes both to SetPropertiesAndVisuals. Destroyed plays only the paper effect, and Copy clones
 * the weapon with its current durability.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Objects;
using SFD.Materials;

namespace SFD.Weapons
{
	public class WpnPillow : MWeapon
	{
		#region Constructor

		public WpnPillow()
		{
			// Throwing is 1, far below melee Damage 7. The hit sound is the block sound, and both
			// the hit and block effects are the paper one.
			MWeaponProperties properties = new MWeaponProperties
				(
					47,								//ID
					"Pillow",						//Name
					
					7f,								//Damage
					1f,							//Throwing
					"MeleeSwing",					//Sound melee swing
					"MeleeBlock",					//Sound melee hit
					"BulletHitPaper",				//Sound melee hit effect
					"MeleeBlock",					//Sound melee block
					"BulletHitPaper",				//Sound melee block effect
					"MeleeDraw",					//sound melee draw weapon
					"Pillow00",						//Texture name
					false,							//Can snag projectiles
					WeaponCategory.Melee,			//Category
					true							//Allow aim while running
				);

			properties.MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded;
			properties.WeaponMaterial = MaterialDatabase.Get("pillow");
			// All five durability costs are 10, so objects, players, blocking players and thrown
			// hits wear the pillow at the same rate.
			properties.DurabilityLossOnHitObjects = 10f;
			properties.DurabilityLossOnHitPlayers = 10f;
			properties.DurabilityLossOnHitBlockingPlayers = 10f;
			properties.ThrownDurabilityLossOnHitPlayers = 10f;
			properties.ThrownDurabilityLossOnHitBlockingPlayers = 10f;

			// Bullets are absorbed while blocking and while attacking, also at 10 durability each.
			properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionDuringBlock.DurabilityLoss = 10f;
			properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionOnAttack.DurabilityLoss = 10f;

			MWeaponVisuals visuals = new MWeaponVisuals();

			#region Visuals
			
			//Textures
			visuals.SetModelTexture("Pillow00");			//In game texture
			visuals.SetDrawnTexture("Pillow00D");			//When player draws it
			visuals.SetSheathedTexture("");				//When player sheathes it

			//Animation
			visuals.AnimBlockUpper = "UpperBlockMelee2H";
			visuals.AnimMeleeAttack1 = "UpperMelee2H1";
			visuals.AnimMeleeAttack2 = "UpperMelee2H2";
			visuals.AnimMeleeAttack3 = "UpperMelee2H3";
			visuals.AnimFullJumpAttack = "FullJumpAttackMelee";
			visuals.AnimDraw = "UpperDrawMelee";
			visuals.AnimCrouchUpper = "UpperCrouchMelee";
			visuals.AnimIdleUpper = "UpperIdleMelee";
			visuals.AnimJumpKickUpper = "UpperJumpKickMelee";
			visuals.AnimJumpUpper = "UpperJumpMelee2H";
			visuals.AnimJumpUpperFalling = "UpperJumpFallingMelee2H";
			visuals.AnimKickUpper = "UpperKickMelee";
			visuals.AnimStaggerUpper = "UpperStagger";
			visuals.AnimRunUpper = "UpperRunMelee";
			visuals.AnimWalkUpper = "UpperWalkMelee";
			visuals.AnimFullLand = "FullLandMelee";
			visuals.AnimToggleThrowingMode = "UpperToggleThrowing";
			#endregion
			
			SetPropertiesAndVisuals(properties, visuals);
		}

		#endregion

		#region Destroyed

		public override void Destroyed(Player ownerPlayer)
		{
			// Only the paper effect plays here, with no sound and no debris.
			EffectHandler.PlayEffect("BulletHitPaper", ownerPlayer.Position, ownerPlayer.GameWorld);
		}
		#endregion

		#region Cloning

		public WpnPillow(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			this.SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// The clone shares the Properties and Visuals passed in, and durability is copied
			// afterwards to match this instance.
			MWeapon w = new WpnPillow(this.Properties, this.Visuals);
			w.Durability.CurrentValue = this.Durability.CurrentValue;
			return w;
		}

		#endregion
	}
}
