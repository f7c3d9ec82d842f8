/*
 * Defines the magnum as a Secondary ranged weapon with handgun animations. The parameterless
 * constructor builds and registers its property and visuals blocks, and the second constructor
 * rebuilds from given blocks for Copy. Reloading plays one sound and spawns no magazine. Drawing
 * plays two sounds keyed to "UpperDrawHandgun" frames, and all sounds are skipped when the
 * player's GameOwner is Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnMagnum : RWeapon
    {
        public WpnMagnum() : base()
        {
            // The values are read in the RWeaponProperties parameter order, so they must keep
            // their positions; WeaponCategory.Secondary puts this weapon with the pistol and
            // revolver.
            RWeaponProperties properties = new RWeaponProperties(
                1,
                "Magnum",
                1,
                6,
                3,
                2,
                -1,
                400,
                0,
                1,
                1,
                "ShellSmall",
                0.02f,
                new Vector2(6f, -2f),
                "MuzzleFlashS",
                "Magnum",
                "MagnumDraw",
                "MagnumReload",
                "OutOfAmmoLight",
                "WpnMagnum",
                false,
                WeaponCategory.Secondary
            );
            // Handguns in this folder use an aim offset of (0, 4), while the rifles use (0, 1).
            properties.CursorAimOffset = new Vector2(0f, 4f);

            // The visuals are the handgun set, with AnimFireArmLength 7 in place of the rifles' 2.
            // AnimDraw "UpperDrawHandgun" is the name OnSubAnimationEvent checks.
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("MagnumM");
            visuals.SetDrawnTexture("MagnumD");
            visuals.SetSheathedTexture("MagnumS");
            visuals.SetThrowingTexture("MagnumThrowing");
            visuals.AnimIdleUpper = "UpperIdleHandgun";
            visuals.AnimCrouchUpper = "UpperCrouchHandgun";
            visuals.AnimJumpKickUpper = "UpperJumpKickHandgun";
            visuals.AnimJumpUpper = "UpperJumpHandgun";
            visuals.AnimJumpUpperFalling = "UpperJumpFallingHandgun";
            visuals.AnimKickUpper = "UpperKickHandgun";
            visuals.AnimStaggerUpper = "UpperStaggerHandgun";
            visuals.AnimRunUpper = "UpperRunHandgun";
            visuals.AnimWalkUpper = "UpperWalkHandgun";
            visuals.AnimUpperHipfire = "UpperHipfireHandgun";
            visuals.AnimFireArmLength = 7f;
            visuals.AnimDraw = "UpperDrawHandgun";
            visuals.AnimManualAim = "ManualAimHandgun";
            visuals.AnimManualAimStart = "ManualAimHandgunStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            // Both blocks are filled before they are handed to the base.
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Used by Copy; ammo counters and LazerUpgrade are set afterwards.
        /// </summary>
        public WpnMagnum(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// "MagnumReloadEnd" plays on entering frame 4 of the reload sub-animation, the same frame
        /// and sound as the revolver.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 4)
                    {
                        SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a magnum from the same blocks and carries over the magazines in the weapon, the
        /// rounds in the active magazine, the spare magazines and LazerUpgrade; other per-instance
        /// state is not copied.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnMagnum(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// The name test is "UpperDrawHandgun", not the rifle name, so it matches the AnimDraw set
        /// in the constructor. Frame 1 plays "Draw1" and frame 6 plays DrawSoundID.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animationEvent == AnimationEvent.EnterFrame)
                {
                    if (animationData.Name == "UpperDrawHandgun")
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
