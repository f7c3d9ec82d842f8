/*
 * Defines the grenade throwable. The default constructor builds the grenade's properties and
 * visuals, and the two-argument constructor reuses an existing pair, which is how Copy duplicates
 * a weapon. OnThrow and OnDrop do the same thing where the player's GameOwner is not Client: when
 * the throwable is activated, they move the remaining deadline timer onto the spawned
 * ObjectGrenadeThrown as its ExplosionTimer. Sounds and the pin tile from OnBeginCharge happen
 * only where GameOwner is not Server, so an owner that is neither Client nor Server runs both
 * halves.
 */
using System;
using SFD.Objects;
using SFD.Weapons;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    /// <summary>
    /// Weapon, Grenades.
    /// </summary>
    public class WpnGrenades : TWeapon
    {
        public WpnGrenades()
            : base()
        {
            TWeaponProperties weaponProperties = new TWeaponProperties(
                20, "Grenades", "WpnGrenades", false, WeaponCategory.Supply);

            weaponProperties.MaxCarriedTotalThrowables = 5;
            weaponProperties.NumberOfThrowables = 3;

            weaponProperties.ThrowObjectID = "WpnGrenadesThrown";
            // Evaluates to 2550, the deadline value that OnDeadline reacts to.
            weaponProperties.ThrowDeadlineTimer = 30f * 85f;

            weaponProperties.DrawSoundID = "Weapon.Thrown.Grenades.Draw";
            weaponProperties.AimStartSoundID = "PistolAim";

            TWeaponVisuals weaponVisuals = new TWeaponVisuals();
            weaponVisuals.SetModelTexture("GrenadeM");
            // SetDrawnTexture also stores GrenadeT under the empty postfix key. No throwing
            // texture name is set yet, so it becomes the throwing texture as well.
            weaponVisuals.SetDrawnTexture("GrenadeT");

            weaponVisuals.AnimDraw = "UpperDrawThrown";
            weaponVisuals.AnimManualAim = "ManualAimThrown";
            weaponVisuals.AnimManualAimStart = "ManualAimThrownStart";

            weaponVisuals.AnimCrouchUpper = "UpperCrouch";
            weaponVisuals.AnimIdleUpper = "UpperIdle";
            weaponVisuals.AnimJumpKickUpper = "UpperJumpKick";
            weaponVisuals.AnimJumpUpper = "UpperJump";
            weaponVisuals.AnimJumpUpperFalling = "UpperJumpFalling";
            weaponVisuals.AnimKickUpper = "UpperKick";
            weaponVisuals.AnimStaggerUpper = "UpperStagger";

            weaponVisuals.AnimRunUpper = "UpperRun";
            weaponVisuals.AnimWalkUpper = "UpperWalk";

            weaponVisuals.AnimFullLand = "FullLandThrown";

            weaponVisuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            this.SetPropertiesAndVisuals(weaponProperties, weaponVisuals);
            // Starts with the per-pickup count (3), read through Properties after
            // SetPropertiesAndVisuals has run.
            this.NumberOfThrowablesLeft = this.Properties.NumberOfThrowables;
        }

        /// <summary>
        /// Keeps the given properties and visuals objects instead of building new ones. The
        /// remaining count starts from their NumberOfThrowables.
        /// </summary>
        public WpnGrenades(TWeaponProperties throwableProperties, TWeaponVisuals throwableVisuals)
            : base()
        {
            this.SetPropertiesAndVisuals(throwableProperties, throwableVisuals);
            this.NumberOfThrowablesLeft = throwableProperties.NumberOfThrowables;

        }

        /// <summary>
        /// Throw forwards in the player's direction corrected with aim direction
        /// </summary>
        /// <param name="e"></param>
        public override void OnThrow(TWeaponOnThrowArgs e)
        {
            // The sound runs only on a non-server owner, and the timer hand-off below runs only on
            // a non-client owner.
            if (e.Player.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("GrenadeThrow", e.Player.Position, e.Player.GameWorld);
            }

            if (e.Player.GameOwner != GameOwnerEnum.Client)
            {
                if (e.ThrowableIsActivated)
                {
                    // The direct cast throws InvalidCastException if the thrown object is not an
                    // ObjectGrenadeThrown.
                    ObjectGrenadeThrown grenade = (ObjectGrenadeThrown)e.ThrowableObjectData;
                    grenade.ExplosionTimer = e.ThrowableDeadlineTimer;
                }
            }
        }

        public override void OnBeginCharge(TWeaponOnBeginChargeArgs e)
        {
            if (e.Player.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("GrenadeSafe", e.Player.Position, e.Player.GameWorld);

                // The pin spawns behind the player and flies backwards. With LastDirectionX = 1,
                // the offset is (-5, 7) and the direction is (-2, 2).
                Vector2 position = e.Player.Position + new Vector2(-e.Player.LastDirectionX * 5f, 7);
                Vector2 direction = new Vector2(-e.Player.LastDirectionX * 2f, 2f);

                e.Player.GameWorld.CreateLocalTile("WpnGrenadePin", position, 
                    Constants.RANDOM.NextFloat(-3f, 3f), 
                    (short)e.Player.LastDirectionX, 
                    direction, 
                    Constants.RANDOM.NextFloat(-3f, 3f));
            }
        }


        /// <summary>
        /// Sets the explosion timer of a dropped activated grenade
        /// </summary>
        /// <param name="e"></param>
        public override void OnDrop(TWeaponOnThrowArgs e)
        {
            // Does the same as OnThrow but plays no sound, so a dropped live grenade keeps its
            // remaining fuse.
            if (e.Player.GameOwner != GameOwnerEnum.Client)
            {
                if (e.ThrowableIsActivated)
                {
                    ObjectGrenadeThrown grenade = (ObjectGrenadeThrown)e.ThrowableObjectData;
                    grenade.ExplosionTimer = e.ThrowableDeadlineTimer;
                }
            }
        }

        /// <summary>
        /// Drop this weapon
        /// </summary>
        /// <param name="e"></param>
        public override void OnDeadline(TWeaponOnDeadlineArgs e)
        {
            // When the deadline is reached, the weapon is dropped and not thrown.
            e.Action = TWeaponDeadlineAction.Drop;
        }

        /// <summary>
        /// Creates a copy of this grenades throwable
        /// </summary>
        /// <returns></returns>
        public override TWeapon Copy()
        {
            // The object initializer runs after the constructor, so it replaces the full starting
            // count with this instance's remaining count. Properties and Visuals are shared with
            // the copy.
            return new WpnGrenades(this.Properties, this.Visuals) { NumberOfThrowablesLeft = this.NumberOfThrowablesLeft };
        }
    }
}
