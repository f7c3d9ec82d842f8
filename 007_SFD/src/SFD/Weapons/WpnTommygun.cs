/*
 * Defines the Tommygun, a primary ranged weapon built on RWeapon. The parameterless constructor
 * sets its stats through the positional RWeaponProperties constructor plus aim and laser offsets,
 * then its textures and rifle-style animations. The overrides drop a drum magazine when a reload
 * starts, play sounds on set frames of the reload and draw animations, and damp the weapon when it
 * is thrown. Magazine and sound work is skipped when the player's GameOwner is Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnTommygun : RWeapon
    {
        //unique behavior
        //-ejects magazine on reload start.
        //-plays magazine spawn sound effect on magazine spawn.
        //-plays "pistol reload sound effect" on inserting new mag

        public WpnTommygun() : base()
        {
            RWeaponProperties properties = new RWeaponProperties(
                5,
                "Tommygun",
                1,
                35,
                4,
                2,
                -1,
                105,
                0,
                1,
                5,
                "ShellSmall",
                0.1f,
                new Vector2(10f, -2f),
                "MuzzleFlashM",
                "TommyGun",
                "TommyGunDraw",
                "TommyGunReload",
                "OutOfAmmoHeavy",
                "WpnTommygun",
                false,
                WeaponCategory.Primary
            );
            properties.CursorAimOffset = new Vector2(0f, 1f);
            properties.LazerPosition = new Vector2(12f, -0.5f);

            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("TommyGunM");
            visuals.SetDrawnTexture("TommyGunD");
            visuals.SetSheathedTexture("TommyGunS");
            visuals.SetThrowingTexture("TommyGunThrowing");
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
            // OnSubAnimationEvent checks this exact name, so changing one means changing the
            // other.
            visuals.AnimDraw = "UpperDrawRifle";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            SetPropertiesAndVisuals(properties, visuals);
            CacheDrawnTextures(new string[] { "Reload" });
        }

        /// <summary>
        /// Used by Copy; it skips the stat and texture setup of the parameterless constructor.
        /// </summary>
        public WpnTommygun(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Carries the magazine and round counts, spare magazines and laser upgrade over to a new
        /// Tommygun built from this instance's Properties and Visuals.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnTommygun(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// Plays the reload sound at the player's position on entering frame 4 of the reload
        /// animation.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    int frame = subAnim.GetCurrentFrameIndex();
                    if (frame == 4)
                    {
                        SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Client side only: drops a MagDrum magazine from the player and plays a sound at the
        /// player's position as the reload begins; the server spawns no magazine here.
        /// </summary>
        public override void OnReloadStart(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                this.SpawnMagazine(player, "MagDrum");
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Plays the draw sounds on entering frames 1 and 6 of UpperDrawRifle; other frames and
        /// animations stay silent.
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
                            SoundHandler.PlaySound("TommyGunDraw", player.GameWorld);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales angular and linear velocity by 0.8 before handing the item to the base handler,
        /// so a linear velocity of (10, -5) becomes (8, -4).
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem)
        {
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.8f);
            Vector2 v = thrownWeaponItem.Body.GetLinearVelocity();
            v.X *= 0.8f;
            v.Y *= 0.8f;
            thrownWeaponItem.Body.SetLinearVelocity(v);
            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }
    }
}
