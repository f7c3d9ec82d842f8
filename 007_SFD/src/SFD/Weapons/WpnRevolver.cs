/*
 * Defines the revolver as a Secondary ranged weapon with handgun animations. The parameterless
 * constructor fills and registers its property and visuals blocks, and the second constructor
 * serves Copy. Its reload hook matches the magnum's frame and sound, and it spawns no magazine.
 * Its draw hook plays two sounds on fixed frames, and every sound is skipped when the player's
 * GameOwner is Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnRevolver : RWeapon
    {
        public WpnRevolver() : base()
        {
            // The values bind by position to the RWeaponProperties constructor, so their order
            // must be kept; the category is Secondary.
            RWeaponProperties properties = new RWeaponProperties(
                28,
                "Revolver",
                1,
                6,
                3,
                2,
                -1,
                300,
                0,
                1,
                28,
                "",
                0.03f,
                new Vector2(6f, -2f),
                "MuzzleFlashS",
                "Revolver",
                "RevolverDraw",
                "RevolverReload",
                "OutOfAmmoLight",
                "WpnRevolver",
                false,
                WeaponCategory.Secondary
            );
            // Uses the handgun aim offset (0, 4).
            properties.CursorAimOffset = new Vector2(0f, 4f);

            // These are the handgun visuals with AnimFireArmLength 7. The AnimDraw name
            // "UpperDrawHandgun" is what the draw-sound override compares against.
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("RevolverM");
            visuals.SetDrawnTexture("RevolverD");
            visuals.SetSheathedTexture("RevolverS");
            visuals.SetThrowingTexture("RevolverThrowing");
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

            // Both blocks are complete when handed to the base.
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Rebuilds a revolver from given blocks for Copy, without setting ammo state.
        /// </summary>
        public WpnRevolver(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Plays "MagnumReloadEnd" on entering frame 4 of the reload sub-animation. With no
        /// OnReloadStart override, this is the only reload effect in this class.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 4)
                    {
                        SoundHandler.PlaySound("MagnumReloadEnd", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// The magazines in the weapon, the rounds in the active magazine, the spare magazines and
        /// LazerUpgrade are the only state taken from the original; other per-instance state is not
        /// copied.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnRevolver(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// Plays "Draw1" on entering frame 1 and DrawSoundID on entering frame 6 of
        /// "UpperDrawHandgun"; nothing plays for other animations or for a Server-owned player.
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
                            SoundHandler.PlaySound(Properties.DrawSoundID, player.GameWorld);
                        }
                    }
                }
            }
        }
    }
}
