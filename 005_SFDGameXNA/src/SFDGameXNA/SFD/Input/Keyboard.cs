/*
 * Wraps XNA keyboard polling into per-frame key events and into helpers that test and translate
 * keys. Update must run once a frame. It snapshots the keyboard into m_currState and compares that
 * with m_prevState. From the comparison it raises key-down for newly pressed keys and key-up for
 * released ones, and it drives a timer that raises repeat events while a key is held. IsKeyDown,
 * IsKeyUp and the Shift/Ctrl/Alt checks read that snapshot, so they change only when Update runs.
 * KeyToString turns a key into a character through the Win32 ToAscii call, using the thread
 * keyboard state from GetKeyboardState.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace SFD.Input
{
    public static class Keyboard
    {
        /// <summary>
        /// Fixed key groups for ValidKey. Each property returns the array itself rather than a
        /// copy, so writing into it changes what every later check sees.
        /// </summary>
        public static class KeySelection
        {
            private static Microsoft.Xna.Framework.Input.Keys[] m_letters = new Microsoft.Xna.Framework.Input.Keys[]{ 
                Microsoft.Xna.Framework.Input.Keys.A,  Microsoft.Xna.Framework.Input.Keys.B, 
                Microsoft.Xna.Framework.Input.Keys.C,  Microsoft.Xna.Framework.Input.Keys.D, 
                Microsoft.Xna.Framework.Input.Keys.E,  Microsoft.Xna.Framework.Input.Keys.F, 
                Microsoft.Xna.Framework.Input.Keys.G,  Microsoft.Xna.Framework.Input.Keys.H, 
                Microsoft.Xna.Framework.Input.Keys.I,  Microsoft.Xna.Framework.Input.Keys.J, 
                Microsoft.Xna.Framework.Input.Keys.K,  Microsoft.Xna.Framework.Input.Keys.L, 
                Microsoft.Xna.Framework.Input.Keys.M,  Microsoft.Xna.Framework.Input.Keys.N, 
                Microsoft.Xna.Framework.Input.Keys.O,  Microsoft.Xna.Framework.Input.Keys.P, 
                Microsoft.Xna.Framework.Input.Keys.Q,  Microsoft.Xna.Framework.Input.Keys.R, 
                Microsoft.Xna.Framework.Input.Keys.S,  Microsoft.Xna.Framework.Input.Keys.T, 
                Microsoft.Xna.Framework.Input.Keys.U,  Microsoft.Xna.Framework.Input.Keys.V, 
                Microsoft.Xna.Framework.Input.Keys.W,  Microsoft.Xna.Framework.Input.Keys.X, 
                Microsoft.Xna.Framework.Input.Keys.Y,  Microsoft.Xna.Framework.Input.Keys.Z};

            private static Microsoft.Xna.Framework.Input.Keys[] m_numbers = new Microsoft.Xna.Framework.Input.Keys[]{ 
                Microsoft.Xna.Framework.Input.Keys.D0,  Microsoft.Xna.Framework.Input.Keys.D1, 
                Microsoft.Xna.Framework.Input.Keys.D2,  Microsoft.Xna.Framework.Input.Keys.D3, 
                Microsoft.Xna.Framework.Input.Keys.D4,  Microsoft.Xna.Framework.Input.Keys.D5, 
                Microsoft.Xna.Framework.Input.Keys.D6,  Microsoft.Xna.Framework.Input.Keys.D7, 
                Microsoft.Xna.Framework.Input.Keys.D8,  Microsoft.Xna.Framework.Input.Keys.D9};

            private static Microsoft.Xna.Framework.Input.Keys[] m_numpads = new Microsoft.Xna.Framework.Input.Keys[]{ 
                Microsoft.Xna.Framework.Input.Keys.NumPad0,  Microsoft.Xna.Framework.Input.Keys.NumPad1, 
                Microsoft.Xna.Framework.Input.Keys.NumPad2,  Microsoft.Xna.Framework.Input.Keys.NumPad3, 
                Microsoft.Xna.Framework.Input.Keys.NumPad4,  Microsoft.Xna.Framework.Input.Keys.NumPad5, 
                Microsoft.Xna.Framework.Input.Keys.NumPad6,  Microsoft.Xna.Framework.Input.Keys.NumPad7, 
                Microsoft.Xna.Framework.Input.Keys.NumPad8,  Microsoft.Xna.Framework.Input.Keys.NumPad9};

            private static Microsoft.Xna.Framework.Input.Keys[] m_modifiers = new Microsoft.Xna.Framework.Input.Keys[]{ 
                Microsoft.Xna.Framework.Input.Keys.LeftShift,  Microsoft.Xna.Framework.Input.Keys.RightShift, 
                Microsoft.Xna.Framework.Input.Keys.LeftControl,  Microsoft.Xna.Framework.Input.Keys.RightControl, 
                Microsoft.Xna.Framework.Input.Keys.RightAlt,  Microsoft.Xna.Framework.Input.Keys.LeftAlt, 
                Microsoft.Xna.Framework.Input.Keys.LeftWindows,  Microsoft.Xna.Framework.Input.Keys.RightWindows};

            public static Microsoft.Xna.Framework.Input.Keys[] Letters { get { return m_letters; } }
            public static Microsoft.Xna.Framework.Input.Keys[] Numbers { get { return m_numbers; } }
            public static Microsoft.Xna.Framework.Input.Keys[] Numpads { get { return m_numpads; } }
            public static Microsoft.Xna.Framework.Input.Keys[] Modifiers { get { return m_modifiers; } }
        }

        //Internal key states
        private static Microsoft.Xna.Framework.Input.KeyboardState m_prevState = Keyboard.GetState();
        /// <summary>
        /// Both snapshots come from polls at type initialization. A key already held then raises no
        /// key-down on the first Update, but it still raises key-up once released.
        /// </summary>
        private static Microsoft.Xna.Framework.Input.KeyboardState m_currState = Keyboard.GetState();

        //Events
        private static KeyUpEvent KeyUpEventHandler;
        private static KeyDownEvent KeyDownEventHandler;
        private static KeyDownRepeatEvent KeyDownRepeatEventHandler;
        /// <summary>
        /// Subscription uses a lock-free loop. It reads the current delegate and builds the
        /// combined list, then stores that list only if the field still holds what was read. If
        /// another thread changed the field in between, CompareExchange returns the newer value and
        /// the loop retries with it, so a concurrent subscription is not lost. The other two events
        /// follow the same pattern.
        /// </summary>
        public static event KeyUpEvent KeyUpEvent
        {
            add
            {
                KeyUpEvent c = KeyUpEventHandler;
                KeyUpEvent o;
                do
                {
                    o = c;
                    KeyUpEvent n = (KeyUpEvent)Delegate.Combine(o, value);
                    c = System.Threading.Interlocked.CompareExchange(ref KeyUpEventHandler, n, o);
                }
                while ((object)c != (object)o);
            }
            // Removal uses the same retry loop. Removing the last handler leaves null, which
            // Update treats as having no listeners.
            remove
            {
                KeyUpEvent c = KeyUpEventHandler;
                KeyUpEvent o;
                do
                {
                    o = c;
                    KeyUpEvent n = (KeyUpEvent)Delegate.Remove(o, value);
                    c = System.Threading.Interlocked.CompareExchange(ref KeyUpEventHandler, n, o);
                }
                while ((object)c != (object)o);
            }
        }
        public static event KeyDownEvent KeyDownEvent
        {
            add
            {
                KeyDownEvent c = KeyDownEventHandler;
                KeyDownEvent o;
                do
                {
                    o = c;
                    KeyDownEvent n = (KeyDownEvent)Delegate.Combine(o, value);
                    c = System.Threading.Interlocked.CompareExchange(ref KeyDownEventHandler, n, o);
                }
                while ((object)c != (object)o);
            }
            remove
            {
                KeyDownEvent c = KeyDownEventHandler;
                KeyDownEvent o;
                do
                {
                    o = c;
                    KeyDownEvent n = (KeyDownEvent)Delegate.Remove(o, value);
                    c = System.Threading.Interlocked.CompareExchange(ref KeyDownEventHandler, n, o);
                }
                while ((object)c != (object)o);
            }
        }
        public static event KeyDownRepeatEvent KeyDownRepeatEvent
        {
            add
            {
                KeyDownRepeatEvent c = KeyDownRepeatEventHandler;
                KeyDownRepeatEvent o;
                do
                {
                    o = c;
                    KeyDownRepeatEvent n = (KeyDownRepeatEvent)Delegate.Combine(o, value);
                    c = System.Threading.Interlocked.CompareExchange(ref KeyDownRepeatEventHandler, n, o);
                }
                while ((object)c != (object)o);
            }
            remove
            {
                KeyDownRepeatEvent c = KeyDownRepeatEventHandler;
                KeyDownRepeatEvent o;
                do
                {
                    o = c;
                    KeyDownRepeatEvent n = (KeyDownRepeatEvent)Delegate.Remove(o, value);
                    c = System.Threading.Interlocked.CompareExchange(ref KeyDownRepeatEventHandler, n, o);
                }
                while ((object)c != (object)o);
            }
        }

        /// <summary>
        /// Polls XNA directly, so unlike IsKeyDown it reflects the keyboard at the moment of the
        /// call, not the snapshot from the last Update.
        /// </summary>
        public static Microsoft.Xna.Framework.Input.KeyboardState GetState()
        {
            return Microsoft.Xna.Framework.Input.Keyboard.GetState();
        }

        /// <summary>
        /// Reads the snapshot from the last Update, so every check made within one frame agrees
        /// even if keys change mid-frame.
        /// </summary>
        public static bool IsKeyDown(Microsoft.Xna.Framework.Input.Keys key)
        {
            return m_currState.IsKeyDown(key);
        }

        public static bool IsKeyUp(Microsoft.Xna.Framework.Input.Keys key)
        {
            return m_currState.IsKeyUp(key);
        }

        /// <summary>
        /// Linear scan, and an empty selection returns false. Example: Keys.D5 against
        /// KeySelection.Numbers is true, against Letters false.
        /// </summary>
        public static bool ValidKey(Microsoft.Xna.Framework.Input.Keys key, Microsoft.Xna.Framework.Input.Keys[] keySelection)
        {
            foreach (Microsoft.Xna.Framework.Input.Keys k in keySelection)
            {
                if (key == k)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if the key is in any of the groups. For example, passing Letters and Numbers
        /// together accepts A–Z and the top-row digits. An empty outer array returns false.
        /// </summary>
        public static bool ValidKey(Microsoft.Xna.Framework.Input.Keys key, Microsoft.Xna.Framework.Input.Keys[][] keySelections)
        {
            foreach (Microsoft.Xna.Framework.Input.Keys[] keySelection in keySelections)
            {
                if (ValidKey(key, keySelection))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Relies on A through Z being consecutive values in the Keys enum, so a range test gives
        /// the same answer as scanning KeySelection.Letters.
        /// </summary>
        public static bool IsLetter(Microsoft.Xna.Framework.Input.Keys key)
        {
            int val = (int)key;
            return val >= (int)Microsoft.Xna.Framework.Input.Keys.A && val <= (int)Microsoft.Xna.Framework.Input.Keys.Z;
        }

        /// <summary>
        /// Only the top-row digits D0–D9 are tested. Numpad digits are separate keys, which
        /// ValidKey with KeySelection.Numpads covers.
        /// </summary>
        public static bool IsNumber(Microsoft.Xna.Framework.Input.Keys key)
        {
            int val = (int)key;
            return val >= (int)Microsoft.Xna.Framework.Input.Keys.D0 && val <= (int)Microsoft.Xna.Framework.Input.Keys.D9;
        }

        /// <summary>
        /// Translates a virtual-key code plus a 256-byte keyboard state into characters and returns
        /// how many it wrote into lpChar.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int ToAscii(uint uVirtKey, uint uScanCode, byte[] lpKeyState, [Out] StringBuilder lpChar, uint uFlags);

        [DllImport("user32.dll")]
        internal static extern bool GetKeyboardState(byte[] lpKeyState);

        private static Dictionary<System.Windows.Forms.Keys, byte[]> m_modifierKeyStates = new Dictionary<System.Windows.Forms.Keys, byte[]>(9);
        private static byte[] m_lpKeyState = new byte[256];
        /// <summary>
        /// The XNA key value is passed straight through as the virtual-key code, with scan code 0
        /// and no flags. Status 1 means one character was produced. Status 2 means two, and the
        /// second is used when the buffer holds it. Any other status, such as 0 for a key with no
        /// character, sets c to '*' and returns false. The character depends on the keyboard layout
        /// and on the shift state read by GetKeyState.
        /// </summary>
        public static bool ToAscii(Microsoft.Xna.Framework.Input.Keys key, System.Windows.Forms.Keys modifiers, out char c)
        {
            StringBuilder sb = new StringBuilder(2);
            int status = ToAscii((uint)key, 0, GetKeyState(modifiers), sb, 0);
            if (status == 1)
            {
                c = (char)sb[0];
                return true;
            }
            else if (status == 2)
            {
                if (sb.Length >= 2)
                {
                    c = (char)sb[1];
                }
                else
                {
                    c = (char)sb[0];
                }
                return true;
            }
            else
            {
                c = '*';
                return false;
            }
        }

        /// <summary>
        /// Refreshes the shared m_lpKeyState buffer from GetKeyboardState and returns that same
        /// array. The shift and alt state that ToAscii applies comes from this read.
        /// </summary>
        private static byte[] GetKeyState(System.Windows.Forms.Keys modifiers)
        {
            Keyboard.GetKeyboardState(m_lpKeyState);
            return m_lpKeyState;
        }

        public static string KeyToString(Microsoft.Xna.Framework.Input.Keys key)
        {
            return KeyToString(key, true);
        }

        /// <summary>
        /// Returns the one translated character. When ToAscii reports none, it returns an empty
        /// string and drops the '*' placeholder.
        /// </summary>
        public static string KeyToString(Microsoft.Xna.Framework.Input.Keys key, bool useModifiers)
        {
            char c;
            if (Keyboard.ToAscii(key, useModifiers?(System.Windows.Forms.Keys)GetCurrentModifierKeys():System.Windows.Forms.Keys.None, out c))
            {
                return c.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds a Windows Forms modifier mask from the last Update snapshot. Either Shift adds
        /// ShiftKey and either Alt adds Menu; Control is not included. Example: left Shift plus
        /// right Alt gives ShiftKey | Menu.
        /// </summary>
        private static System.Windows.Forms.Keys GetCurrentModifierKeys()
        {
            System.Windows.Forms.Keys result = System.Windows.Forms.Keys.None;

            if (IsShiftDown())
            {
                result |= System.Windows.Forms.Keys.ShiftKey;
            }
            if (m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftAlt))
            {
                result |= System.Windows.Forms.Keys.Menu;
            }
            if (m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt))
            {
                result |= System.Windows.Forms.Keys.Menu;
            }

            return result;
        }

        public static bool IsShiftDown()
        {
            return m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift) || m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightShift);
        }

        public static bool IsCtrlDown()
        {
            return m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftControl) || m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightControl);
        }

        public static bool IsAltDown()
        {
            return m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftAlt) || m_currState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt);
        }

        /// <summary>
        /// Milliseconds left until the next repeat event; a value at or below zero means repeating
        /// is stopped. m_repeatKey is the key that repeat events report.
        /// </summary>
        private static float m_nextRepeat = 0;
        private static Microsoft.Xna.Framework.Input.Keys m_repeatKey = Microsoft.Xna.Framework.Input.Keys.A;
        /// <summary>
        /// Runs the frame's steps in a fixed order. It raises key-down for new presses, then
        /// advances the repeat timer, then raises key-up for releases. Last, it stores a fresh poll
        /// as the baseline for the next frame. Handlers run synchronously inside this call, in that
        /// order.
        /// </summary>
        public static void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            m_currState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

            Microsoft.Xna.Framework.Input.Keys[] pressedKeys = m_currState.GetPressedKeys();

            foreach (Microsoft.Xna.Framework.Input.Keys key in pressedKeys)
            {
                // Each key newly down gets a key-down event. When several go down in one frame,
                // the last one in the pressed list becomes the repeat key. The timer restarts at
                // 350 ms, the delay before the first repeat.
                if (!m_prevState.IsKeyDown(key))
                {
                    //Evoke keydown
                    if (KeyDownEventHandler != null)
                    {
                        KeyDownEventHandler(key);
                    }
                    m_nextRepeat = 350;
                    m_repeatKey = key;
                }
            }

            // The timer advances only while a repeat handler is subscribed and a key is armed.
            // After the delay, repeats come every 35 ms, and the loop catches up on long frames.
            // Example: with 10 ms left and a 100 ms frame, the value goes 10 → -90 → -55 → -20 →
            // 15, raising three repeats.
            if (KeyDownRepeatEventHandler != null && m_nextRepeat > 0)
            {
                m_nextRepeat -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                while (m_nextRepeat <= 0)
                {
                    KeyDownRepeatEventHandler(m_repeatKey);
                    m_nextRepeat += 35;
                }
            }

            pressedKeys = m_prevState.GetPressedKeys();

            foreach (Microsoft.Xna.Framework.Input.Keys key in pressedKeys)
            {
                // Any release sets the timer to -1, even when the released key is not the repeat
                // key. Because this runs after the key-down loop, a key pressed in the same frame
                // that another is released never starts repeating.
                if (!m_currState.IsKeyDown(key))
                {
                    //Evoke keyup
                    if (KeyUpEventHandler != null)
                    {
                        KeyUpEventHandler(key);
                    }
                    m_nextRepeat = -1;
                }
            }

            // Taken as a new poll rather than copied from m_currState; it is the baseline for the
            // next Update's edge checks.
            m_prevState = Microsoft.Xna.Framework.Input.Keyboard.GetState();
        }

        /// <summary>
        /// Raises key-down then key-up synchronously without touching the stored states or the
        /// repeat timer, so IsKeyDown still reports the real keyboard.
        /// </summary>
        public static void SimulateKeyPress(Microsoft.Xna.Framework.Input.Keys key)
        {
            //Evoke keydown
            if (KeyDownEventHandler != null)
            {
                KeyDownEventHandler(key);
            }
            //Evoke keyup
            if (KeyUpEventHandler != null)
            {
                KeyUpEventHandler(key);
            }
        }
    }
}
