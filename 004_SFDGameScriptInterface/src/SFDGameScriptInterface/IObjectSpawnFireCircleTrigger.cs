namespace SFDGameScriptInterface
{
    public abstract class IObjectSpawnFireCircleTrigger : IObjectTrigger
    {
        public abstract FireNodeType GetFireNodeType();

        public abstract void SetFireNodeType(FireNodeType fireNodeType);

        /// <summary>
        /// Spawn speed is this base plus a random extra from 0 up to RandomFireNodeSpeed. For
        /// example, base 2 with random 1 gives a speed from 2 to 3.
        /// </summary>
        public abstract float GetFireNodeSpeed();

        public abstract void SetFireNodeSpeed(float speed);

        /// <returns>a random value between 0.0f and this value is added to the node's speed when spawned</returns>
        public abstract float GetRandomFireNodeSpeed();

        /// <param name="speed">a random value between 0.0f and this value is added to the node's speed when spawned</param>
        public abstract void SetRandomFireNodeSpeed(float speed);

        /// <summary>
        /// Number of fire nodes to spawn, as an int.
        /// </summary>
        public abstract int GetFireNodesToSpawn();

        public abstract void SetFireNodesToSpawn(int fireNodeCount);

        /// <summary>
        /// If a fire node collides with another fire node within this radius +
        /// the spawned fire node's own radius (depends on fire size),
        /// it will start igniting the other fire node.
        /// </summary>
        public abstract float GetIgniteRadius();

        /// <summary>
        /// If a fire node collides with another fire node within this radius +
        /// the spawned fire node's own radius (depends on fire size),
        /// it will start igniting the other fire node.
        /// </summary>
        public abstract void SetIgniteRadius(float igniteRadius);
    }
}
