/*
 * Nested enums, constant tables and a small struct give Player a shared set of flags and indices.
 * State and Bar are structs that only hold int constants, so their members act as plain indices
 * rather than values of a type. Each of those two structs ends with a count one past its last
 * index. The enums name choices such as aim drawing, missile hit outcome, gender, input source,
 * kick reason and death style.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using System;
using System.Runtime.CompilerServices;

namespace SFD
{
    public partial class Player
    {
        public enum DrawAimMode
        {
            Lazer,
            ManualAimBox
        }

        /// <summary>
        /// Values are explicit, so Stun stays 0 and Knockdown stays 1 even if the members are
        /// reordered.
        /// </summary>
        public enum MissileHitType
        {
            Stun = 0,
            Knockdown = 1
        }

        /// <summary>
        /// Female starts at 1 and Male follows as 2, so a default or zeroed GenderType is 0 and
        /// matches neither member.
        /// </summary>
        public enum GenderType
        {
            Female = 1,
            Male
        }

        public struct State
        {
            public const int STANDING_ON_GROUND = 0;

            public const int IN_AIR = 1;

            public const int RUNNING = 2;

            public const int SPRINTING = 3;

            public const int FALLING = 4;

            public const int CROUCHING = 5;

            public const int ROLLING = 6;

            public const int DIVING = 7;

            public const int LAYING_ON_GROUND = 8;

            public const int MELEE_HIT = 9;

            public const int DAZED = 10;

            public const int IS_DEAD = 11;

            public const int STAGGERING = 12;

            public const int CLOUDS_DISABLED = 13;

            public const int TAKING_COVER = 14;

            public const int IS_REMOVED = 15;

            public const int FORCE_KNEEL = 16;

            public const int CLIMBING = 17;

            public const int THROW_CHARGING = 18;

            public const int CHAT_ACTIVE = 19;

            public const int RELOADING = 20;

            public const int RELOADING_TOGGLE = 21;

            public const int WALKING = 22;

            public const int LEDGE_GRAB_TURN = 23;

            public const int FULL_LANDING = 24;

            public const int BURNED = 25;

            public const int BURNING_INFERNO = 26;

            public const int INPUT_ENABLED = 27;

            public const int DEATH_KNEEL = 28;

            public const int CAN_RECOVER_FROM_FALL = 29;

            public const int RECOVERY_ROLLING = 30;

            public const int IN_THROWING_MODE = 31;

            /// <summary>
            /// One past the last index 31, so it can size an array with one slot per state
            /// constant.
            /// </summary>
            public const int TOTAL_STATES = 32;
        }

        public struct Bar
        {
            public const int HEALTH = 0;

            public const int ENERY = 1;

            public const int ARMOR = 2;

            /// <summary>
            /// One past ARMOR, giving the count of the three bar indices.
            /// </summary>
            public const int TOTAL_BARS = 3;
        }

        public enum PlayerInputType
        {
            ByRules,
            Forced
        }

        public enum DeleteAndKickReason
        {
            ByUser,
            AutoHighPing,
            AutoAFKTime
        }

        public enum WeaponInformationType
        {
            MuzzlePosition,
            LazerPosition
        }

        /// <summary>
        /// Flags allows combinations: DeathKneel | Fall is 5, and NONE (0) means no bit is set.
        /// </summary>
        [Flags]
        internal enum DeathType
        {
            NONE = 0,
            DeathKneel = 1,
            Stagger = 2,
            Fall = 4
        }

        internal enum DeathTypeOrder
        {
            Random,
            Prioritized
        }

        /// <summary>
        /// A default instance has Enabled false, a zero WorldLocation and FacingDirection 0.
        /// </summary>
        private struct PlayerRunToPositionData
        {
            public bool Enabled;

            public Microsoft.Xna.Framework.Vector2 WorldLocation;

            public int FacingDirection;
        }
    }
}
