namespace SFD
{
    /// <summary>
    /// Upper animation override types by use.
    /// </summary>
    public static class PlayerUpperAnimationType
    {
        /// <summary>
        /// One-time upper animations map to AbortOnInterrupt, so every use of this name changes if
        /// the alias changes.
        /// </summary>
        public const IPlayerUpperAnimationTypeEnum OneTimeAnimationUpper = IPlayerUpperAnimationTypeEnum.AbortOnInterrupt;
    }
}
