/*
 * Defines the grenade launcher, a one-round primary weapon built from ammo, timing, sound, texture
 * and rifle-style animation settings. As with other single-shot weapons here, the m_spawnShells
 * flag allows at most one spent shell per reload cycle. OnReloadStart spends the flag, and
 * GrabAmmo or OnReloadAnimationFinished sets it again. Effects and sounds occur only on non-server
 * owners. The laser attachment hides during reload, and a thrown launcher loses 40% of its speed
 * and spin.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons {
    public class WpnGrenadeLauncher : RWeapon {
        /// <summary>
        /// True when the next reload may drop a spent shell. OnReloadStart clears it on every
        /// owner; GrabAmmo and OnReloadAnimationFinished set it again.
        /// </summary>
        private bool m_spawnShells = true;

        public WpnGrenadeLauncher() {
            RWeaponProperties props = new RWeaponProperties(29, "Grenade_Launcher", "WpnGrenadeLauncher", false, WeaponCategory.Primary);
            props.MaxMagsInWeapon = 1;
            // One grenade per magazine, up to 5 spare magazines and 3 at start, so every shot
            // needs a reload before the next one.
            props.MaxRoundsInMag = 1;
            props.MaxCarriedSpareMags = 5;
            props.StartMags = 3;
            props.CooldownBeforePostAction = 790;
            props.CooldownAfterPostAction = 0;
            props.ExtraAutomaticCooldown = 200;
            props.ShellID = "";

            props.AccuracyDeflection = 0.05f;
            props.ProjectileID = 29;
            props.MuzzlePosition = new Vector2(5f, -2f);
            props.MuzzleEffectTextureID = "MuzzleFlashS";
            props.BlastSoundID = "GLauncher";
            props.DrawSoundID = "GLauncherDraw";
            props.GrabAmmoSoundID = "GLauncherReload";
            props.OutOfAmmoSoundID = "OutOfAmmoHeavy";
            props.CursorAimOffset = new Vector2(0f, 3.5f);
            props.LazerPosition = new Vector2(10f, -0.5f);
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("GLauncherM");
            visuals.SetDrawnTexture("GLauncherD");
            visuals.SetSheathedTexture("GLauncherS");
            visuals.SetHolsterTexture("GLauncherH");
            visuals.SetThrowingTexture("GLauncherThrowing");
            visuals.AnimIdleUpper = "UpperIdleRifle";
            visuals.AnimCrouchUpper = "UpperCrouchRifle";
            visuals.AnimJumpKickUpper = "UpperJumpKickRifle";
            visuals.AnimJumpUpper = "UpperJumpRifle";
            visuals.AnimJumpUpperFalling = "UpperJumpFallingRifle";
            visuals.AnimKickUpper = "UpperKickRifle";
            visuals.AnimStaggerUpper = "UpperStaggerRifle";
            visuals.AnimRunUpper = "UpperRunRifle";
            visuals.AnimWalkUpper = "UpperWalkRifle";
            // The hipfire animation is the handgun one, while the other upper-body animations are
            // rifle variants.
            visuals.AnimUpperHipfire = "UpperHipfireHandgun";
            visuals.AnimFireArmLength = 7f;
            visuals.AnimDraw = "UpperDrawRifle";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";
            SetPropertiesAndVisuals(props, visuals);
            CacheDrawnTextures(new string[] { "Reload" });
        }

        /// <summary>
        /// Drops one unsynced shell only while the flag is set, then clears it, so a reload that
        /// starts again before finishing does not drop a second shell.
        /// </summary>
        public override void OnReloadStart(Player player) {
            if (player.GameOwner != GameOwnerEnum.Server) {
                if (m_spawnShells == true) {
                    SpawnUnsyncedShell(player, "ShellGLauncher");
                }

                SoundHandler.PlaySound("MagnumReloadStart", player.Position, player.GameWorld);
            }

            m_spawnShells = false;
        }

        /// <summary>
        /// New ammo sets the shell flag again before the base logic runs.
        /// </summary>
        public override void GrabAmmo(Player player) {
            m_spawnShells = true;
            base.GrabAmmo(player);
        }

        /// <summary>
        /// Plays draw sounds on frames 1 and 6 of UpperDrawRifle, matching AnimDraw above; any
        /// other animation is ignored.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex) {
            if (player.GameOwner != GameOwnerEnum.Server && animationEvent == AnimationEvent.EnterFrame && animationData.Name == "UpperDrawRifle") {
                if (currentFrameIndex == 1) {
                    SoundHandler.PlaySound("Draw1", player.GameWorld);
                }
                if (currentFrameIndex == 6) {
                    SoundHandler.PlaySound("GLauncherDraw", player.GameWorld);
                }
            }
        }

        /// <summary>
        /// The laser is hidden only during the UpperReload sub-animation; subFrame is not used.
        /// </summary>
        public override bool CheckDrawLazerAttachment(string subAnimation, int subFrame) {
            switch (subAnimation) {
                case "UpperReload": //Are we reloading?
                    return false;
                default: //No?
                    return true;
            }
        }

        /// <summary>
        /// Used by Copy to wrap existing property and visual objects.
        /// </summary>
        public WpnGrenadeLauncher(RWeaponProperties rwp, RWeaponVisuals rwv) {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// The copy shares Properties and Visuals and takes the ammo counters and LazerUpgrade. Its
        /// m_spawnShells starts true whatever this instance holds.
        /// </summary>
        public override RWeapon Copy() {
            return new WpnGrenadeLauncher(Properties, Visuals) {
                CurrentMagsInWeapon = this.CurrentMagsInWeapon,
                CurrentRoundsInActiveMag = this.CurrentRoundsInActiveMag,
                CurrentSpareMags = this.CurrentSpareMags,
                LazerUpgrade = LazerUpgrade
            };
        }

        /// <summary>
        /// Empty, so no per-frame reload sound plays for this weapon.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim) {
        }

        /// <summary>
        /// Sets the shell flag again on all owners; the closing sound plays only off the server.
        /// </summary>
        public override void OnReloadAnimationFinished(Player player) {
            m_spawnShells = true;
            if (player.GameOwner != GameOwnerEnum.Server) {
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        #region Custom Behavior

        /// <summary>
        /// Scales spin and both velocity components by 0.6, so (10, -5) becomes (6, -3), then calls
        /// the base so its throw behaviour still applies to the slowed body.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem) {//Custom behaviour for when certain weapon item has been created
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.6f);

            Vector2 thrownLinearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            thrownLinearVelocity.X *= 0.6f;
            thrownLinearVelocity.Y *= 0.6f;

            thrownWeaponItem.Body.SetLinearVelocity(thrownLinearVelocity);

            //Don't forget to call base.OnThrowWeaponItem if you want to keep the previous custom behavior!
            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }

        #endregion
    }
}
