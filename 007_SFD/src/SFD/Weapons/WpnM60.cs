/*
 * Defines the M60 as a ranged weapon with the shared rifle visuals. The parameterless constructor
 * fills its property and visuals blocks and passes them to the base, and the second constructor
 * serves Copy. Like the bazooka, it spawns no magazine on reload. Its reload and draw hooks play
 * sounds only when the player's GameOwner is not Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnM60 : RWeapon
    {
        public WpnM60() : base()
        {
            // Each value is bound by position in the RWeaponProperties constructor, so the
            // sequence must be kept as is; the category is Primary.
            RWeaponProperties properties = new RWeaponProperties(
                6,
                "M60",
                1,
                100,
                0,
                2,
                -1,
                70,
                0,
                1,
                6,
                "ShellSmall",
                0.12f,
                new Vector2(12f, -2f),
                "MuzzleFlashM",
                "M60",
                "M60Draw",
                "M60Reload",
                "OutOfAmmoHeavy",
                "WpnM60",
                false,
                WeaponCategory.Primary
            );
            // Uses the (0, 1) aim offset shared by the rifles in this folder.
            properties.CursorAimOffset = new Vector2(0f, 1f);

            // AnimDraw must remain "UpperDrawRifle", because the draw-sound override compares
            // against that exact name.
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("M60M");
            visuals.SetDrawnTexture("M60D");
            visuals.SetSheathedTexture("M60S");
            visuals.SetThrowingTexture("M60Throwing");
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

            // The blocks are complete when handed over, so the weapon needs no further setup after
            // construction.
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Gives Copy a way to build an M60 from existing blocks; ammo counters are assigned by
        /// Copy afterwards.
        /// </summary>
        public WpnM60(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Plays "PistolReload" on entering frame 5 of the reload sub-animation. With no
        /// OnReloadStart override, this sound is the only reload effect in this class.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 5)
                    {
                        SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the magazines in the weapon, the rounds in the active magazine, the spare
        /// magazines and LazerUpgrade from this instance; no other state is carried over.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnM60(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// "Draw1" plays on entering frame 1 and DrawSoundID on entering frame 6 of
        /// "UpperDrawRifle". Nothing plays for other animations, other frames or a Server owner.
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
