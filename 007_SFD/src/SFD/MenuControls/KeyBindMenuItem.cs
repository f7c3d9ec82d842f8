/*
 * A key-binding row with the action's name in one label and the bound key in the other. Choosing
 * the row stores it in a static field shared by every row, so only one row waits for a key at a
 * time. The next KeyPress on that row stores the pressed key, or restores the old one on Escape,
 * and then ends the wait. Dispose ends the wait if this row held it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    /// <summary>
    /// A key binding in the key bindings menu. Choosing it waits for the next key press, Escape cancels.
    /// </summary>
    public class KeyBindMenuItem : MenuItem
    {
        /// <summary>
        /// Shared by all rows; null means no row is waiting.
        /// </summary>
        private static KeyBindMenuItem m_waitingItem;

        /// <summary>
        /// True while any key binding waits for a key
        /// </summary>
        public static bool IsWaitingForKey { get { return m_waitingItem != null; } }
        /// <summary>
        /// True only while a row is waiting and that row still has HardFocus.
        /// </summary>
        public static bool HasHardFocus { get { return m_waitingItem != null && m_waitingItem.Focus == Focus.HardFocus; } }

        private Keys m_selectedKey;
        private Label m_lblName;
        private Label m_lblKey;

        public KeyBindMenuItem(string name)
        {
            this.m_lblName = new Label(name);
            this.m_lblKey = new Label("");
            this.m_lblKey.TextAlign = Align.Right;
            this.ChooseEvent += new ControlEvents.ChooseEvent(this.waitForKey);
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);
            // The name and key labels each get half the parent menu's width.
            this.m_lblName.Width = parentMenu.Width / 2;
            this.m_lblKey.Width = parentMenu.Width / 2;
        }

        public void SetSelectedKey(Keys key)
        {
            this.m_selectedKey = key;
            this.m_lblKey.SetText(key.ToString());
        }

        public Keys GetSelectedKey()
        {
            return this.m_selectedKey;
        }

        private void waitForKey(object sender)
        {
            // While any row waits, choosing another row does nothing.
            if (m_waitingItem != null)
            {
                return;
            }
            m_waitingItem = this;
            this.Focus = Focus.HardFocus;
            this.m_lblKey.SetText("...");
        }

        private void stopWaiting()
        {
            m_waitingItem = null;
            this.Focus = Focus.Selected;
        }

        public override void KeyPress(Keys key)
        {
            if (m_waitingItem != this)
            {
                return;
            }
            if (key == Keys.Escape)
            {
                // Escape puts the old key back, replacing the "..." text shown while waiting.
                this.SetSelectedKey(this.m_selectedKey);
            }
            else
            {
                this.SetSelectedKey(key);
            }
            this.stopWaiting();
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            this.m_lblName.Draw(batch, elapsed, this.Position);
            // The key label is positioned at the item's right edge.
            this.m_lblKey.Draw(batch, elapsed, new Vector2(this.Position.X + this.Width, this.Position.Y));
        }

        public override void Dispose()
        {
            // Clears the shared wait; otherwise waitForKey would return early for every other row
            // while this disposed row stayed in the field.
            if (m_waitingItem == this)
            {
                m_waitingItem = null;
            }
            base.Dispose();
        }
    }
}
