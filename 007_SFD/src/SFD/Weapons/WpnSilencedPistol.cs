/*
 * Defines the silenced pistol, a secondary weapon whose constructor sets named ammo, timing,
 * sound, texture and handgun animation properties before passing them to SetPropertiesAndVisuals.
 * The draw and reload hooks play sounds at fixed frames and drop a small magazine, all only on
 * non-server owners. Copy rebuilds the weapon over the same settings with the current ammo
 * counters. A thrown pistol gets a horizontal speed boost and no call to the base throw behaviour.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons {
    public class WpnSilencedPistol : RWeapon {
        public WpnSilencedPistol() {
            RWeaponProperties props = new RWeaponProperties(39, "SilencedPistol", "WpnSilencedPistol", false, WeaponCategory.Secondary);
            // 12 rounds per magazine, with at most 4 spare magazines carried and 2 at start.
            props.MaxMagsInWeapon = 1;
            props.MaxRoundsInMag = 12;
            props.MaxCarriedSpareMags = 4;
            props.StartMags = 2;

            props.CooldownBeforePostAction = 200;
            props.CooldownAfterPostAction = 0;
            props.ExtraAutomaticCooldown = 200;

            props.ShellID = "ShellSmall";

            props.AccuracyDeflection = 0.05f;
            props.ProjectileID = 39;

            props.MuzzlePosition = new Vector2(9f, -2f);
            props.MuzzleEffectTextureID = "";
            props.DrawSoundID = "PistolDraw";
            props.BlastSoundID = "SilencedPistol";
            props.GrabAmmoSoundID = "PistolReload";
            props.OutOfAmmoSoundID = "OutOfAmmoLight";
            props.CursorAimOffset = new Vector2(0f, 3f);
            props.LazerPosition = new Vector2(4f, -0.5f);

            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("SilencedPistolM");
            visuals.SetDrawnTexture("SilencedPistolD");
            visuals.SetSheathedTexture("SilencedPistolS");
            visuals.SetHolsterTexture("SilencedPistolH");
            visuals.SetThrowingTexture("SilencedPistolThrowing");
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
            this.SetPropertiesAndVisuals(props, visuals);
        }

        /// <summary>
        /// Plays draw sounds on frames 1 and 6 of UpperDrawHandgun, the draw animation set above,
        /// and only off the server.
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
        /// Plays the reload sound when the reload sub-animation enters frame 4, at the player's
        /// position, on non-server owners only.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim) {
            if (player.GameOwner != GameOwnerEnum.Server && animEvent == AnimationEvent.EnterFrame) {
                if (subAnim.GetCurrentFrameIndex() == 4) {
                    SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                }
            }
        }

        /// <summary>
        /// When a reload begins, a client drops a small magazine and plays a sound; the server
        /// skips both, and no ammo counts change.
        /// </summary>
        public override void OnReloadStart(Player player) {
            if (player.GameOwner != GameOwnerEnum.Server) {
                SpawnMagazine(player, "MagSmall");
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Used by Copy to wrap existing property and visual objects.
        /// </summary>
        public WpnSilencedPistol(RWeaponProperties rwp, RWeaponVisuals rwv) {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// The new pistol shares Properties and Visuals and takes over the three ammo counters and
        /// LazerUpgrade.
        /// </summary>
        public override RWeapon Copy() {
            return new WpnSilencedPistol(Properties, Visuals) {
                CurrentMagsInWeapon = this.CurrentMagsInWeapon,
                CurrentRoundsInActiveMag = this.CurrentRoundsInActiveMag,
                CurrentSpareMags = this.CurrentSpareMags,
                LazerUpgrade = LazerUpgrade
            };
        }

        /// <summary>
        /// Multiplies horizontal velocity by 1.2 and leaves vertical velocity and spin unchanged,
        /// so (-10, -3) becomes (-12, -3) and the direction is kept. The base behaviour is not
        /// called.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem) {
            Vector2 thrownLinearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            thrownLinearVelocity.X *= 1.2f;
            thrownLinearVelocity.Y *= 1f;

            thrownWeaponItem.Body.SetLinearVelocity(thrownLinearVelocity);
        }
    }
}
