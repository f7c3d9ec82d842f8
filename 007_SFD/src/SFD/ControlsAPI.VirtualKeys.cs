/*
 * Gives other names to the K_ virtual-key constants so callers can use either form, and lets a
 * PlayerVirtualKeyboard look up the first key bound to a virtual key. The aliases are const, so
 * their values are copied into calling code at compile time. If a K_ value changes, any other
 * assembly that uses an alias must be rebuilt to see the new value.
 */
namespace SFD
{
    /// <summary>
    /// The names other parts of the game use for the virtual keys of ControlsAPI.
    /// </summary>
    public partial struct VIRTUAL_KEY
    {
        /// <summary>
        /// Each alias equals one K_ value, so VIRTUAL_KEY.UP == VIRTUAL_KEY.K_AIM_CLIMB_UP and
        /// either can be passed as the virtual key int.
        /// </summary>
        public const int UP = K_AIM_CLIMB_UP;
        public const int DOWN = K_AIM_CLIMB_DOWN;
        public const int MOVELEFT = K_AIM_RUN_LEFT;
        public const int MOVERIGHT = K_AIM_RUN_RIGHT;
        public const int ATTACK = K_ATTACK;
        public const int AIM = K_BLOCK_AIM;
        public const int CROUCH = K_CROUCH_ROLL_DIVE;
        public const int JUMP = K_JUMP;
        public const int SPRINT = K_SPRINT;
        public const int WALK = K_WALKING;
        public const int DROP = K_DROP;
    }

    public partial class PlayerVirtualKeyboard
    {
        /// <summary>
        /// The first key bound to the virtual key for the local player
        /// </summary>
        public VirtualKey GetFirstVirtualKeyFor(int virtualKey)
        {
            // This always searches the PLAYER_1_KEYS bindings, whichever keyboard instance it is
            // called on, since it uses no instance data.
            return VirtualKeyboard.GetFirstVirtualKeyFor(virtualKey, VirtualKeyboard.PLAYER_1_KEYS);
        }
    }

    public partial class VirtualKey
    {
        public const int AimUp = VIRTUAL_KEY.K_AIM_CLIMB_UP;
        public const int AimDown = VIRTUAL_KEY.K_AIM_CLIMB_DOWN;
        /// <summary>
        /// DOWN and AimDown hold the same value, K_AIM_CLIMB_DOWN.
        /// </summary>
        public const int DOWN = VIRTUAL_KEY.K_AIM_CLIMB_DOWN;
        public const int MOVELEFT = VIRTUAL_KEY.K_AIM_RUN_LEFT;
        public const int MOVERIGHT = VIRTUAL_KEY.K_AIM_RUN_RIGHT;
        public const int CROUCH = VIRTUAL_KEY.K_CROUCH_ROLL_DIVE;
        public const int DebugCameraToggle = VIRTUAL_KEY.K_TOGGLE_CAMERA;
        public const int Client_ToggleGUI = VIRTUAL_KEY.K_TOGGLE_GUI;
        public const int Client_QuickResolution = VIRTUAL_KEY.K_QUICK_RESOLUTION;
        public const int Client_ToggleFullscreen = VIRTUAL_KEY.K_TOGGLE_FULLSCREEN;
        public const int Client_Screenshot = VIRTUAL_KEY.K_PRINT_SCREEN;
        public const int Client_ToggleConsole = VIRTUAL_KEY.K_TOGGLE_CONSOLE;
        public const int Client_VoteNextMap = VIRTUAL_KEY.K_VOTE_NEXT_ROUND;
        public const int Client_Vote1 = VIRTUAL_KEY.K_VOTE_1;
        public const int Client_Vote2 = VIRTUAL_KEY.K_VOTE_2;
        public const int Client_Vote3 = VIRTUAL_KEY.K_VOTE_3;
        public const int Client_Vote4 = VIRTUAL_KEY.K_VOTE_4;
        public const int Client_Vote5 = VIRTUAL_KEY.K_VOTE_5;
        public const int Client_Vote6 = VIRTUAL_KEY.K_VOTE_6;
        public const int Client_Vote7 = VIRTUAL_KEY.K_VOTE_7;
        public const int Client_Vote8 = VIRTUAL_KEY.K_VOTE_8;
    }
}
