/*
 * Defines the pistol as a Secondary ranged weapon with handgun animations. The parameterless
 * constructor builds the property and visuals blocks and registers them, and the second
 * constructor rebuilds from given blocks for Copy. Reloading spawns a magazine at its start and
 * plays a sound on one frame, and drawing plays two sounds on "UpperDrawHandgun" frames. None of
 * these effects run when the player's GameOwner is Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnPistol : RWeapon
    {
        public WpnPistol() : base()
        {
            // The values are read in the RWeaponProperties parameter order, so each must keep its
            // position; the last one files the pistol as Secondary.
            RWeaponProperties properties = new RWeaponProperties(
                24,
                "Pistol",
                1,
                12,
                4,
                2,
                -1,
                200,
                0,
                1,
                24,
                "ShellSmall",
                0.06f,
                new Vector2(5f, -2f),
                "MuzzleFlashS",
                "Pistol",
                "PistolDraw",
                "PistolReload",
                "OutOfAmmoLight",
                "WpnPistol",
                false,
                WeaponCategory.Secondary
            );
            // Handgun aim offset (0, 4), as on the magnum and revolver.
            properties.CursorAimOffset = new Vector2(0f, 4f);

            // These are the handgun visuals, with AnimFireArmLength 7. AnimDraw "UpperDrawHandgun"
            // must match the name OnSubAnimationEvent tests, or the draw sounds stop.
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("PistolM");
            visuals.SetDrawnTexture("PistolD");
            visuals.SetSheathedTexture("PistolS");
            visuals.SetThrowingTexture("PistolThrowing");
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

            // Both blocks are fully set before they are handed to the base.
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Used by Copy to build a pistol from existing blocks; ammo counters and LazerUpgrade are
        /// filled in afterwards.
        /// </summary>
        public WpnPistol(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Plays "PistolReload" on entering frame 4 of the reload sub-animation. The rifles reach
        /// the same sound on frame 5.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 4)
                    {
                        SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Calls SpawnMagazine with "MagSmall", the same name as the carbine. Of the handguns here,
        /// only the pistol spawns a magazine.
        /// </summary>
        public override void OnReloadStart(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                this.SpawnMagazine(player, "MagSmall");
            }
        }

        /// <summary>
        /// Carries over the magazines in the weapon, the rounds in the active magazine, the spare
        /// magazines and LazerUpgrade onto a pistol built from the same blocks; anything else is
        /// not carried over.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnPistol(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// Entering frame 1 of "UpperDrawHandgun" plays "Draw1", and entering frame 6 plays
        /// DrawSoundID. Each sound plays once per pass because only EnterFrame events are handled.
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
