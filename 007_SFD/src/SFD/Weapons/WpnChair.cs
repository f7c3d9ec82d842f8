/*
 * Builds the chair, a two-handed wooden melee weapon with ID 32. The constructor sets its stats,
 * durability costs, bullet absorption, textures and the two-handed animation set, then passes them
 * to SetPropertiesAndVisuals. When its durability runs out, it names ID 33, the chair leg, as its
 * replacement. OnThrowWeaponItem slows both the spin and the flight of a thrown chair before the
 * base handler runs. Destroyed plays wood sounds and effects and scatters two kinds of wood debris
 * near the owner. Copy clones the weapon and keeps its current durability.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Objects;
using SFD.Materials;

namespace SFD.Weapons
{
	public class WpnChair : MWeapon
	{
		#region Constructor

		public WpnChair()
		{
			// Damage 9 and Throwing 18 are both higher than those of the smaller weapons built
			// from a chair.
			MWeaponProperties properties = new MWeaponProperties
				(
					32,								//ID
					"Chair",						//Name

					9f,								//Damage
					18f,							//Throwing
					"MeleeSwing",					//Sound melee swing
					"MeleeHitBlunt",				//Sound melee hit
					"HIT_B",						//Sound melee hit effect
					"MeleeBlock",					//Sound melee block
					"HIT",							//Sound melee block effect
					"MeleeDraw",					//sound melee draw weapon
					"Chair00",						//Texture name
					false,							//Can snag projectiles
					WeaponCategory.Melee,			//Category
					true							//Allow aim while running
				);

			// Two-handed, and the block, attack, crouch, idle, jump, run and walk animations below
			// use the matching 2H names.
			properties.MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded;
			properties.WeaponMaterial = MaterialDatabase.Get("wood");
			// Hitting an object or a blocking player costs 35 durability. A clean player hit costs
			// 100, whether the chair is swung or thrown.
			properties.DurabilityLossOnHitObjects = 35f;
			properties.DurabilityLossOnHitPlayers = 100f;
			properties.DurabilityLossOnHitBlockingPlayers = 35f;
			properties.ThrownDurabilityLossOnHitPlayers = 100f;
			properties.ThrownDurabilityLossOnHitBlockingPlayers = 35f;
			// 33 is the ID set in the WpnChairLeg constructor, so a spent chair leaves a chair leg
			// behind.
			properties.ReplacementWeaponID = 33;			//Replacement weapon when durability runs out

			// Bullets are absorbed while blocking and while attacking, each costing 30 durability.
			properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionDuringBlock.DurabilityLoss = 30f;
			properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionOnAttack.DurabilityLoss = 30f;

			MWeaponVisuals visuals = new MWeaponVisuals();

			#region Visuals

			//Textures
			visuals.SetModelTexture("Chair00");				//In game texture
			visuals.SetDrawnTexture("Chair00D");				//When player draws it
			visuals.SetSheathedTexture("");					//When player sheathes it

 
			//Animation
			visuals.AnimBlockUpper = "UpperBlockMelee2H";
			visuals.AnimMeleeAttack1 = "UpperMelee2H1";
			visuals.AnimMeleeAttack2 = "UpperMelee2H2";
			visuals.AnimMeleeAttack3 = "UpperMelee2H3";
			visuals.AnimFullJumpAttack = "FullJumpAttackMelee";
			visuals.AnimDraw = "UpperDrawMelee";
			visuals.AnimCrouchUpper = "UpperCrouchMelee2H";
			visuals.AnimIdleUpper = "UpperIdleMelee2H";
			visuals.AnimJumpKickUpper = "UpperJumpKickMelee"; 
			visuals.AnimJumpUpper = "UpperJumpMelee2H";
			visuals.AnimJumpUpperFalling = "UpperJumpFallingMelee2H"; 
			visuals.AnimKickUpper = "UpperKickMelee"; 
			visuals.AnimStaggerUpper = "UpperStagger"; 
			visuals.AnimRunUpper = "UpperRunMelee2H"; 
			visuals.AnimWalkUpper = "UpperWalkMelee2H";
			visuals.AnimFullLand = "FullLandMelee";
			visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

			#endregion
			
			SetPropertiesAndVisuals(properties, visuals);
		}

		#endregion

		#region OnThrowWeaponItem

		public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
		{
			// Spin and velocity are both damped by 0.85 before the base handler, so the base works
			// on the slowed body. For example, a spin of 10 drops to 8.5.
			thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.85f);

			Vector2 CurrentVelocity = thrownWeaponItem.Body.GetLinearVelocity();
			// Both components are scaled alike, which keeps the throw direction and cuts speed by
			// 15 percent: (20, -10) becomes (17, -8.5).
			CurrentVelocity.X = CurrentVelocity.X * 0.85f;
			CurrentVelocity.Y = CurrentVelocity.Y * 0.85f;
			thrownWeaponItem.Body.SetLinearVelocity(CurrentVelocity);

			base.OnThrowWeaponItem(player, thrownWeaponItem);
		}

		#endregion

		#region Destroyed

		public override void Destroyed(Player ownerPlayer)
		{
			SoundHandler.PlaySound("DestroyWood", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyWood", ownerPlayer.Position, ownerPlayer.GameWorld);

			// Debris starts 16 units along Y from the owner's position. It is drawn from the two
			// wood textures and given a velocity value of 8.
			Vector2 position = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
			string[] debrisTextures = new string[] { "WoodDebris00A", "WoodDebris00B" };
			float debrisVelocity = 8f;
			ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, position, debrisVelocity, debrisTextures);
		}

		#endregion

		#region Cloning

		public WpnChair(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			this.SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// The clone is built from this instance's Properties and Visuals, then given the same
			// current durability.
			MWeapon w = new WpnChair(this.Properties, this.Visuals);
			w.Durability.CurrentValue = this.Durability.CurrentValue;
			return w;
		}

		#endregion
	}
}
