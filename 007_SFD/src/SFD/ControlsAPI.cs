/*
 * Defines integer slots for game actions, tracks each player's pressed and suppressed state for
 * those slots, and binds physical XNA keys to the slots. LoadDefaultKeys fills the static
 * BindedKeys groups and the flat VirtualKeys list from config, falling back to built-in defaults.
 * It must run before GetFirstVirtualKeyFor or TranslateKey, because both index BindedKeys, which
 * stays null until then. TranslateKey turns a physical key into the matching bound entries for one
 * group. PlayerVirtualKeyboard keeps per-player flags in arrays of length MAX_KEYS and can swap
 * the left and right slots while a flip is active.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace SFD
{
    public partial struct VIRTUAL_KEY
    {
        /// <summary>
        /// Sentinel for "no action". It is below zero, so every range check in
        /// PlayerVirtualKeyboard rejects it, and GetFirstVirtualKeyFor uses it for its not-found
        /// result.
        /// </summary>
        public const int NONE = -1;
        public const int K_AIM_CLIMB_UP = 0;
        public const int K_AIM_CLIMB_DOWN = 1;
        public const int K_AIM_RUN_LEFT = 2;
        public const int K_AIM_RUN_RIGHT = 3;
        public const int K_DRAW_MELEE = 8;
        public const int K_DRAW_HANDGUN = 9;
        public const int K_DRAW_RIFLE = 10;
        public const int K_DRAW_GRENADE = 11;
        public const int K_DRAW_SPECIAL = 12;
        public const int K_ATTACK = 4;
        public const int K_KICK = 15;
        public const int K_BLOCK_AIM = 5;
        public const int K_ACTIVATE = 16;
        public const int K_SHEATHE = 13;
        public const int K_RELOAD = 14;
        public const int K_DROP = 17;
        public const int K_SPRINT = 18;
        public const int K_JUMP = 19;
        public const int K_CROUCH_ROLL_DIVE = 20;
        public const int K_WALKING = 21;
        /// <summary>
        /// Size of the per-player state arrays. Slots 31 and up (chat, camera, votes) lie outside
        /// it, so KeyPress ignores them and PressingKey returns false for them, e.g.
        /// PressingKey(K_USE_CHAT = 32) is false.
        /// </summary>
        public const int MAX_KEYS = 30;
        public const int K_SHOW_CHAT = 31;
        public const int K_USE_CHAT = 32;
        public const int K_TOGGLE_CAMERA = 33;
        public const int K_TOGGLE_GUI = 34;
        public const int K_TOGGLE_FULLSCREEN = 35;
        public const int K_PRINT_SCREEN = 36;
        public const int K_TOGGLE_CONSOLE = 37;
        public const int K_SHOW_SCOREBOARD = 38;
        public const int K_QUICK_RESOLUTION = 39;
        public const int K_VOTE_NEXT_ROUND = 40;
        public const int K_VOTE_1 = 41;
        public const int K_VOTE_2 = 42;
        public const int K_VOTE_3 = 43;
        public const int K_VOTE_4 = 44;
        public const int K_VOTE_5 = 45;
        public const int K_VOTE_6 = 46;
        public const int K_VOTE_7 = 47;
        public const int K_VOTE_8 = 48;

        /// <summary>
        /// Named booleans for press and release events, so an event can be passed as a single bool.
        /// </summary>
        public const bool EVENT_PRESSED = true;
        public const bool EVENT_RELEASED = false;

        /// <summary>
        /// The 20 per-player action slots, each below MAX_KEYS, so every entry is a valid index
        /// into KeysPressed.
        /// </summary>
        public static int[] PLAYER_VIRTUAL_KEYS = new int[] 
        {
            K_AIM_CLIMB_UP,
            K_AIM_CLIMB_DOWN,
            K_AIM_RUN_LEFT,
            K_AIM_RUN_RIGHT,
            K_DRAW_MELEE,
            K_DRAW_HANDGUN,
            K_DRAW_RIFLE,
            K_DRAW_GRENADE,
            K_DRAW_SPECIAL,
            K_ATTACK,
            K_KICK,
            K_BLOCK_AIM,
            K_ACTIVATE,
            K_SHEATHE,
            K_RELOAD,
            K_DROP,
            K_SPRINT,
            K_JUMP,
            K_CROUCH_ROLL_DIVE,
            K_WALKING
        };
    }

    public partial class PlayerVirtualKeyboard : NetMessageCount
    {
        /// <summary>
        /// Indexed directly by a virtual key value, with length MAX_KEYS.
        /// </summary>
        public bool[] KeysPressed;
        /// <summary>
        /// A suppressed slot reads as not pressed in PressingKey until KeyRelease clears it.
        /// </summary>
        public bool[] KeysSuppressed;

        /// <summary>
        /// While true, PressingKey swaps the left and right run slots; movementKeyFlipped holds the
        /// held key that caused the flip, or -1 for none.
        /// </summary>
        private bool movementFlipped = false;
        private int movementKeyFlipped = -1;
        /// <summary>
        /// Ends a flip once the key that started it is no longer held. For example, a flip started
        /// by K_AIM_RUN_LEFT (2) ends on the first call after KeysPressed[2] becomes false.
        /// </summary>
        public void CheckFlippedMovemet()
        {
            if(movementKeyFlipped != -1 && !KeysPressed[movementKeyFlipped])
            {
                movementFlipped = false;
                movementKeyFlipped = -1;
            }
        }
        public bool MovementFlipped
        {
            get
            {
                return movementFlipped;
            }
            internal set
            {
                movementFlipped = value;
            }
        }
        public int MovementKeyFlipped
        {
            get
            {
                return movementKeyFlipped;
            }
            internal set
            {
                movementKeyFlipped = value;
            }
        }
        /// <summary>
        /// Starts a flip when the requested movement opposes the run key being held. With left held
        /// and newMovement Right, the player keeps moving right until left is released and
        /// CheckFlippedMovemet clears the flip. Left is tested first, so with both keys held and
        /// newMovement Right, left is recorded.
        /// </summary>
        public void FlipMovement(PlayerMovement newMovement)
        {
            // Clears any earlier flip first, so a call that matches neither case below leaves
            // movement unflipped.
            if (movementFlipped)
            {
                movementFlipped = false;
                movementKeyFlipped = -1;
            }

            if (KeysPressed[VIRTUAL_KEY.K_AIM_RUN_LEFT] && newMovement == PlayerMovement.Right)
            {
                movementFlipped = true;
                movementKeyFlipped = VIRTUAL_KEY.K_AIM_RUN_LEFT;
            }
            else if (KeysPressed[VIRTUAL_KEY.K_AIM_RUN_RIGHT] && newMovement == PlayerMovement.Left)
            {
                movementFlipped = true;
                movementKeyFlipped = VIRTUAL_KEY.K_AIM_RUN_RIGHT;
            }
        }

        /// <summary>
        /// Allocates both arrays at MAX_KEYS, so any in-range slot can be indexed without further
        /// checks.
        /// </summary>
        public PlayerVirtualKeyboard()
        {
            KeysPressed = new bool[VIRTUAL_KEY.MAX_KEYS];
            KeysSuppressed = new bool[VIRTUAL_KEY.MAX_KEYS];

            for (int i = 0; i < VIRTUAL_KEY.MAX_KEYS; i++)
            {
                KeysPressed[i] = false;
                KeysSuppressed[i] = false;
            }
        }

        /// <summary>
        /// Specifies if the action button (virtualKey) is currently pressed by the player
        /// </summary>
        public bool PressingKey(int virtualKey, bool checkIfSuppressed = false)
        {
            // Suppression is checked on the slot asked for, before the flip remapping below, while
            // the pressed state is read from the remapped slot.
            if (virtualKey < 0 || virtualKey >= VIRTUAL_KEY.MAX_KEYS) { return false; }
            if (KeysSuppressed[virtualKey]) { return false; }
            // While flipped, a query for K_AIM_RUN_RIGHT (3) reads KeysPressed[2] and the other
            // way round; all other slots are read unchanged.
            if (movementFlipped)
            {
                switch(virtualKey)
                {
                    case VIRTUAL_KEY.K_AIM_RUN_LEFT:
                        virtualKey = VIRTUAL_KEY.K_AIM_RUN_RIGHT;
                        break;
                    case VIRTUAL_KEY.K_AIM_RUN_RIGHT:
                        virtualKey = VIRTUAL_KEY.K_AIM_RUN_LEFT;
                        break;
                }
            }
            return KeysPressed[virtualKey];
        }

        /// <summary>
        /// Out-of-range slots are dropped silently, so non-player slots such as K_SHOW_CHAT never
        /// reach the array.
        /// </summary>
        public void KeyPress(int virtualKey)
        {
            if (virtualKey < 0 || virtualKey >= VIRTUAL_KEY.MAX_KEYS) { return; }
            KeysPressed[virtualKey] = true;
        }

        /// <summary>
        /// Also clears suppression, so a suppressed key reads as pressed again only after it is
        /// released and pressed anew.
        /// </summary>
        public void KeyRelease(int virtualKey)
        {
            if (virtualKey < 0 || virtualKey >= VIRTUAL_KEY.MAX_KEYS) { return; }
            KeysPressed[virtualKey] = false;
            KeysSuppressed[virtualKey] = false;
        }

        /// <summary>
        /// Copies the current pressed state instead of setting true. Suppressing a key that is not
        /// held stores false, so it has no effect on a later press; suppression only holds back a
        /// press already in progress.
        /// </summary>
        public void SuppressKey(int virtualKey)
        {
            if (virtualKey < 0 || virtualKey >= VIRTUAL_KEY.MAX_KEYS) { return; }
            KeysSuppressed[virtualKey] = KeysPressed[virtualKey];
        }

        /// <summary>
        /// Reads the raw flag for the given slot with no left/right remapping, unlike PressingKey.
        /// </summary>
        public bool IsKeySuppressed(int virtualKey)
        {
            if (virtualKey < 0 || virtualKey >= VIRTUAL_KEY.MAX_KEYS) { return false; }
            return KeysSuppressed[virtualKey];
        }
    }

    public partial class VirtualKey
    {
        /// <summary>
        /// Stores an XNA Keys value as an int. It has a public setter, so a binding can be changed
        /// after construction; the other properties are fixed once built.
        /// </summary>
        public int PhysicalKeyValue { get; set; }
        public int VirtualKeyValue { get; private set; }
        public string KeyCodeName { get; private set; }
        public string KeyName { get; private set; }
        public int Owner { get; private set; }

        public VirtualKey(int physicalKey, int virtualKey, string keyCodeName, string keyName, int owner)
        {
            PhysicalKeyValue = physicalKey;
            VirtualKeyValue = virtualKey;
            KeyCodeName = keyCodeName;
            if (!string.IsNullOrEmpty(keyCodeName))
            {
                // KeyName is the localized text found under "key." plus the code name, e.g.
                // "key.K_JUMP". An empty or null code name skips the lookup and gives an empty
                // name.
                KeyName = LanguageHelper.GetText(string.Format("key.{0}", keyCodeName));
            }
            else
            {
                KeyName = "";
            }
            Owner = owner;
        }

        /// <summary>
        /// Casts the stored int back to Keys and uses the static mapping below.
        /// </summary>
        public string GetKeyVisualName()
        {
            return GetKeyVisualName((Keys)PhysicalKeyValue);
        }

        /// <summary>
        /// Digit keys are mapped to their digit, because the enum name would be "D1" and so on.
        /// Every other key uses its enum name, e.g. "F9" or "LeftShift".
        /// </summary>
        public static string GetKeyVisualName(Keys key)
        {
            switch(key)
            {
                case Keys.D1:
                    return "1";
                case Keys.D2:
                    return "2";
                case Keys.D3:
                    return "3";
                case Keys.D4:
                    return "4";
                case Keys.D5:
                    return "5";
                case Keys.D6:
                    return "6";
                case Keys.D7:
                    return "7";
                case Keys.D8:
                    return "8";
                case Keys.D9:
                    return "9";
                case Keys.D0:
                    return "0";
                default:
                    return key.ToString();
            }
        }            
    }

    public static class VirtualKeyboard
    {
        /// <summary>
        /// Group indexes into BindedKeys, also stored as each VirtualKey's Owner.
        /// </summary>
        public const int MISC_KEYS = 0;
        public const int PLAYER_1_KEYS = 1;
        public const int PLAYER_2_KEYS = 2;

        /// <summary>
        /// One list per group, null until LoadDefaultKeys runs.
        /// </summary>
        public static List<VirtualKey>[] BindedKeys;
        /// <summary>
        /// All bindings from every group in one list, in group order misc, player 1, player 2.
        /// </summary>
        public static List<VirtualKey> VirtualKeys;

        /// <summary>
        /// In vote order, so index i holds the slot for vote i + 1, e.g. index 0 is K_VOTE_1 (41).
        /// </summary>
        public static int[] VOTE_MISC_KEYS = new int[]
        {
            VIRTUAL_KEY.K_VOTE_1,
            VIRTUAL_KEY.K_VOTE_2,
            VIRTUAL_KEY.K_VOTE_3,
            VIRTUAL_KEY.K_VOTE_4,
            VIRTUAL_KEY.K_VOTE_5,
            VIRTUAL_KEY.K_VOTE_6,
            VIRTUAL_KEY.K_VOTE_7,
            VIRTUAL_KEY.K_VOTE_8
        };

        /// <summary>
        /// Replaces all groups with new lists on each call, so bindings changed earlier only
        /// through PhysicalKeyValue are discarded and reread from config.
        /// </summary>
        public static void LoadDefaultKeys()
        {
            VirtualKeyboard.BindedKeys = new List<VirtualKey>[3];
            VirtualKeyboard.BindedKeys[0] = new List<VirtualKey>();
            VirtualKeyboard.BindedKeys[1] = new List<VirtualKey>();
            // Group 2 is created but gets no entries here, so it stays empty and lookups in it
            // return nothing.
            VirtualKeyboard.BindedKeys[2] = new List<VirtualKey>();

            int key = 0;

            // Each binding reads its config entry by name, passing the listed Keys value as the
            // default, and stores the result as the physical key for that slot.
            SFDConfig.GetValueKey("K_USE_CHAT", (int)Keys.Y, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_USE_CHAT, "K_USE_CHAT", "CHAT", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_SHOW_CHAT", (int)Keys.Enter, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_SHOW_CHAT, "K_SHOW_CHAT", "SHOW CHAT", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_TOGGLE_CAMERA", (int)Keys.OemPipe, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_TOGGLE_CAMERA, "K_TOGGLE_CAMERA", "TOGGLE CAMERA", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_TOGGLE_GUI", (int)Keys.F9, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_TOGGLE_GUI, "K_TOGGLE_GUI", "TOGGLE GUI", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_TOGGLE_FULLSCREEN", (int)Keys.F12, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_TOGGLE_FULLSCREEN, "K_TOGGLE_FULLSCREEN", "TOGGLE FULLSCREEN", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_PRINT_SCREEN", (int)Keys.PrintScreen, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_PRINT_SCREEN, "K_PRINT_SCREEN", "PRINT SCREEN", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_TOGGLE_CONSOLE", (int)Keys.F11, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_TOGGLE_CONSOLE, "K_TOGGLE_CONSOLE", "TOGGLE CONSOLE", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_SHOW_SCOREBOARD", (int)Keys.Tab, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_SHOW_SCOREBOARD, "K_SHOW_SCOREBOARD", "SHOW SCOREBOARD", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_QUICK_RESOLUTION", (int)Keys.F10, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_QUICK_RESOLUTION, "K_QUICK_RESOLUTION", "QUICK RESOLUTION", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_NEXT_ROUND",(int)Keys.Space, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_NEXT_ROUND, "K_VOTE_NEXT_ROUND", "VOTE NEXT ROUND", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_1", (int)Keys.F1, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_1, "K_VOTE_1", "VOTE 1", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_2", (int)Keys.F2, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_2, "K_VOTE_2", "VOTE 2", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_3", (int)Keys.F3, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_3, "K_VOTE_3", "VOTE 3", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_4", (int)Keys.F4, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_4, "K_VOTE_4", "VOTE 4", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_5", (int)Keys.F5, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_5, "K_VOTE_5", "VOTE 5", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_6", (int)Keys.F6, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_6, "K_VOTE_6", "VOTE 6", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_7", (int)Keys.F7, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_7, "K_VOTE_7", "VOTE 7", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_VOTE_8", (int)Keys.F8, out key);
            VirtualKeyboard.BindedKeys[0].Add(new VirtualKey(key, VIRTUAL_KEY.K_VOTE_8, "K_VOTE_8", "VOTE 8", VirtualKeyboard.MISC_KEYS));

            SFDConfig.GetValueKey("K_AIM_CLIMB_UP", (int)Keys.Up, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_AIM_CLIMB_UP, "K_AIM_CLIMB_UP", "UP (AIM/CLIMB)", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_AIM_CLIMB_DOWN", (int)Keys.Down, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_AIM_CLIMB_DOWN, "K_AIM_CLIMB_DOWN", "DOWN (AIM/CLIMB)", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_AIM_RUN_LEFT", (int)Keys.Left, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_AIM_RUN_LEFT, "K_AIM_RUN_LEFT", "LEFT (AIM/RUN)", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_AIM_RUN_RIGHT", (int)Keys.Right, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_AIM_RUN_RIGHT, "K_AIM_RUN_RIGHT", "RIGHT (AIM/RUN)", VirtualKeyboard.PLAYER_1_KEYS));

            // Defaults to Down, the same key as K_AIM_CLIMB_DOWN, and K_JUMP below shares Up with
            // K_AIM_CLIMB_UP. So TranslateKey(Keys.Down, 1) returns two entries and one key press
            // drives both slots.
            SFDConfig.GetValueKey("K_CROUCH_ROLL_DIVE", (int)Keys.Down, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_CROUCH_ROLL_DIVE, "K_CROUCH_ROLL_DIVE", "CROUCH/ROLL/DIVE", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_JUMP", (int)Keys.Up, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_JUMP, "K_JUMP", "JUMP", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_ATTACK", (int)Keys.A, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_ATTACK, "K_ATTACK", "ATTACK", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_BLOCK_AIM", (int)Keys.D, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_BLOCK_AIM, "K_BLOCK_AIM", "AIM/BLOCK", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_KICK", (int)Keys.S, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_KICK, "K_KICK", "KICK", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_DRAW_MELEE", (int)Keys.D1, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_DRAW_MELEE, "K_DRAW_MELEE", "EQUIP MELEE", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_DRAW_HANDGUN", (int)Keys.D2, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_DRAW_HANDGUN, "K_DRAW_HANDGUN", "EQUIP HANDGUN", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_DRAW_RIFLE", (int)Keys.D3, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_DRAW_RIFLE, "K_DRAW_RIFLE", "EQUIP RIFLE", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_DRAW_GRENADE", (int)Keys.D4, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_DRAW_GRENADE, "K_DRAW_GRENADE", "EQUIP GRENADE", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_DRAW_SPECIAL", (int)Keys.D5, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_DRAW_SPECIAL, "K_DRAW_SPECIAL", "USE POWERUP", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_ACTIVATE", (int)Keys.F, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_ACTIVATE, "K_ACTIVATE", "ACTIVATE/PICK UP", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_RELOAD", (int)Keys.R, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_RELOAD, "K_RELOAD", "RELOAD", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_SHEATHE", (int)Keys.Q, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_SHEATHE, "K_SHEATHE", "SHEATHE WEAPON", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_DROP", (int)Keys.G, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey((int)key, VIRTUAL_KEY.K_DROP, "K_DROP", "DROP WEAPON", VirtualKeyboard.PLAYER_1_KEYS));

            SFDConfig.GetValueKey("K_SPRINT", (int)Keys.LeftShift, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_SPRINT, "K_SPRINT", "SPRINT", VirtualKeyboard.PLAYER_1_KEYS));

            // The config name and code name are "K_WALK" while the slot is K_WALKING, so its
            // localized text is looked up under "key.K_WALK".
            SFDConfig.GetValueKey("K_WALK", (int)Keys.LeftAlt, out key);
            VirtualKeyboard.BindedKeys[1].Add(new VirtualKey(key, VIRTUAL_KEY.K_WALKING, "K_WALK", "WALK", VirtualKeyboard.PLAYER_1_KEYS));

            // Holds the same VirtualKey objects as BindedKeys, not copies, so setting
            // PhysicalKeyValue through either list changes the binding in both.
            VirtualKeys = new List<VirtualKey>();
            VirtualKeys.AddRange(VirtualKeyboard.BindedKeys[VirtualKeyboard.MISC_KEYS]);
            VirtualKeys.AddRange(VirtualKeyboard.BindedKeys[VirtualKeyboard.PLAYER_1_KEYS]);
            VirtualKeys.AddRange(VirtualKeyboard.BindedKeys[VirtualKeyboard.PLAYER_2_KEYS]);
        }

        /// <summary>
        /// Linear search that returns the first entry in the group bound to the slot. It never
        /// returns null: on no match it returns a fresh entry with slot NONE and owner -1. An index
        /// outside 0..2 throws.
        /// </summary>
        public static VirtualKey GetFirstVirtualKeyFor(int virtualKey, int bindedKeysIndex)
        {
            for (int i = 0; i < BindedKeys[bindedKeysIndex].Count; i++)
            {
                if (BindedKeys[bindedKeysIndex][i].VirtualKeyValue == virtualKey)
                {
                    return BindedKeys[bindedKeysIndex][i];
                }
            }

            // The empty code name skips the localization lookup, and slot NONE makes PressingKey
            // false if the result is used as a key.
            return new VirtualKey(0, VIRTUAL_KEY.NONE, "", "", -1);
        }

        /// <summary>
        /// Shared result buffer: each TranslateKey call clears it and returns the same instance. A
        /// caller must use or copy one result before the next call, or it will see the later call's
        /// matches.
        /// </summary>
        private static List<VirtualKey> m_keys = new List<VirtualKey>();
        public static List<VirtualKey> TranslateKey(Keys key, int keyBindingIndex)
        {
            // Compared as an int because PhysicalKeyValue stores the key value as an int.
            int ikey = (int)key;

            m_keys.Clear();

            // Collects every match rather than only the first, so a key bound to several slots
            // yields all of them; an unbound key yields an empty list.
            for (int i = 0; i < BindedKeys[keyBindingIndex].Count; i++)
            {
                if (BindedKeys[keyBindingIndex][i].PhysicalKeyValue == ikey)
                {
                    m_keys.Add(BindedKeys[keyBindingIndex][i]);
                }
            }

            return m_keys;
        }
    }
}
