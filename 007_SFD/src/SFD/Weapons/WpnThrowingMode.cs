/*
 * Builds the animation set a player uses while in throwing mode and publishes it through the
 * static Player.ThrowingModeVisuals. Each call to Init creates a fresh TWeaponVisuals and replaces
 * whatever that field held.
 */
namespace SFD.Weapons
{
    /// <summary>
    /// The visuals used by a player in throwing mode.
    /// </summary>
    public static class WpnThrowingMode
    {
        public static void Init()
        {
            TWeaponVisuals visuals = new TWeaponVisuals();
            visuals.AnimDraw = "UpperDrawThrown";
            visuals.AnimManualAim = "ManualAimThrown";
            visuals.AnimManualAimStart = "ManualAimThrownStart";
            visuals.AnimCrouchUpper = "UpperCrouch";
            visuals.AnimIdleUpper = "UpperIdle";
            visuals.AnimJumpKickUpper = "UpperJumpKick";
            visuals.AnimJumpUpper = "UpperJump";
            visuals.AnimJumpUpperFalling = "UpperJumpFalling";
            visuals.AnimKickUpper = "UpperKick";
            visuals.AnimStaggerUpper = "UpperStagger";
            visuals.AnimRunUpper = "UpperRun";
            visuals.AnimWalkUpper = "UpperWalk";
            visuals.AnimFullLand = "FullLandThrown";
            // Same toggle animation name the sniper rifle's visuals use, so switching into and out
            // of throwing mode plays one animation either way.
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";
            Player.ThrowingModeVisuals = visuals;
        }
    }
}
