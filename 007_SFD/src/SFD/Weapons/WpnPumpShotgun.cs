/*
 * Defines a pump-action shotgun built on RWeapon. The parameterless constructor fills in its
 * stats, textures and animation names, and the overrides add sounds, the muzzle effect, shell
 * ejection and pump animations. After a shot, OnSetPostFireAction installs a pump animation, and
 * OnPostFireAnimationEvent ejects a shell on frame 1 and plays the closing pump sound on frame 3.
 * The lastRoundPumped flag is shared by that handler, OnReloadAnimationFinished and Copy, so an
 * emptied weapon ejects only one final shell. Sounds, effects and shells are skipped when the
 * player's GameOwner is Server.
 */
using Microsoft.Xna.Framework;
using SFD;
using SFD.Effects;
using SFD.Weapons;
using SFD.Objects;

namespace SFD.Weapons
{
    public class WpnPumpShotgun : RWeapon
    {
        /// <summary>
        /// Set once the empty weapon has ejected its final shell; cleared whenever a pump finds
        /// rounds left or a reload animation finishes.
        /// </summary>
        private bool lastRoundPumped;

        //Unique behavior
        //-Pops unloaded shell every time weapon is pumped, at frame 1 per animation.

        public WpnPumpShotgun() : base()
        {
            RWeaponProperties properties = new RWeaponProperties(
                2, "Pump-action_Shotgun", "WpnPumpShotgun", false, WeaponCategory.Primary
            );

            // Ammo is counted as one-round magazines, up to six in the weapon; the 12 starting
            // spares stay under the cap of 24 carried.
            properties.MaxMagsInWeapon = 6;
            properties.MaxRoundsInMag = 1;
            properties.MaxCarriedSpareMags = 24;
            properties.StartMags = 12;
            properties.CooldownBeforePostAction = 300;
            properties.CooldownAfterPostAction = 700;
            properties.ExtraAutomaticCooldown = 200;
            properties.ProjectilesEachBlast = 6;
            properties.ShellID = "ShellShotgun";
            properties.AccuracyDeflection = 0.22f;
            properties.ProjectileID = 2;
            properties.MuzzlePosition = new Vector2(11f, -2.5f);
            properties.CursorAimOffset = new Vector2(0f, 2.5f);
            properties.MuzzleEffectTextureID = "MuzzleFlashShotgun";
            properties.BlastSoundID = "Shotgun";
            properties.DrawSoundID = "ShotgunDraw";
            properties.GrabAmmoSoundID = "PistolReload";
            properties.OutOfAmmoSoundID = "OutOfAmmoHeavy";
            properties.ClearRoundsOnReloadStart = false;
            properties.ReloadPostCooldown = 650;
            properties.LazerPosition = new Vector2(13f, -0.5f);

            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("ShotgunM");
            visuals.SetDrawnTexture("ShotgunD");
            visuals.SetSheathedTexture("ShotgunS");
            visuals.SetThrowingTexture("ShotgunThrowing");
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
            // OnSubAnimationEvent matches this exact name to time the draw sounds, so the two must
            // change together.
            visuals.AnimDraw = "UpperDrawShotgun";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReloadShell";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            SetPropertiesAndVisuals(properties, visuals);
            CacheDrawnTextures(new string[] { "Pump" });
        }

        /// <summary>
        /// Times the draw sounds to UpperDrawShotgun: a draw sound on entering frame 0, then the
        /// two pump sounds on frames 3 and 5; other animations and frames stay silent.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animationEvent == AnimationEvent.EnterFrame)
                {
                    if(animationData.Name == "UpperDrawShotgun")
                    {
                        if(currentFrameIndex == 0)
                        {
                            SoundHandler.PlaySound("Draw1", player.GameWorld);
                        }
                        else if(currentFrameIndex == 3)
                        {
                            SoundHandler.PlaySound("ShotgunPump1", player.GameWorld);
                        }
                        else if(currentFrameIndex == 5)
                        {
                            SoundHandler.PlaySound("ShotgunPump2", player.GameWorld);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the post-fire pump animation by stance: the manual-aim variant when the player
        /// is in ManualAim, and the hip-fire variant for any other action; either one replaces
        /// AnimationUpperOverride.
        /// </summary>
        public override void OnSetPostFireAction(Player player)
        {
            if (player.CurrentAction == PlayerAction.ManualAim)
            {
                player.AnimationUpperOverride = new PlayerPostFireAnimation_ShotgunPumpManualAim(player, this); 
            }
            else
            {
                player.AnimationUpperOverride = new PlayerPostFireAnimation_ShotgunPumpHipFire(player, this);
            }
        }

        /// <summary>
        /// Plays the blast sound at the player's position and the muzzle effect with the texture ID
        /// from Properties; nothing runs on the server.
        /// </summary>
        public override void OnRecoilEvent(Player player)
        {
            if(player.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound(Properties.BlastSoundID, player.Position, player.GameWorld);
                EffectHandler.PlayEffect("MZLED", Vector2.Zero, player.GameWorld, player, Properties.MuzzleEffectTextureID);
            }
        }

        public override void OnPostFireAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    // Frame 1 of the pump ejects a shell and plays the first pump sound; frame 3
                    // plays the second.
                    if(subAnim.GetCurrentFrameIndex() == 1)
                    {
                        //Check if there is a shell to eject
                        if (Properties.ShellID != "")
                        {
                            RWeapon w = player.CurrentRifleWeapon;
                            if (w != null)
                            {
                                // With rounds left, every pump spawns a shell and clears the flag.
                                // When the last shot empties the weapon, the next pump finds 0
                                // rounds with the flag false, so it spawns one shell and sets the
                                // flag. Further empty pumps spawn nothing until a reload clears
                                // it.
                                if (w.CurrentRoundsInWeapon > 0)
                                {
                                    lastRoundPumped = false;
                                    SpawnUnsyncedShell(player, Properties.ShellID);
                                }
                                else
                                {
                                    if(lastRoundPumped == false)
                                    {
                                        lastRoundPumped = true;
                                        SpawnUnsyncedShell(player, Properties.ShellID);
                                    }
                                }
                            }
                        }

                        // Plays on frame 1 even when no shell was ejected.
                        SoundHandler.PlaySound("ShotgunPump1", player.GameWorld);
                    }
                    else if(subAnim.GetCurrentFrameIndex() == 3)
                    {
                        SoundHandler.PlaySound("ShotgunPump2", player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every owner, the server included: it installs the empty pump animation as the
        /// upper-body override and clears lastRoundPumped, so the next emptied weapon ejects its
        /// final shell again.
        /// </summary>
        public override void OnReloadAnimationFinished(Player player)
        {
            player.AnimationUpperOverride = new PlayerEmptyShotgunPumpAnimation();
            lastRoundPumped = false;
        } 

        /// <summary>
        /// Plays the reload sound on entering frame 3 of the reload animation; unlike the blast
        /// sound, it is not given the player's position.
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
                        SoundHandler.PlaySound("ShotgunReload", player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the weapon from existing properties and visuals; Copy uses this path, which skips
        /// the stat and texture setup and the CacheDrawnTextures call of the parameterless
        /// constructor.
        /// </summary>
        public WpnPumpShotgun(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Creates a new shotgun from this instance's Properties and Visuals, then carries over the
        /// magazine and round counts, spare magazines, laser upgrade and lastRoundPumped, so the
        /// copy ejects shells the same way.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnPumpShotgun(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            (w as WpnPumpShotgun).lastRoundPumped = lastRoundPumped;
            return w;
        }

        /// <summary>
        /// Damps the thrown item before the base handler runs: angular and linear velocity are both
        /// scaled by 0.8, so (10, -5) becomes (8, -4), and the base call sees the reduced values.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, ObjectWeaponItem thrownWeaponItem)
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
