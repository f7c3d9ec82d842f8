/*
 * Builds the chair leg, ID 33, the weapon that a chair turns into when its durability runs out.
 * The constructor fills a wooden, two-handed stat block with lower damage and durability costs
 * than the chair, and it names no replacement weapon. It then fills visuals using the one-handed
 * animation names and passes both to SetPropertiesAndVisuals. Copy clones the weapon with its
 * current durability. Destroyed plays the wood sound and effect and spawns a single kind of wood
 * debris near the owner.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Objects;
using SFD.Materials;

namespace SFD.Weapons
{
	public class WpnChairLeg : MWeapon
	{
		#region Constructor

		public WpnChairLeg()
		{
			// Damage 7.5 and Throwing 9 are both below the chair's values of 9 and 18.
			MWeaponProperties properties = new MWeaponProperties
				(
					33,								//ID
					"Chair_Leg",						//Name

					7.5f,								//Damage
					9f,							//Throwing
					"MeleeSwing",					//Sound melee swing
					"MeleeHitBlunt",				//Sound melee hit
					"HIT_B",						//Sound melee hit effect
					"MeleeBlock",					//Sound melee block
					"HIT",							//Sound melee block effect
					"MeleeDraw",					//sound melee draw weapon
					"ChairLeg",					//Texture name
					false,							//Can snag projectiles
					WeaponCategory.Melee,			//Category
					true							//Allow aim while running
				);

			properties.MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded;
			properties.WeaponMaterial = MaterialDatabase.Get("wood");
			// An object or a blocking player costs 20 durability and a clean player hit costs 35,
			// the same for swung and thrown attacks. No replacement ID is set, so nothing follows
			// the chair leg.
			properties.DurabilityLossOnHitObjects = 20f;
			properties.DurabilityLossOnHitPlayers = 35f;
			properties.DurabilityLossOnHitBlockingPlayers = 20f;
			properties.ThrownDurabilityLossOnHitPlayers = 35f;
			properties.ThrownDurabilityLossOnHitBlockingPlayers = 20f;

			// Bullets are absorbed while blocking and while attacking, at 30 durability each, the
			// same as the chair.
			properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionDuringBlock.DurabilityLoss = 30f;
			properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionOnAttack.DurabilityLoss = 30f;

			MWeaponVisuals visuals = new MWeaponVisuals();

			#region Visuals
			
			//Textures
			visuals.SetModelTexture("ChairLeg");				//In game texture
			visuals.SetDrawnTexture("ChairLegD");				//When player draws it
			visuals.SetSheathedTexture("");					//When player sheathes it
			// Besides the sheathed texture, the holster texture is also set to an empty name.
			visuals.SetHolsterTexture("");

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
			
			// Every property and visual is filled in before this one call passes them to the base
			// class.
			SetPropertiesAndVisuals(properties, visuals);
		}

		#endregion

		#region Cloning

		public WpnChairLeg(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			this.SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// The cloning constructor sets only properties and visuals, so durability is copied
			// across separately afterwards.
			MWeapon w = new WpnChairLeg(this.Properties, this.Visuals);
			w.Durability.CurrentValue = this.Durability.CurrentValue;
			return w;
		}

		#endregion

		#region Destroyed

		public override void Destroyed(Player ownerPlayer)
		{
			SoundHandler.PlaySound("DestroyWood", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyWood", ownerPlayer.Position, ownerPlayer.GameWorld);

			// Debris spawns 16 units along Y from the owner with velocity value 8. Its list holds
			// just one texture, where the chair's has two.
			Vector2 position = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
			string[] debrisTextures = new string[] { "WoodDebris00A" };
			float debrisVelocity = 8f;
			ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, position, debrisVelocity, debrisTextures);
		}
		#endregion
	}
}
