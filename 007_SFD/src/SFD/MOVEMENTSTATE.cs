namespace SFD
{
    /// <summary>
    /// Movement states forced on the server (Player.ForceServerMovementState increases the movement sequence by the value).
    /// </summary>
    public static class MOVEMENTSTATE
    {
        public const ushort ON_GROUND = 1;
    }
}
