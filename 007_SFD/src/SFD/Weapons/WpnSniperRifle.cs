/*
 * Defines the sniper rifle as a ranged weapon: the parameterless constructor builds its default
 * properties and visuals, and Copy goes through the second constructor to clone it along with its
 * ammo state. After each shot, OnSetPostFireAction gives the player a bolt-action upper-body
 * animation, chosen by whether the player is manually aiming. That animation, the reload animation
 * and the draw animation then call back into the frame hooks below, which spawn the spent shell
 * and play sounds. Every hook returns early when the player's GameOwner is the server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnSniperRifle : RWeapon
    {
        public WpnSniperRifle() : base()
        {
            // Positional arguments in RWeaponProperties' constructor order; keep the count and
            // order aligned with that constructor when editing.
            RWeaponProperties properties = new RWeaponProperties(
                9,
                "SniperRifle",
                1,
                6,
                2,
                2,
                -1,
                800,
                0,
                1,
                9,
                "ShellBig",
                0.0f,
                new Vector2(14f, -2f),
                "MuzzleFlashL",
                "Sniper",
                "SniperDraw",
                "SniperReload",
                "OutOfAmmoHeavy",
                "WpnSniperRifle",
                false,
                WeaponCategory.Primary
            );
            // Set after construction because these two values are not part of the constructor's
            // parameter list.
            properties.CursorAimOffset = new Vector2(0f, 1f);
            properties.LazerPosition = new Vector2(14f, -0.5f);

            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("SniperM");
            visuals.SetDrawnTexture("SniperD");
            visuals.SetSheathedTexture("SniperS");
            visuals.SetThrowingTexture("SniperThrowing");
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
            // OnSubAnimationEvent compares against this exact name to time the draw sounds, so
            // renaming it here silences them unless that check changes too.
            visuals.AnimDraw = "UpperDrawRifle";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Used by Copy to rebuild a rifle from existing properties and visuals instead of the
        /// defaults above.
        /// </summary>
        public WpnSniperRifle(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            // Reload sound plays only off the server, once, when the reload sub-animation enters
            // frame 3.
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 3)
                    {
                        // Unlike the bolt and draw sounds, this call passes player.Position along
                        // with the world.
                        SoundHandler.PlaySound("SniperReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after firing; the override replaces the player's upper-body animation with a
        /// bolt-action cycle matching the current pose, manual aim or hip fire.
        /// </summary>
        public override void OnSetPostFireAction(Player player)
        {
            if (player.CurrentAction == PlayerAction.ManualAim)
            {
                player.AnimationUpperOverride = new PlayerPostFireAnimation_BoltActionManualAim(player, this);
            }
            else
            {
                player.AnimationUpperOverride = new PlayerPostFireAnimation_BoltActionHipFire(player, this);
            }
        }

        /// <summary>
        /// Drives the bolt-action cycle started by OnSetPostFireAction: entering frame 1 ejects a
        /// shell (when the weapon has a ShellID) and plays the first bolt sound, entering frame 3
        /// plays the second; other frames do nothing.
        /// </summary>
        public override void OnPostFireAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 1)
                    {
                        if (Properties.ShellID != "")
                        {
                            // The shell is spawned with SpawnUnsyncedShell inside the non-server
                            // branch.
                            SpawnUnsyncedShell(player, Properties.ShellID);
                        }
                        SoundHandler.PlaySound("SniperBoltAction1", player.GameWorld);
                    }
                    else if (subAnim.GetCurrentFrameIndex() == 3)
                    {
                        SoundHandler.PlaySound("SniperBoltAction2", player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// The copy gets the same Properties and Visuals plus the magazine counts, rounds left and
        /// laser upgrade; any other per-instance state keeps the new object's defaults.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnSniperRifle(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// Only the UpperDrawRifle animation is handled: frame 1 plays the generic "Draw1" sound
        /// and frame 6 the weapon's DrawSoundID, so a draw shows two sounds in that order.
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
