// Stand-in for XNA 4.0 KeyboardState and Keyboard: plain replacement written for this project.
// The state comes from the key messages of all the process's windows (as XNA reads the keyboard for the process, not for one window).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The keyboard state is a 256-bit set held in eight words and indexed by a key's low byte.
    /// Keyboard builds it after Attach from the key messages an application message filter sees.
    /// The state is cleared when the form loses focus or is detached, and on Unix it is also pushed
    /// to SetKeyboardState.
    /// </summary>
    public enum KeyState
    {
        Up,
        Down,
    }

    public struct KeyboardState
    {
        private uint m_keys0, m_keys1, m_keys2, m_keys3, m_keys4, m_keys5, m_keys6, m_keys7;

        public KeyboardState(params Keys[] keys)
        {
            m_keys0 = m_keys1 = m_keys2 = m_keys3 = m_keys4 = m_keys5 = m_keys6 = m_keys7 = 0;
            if (keys != null)
            {
                foreach (Keys key in keys)
                {
                    Set(key, true);
                }
            }
        }

        internal void Set(Keys key, bool down)
        {
            int k = (int)key & 0xFF;
            uint mask = 1u << (k & 31);
            switch (k >> 5)
            {
                case 0: m_keys0 = down ? m_keys0 | mask : m_keys0 & ~mask; break;
                case 1: m_keys1 = down ? m_keys1 | mask : m_keys1 & ~mask; break;
                case 2: m_keys2 = down ? m_keys2 | mask : m_keys2 & ~mask; break;
                case 3: m_keys3 = down ? m_keys3 | mask : m_keys3 & ~mask; break;
                case 4: m_keys4 = down ? m_keys4 | mask : m_keys4 & ~mask; break;
                case 5: m_keys5 = down ? m_keys5 | mask : m_keys5 & ~mask; break;
                case 6: m_keys6 = down ? m_keys6 | mask : m_keys6 & ~mask; break;
                default: m_keys7 = down ? m_keys7 | mask : m_keys7 & ~mask; break;
            }
        }

        private uint Word(int index)
        {
            switch (index)
            {
                case 0: return m_keys0;
                case 1: return m_keys1;
                case 2: return m_keys2;
                case 3: return m_keys3;
                case 4: return m_keys4;
                case 5: return m_keys5;
                case 6: return m_keys6;
                default: return m_keys7;
            }
        }

        public bool IsKeyDown(Keys key)
        {
            int k = (int)key & 0xFF;
            return (Word(k >> 5) & (1u << (k & 31))) != 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }

        public KeyState this[Keys key]
        {
            get { return IsKeyDown(key) ? KeyState.Down : KeyState.Up; }
        }

        public Keys[] GetPressedKeys()
        {
            List<Keys> keys = new List<Keys>();
            for (int k = 1; k < 256; k++)
            {
                if ((Word(k >> 5) & (1u << (k & 31))) != 0)
                {
                    keys.Add((Keys)k);
                }
            }
            return keys.ToArray();
        }
    }

    public static class Keyboard
    {
        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;
        private const int VK_MENU = 0x12;
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        private static object s_lock = new object();
        private static KeyboardState s_state;
        private static Form s_form;
        private static KeyMessageFilter s_filter = new KeyMessageFilter();
        private static bool s_nativeKeyStateAvailable = Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// Returns the last state built from messages, not a live read of the keyboard as in XNA.
        /// Keys pressed before Attach, or outside this thread's message loop, are therefore missed.
        /// </summary>
        public static KeyboardState GetState()
        {
            lock (s_lock)
            {
                return s_state;
            }
        }

        internal static void Attach(Form form)
        {
            s_form = form;
            Application.AddMessageFilter(s_filter);
            form.Deactivate += new EventHandler(Form_Deactivate);
        }

        internal static void Detach(Form form)
        {
            form.Deactivate -= new EventHandler(Form_Deactivate);
            if (s_form == form)
            {
                Application.RemoveMessageFilter(s_filter);
                s_form = null;
                SetState(new KeyboardState());
            }
        }

        private class KeyMessageFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_KEYDOWN || m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYDOWN || m.Msg == WM_SYSKEYUP)
                {
                    SetKey((System.Windows.Forms.Keys)((int)m.WParam.ToInt64() & 0xFFFF), m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN);
                }
                return false;
            }
        }

        private static void Form_Deactivate(object sender, EventArgs e)
        {
            // Keys released while another window has the focus never reach the form.
            SetState(new KeyboardState());
        }

        private static void SetKey(System.Windows.Forms.Keys keyCode, bool down)
        {
            Keys key;
            switch (keyCode)
            {
                // The generic Shift, Control and Menu codes always become the left-hand key. As a
                // result, RightShift, RightControl and RightAlt are never set here, though XNA
                // reports them.
                case System.Windows.Forms.Keys.ShiftKey:
                    key = Keys.LeftShift;
                    break;
                case System.Windows.Forms.Keys.ControlKey:
                    key = Keys.LeftControl;
                    break;
                case System.Windows.Forms.Keys.Menu:
                    key = Keys.LeftAlt;
                    break;
                default:
                    key = (Keys)(int)keyCode;
                    if (!Enum.IsDefined(typeof(Keys), key) || key == Keys.None)
                    {
                        return;
                    }
                    break;
            }
            KeyboardState state;
            lock (s_lock)
            {
                state = s_state;
                state.Set(key, down);
            }
            SetState(state);
        }

        private static void SetState(KeyboardState state)
        {
            lock (s_lock)
            {
                s_state = state;
            }
            // Unlike XNA's read-only GetState, each change is also written to the native key
            // state, with 0x80 set for each pressed key and for the generic modifiers. A missing
            // user32 or entry point turns this off for the rest of the run.
            if (s_nativeKeyStateAvailable)
            {
                // The user32 stand-in (stubs/User32) answers GetKeyboardState from this, so ToAscii knows Shift.
                byte[] keyState = new byte[256];
                foreach (Keys key in state.GetPressedKeys())
                {
                    keyState[(int)key] = 0x80;
                }
                if (state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift))
                {
                    keyState[VK_SHIFT] = 0x80;
                }
                if (state.IsKeyDown(Keys.LeftControl) || state.IsKeyDown(Keys.RightControl))
                {
                    keyState[VK_CONTROL] = 0x80;
                }
                if (state.IsKeyDown(Keys.LeftAlt) || state.IsKeyDown(Keys.RightAlt))
                {
                    keyState[VK_MENU] = 0x80;
                }
                try
                {
                    SetKeyboardState(keyState);
                }
                catch (DllNotFoundException)
                {
                    s_nativeKeyStateAvailable = false;
                }
                catch (EntryPointNotFoundException)
                {
                    s_nativeKeyStateAvailable = false;
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetKeyboardState(byte[] lpKeyState);
    }
}
