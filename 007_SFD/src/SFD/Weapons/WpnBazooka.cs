/*
 * Defines the bazooka as a ranged weapon. The parameterless constructor fills a property block and
 * rifle-style visuals and passes them to the base, and the two-argument constructor reuses given
 * blocks for Copy. Unlike the assault rifle and carbine, it overrides no reload-start hook, so no
 * magazine is spawned. Its reload and draw overrides only play sounds, and only when the player's
 * GameOwner is not Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnBazooka : RWeapon
    {
        public WpnBazooka() : base()
        {
            // The values are bound by the RWeaponProperties parameter order, so any change must
            // keep each value in its position; the weapon is filed as Primary.
            RWeaponProperties properties = new RWeaponProperties(
                17,
                "Bazooka",
                1,
                1,
                2,
                2,
                -1,
                500,
                0,
                1,
                17,
                "",
                0.0f,
                new Vector2(10f, -4f),
                "MuzzleFlashBazooka",
                "Bazooka",
                "BazookaDraw",
                "BazookaReload",
                "OutOfAmmoHeavy",
                "WpnBazooka",
                false,
                WeaponCategory.Primary
            );
            // Uses the same (0, 1) aim offset as the other rifles in this folder.
            properties.CursorAimOffset = new Vector2(0f, 1f);

            // AnimDraw is "UpperDrawRifle", which is the name OnSubAnimationEvent checks, so
            // renaming one without the other silences the draw sounds.
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("BazookaM");
            visuals.SetDrawnTexture("BazookaD");
            visuals.SetSheathedTexture("BazookaS");
            visuals.SetThrowingTexture("BazookaThrowing");
            visuals.AnimIdleUpper = "UpperIdleRifle";
            visuals.AnimCrouchUpper = "UpperCrouchRifle";
            visuals.AnimJumpKickUpper = "UpperJumpKickRifle";
            visuals.AnimJumpUpper = "UpperJumpRifle";
            visuals.AnimJumpUpperFalling = "UpperJumpFallingRifle";
            visuals.AnimKickUpper = "UpperKickRifle";
            visuals.AnimStaggerUpper = "UpperStaggerHandgun";
            visuals.AnimRunUpper = "UpperRunRifle";
            visuals.AnimWalkUpper = "UpperWalkRifle";
            visuals.AnimUpperHipfire = "UpperHipfireRifle";
            visuals.AnimFireArmLength = 2f;
            visuals.AnimDraw = "UpperDrawRifle";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            // Both blocks are complete before they are handed to the base.
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Used by Copy; ammo counters and LazerUpgrade are filled in afterwards rather than taken
        /// from these arguments.
        /// </summary>
        public WpnBazooka(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Reload sound timing differs from the rifles: "BazookaReload" plays on entering frame 3
        /// of the reload sub-animation, once per entry, at the player's position.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 3)
                    {
                        SoundHandler.PlaySound("BazookaReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the magazines in the weapon, the rounds in the active magazine, the spare
        /// magazines and LazerUpgrade onto a weapon built from the same blocks; any other
        /// per-instance state is not carried into the copy.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnBazooka(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// On entering frame 1 of "UpperDrawRifle" it plays "Draw1", and on frame 6 it plays
        /// DrawSoundID. Other animations and frames, and Server-owned players, produce no sound.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animationEvent == AnimationEvent.EnterFrame)
                {
                    if (animationData.Name == "UpperDrawRifle")
                    {
                        if (currentFrameIndex == 1)
                        {
                            SoundHandler.PlaySound("Draw1", player.GameWorld);
                        }
                        if (currentFrameIndex == 6)
                        {
                            SoundHandler.PlaySound(Properties.DrawSoundID, player.GameWorld);
                        }
                    }
                }
            }
        }
    }
}
