namespace SFDGameScriptInterface
{
    /// <remarks>
    /// Values as the game's virtual keys (SFD.VIRTUAL_KEY); a text names a key as [KEY=name]
    /// </remarks>
    public enum VirtualKey
    {
        NONE = -1,
        AIM_CLIMB_UP = 0,
        AIM_CLIMB_DOWN = 1,
        AIM_RUN_LEFT = 2,
        AIM_RUN_RIGHT = 3,
        ATTACK = 4,
        /// <summary>
        /// Values 6 and 7 are not used. Members must keep these numbers to match the game's virtual
        /// keys.
        /// </summary>
        BLOCK_AIM = 5,
        DRAW_MELEE = 8,
        DRAW_HANDGUN = 9,
        DRAW_RIFLE = 10,
        DRAW_GRENADE = 11,
        DRAW_SPECIAL = 12,
        SHEATHE = 13,
        RELOAD = 14,
        KICK = 15,
        ACTIVATE = 16,
        DROP = 17,
        SPRINT = 18,
        JUMP = 19,
        CROUCH_ROLL_DIVE = 20,
        WALKING = 21
    }
}
