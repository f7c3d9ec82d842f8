/*
 * Defines mines as a throwable Supply weapon. The parameterless constructor fills a property and
 * visuals block, hands them to the base and then starts the remaining count at NumberOfThrowables.
 * The second constructor does the same from given blocks and backs Copy, which then restores the
 * current count. The throw and charge hooks play sounds, skipped when the player's GameOwner is
 * Server, and the deadline hook chooses the drop action.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    /// <summary>
    /// Weapon, Mines.
    /// </summary>
    public class WpnMines : TWeapon
    {
        public WpnMines()
            : base()
        {
            // The positional arguments follow the TWeaponProperties parameter order, and the
            // remaining settings are assigned as properties below.
            TWeaponProperties weaponProperties = new TWeaponProperties(
                44, "Mines", "WpnMines", false, WeaponCategory.Supply);

            // A fresh weapon holds 3 mines; the limit of 5 is kept as a separate setting.
            weaponProperties.MaxCarriedTotalThrowables = 5;
            weaponProperties.NumberOfThrowables = 3;

            weaponProperties.ThrowObjectID = "WpnMineThrown";
            weaponProperties.ThrowDeadlineTimer = 0f;

            weaponProperties.DrawSoundID = "Weapon.Thrown.Mines.Draw";
            weaponProperties.AimStartSoundID = "PistolAim";

            // Only the model and drawn textures are set; the upper-body animations are the generic
            // unarmed-style names plus thrown-specific draw, aim and landing animations.
            TWeaponVisuals weaponVisuals = new TWeaponVisuals();
            weaponVisuals.SetModelTexture("MineM");
            weaponVisuals.SetDrawnTexture("MineT");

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

            // Registers the finished blocks with the base before the count is set.
            this.SetPropertiesAndVisuals(weaponProperties, weaponVisuals);
            // With the values above, the remaining count starts at 3.
            this.NumberOfThrowablesLeft = this.Properties.NumberOfThrowables;
        }

        /// <summary>
        /// Resets the remaining count to the full NumberOfThrowables of the given properties; Copy
        /// replaces it right after.
        /// </summary>
        public WpnMines(TWeaponProperties throwableProperties, TWeaponVisuals throwableVisuals)
            : base()
        {
            this.SetPropertiesAndVisuals(throwableProperties, throwableVisuals);
            this.NumberOfThrowablesLeft = throwableProperties.NumberOfThrowables;
        }

        /// <summary>
        /// Plays "GrenadeThrow", the same throw sound the molotovs use.
        /// </summary>
        public override void OnThrow(TWeaponOnThrowArgs e)
        {
            if (e.Player.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("GrenadeThrow", e.Player.Position, e.Player.GameWorld);
            }
        }

        /// <summary>
        /// Plays "MineArm" at the player's position when charging begins.
        /// </summary>
        public override void OnBeginCharge(TWeaponOnBeginChargeArgs e)
        {
            if (e.Player.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("MineArm", e.Player.Position, e.Player.GameWorld);
            }
        }

        /// <summary>
        /// A mine is dropped at the deadline
        /// </summary>
        public override void OnDeadline(TWeaponOnDeadlineArgs e)
        {
            e.Action = TWeaponDeadlineAction.Drop;
        }

        /// <summary>
        /// The object initializer runs after the constructor, so the reset count is overwritten: a
        /// copy of mines with 1 left is set to 3 by the constructor and ends with 1.
        /// </summary>
        public override TWeapon Copy()
        {
            return new WpnMines(this.Properties, this.Visuals) { NumberOfThrowablesLeft = this.NumberOfThrowablesLeft };
        }
    }
}
