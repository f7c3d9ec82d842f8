/*
 * Defines the silenced Uzi, a secondary weapon built with the positional RWeaponProperties
 * constructor and handgun animations. The draw and reload hooks play sounds at fixed frames and
 * drop a small magazine, only on non-server owners. Copy rebuilds the weapon over the same
 * settings with its current ammo counters. A thrown Uzi gets a horizontal speed boost and skips
 * the base throw behaviour.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons {

    public class WpnSilencedUzi : RWeapon {
        public WpnSilencedUzi() {
            // The positional constructor relies on argument order, so each value must stay in its
            // slot. The laser and cursor offsets are then set by name.
            RWeaponProperties props = new RWeaponProperties(40, "SilencedUzi", 1, 25, 4, 2, -1, 75, 0, 1, 40, "ShellSmall", 0.11f, new Vector2(10, -3), "", "SilencedUzi", "UziDraw", "UziReload", "OutOfAmmoLight", "WpnSilencedUzi", false, WeaponCategory.Secondary);
            props.LazerPosition = new Vector2(4, -1.5f);
            props.CursorAimOffset = new Vector2(0, 4f);
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("SilencedUziM");
            visuals.SetDrawnTexture("SilencedUziD");
            visuals.SetSheathedTexture("SilencedUziS");
            visuals.SetThrowingTexture("SilencedUziThrowing");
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
        }

        /// <summary>
        /// Plays draw sounds on frames 1 and 6 of UpperDrawHandgun, only on non-server owners.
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
        /// When the reload sub-animation enters frame 4, a client plays the reload sound at the
        /// player's position.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim) {
            if (player.GameOwner != GameOwnerEnum.Server && animEvent == AnimationEvent.EnterFrame) {
                if (subAnim.GetCurrentFrameIndex() == 4) {
                    SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                }
            }
        }

        /// <summary>
        /// On reload start, a client drops a small magazine and plays a sound; nothing happens on
        /// the server.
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
        public WpnSilencedUzi(RWeaponProperties rwp, RWeaponVisuals rwv) {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Shares Properties and Visuals and copies the ammo counters and LazerUpgrade into the new
        /// Uzi.
        /// </summary>
        public override RWeapon Copy() {
            return new WpnSilencedUzi(Properties, Visuals) {
                CurrentMagsInWeapon = this.CurrentMagsInWeapon,
                CurrentRoundsInActiveMag = this.CurrentRoundsInActiveMag,
                CurrentSpareMags = this.CurrentSpareMags,
                LazerUpgrade = LazerUpgrade
            };
        }
        /// <summary>
        /// Scales only the horizontal velocity by 1.2, so (10, -4) becomes (12, -4). Spin is
        /// untouched, and the base behaviour is not called.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem) {
            Vector2 thrownLinearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            thrownLinearVelocity.X *= 1.2f;
            thrownLinearVelocity.Y *= 1f;

            thrownWeaponItem.Body.SetLinearVelocity(thrownLinearVelocity);
        }
    }
}
