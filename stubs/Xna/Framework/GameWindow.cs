// Stand-in for XNA 4.0 GameWindow: plain replacement written for this project. The window is a real WinForms Form.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's abstract GameWindow, this is a concrete class over a WinForms form, with no
    /// CurrentOrientation, ScreenDeviceName or their change events.
    /// </summary>
    public class GameWindow
    {
        private GameForm m_form;

        internal GameWindow()
        {
            m_form = new GameForm();
            m_form.Text = "Game";
            m_form.KeyPreview = true;
            m_form.FormBorderStyle = FormBorderStyle.FixedSingle;
            m_form.MaximizeBox = false;
            m_form.StartPosition = FormStartPosition.CenterScreen;
            m_form.ClientSize = new System.Drawing.Size(800, 480);
            m_form.ClientSizeChanged += new EventHandler(Form_ClientSizeChanged);
        }

        internal Form Form
        {
            get { return m_form; }
        }

        public IntPtr Handle
        {
            get { return m_form.Handle; }
        }

        public string Title
        {
            get { return m_form.Text; }
            set { m_form.Text = value; }
        }

        public bool AllowUserResizing
        {
            get { return m_form.FormBorderStyle == FormBorderStyle.Sizable; }
            set { m_form.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle; }
        }

        public Rectangle ClientBounds
        {
            get
            {
                System.Drawing.Rectangle r = m_form.RectangleToScreen(m_form.ClientRectangle);
                return new Rectangle(r.X, r.Y, r.Width, r.Height);
            }
        }

        public event EventHandler<EventArgs> ClientSizeChanged;

        private void Form_ClientSizeChanged(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handler = ClientSizeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private class GameForm : Form
        {
            public GameForm()
            {
                // With Opaque and UserPaint set and no OnPaint override, the form paints no
                // background of its own.
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.Opaque | ControlStyles.UserPaint, true);
            }

            protected override bool ProcessDialogKey(Keys keyData)
            {
                // Arrow keys, Tab and Alt reach the game as key events instead of moving the focus or opening the menu.
                return false;
            }

            protected override bool IsInputKey(Keys keyData)
            {
                return true;
            }
        }
    }
}
