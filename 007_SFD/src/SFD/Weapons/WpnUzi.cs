/*
 * Defines the Uzi, a secondary ranged weapon on RWeapon with handgun-style animations. The
 * parameterless constructor fills in stats, textures and animation names. The overrides drop a
 * small magazine when a reload starts and play sounds on chosen reload and draw frames, only when
 * the player's GameOwner is not Server. When thrown, the item is pushed further horizontally and
 * the base throw handler is not called.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnUzi : RWeapon
    {
        public WpnUzi() : base()
        {
            RWeaponProperties properties = new RWeaponProperties(
                12,
                "Uzi",
                1,
                25,
                4,
                2,
                -1,
                75,
                0,
                1,
                12,
                "ShellSmall",
                0.13f,
                new Vector2(5f, -3f),
                "MuzzleFlashL",
                "Uzi",
                "UziDraw",
                "UziReload",
                "OutOfAmmoLight",
                "WpnUzi",
                false,
                WeaponCategory.Secondary
            );
            properties.LazerPosition = new Vector2(4f, -1.5f);
            properties.CursorAimOffset = new Vector2(0f, 4f);

            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("UziM");
            visuals.SetDrawnTexture("UziD");
            visuals.SetSheathedTexture("UziS");
            visuals.SetThrowingTexture("UziThrowing");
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
            // OnSubAnimationEvent compares against this exact name when timing the draw sounds.
            visuals.AnimDraw = "UpperDrawHandgun";
            visuals.AnimManualAim = "ManualAimHandgun";
            visuals.AnimManualAimStart = "ManualAimHandgunStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Used by Copy; it only applies the given properties and visuals.
        /// </summary>
        public WpnUzi(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        
        /// <summary>
        /// Plays the positional reload sound on entering frame 4 of the reload animation.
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
        /// Client side only: drops a MagSmall magazine and plays a sound at the player's position
        /// when a reload starts.
        /// </summary>
        public override void OnReloadStart(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                this.SpawnMagazine(player, "MagSmall");
                SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
            }
        }

        /// <summary>
        /// Copies the magazine and round counts, spare magazines and laser upgrade to a new Uzi
        /// built from this one's Properties and Visuals.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnUzi(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// Plays the draw sounds on entering frames 1 and 6 of UpperDrawHandgun; any other
        /// animation or frame plays nothing.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animationEvent == AnimationEvent.EnterFrame)
                {
                    if (animationData.Name == "UpperDrawHandgun")
                    {
                        if (currentFrameIndex == 1)
                        {
                            SoundHandler.PlaySound("Draw1", player.GameWorld);
                        }
                        if (currentFrameIndex == 6)
                        {
                            SoundHandler.PlaySound("UziDraw", player.GameWorld);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scales only the horizontal linear velocity, by 1.2, so (10, -5) becomes (12, -5).
        /// Angular velocity is untouched and base.OnThrowWeaponItem is never called, so this is the
        /// whole throw adjustment.
        /// </summary>
        public override void OnThrowWeaponItem(Player player, SFD.Objects.ObjectWeaponItem thrownWeaponItem)
        {
            Vector2 v = thrownWeaponItem.Body.GetLinearVelocity();
            v.X *= 1.2f;
            v.Y *= 1f;
            thrownWeaponItem.Body.SetLinearVelocity(v);
        }
    
    }
}
