/*
 * Defines the SMG, a primary weapon built with the positional RWeaponProperties constructor plus
 * rifle-style visuals. The second constructor serves Copy, which carries ammo state over to a new
 * instance. On non-server owners, the reload and draw hooks play sounds at fixed animation frames
 * and drop an SMG magazine as the reload starts. A thrown SMG keeps 85% of its spin and velocity
 * before the base throw behaviour runs.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons {

    public class WpnSMG : RWeapon {
        public WpnSMG() {
            // The positional RWeaponProperties constructor relies on argument order, so each
            // number must stay in its parameter slot. The laser and cursor offsets are set
            // afterwards as named properties.
            RWeaponProperties rwp = new RWeaponProperties(30, "SMG",
                 1, 30, 4, 2, -1, 95, 0, 1, 30, "ShellSmall", 0.08f, new Vector2(12f, -1.5f), "MuzzleFlashM", "SMG",
                 "TommyGunDraw", "TommyGunReload", "OutOfAmmoHeavy", "WpnSMG", false, WeaponCategory.Primary);
            rwp.CursorAimOffset = new Vector2(0, 1f);
            rwp.LazerPosition = new Vector2(11, -0.5f);
            
            RWeaponVisuals rwv = new RWeaponVisuals();
            rwv.SetModelTexture("SMGM");
            rwv.SetDrawnTexture("SMGD");
            rwv.SetSheathedTexture("SMGS");
            rwv.SetThrowingTexture("SMGThrowing");
            rwv.AnimIdleUpper = "UpperIdleRifle";
            rwv.AnimCrouchUpper = "UpperCrouchRifle";
            rwv.AnimJumpKickUpper = "UpperJumpKickRifle";
            rwv.AnimJumpUpper = "UpperJumpRifle";
            rwv.AnimJumpUpperFalling = "UpperJumpFallingRifle";
            rwv.AnimKickUpper = "UpperKickRifle";
            rwv.AnimStaggerUpper = "UpperStaggerHandgun";
            rwv.AnimRunUpper = "UpperRunRifle";
            rwv.AnimWalkUpper = "UpperWalkRifle";
            rwv.AnimUpperHipfire = "UpperHipfireRifle";
            rwv.AnimFireArmLength = 2f; // Pretty close :P
            rwv.AnimDraw = "UpperDrawRifle";
            rwv.AnimManualAim = "ManualAimRifle";
            rwv.AnimManualAimStart = "ManualAimRifleStart";
            rwv.AnimReloadUpper = "UpperReload";
            rwv.AnimFullLand = "FullLandHandgun";
            rwv.AnimToggleThrowingMode = "UpperToggleThrowing";
            SetPropertiesAndVisuals(rwp, rwv);
            CacheDrawnTextures(new string[] { "Reload" });
        }

        /// <summary>
        /// Used by Copy to wrap existing property and visual objects instead of building new ones.
        /// </summary>
        public WpnSMG(RWeaponProperties rwp, RWeaponVisuals rwv) {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Shares Properties and Visuals with this instance and copies the three ammo counters and
        /// LazerUpgrade.
        /// </summary>
        public override RWeapon Copy() {
            return new WpnSMG(Properties, Visuals) {
                CurrentMagsInWeapon = this.CurrentMagsInWeapon,
                CurrentRoundsInActiveMag = this.CurrentRoundsInActiveMag,
                CurrentSpareMags = this.CurrentSpareMags,
                LazerUpgrade = LazerUpgrade
            };
        }

        /// <summary>
        /// Plays the reload sound once, when the reload sub-animation enters frame 4, and only on
        /// non-server owners.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim) {
            if (player.GameOwner != GameOwnerEnum.Server && animEvent == AnimationEvent.EnterFrame) {
                if (subAnim.GetCurrentFrameIndex() == 4) {
                    SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                }
            }
        }
        /// <summary>
        /// As the reload starts, a client drops an SMG magazine and plays a sound; the server does
        /// neither, and ammo is not changed here.
        /// </summary>
        public override void OnReloadStart(Player player) {
            if (player.GameOwner != GameOwnerEnum.Server) {
                SpawnMagazine(player, "MagSMG");
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Draw sounds play on frames 1 and 6 of UpperDrawRifle only.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex) {
            if (player.GameOwner != GameOwnerEnum.Server && animationEvent == AnimationEvent.EnterFrame && animationData.Name == "UpperDrawRifle") {
                if (currentFrameIndex == 1) {
                    SoundHandler.PlaySound("Draw1", player.GameWorld);
                }
                if (currentFrameIndex == 6) {
                    SoundHandler.PlaySound("TommyGunDraw", player.GameWorld);
                }
            }
        }

        /// <summary>
        /// Scales spin and velocity by 0.85, so (10, -4) becomes (8.5, -3.4), then calls the base
        /// so its throw behaviour still applies.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem) {
            // Custom behaviour for when certain weapon item has been created
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.85f);

            Vector2 thrownLinearVelocity = thrownWeaponItem.Body.GetLinearVelocity();
            thrownLinearVelocity.X *= 0.85f;
            thrownLinearVelocity.Y *= 0.85f;

            thrownWeaponItem.Body.SetLinearVelocity(thrownLinearVelocity);

            // Don't forget to call base.OnThrowWeaponItem if you want to keep the previous custom behavior!
            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }
    }
}
