/*
 * Builds the cue stick, a two-handed wooden melee weapon with ID 36. The constructor sets its
 * stats, durability costs and two-handed animations, and names ID 37, the cue stick shaft, as its
 * replacement. On a throw, OnThrowWeaponItem turns the body a quarter turn according to the
 * thrower's facing. It then sets a spin whose sign is opposite to the horizontal velocity and
 * whose size depends on how horizontal that velocity is, and finally calls the base handler.
 * Destroyed plays a small break sound with the wood effect and drops cue stick debris. Copy clones
 * the weapon with its durability.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Objects;
using SFD.Materials;

namespace SFD.Weapons
{
	public class WpnCueStick : MWeapon
	{

		#region Constructor

		public WpnCueStick()
		{
			// Damage 13 is the highest of the wooden weapons here, and Throwing is 17.
			MWeaponProperties properties = new MWeaponProperties
				(
					36,								//ID
					"CueStick",				//Name

					13f,								//Damage
					17f,							//Throwing
					"MeleeSwing",					//Sound melee swing
					"MeleeHitBlunt",				//Sound melee hit
					"HIT_B",						//Sound melee hit effect
					"MeleeBlock",					//Sound melee block
					"HIT",							//Sound melee block effect
					"MeleeDraw",					//sound melee draw weapon
					"CueStick00",				//Texture name
					false,							//Can snag projectiles
					WeaponCategory.Melee,			//Category
					true							//Allow aim while running
				);

			properties.MeleeWeaponType = MeleeWeaponTypeEnum.TwoHanded;
			properties.WeaponMaterial = MaterialDatabase.Get("wood");
			properties.DurabilityLossOnHitObjects = 35f;
			// An object or a blocking player costs 35 durability. A clean player hit costs 100,
			// whether the stick is swung or thrown.
			properties.DurabilityLossOnHitPlayers = 100f;
			properties.DurabilityLossOnHitBlockingPlayers = 35f;
			properties.ThrownDurabilityLossOnHitPlayers = 100f;
			properties.ThrownDurabilityLossOnHitBlockingPlayers = 35f;
			// 37 is the ID set in the WpnCueStickShaft constructor, so a worn-out cue stick leaves
			// its shaft.
			properties.ReplacementWeaponID = 37;			//Replacement weapon when durability runs out

			// Bullets are absorbed while blocking and while attacking, each costing 100
			// durability.
			properties.DeflectionDuringBlock.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionDuringBlock.DurabilityLoss = 100f;
			properties.DeflectionOnAttack.DeflectType = DeflectBulletType.Absorb;
			properties.DeflectionOnAttack.DurabilityLoss = 100f;

			MWeaponVisuals visuals = new MWeaponVisuals();

			#region Visuals

			//Textures
			visuals.SetModelTexture("CueStick00");			//In game texture
			visuals.SetDrawnTexture("CueStick00D");				//When player draws it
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

		#region Destroyed

		public override void Destroyed(Player ownerPlayer)
		{
			// The sound is the small break and the effect is the wood one; the two names differ
			// here.
			SoundHandler.PlaySound("DestroySmall", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyWood", ownerPlayer.Position, ownerPlayer.GameWorld);

			Vector2 position = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
			// A single cue stick debris texture is spawned 16 units along Y from the owner, with
			// velocity value 8.
			string[] debrisTextures = new string[] { "CueStick00Debris" };
			float debrisVelocity = 8f;
			ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, position, debrisVelocity, debrisTextures);
		}

		#endregion

		#region Overridden methods
		public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
		{
			// A positive LastDirectionX subtracts a quarter turn (pi/2) from the body's rotation.
			// Zero or a negative value adds one instead, so the stick is turned according to the
			// thrower's facing.
			if (player.LastDirectionX > 0)
			{
				thrownWeaponItem.Body.SetTransform(thrownWeaponItem.Body.Position, thrownWeaponItem.Body.Rotation - (float)Math.PI / 2);
			}
			else
			{
				thrownWeaponItem.Body.SetTransform(thrownWeaponItem.Body.Position, thrownWeaponItem.Body.Rotation + (float)Math.PI / 2);
			}

			Vector2 linVel = thrownWeaponItem.Body.GetLinearVelocity();
			thrownWeaponItem.Body.SetLinearVelocity(linVel);

			Vector2 projUonV;
			Vector2 unitX = Vector2.UnitX;
			// The ratio of the two lengths measures how much of the velocity lies along the x
			// axis. The factor 2 gives the largest possible spin magnitude.
			SFDMath.ProjectUonV(ref linVel, ref unitX, out projUonV);
			float max = 2f * (SFDMath.CalcSafeLength(projUonV) / SFDMath.CalcSafeLength(linVel));
			// Math.Sign makes the spin opposite in sign to the horizontal velocity. With X at 0
			// the spin is 0. A ratio of 0.6 with positive X gives max 1.2 and an angular velocity
			// of -1.2.
			thrownWeaponItem.Body.SetAngularVelocity((float)(-Math.Sign(linVel.X) * max));
			base.OnThrowWeaponItem(player, thrownWeaponItem);
		}
		#endregion

		#region Cloning

		public WpnCueStick(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			this.SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// The clone takes this instance's Properties and Visuals, then copies the current
			// durability.
			MWeapon w = new WpnCueStick(this.Properties, this.Visuals);
			w.Durability.CurrentValue = this.Durability.CurrentValue;
			return w;
		}

		#endregion
	}
}
