namespace SFD
{
    /// <summary>
    /// Names for the virtual keys the player states read
    /// </summary>
    public static class StateVirtualKeyboard
    {
        /// <summary>
        /// Aliases so the states can name the movement keys by direction. Each value is the
        /// matching VIRTUAL_KEY constant.
        /// </summary>
        public struct ControlKey
        {
            public const int Up = VIRTUAL_KEY.K_AIM_CLIMB_UP;
            public const int Down = VIRTUAL_KEY.K_AIM_CLIMB_DOWN;
            public const int Left = VIRTUAL_KEY.K_AIM_RUN_LEFT;
            public const int Right = VIRTUAL_KEY.K_AIM_RUN_RIGHT;
        }
    }
}
