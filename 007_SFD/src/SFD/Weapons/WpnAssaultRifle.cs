/*
 * Defines the assault rifle as a ranged weapon. The parameterless constructor builds a property
 * block and a rifle-style visuals block and hands both to the base through
 * SetPropertiesAndVisuals. The second constructor takes existing blocks and is what Copy uses. The
 * overrides react to reload and draw animation frames with sounds and a spawned magazine, and each
 * of them does nothing when the player's GameOwner is Server.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class WpnAssaultRifle : RWeapon
    {
        public WpnAssaultRifle() : base()
        {
            // The arguments are positional and are read in the RWeaponProperties parameter order,
            // so reordering or inserting one silently moves a value into a different setting;
            // WeaponCategory.Primary comes last.
            RWeaponProperties properties = new RWeaponProperties(
                19,
                "AssaultRifle",
                1,
                24,
                3,
                2,
                -1,
                100,
                0,
                1,
                19,
                "ShellSmall",
                0.08f,
                new Vector2(11f, -2f),
                "MuzzleFlashM",
                "AssaultRifle",
                "AssaultRifleDraw",
                "AssaultRifleReload",
                "OutOfAmmoHeavy",
                "WpnAssaultRifle",
                false,
                WeaponCategory.Primary
            );
            // Rifles in this folder use an aim offset of (0, 1), while the handguns use (0, 4).
            properties.CursorAimOffset = new Vector2(0f, 1f);

            // The rifle animations are paired with a handgun stagger and landing animation, the
            // same set used by the bazooka, carbine and M60. AnimDraw must stay "UpperDrawRifle",
            // because OnSubAnimationEvent only plays draw sounds for an animation with that name.
            RWeaponVisuals visuals = new RWeaponVisuals();
            visuals.SetModelTexture("AssaultRifleM");
            visuals.SetDrawnTexture("AssaultRifleD");
            visuals.SetSheathedTexture("AssaultRifleS");
            visuals.SetThrowingTexture("AssaultRifleThrowing");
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
            visuals.AnimDraw = "UpperDrawRifle";
            visuals.AnimManualAim = "ManualAimRifle";
            visuals.AnimManualAimStart = "ManualAimRifleStart";
            visuals.AnimReloadUpper = "UpperReload";
            visuals.AnimFullLand = "FullLandHandgun";
            visuals.AnimToggleThrowingMode = "UpperToggleThrowing";

            // Every field of both blocks is set before this call, so the weapon is complete once
            // the constructor returns.
            SetPropertiesAndVisuals(properties, visuals);
        }

        /// <summary>
        /// Builds a twin from existing property and visual blocks without rebuilding them; ammo
        /// state does not come from these arguments and is set afterwards by the caller.
        /// </summary>
        public WpnAssaultRifle(RWeaponProperties rwp, RWeaponVisuals rwv)
        {
            SetPropertiesAndVisuals(rwp, rwv);
        }

        /// <summary>
        /// Plays "PistolReload" at the player's position once, when the reload sub-animation enters
        /// frame 5; any other event or frame does nothing.
        /// </summary>
        public override void OnReloadAnimationEvent(Player player, AnimationEvent animEvent, SubAnimationPlayer subAnim)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animEvent == AnimationEvent.EnterFrame)
                {
                    if (subAnim.GetCurrentFrameIndex() == 5)
                    {
                        SoundHandler.PlaySound("PistolReload", player.Position, player.GameWorld);
                    }
                }
            }
        }

        /// <summary>
        /// At reload start, calls SpawnMagazine with "MagAssaultRifle", skipped for a Server owner
        /// like the sounds.
        /// </summary>
        public override void OnReloadStart(Player player)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                this.SpawnMagazine(player, "MagAssaultRifle");
            }
        }

        /// <summary>
        /// Creates the new rifle with the same property and visual blocks, then carries over the
        /// magazines in the weapon, the rounds in the active magazine, the spare magazines and
        /// LazerUpgrade. Per-instance state not assigned here is not carried into the copy.
        /// </summary>
        public override RWeapon Copy()
        {
            RWeapon w = new WpnAssaultRifle(Properties, Visuals);
            w.CurrentMagsInWeapon = CurrentMagsInWeapon;
            w.CurrentRoundsInActiveMag = CurrentRoundsInActiveMag;
            w.CurrentSpareMags = CurrentSpareMags;
            w.LazerUpgrade = LazerUpgrade;
            return w;
        }

        /// <summary>
        /// Matches by animation name and frame. Entering frame 1 of "UpperDrawRifle" plays "Draw1",
        /// and entering frame 6 plays the weapon's DrawSoundID, so one draw gives two sounds in
        /// that order.
        /// </summary>
        public override void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
            if (player.GameOwner != GameOwnerEnum.Server)
            {
                if (animationEvent == AnimationEvent.EnterFrame)
                {
                    if (animationData.Name == "UpperDrawRifle")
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
