namespace SFD
{
    /// <summary>
    /// Missile statuses by the way an object left a player's hold.
    /// </summary>
    public static class MissileHoldStatus
    {
        /// <summary>
        /// An object that left the hold in no special way counts as plain debris.
        /// </summary>
        public const ObjectMissileStatus None = ObjectMissileStatus.Debris;
    }
}
