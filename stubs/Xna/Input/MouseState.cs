// Stand-in for XNA 4.0 MouseState, ButtonState and Mouse: plain replacement written for this project.
// The state comes from the mouse events of the game window (a WinForms Form); positions are in its client area.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The mouse state is one struct kept under a lock. After Attach, the form's move, button and
    /// wheel events update the position, the buttons and a running wheel total. GetState returns a
    /// copy, and SetPosition sets both the stored point and the screen cursor in client
    /// coordinates.
    /// </summary>
    public enum ButtonState
    {
        Released,
        Pressed,
    }

    public struct MouseState
    {
        private int m_x;
        private int m_y;
        private int m_scrollWheelValue;
        private ButtonState m_leftButton;
        private ButtonState m_middleButton;
        private ButtonState m_rightButton;
        private ButtonState m_xButton1;
        private ButtonState m_xButton2;

        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
        {
            m_x = x;
            m_y = y;
            m_scrollWheelValue = scrollWheel;
            m_leftButton = leftButton;
            m_middleButton = middleButton;
            m_rightButton = rightButton;
            m_xButton1 = xButton1;
            m_xButton2 = xButton2;
        }

        public int X { get { return m_x; } internal set { m_x = value; } }
        public int Y { get { return m_y; } internal set { m_y = value; } }
        public int ScrollWheelValue { get { return m_scrollWheelValue; } internal set { m_scrollWheelValue = value; } }
        public ButtonState LeftButton { get { return m_leftButton; } internal set { m_leftButton = value; } }
        public ButtonState MiddleButton { get { return m_middleButton; } internal set { m_middleButton = value; } }
        public ButtonState RightButton { get { return m_rightButton; } internal set { m_rightButton = value; } }
        public ButtonState XButton1 { get { return m_xButton1; } internal set { m_xButton1 = value; } }
        public ButtonState XButton2 { get { return m_xButton2; } internal set { m_xButton2 = value; } }
    }

    public static class Mouse
    {
        private static object s_lock = new object();
        private static MouseState s_state;
        private static Form s_form;

        public static MouseState GetState()
        {
            lock (s_lock)
            {
                return s_state;
            }
        }

        public static void SetPosition(int x, int y)
        {
            lock (s_lock)
            {
                s_state.X = x;
                s_state.Y = y;
            }
            Form form = s_form;
            if (form != null && !form.IsDisposed && form.IsHandleCreated)
            {
                Cursor.Position = form.PointToScreen(new System.Drawing.Point(x, y));
            }
        }

        internal static void Attach(Form form)
        {
            s_form = form;
            form.MouseMove += new MouseEventHandler(Form_MouseMove);
            form.MouseDown += new MouseEventHandler(Form_MouseDown);
            form.MouseUp += new MouseEventHandler(Form_MouseUp);
            form.MouseWheel += new MouseEventHandler(Form_MouseWheel);
        }

        internal static void Detach(Form form)
        {
            form.MouseMove -= new MouseEventHandler(Form_MouseMove);
            form.MouseDown -= new MouseEventHandler(Form_MouseDown);
            form.MouseUp -= new MouseEventHandler(Form_MouseUp);
            form.MouseWheel -= new MouseEventHandler(Form_MouseWheel);
            if (s_form == form)
            {
                s_form = null;
            }
        }

        /// <summary>
        /// The position changes only when the form is sent mouse messages. Unlike XNA, which reads
        /// the cursor on each GetState, it keeps the last point seen while the cursor is elsewhere.
        /// </summary>
        private static void Form_MouseMove(object sender, MouseEventArgs e)
        {
            lock (s_lock)
            {
                s_state.X = e.X;
                s_state.Y = e.Y;
            }
        }

        private static void Form_MouseDown(object sender, MouseEventArgs e)
        {
            SetButtons(e, ButtonState.Pressed);
        }

        private static void Form_MouseUp(object sender, MouseEventArgs e)
        {
            SetButtons(e, ButtonState.Released);
        }

        private static void Form_MouseWheel(object sender, MouseEventArgs e)
        {
            lock (s_lock)
            {
                s_state.ScrollWheelValue += e.Delta;
            }
        }

        private static void SetButtons(MouseEventArgs e, ButtonState state)
        {
            lock (s_lock)
            {
                s_state.X = e.X;
                s_state.Y = e.Y;
                if ((e.Button & MouseButtons.Left) != 0)
                {
                    s_state.LeftButton = state;
                }
                if ((e.Button & MouseButtons.Middle) != 0)
                {
                    s_state.MiddleButton = state;
                }
                if ((e.Button & MouseButtons.Right) != 0)
                {
                    s_state.RightButton = state;
                }
                if ((e.Button & MouseButtons.XButton1) != 0)
                {
                    s_state.XButton1 = state;
                }
                if ((e.Button & MouseButtons.XButton2) != 0)
                {
                    s_state.XButton2 = state;
                }
            }
        }
    }
}
