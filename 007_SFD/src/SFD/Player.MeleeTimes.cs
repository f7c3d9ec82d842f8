/*
 * Fixed millisecond values for stagger, daze and melee timing, plus a lookup for the delay before
 * a melee swing can land a hit. The delay depends on the melee weapon's type and on which attack
 * step the player is performing.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;

using SFD.States;
using SFD.Effects;
using SFD.Weapons;
using SFD.Tiles;
using SFD.Projectiles;
using SFD.Materials;

namespace SFD
{
    /// <summary>
    /// Player class
    /// </summary>
    public partial class Player
    {
        /// <summary>
        /// Contains some predefined time values so the playeractions are synced.
        /// </summary>
        internal struct MeleeTimes
        {
            public const float StaggerKickHitTime = 250;
            public const float StaggerBlockBreakTime = 520f;
            public const float StaggerJumpAttackBlockBreakTime = 250;
            public const float StaggerJumpKickHitBlockBreakTimer = 250f;
            public const float DazeTime = 110;

            public const float TimeMeleeMovement = 1;
            public const float TimeMeleeThirdMovement = 135;

            /// <summary>
            /// Gets the time when an object is deemed to be able to do a melee hit based on it's melee action.
            /// </summary>
            /// <param name="hitBy">The player object.</param>
            /// <returns></returns>
            public static float GetTimeMeleeHit(Player hitBy)
            {
                // The melee weapon's Properties are read directly, so the player must have a melee
                // weapon in use. Each weapon type checks attack 1 first, then attack 2. For
                // example, a one-handed attack 1 gives 320 ms, and attack 2 gives 370 ms.
                switch (hitBy.GetCurrentMeleeWeaponInUse().Properties.MeleeWeaponType)
                {
                    case MeleeWeaponTypeEnum.Fists:
                        if (hitBy.CurrentAction == PlayerAction.MeleeAttack1)
                        {
                            return 270f;
                        }
                        else if (hitBy.CurrentAction == PlayerAction.MeleeAttack2)
                        {
                            return 320f;
                        }
                        else
                        {
                            // Any action other than attack 1 or attack 2, such as a third attack,
                            // gets the same delay as attack 2.
                            return 320f;
                        }
                    case MeleeWeaponTypeEnum.OneHanded:
                        if (hitBy.CurrentAction == PlayerAction.MeleeAttack1)
                        {
                            return 320f;
                        }
                        else if (hitBy.CurrentAction == PlayerAction.MeleeAttack2)
                        {
                            return 370f;
                        }
                        else
                        {
                            return 370f;
                        }
                    case MeleeWeaponTypeEnum.TwoHanded:
                        if (hitBy.CurrentAction == PlayerAction.MeleeAttack1)
                        {
                            return 270f;
                        }
                        else if (hitBy.CurrentAction == PlayerAction.MeleeAttack2)
                        {
                            return 370f;
                        }
                        else
                        {
                            return 370f;
                        }
                    // Melee weapon types not listed above all use 250 ms, whatever the attack
                    // step.
                    default:
                        return 250f;
                }
            }
        }
    }
}
