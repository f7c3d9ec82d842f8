namespace SFDGameScriptInterface
{
    /// <summary>
    /// Both CreatePlayer overloads use the trigger's settings, and only one takes an explicit world
    /// position.
    /// </summary>
    public abstract class IObjectPlayerSpawnTrigger : IObjectTrigger
    {
        /// <summary>
        /// Creates a new player instance using the settings in the player spawn trigger.
        /// </summary>
        /// <param name="worldPosition">The world position</param>
        public abstract IPlayer CreatePlayer(Vector2 worldPosition);

        /// <summary>
        /// Creates a new player instance using the settings in the player spawn trigger.
        /// </summary>
        public abstract IPlayer CreatePlayer();
    }
}
