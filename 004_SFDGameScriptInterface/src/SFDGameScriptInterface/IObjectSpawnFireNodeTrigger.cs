namespace SFDGameScriptInterface
{
    public abstract class IObjectSpawnFireNodeTrigger : IObjectTrigger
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
    }
}
