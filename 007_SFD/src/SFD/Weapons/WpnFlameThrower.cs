/*
 * Defines the flamethrower weapon. The default constructor fills in ammo, timing, sound, texture
 * and rifle animation settings and passes them to SetPropertiesAndVisuals, while the second
 * constructor lets Copy build a twin from existing settings. Firing does not produce a normal
 * projectile: BeforeCreateProjectile adds a fire node to the world's fire grid, sets overlapping
 * players alight directly, and reports the shot as handled. The reload and draw hooks only play
 * sounds or spawn a magazine on non-server owners. OnThrowWeaponItem slows the thrown item before
 * the base behaviour runs.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons {
    using SFD.Fire;

    public class WpnFlamethrower : RWeapon {
        public WpnFlamethrower() {
            RWeaponProperties props = new RWeaponProperties(26, "Flamethrower", "WpnFlamethrower", false, WeaponCategory.Primary);
           
            // One magazine of 50 rounds, zero spare magazines carried and one loaded at start, so
            // the starting 50 rounds are all the ammo this configuration grants.
            props.MaxMagsInWeapon = 1;
            props.MaxRoundsInMag = 50;
            props.MaxCarriedSpareMags = 0;
            props.StartMags = 1;
            props.CooldownBeforePostAction = 100;
            props.CooldownAfterPostAction = 0;
            props.ExtraAutomaticCooldown = 0;

            props.AccuracyDeflection = 0.04f;
            props.ProjectileID = 24;
            props.MuzzlePosition = new Vector2(13f, -2.5f);
            props.CursorAimOffset = new Vector2(0f, 2.5f);
            props.LazerPosition = new Vector2(12f, -0.5f);
            props.MuzzleEffectTextureID = "";
            props.BlastSoundID = "Flamethrower";
            props.DrawSoundID = "ShotgunDraw";
            props.GrabAmmoSoundID = "ShotgunReload";
            props.OutOfAmmoSoundID = "OutOfAmmoHeavy";
            props.BurstCooldown = 100;
            props.BurstRoundsToFire = 5;
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("FlamethrowerM");
            visuals.SetDrawnTexture("FlamethrowerD");
            visuals.SetSheathedTexture("FlamethrowerS");
            visuals.SetThrowingTexture("FlamethrowerThrowing");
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
            visuals.AnimFireArmLength = 2f; // Pretty close :P
            visuals.AnimDraw = "UpperDrawRifle";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";
            SetPropertiesAndVisuals(props, visuals);
        }

        /// <summary>
        /// Used by Copy to build an instance over property and visual objects that already exist,
        /// instead of creating new ones.
        /// </summary>
        public WpnFlamethrower(RWeaponProperties rwp, RWeaponVisuals rwv) {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Builds another flamethrower over the same Properties and Visuals and carries over the
        /// three ammo counters and LazerUpgrade, so a copy taken at 23 of 50 rounds also holds 23.
        /// </summary>
        public override RWeapon Copy() {
            return new WpnFlamethrower(Properties, Visuals) {
                CurrentMagsInWeapon = this.CurrentMagsInWeapon,
                CurrentRoundsInActiveMag = this.CurrentRoundsInActiveMag,
                CurrentSpareMags = this.CurrentSpareMags,
                LazerUpgrade = LazerUpgrade
            };
        }

        /// <summary>
        /// On the client side only, plays the reload sound at the player's position when the reload
        /// sub-animation enters frame 4; the server skips it.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim) {
            if (player.GameOwner != GameOwnerEnum.Server && animEvent == AnimationEvent.EnterFrame) {
                if (subAnim.GetCurrentFrameIndex() == 4) {
                    SoundHandler.PlaySound("FlamethrowerReload", player.Position, player.GameWorld);
                }
            }
        }
        /// <summary>
        /// Runs on non-server owners only, dropping a magazine object and playing a sound as the
        /// reload begins; no ammo counters change here.
        /// </summary>
        public override void OnReloadStart(Player player) {
            if (player.GameOwner != GameOwnerEnum.Server) {
                SpawnMagazine(player, "MagAssaultRifle");
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Plays two draw sounds, on frames 1 and 6 of UpperDrawRifle, which is the draw animation
        /// set in the constructor; all other animations are ignored.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex) {
            if (player.GameOwner != GameOwnerEnum.Server && animationEvent == AnimationEvent.EnterFrame && animationData.Name == "UpperDrawRifle") {
                if (currentFrameIndex == 1) {
                    SoundHandler.PlaySound("Draw1", player.GameWorld);
                }
                if (currentFrameIndex == 6) {
                    SoundHandler.PlaySound("ShotgunDraw", player.GameWorld);
                }
            }
        }

        #region Custom Behavior
        public override void BeforeCreateProjectile(RWeapon.BeforeCreateProjectileArgs args) {
            Vector2 dir = args.Direction;
            // Spreads the aim by a random angle of AccuracyDeflection * (2r - 1), where r is the
            // random float. With 0.04, r = 0.75 gives 0.02 and r = 0 gives -0.04.
            SFDMath.RotatePosition(ref dir, Properties.AccuracyDeflection * (-1f + 2f * Constants.RANDOM.NextFloat()), out dir);
            Vector2 posA = Converter.ConvertWorldToBox2D(args.WorldPosition); //World unit * 4 = Box2DUnit
            Vector2 posB = Converter.ConvertWorldToBox2D(args.TunnelingWorldPosition); //World unit * 4 = Box2DUnit

            // Spawns the flame node using the tunnelling position, a point 6 world units behind
            // the muzzle along the spread direction, and a velocity of dir * (12 + r). For
            // example, r = 0.5 gives 12.5 * dir.
            FireNode fireNode = args.GameWorld.FireGrid.AddFireNode(posB, posA - dir * (Converter.WorldToBox2D(6f)), dir * 12f + dir * Constants.RANDOM.NextFloat(), FireNodeTypeEnum.Flamethrower);

            // Flames reach players by overlap, not by collision. Three sample points are tested:
            // the muzzle point, the tunnelling point and their midpoint. Any player who is not
            // removed, not already burned and not the shooter, and whose whole-body box holds one
            // of these points, is set to maximum fire.
            Vector2 mid = posA + (posB - posA) * 0.5f;
            Box2D.XNA.AABB aabb;
            Player player = null;
            for (int i = 0; i < args.GameWorld.Players.Count; i++) {
                player = args.GameWorld.Players[i];

                if (player.IsRemoved == false && player.Burned == false && player != args.Player) {

                    player.GetAABBWhole(out aabb);

                    if (aabb.Contains(ref posA) || aabb.Contains(ref posB) || aabb.Contains(ref mid)) {
                        player.ObjectData.SetMaxFire();
                    }
                }
            }

            // Ownership is attached only when there is a shooter; otherwise the node keeps its
            // defaults. If the shooter has a CoverObject, the node ignores that body.
            if (args.Player != null) {
                fireNode.PlayerOwnerId = args.Player.GetID();
                if (args.Player.CoverObject != null) {
                    fireNode.IgnoreBodyId = args.Player.CoverObject.BodyID;
                }
            }

            // Both flags are set on every call, whether or not a player was hit.
            args.Handled = true;
            args.FireResult = true;
        }
        #endregion

        /// <summary>
        /// Scales the thrown item's spin and velocity by 0.7, so a velocity of (10, -4) becomes (7,
        /// -2.8), then lets the base behaviour run on the slowed body.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem) {
            // Custom behaviour for when certain weapon item has been created
            thrownWeaponItem.Body.SetAngularVelocity(thrownWeaponItem.Body.GetAngularVelocity() * 0.7f);

            Vector2 thrownLinearVelocity = thrownWeaponItem.Body.GetLinearVelocity() * 0.7f;
           
            thrownWeaponItem.Body.SetLinearVelocity(thrownLinearVelocity);

            // Don't forget to call base.OnThrowWeaponItem if you want to keep the previous custom behavior!
            base.OnThrowWeaponItem(player, thrownWeaponItem);
        }
    }
}
