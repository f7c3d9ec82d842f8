/*
 * Defines the sawed-off shotgun, a ranged weapon whose spent shells are held back and ejected
 * together when a reload starts. m_shellsToSpawnOnReload counts them: ConsumeAmmoFromFire adds one
 * per shot, GrabAmmo resets it to the number of empty slots, and OnReloadStart spawns that many
 * shells and zeroes it. Other overrides add draw, reload and end-of-reload sounds and hide the
 * laser during the reload animation. All sound and shell work is skipped when the player's
 * GameOwner is Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnSawedOffShotgun : RWeapon
    {
        /// <summary>
        /// Spent shells waiting to be ejected at the next reload start; only ConsumeAmmoFromFire,
        /// GrabAmmo and OnReloadStart change it, and Copy does not carry it over.
        /// </summary>
        private int m_shellsToSpawnOnReload;

        //Unique behavior
        //-When grabbing ammo, shells spawned when reloading is max rounds - current rounds in weapon.

        public WpnSawedOffShotgun() : base()
        {
            // Uses the positional RWeaponProperties constructor; the named settings after it
            // adjust the aim offset, reload settings and laser position.
            RWeaponProperties properties = new RWeaponProperties(
                10,
                "Sawed-off_Shotgun",
                2,
                1,
                30,
                8,
                0,
                100,
                200,
                6,
                10,
                "",
                0.26f,
                new Vector2(10f, -2f),
                "MuzzleFlashShotgun",
                "SawedOff",
                "SawedOffDraw",
                "SawedOffReload",
                "OutOfAmmoHeavy",
                "WpnSawedOff",
                false,
                WeaponCategory.Primary
            );
            properties.CursorAimOffset = new Vector2(0f, 1f);
            properties.ClearRoundsOnReloadStart = false;
            properties.ReloadPostCooldown = 500;
            properties.LazerPosition = new Vector2(10f, -0.5f);


            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("SawedOffM");
            visuals.SetDrawnTexture("SawedOffD");
            visuals.SetSheathedTexture("SawedOffS");
            visuals.SetHolsterTexture("SawedOffH");
            visuals.SetThrowingTexture("SawedOffThrowing");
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
            // OnSubAnimationEvent matches this draw animation name, and CheckDrawLazerAttachment
            // matches the reload name set below.
            visuals.AnimDraw = "UpperDrawMagnum";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReloadShell";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            SetPropertiesAndVisuals(properties, visuals);
            CacheDrawnTextures(new string[] { "Reload" });
        }

        /// <summary>
        /// Ejects every pending shell at once (for example, two shots since the last reload spawn
        /// two shells), then zeroes the counter. On the server the loop and the reset are skipped,
        /// so the counter keeps its value there.
        /// </summary>
        public override void OnReloadStart(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                for (int i = 0; i < m_shellsToSpawnOnReload; i++)
                {
                    this.SpawnUnsyncedShell(player, "ShellShotgun");
                }
                m_shellsToSpawnOnReload = 0;

                SoundHandler.PlaySound("MagnumReloadStart", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Counts the shot before the base method consumes the ammo.
        /// </summary>
        public override void ConsumeAmmoFromFire(Player player)
        {
            m_shellsToSpawnOnReload++;
            base.ConsumeAmmoFromFire(player);
        }

        /// <summary>
        /// The base grab runs first, so CurrentRoundsInWeapon is the value it leaves. The counter
        /// is then set rather than added to: if MaxRoundsInWeapon is 2 and 1 round is left, the
        /// next reload spawns 1 shell, replacing any earlier count.
        /// </summary>
        public override void GrabAmmo(Player player)
        {
            base.GrabAmmo(player);
            m_shellsToSpawnOnReload = MaxRoundsInWeapon - CurrentRoundsInWeapon;
        }


        /// <summary>
        /// Plays the draw sounds on entering frames 1 and 6 of UpperDrawMagnum, the draw animation
        /// set in the constructor; the two checks are separate ifs.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData , int currentFrameIndex)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animationEvent == AnimationEvent.EnterFrame)
                {
                    if (animationData.Name == "UpperDrawMagnum")
                    {
                        if (currentFrameIndex == 1)
                        {
                            SoundHandler.PlaySound("Draw1", player.GameWorld);
                        }
                        if (currentFrameIndex == 6)
                        {
                            SoundHandler.PlaySound("SawedOffDraw", player.GameWorld);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the laser attachment for the whole UpperReloadShell animation, whatever the frame,
        /// and shows it for every other sub-animation; subFrame is not read.
        /// </summary>
        public override bool CheckDrawLazerAttachment(string subAnimation, int subFrame)
        {
            switch(subAnimation)
            {
                case "UpperReloadShell":
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Plays the positional reload sound on entering frame 3 of the reload animation.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    int frame = subAnim.GetCurrentFrameIndex();
                    if (frame == 3)
                    {
                        SoundHandler.PlaySound("ShotgunReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the closing reload sound, client side only; unlike the pump shotgun, this override
        /// sets no animation.
        /// </summary>
        public override void OnReloadAnimationFinished(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("MagnumReloadEnd", player.GameWorld);
            }
        }

        /// <summary>
        /// Used by Copy; it only applies the given properties and visuals.
        /// </summary>
        public WpnSawedOffShotgun(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Copies the ammo counts and laser upgrade; the pending-shell counter starts at zero in
        /// the copy.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnSawedOffShotgun(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }
    }
}
