/*
 * Scripting view of a player: its life state with two calls that end it, Kill and Gib, plus its
 * team, bot and user links, profile, and a long set of read-only movement and action flags. It
 * also covers weapon handling, statistics and input control. Each weapon slot is read as one of
 * the immutable structs from IItem.cs, so a caller gets a copy rather than a live view; an empty
 * slot comes back with WeaponItemType NONE. Bot type and input state are each read through a
 * property and written through a separate Set method.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class IPlayer : IObject
    {
        public abstract Boolean IsDead { get; }

        public abstract void Kill();

        public abstract void Gib();

        public abstract PlayerTeam GetTeam();

        public abstract void SetTeam(PlayerTeam team);

        /// <summary>
        /// IsBot is a separate read-only flag; SetBotType is the writer, and BotType reads the type
        /// back.
        /// </summary>
        public abstract Boolean IsBot { get; }

        public abstract void SetBotType(BotType botType);

        public abstract BotType BotType { get; }

        public abstract Boolean IsUser { get; }

        /// <summary>
        /// The same Int32 identifier also appears on IUser, alongside the direct GetUser link.
        /// </summary>
        public abstract Int32 UserIdentifier { get; }

        public abstract IUser GetUser();

        public abstract void SetUser(IUser user);

        public abstract IProfile GetProfile();

        public abstract void SetProfile(IProfile profile);

        /// <summary>
        /// FacingDirection is an Int32, the same type that RunToPosition takes for its
        /// facingDirection argument.
        /// </summary>
        public abstract Int32 FacingDirection { get; }

        public abstract Boolean IsInMidAir { get; }

        public abstract Boolean IsOnGround { get; }

        public abstract Boolean IsRunning { get; }

        public abstract Boolean IsSprinting { get; }

        public abstract Boolean IsWalking { get; }

        public abstract Boolean IsFalling { get; }

        public abstract Boolean IsCrouching { get; }

        public abstract Boolean IsRolling { get; }

        public abstract Boolean IsDiving { get; }

        public abstract Boolean IsStaggering { get; }

        public abstract Boolean IsTakingCover { get; }

        public abstract Boolean IsClimbing { get; }

        public abstract Boolean IsReloading { get; }

        public abstract Boolean IsIdle { get; }

        public abstract Boolean IsDrawingWeapon { get; }

        public abstract Boolean IsHipFiring { get; }

        public abstract Boolean IsManualAiming { get; }

        public abstract Boolean IsKicking { get; }

        public abstract Boolean IsBlocking { get; }

        public abstract Boolean IsThrowing { get; }

        public abstract Boolean IsJumpKicking { get; }

        public abstract Boolean IsJumpAttacking { get; }

        public abstract Boolean IsMeleeAttacking { get; }

        public abstract Boolean IsLedgeGrabbing { get; }

        public abstract Boolean IsDeathKneeling { get; }

        public abstract Boolean IsLayingOnGround { get; }

        public abstract Boolean IsDisabled { get; }

        /// <summary>
        /// If the player has a weapon slot available the weapon item will be given.
        /// </summary>
        public abstract Boolean GiveWeaponItem(WeaponItem weaponItemToGive);

        /// <summary>
        /// If the player has a weapon of this type equipped, it will be removed.
        /// </summary>
        public abstract void RemoveWeaponItemType(WeaponItemType weaponItemTypeToRemove);

        public abstract WeaponItemType CurrentWeaponDrawn { get; }

        /// <summary>
        /// Melee and makeshift melee are two separate properties of the same MeleeWeaponItem
        /// struct; the IsMakeshift field distinguishes them within the value itself.
        /// </summary>
        public abstract MeleeWeaponItem CurrentMeleeWeapon { get; }

        public abstract MeleeWeaponItem CurrentMeleeMakeshiftWeapon { get; }

        /// <summary>
        /// Primary is typed as a rifle slot and secondary as a handgun slot; TotalAmmo on each is
        /// computed from that struct's magazine fields.
        /// </summary>
        public abstract RifleWeaponItem CurrentPrimaryWeapon { get; }

        public abstract HandgunWeaponItem CurrentSecondaryWeapon { get; }

        public abstract PowerupWeaponItem CurrentPowerupItem { get; }

        public abstract ThrownWeaponItem CurrentThrownItem { get; }

        public abstract IPlayerStatistics Statistics { get; }

        /// <summary>
        /// Input state follows the same pattern: it is read through IsInputEnabled and written
        /// through SetInputEnabled.
        /// </summary>
        public abstract Boolean IsInputEnabled { get; }

        public abstract void SetInputEnabled(Boolean value);

        /// <summary>
        /// Makes the player run to the desired location. Similar to how the game's bots are behaving.
        /// </summary>
        /// <param name="worldPosition">The world position to run to</param>
        /// <param name="facingDirection">The facing direction</param>
        public abstract void RunToPosition(Vector2 worldPosition, Int32 facingDirection);
    }
}
