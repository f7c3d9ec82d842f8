namespace SFD
{
    /// <summary>
    /// Fire values of an object: heat taken (ignition), and how long it still burns and smokes (ms).
    /// </summary>
    public class ObjectFire
    {
        public float IgnitionValue { get; set; }
        public float BurnTime { get; set; }
        public float SmokeTime { get; set; }

        public bool IsBurning { get { return this.BurnTime > 0f; } }

        public bool IsSmoking { get { return this.SmokeTime > 0f || this.IsBurning; } }
    }
}
