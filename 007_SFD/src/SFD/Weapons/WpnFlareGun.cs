/*
 * Defines the flare gun, a one-round secondary weapon whose constructor sets ammo, timing, sounds,
 * textures and handgun animations. The m_spawnShells flag limits reloading to at most one spent
 * shell per reload cycle. OnReloadStart uses the flag up, and GrabAmmo or
 * OnReloadAnimationFinished sets it again. Shells and sounds happen only on non-server owners. The
 * laser attachment is hidden while reloading, and a thrown flare gun travels faster sideways.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons {
    public class WpnFlareGun : RWeapon {
        /// <summary>
        /// True when the next reload may drop a shell. Every OnReloadStart clears it, including on
        /// the server; GrabAmmo and OnReloadAnimationFinished set it again.
        /// </summary>
        private bool m_spawnShells = true;

        public WpnFlareGun() {
            RWeaponProperties props = new RWeaponProperties(27, "Flare_Gun", "WpnFlareGun", false, WeaponCategory.Secondary);

            props.MaxMagsInWeapon = 1;
            // One round per magazine, with up to 5 spare magazines carried and 3 at start, so each
            // shot empties the magazine and another shot needs a reload.
            props.MaxRoundsInMag = 1;
            props.MaxCarriedSpareMags = 5;
            props.StartMags = 3;
            props.CooldownBeforePostAction = 790;
            props.CooldownAfterPostAction = 0;
            props.ExtraAutomaticCooldown = 200;
            props.ShellID = "";

            props.AccuracyDeflection = 0.05f;
            props.ProjectileID = 27;
            props.MuzzlePosition = new Vector2(5f, -2f);
            props.MuzzleEffectTextureID = "MuzzleFlashS";
            props.BlastSoundID = "FlareGun";
            props.DrawSoundID = "MagnumDraw";
            props.GrabAmmoSoundID = "MagnumReload";
            props.OutOfAmmoSoundID = "OutOfAmmoLight";
            props.CursorAimOffset = new Vector2(0f, 3.5f);
            props.LazerPosition = new Vector2(5f, -0.5f);
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("FlareGunM");
            visuals.SetDrawnTexture("FlareGunD");
            visuals.SetSheathedTexture("FlareGunS");
            visuals.SetHolsterTexture("FlareGunH");
            visuals.SetThrowingTexture("FlareGunThrowing");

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
            SetPropertiesAndVisuals(props, visuals);
            CacheDrawnTextures(new string[] { "Reload" });
        }

        /// <summary>
        /// Drops an unsynced shell only if the flag allows, then clears the flag, so a reload that
        /// starts again before finishing drops no second shell.
        /// </summary>
        public override void OnReloadStart(Player player) {
            if (player.GameOwner != GameOwnerEnum.Server) {
                if (m_spawnShells == true) {
                    SpawnUnsyncedShell(player, "ShellShotgun");
                }

                SoundHandler.PlaySound("MagnumReloadStart", player.Position, player.GameWorld);
            }

            m_spawnShells = false;
        }

        /// <summary>
        /// Picking up ammo sets the shell flag again before the base logic runs.
        /// </summary>
        public override void GrabAmmo(Player player) {
            m_spawnShells = true;
            base.GrabAmmo(player);
        }

        /// <summary>
        /// Plays draw sounds on frames 1 and 6 of UpperDrawHandgun, the draw animation set in the
        /// constructor.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex) {
            if (player.GameOwner != GameOwnerEnum.Server && animationEvent == AnimationEvent.EnterFrame && animationData.Name == "UpperDrawHandgun") {
                if (currentFrameIndex == 1) {
                    SoundHandler.PlaySound("Draw1", player.GameWorld);
                }
                if (currentFrameIndex == 6) {
                    SoundHandler.PlaySound("PistolDraw", player.GameWorld);
                }
            }
        }

        /// <summary>
        /// Returns false only for the UpperReload sub-animation, so the laser is hidden while
        /// reloading and shown everywhere else; subFrame is not consulted.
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
        /// Used by Copy to build an instance over existing property and visual objects.
        /// </summary>
        public WpnFlareGun(RWeaponProperties rwp, RWeaponVisuals rwv) {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Shares Properties and Visuals and copies the ammo counters and LazerUpgrade. The
        /// m_spawnShells flag is not copied and starts true in the new instance.
        /// </summary>
        public override RWeapon Copy() {
            return new WpnFlareGun(Properties, Visuals) {
                CurrentMagsInWeapon = this.CurrentMagsInWeapon,
                CurrentRoundsInActiveMag = this.CurrentRoundsInActiveMag,
                CurrentSpareMags = this.CurrentSpareMags,
                LazerUpgrade = LazerUpgrade
            };
        }

        /// <summary>
        /// Left empty, so the flare gun plays no per-frame reload sound.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim) {
        }

        /// <summary>
        /// Sets the shell flag again on every owner, then plays the closing reload sound on
        /// non-server owners only.
        /// </summary>
        public override void OnReloadAnimationFinished(Player player) {
            m_spawnShells = true;
            if (player.GameOwner != GameOwnerEnum.Server) {
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Multiplies only the horizontal velocity by 1.2, so (10, -4) becomes (12, -4). Spin is
        /// left as is, and the base behaviour is not called.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem) {
            // Custom behaviour for when certain weapon item has been created
            Vector2 thrownLinearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            thrownLinearVelocity.X *= 1.2f;
            thrownLinearVelocity.Y *= 1f;

            thrownWeaponItem.Body.SetLinearVelocity(thrownLinearVelocity);
        }
    }
}
