/*
 * Defines the pipe wrench, weapon ID 4, as a one-handed metal melee weapon with blunt hit sounds
 * that does not spawn sheathed. Its durability and bullet deflection numbers match the katana and
 * machete. Its visuals set model, drawn and sheathed textures but no holster texture. It uses the
 * plain, not the sheathed, draw animation. Breaking plays metal destruction sound and effects and
 * spawns pipe and metal debris at the owner.
 */
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Materials;
using SFD.Objects;
using SFD.Projectiles;
using SFD;

namespace SFD.Weapons
{
	public class WpnPipeWrench : MWeapon
	{
		public WpnPipeWrench()
		{
			// The hit sounds are "MeleeHitBlunt" and "HIT_B", where the bladed weapons use the
			// sharp variants.
			MWeaponProperties rwp = new MWeaponProperties(4, "Pipe_Wrench", 7.5f, 11f, "MeleeSwing", "MeleeHitBlunt", "HIT_B", "MeleeBlock", "HIT", "MeleeDraw", "WpnPipeWrench", false, WeaponCategory.Melee, false);
			rwp.MeleeWeaponType = MeleeWeaponTypeEnum.OneHanded;
			rwp.WeaponMaterial = MaterialDatabase.Get("metal");
			rwp.DurabilityLossOnHitObjects = 4f;
			rwp.DurabilityLossOnHitPlayers = 8f;
			rwp.DurabilityLossOnHitBlockingPlayers = 4f;
			rwp.ThrownDurabilityLossOnHitPlayers = 20f;
			rwp.ThrownDurabilityLossOnHitBlockingPlayers = 10f;
			// The wrench deflects bullets both while blocking and while attacking, losing 4
			// durability each time.
			rwp.DeflectionDuringBlock.DeflectType = DeflectBulletType.Deflect;
			rwp.DeflectionDuringBlock.DurabilityLoss = 4f;
			rwp.DeflectionOnAttack.DeflectType = DeflectBulletType.Deflect;
			rwp.DeflectionOnAttack.DurabilityLoss = 4f;

			MWeaponVisuals rwv = new MWeaponVisuals();
			// No SetHolsterTexture call, so the holster texture stays at whatever MWeaponVisuals
			// defaults to.
			rwv.SetModelTexture("PipeM");
			rwv.SetDrawnTexture("PipeD");
			rwv.SetSheathedTexture("PipeS");
			rwv.AnimBlockUpper = "UpperBlockMelee";
			rwv.AnimMeleeAttack1 = "UpperMelee1H1";
			rwv.AnimMeleeAttack2 = "UpperMelee1H2";
			rwv.AnimMeleeAttack3 = "UpperMelee1H3";
			rwv.AnimFullJumpAttack = "FullJumpAttackMelee";
			// "UpperDrawMelee" rather than the sheathed draw, matching spawnsInSheath false.
			rwv.AnimDraw = "UpperDrawMelee";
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

		public WpnPipeWrench(MWeaponProperties rwp, MWeaponVisuals rwv)
		{
			SetPropertiesAndVisuals(rwp, rwv);
		}

		public override MWeapon Copy()
		{
			// Copy passes this instance's Properties and Visuals to the new wrench and carries
			// over the current durability value.
			return new WpnPipeWrench(Properties, Visuals){ Durability = { CurrentValue = Durability.CurrentValue } };
		}

		//
		//Behaviour methods
		//

		public override void Destroyed(Player ownerPlayer)
		{
			SoundHandler.PlaySound("DestroyMetal", ownerPlayer.GameWorld);
			EffectHandler.PlayEffect("DestroyMetal", ownerPlayer.Position, ownerPlayer.GameWorld);
			// The debris spawns 16 units off the owner's position on Y and lasts 8; the texture
			// list puts the pipe piece before the metal one.
			Vector2 debrisPos = new Vector2(ownerPlayer.Position.X, ownerPlayer.Position.Y + 16f);
			string[] textures = { "", "PipeDebris1", "MetalDebris00A" };
			float duration = 8f;
			ownerPlayer.GameWorld.SpawnDebris(ownerPlayer.ObjectData, debrisPos, duration, textures);
		}
		}
	}
