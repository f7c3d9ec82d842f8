namespace SFD
{
    /// <summary>
    /// Movement values named by older player code.
    /// </summary>
    public static class MovementType
    {
        public const PlayerMovement NoMovement = PlayerMovement.Idle;
    }
}
