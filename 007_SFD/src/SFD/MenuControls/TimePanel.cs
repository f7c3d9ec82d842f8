/*
 * Sub panel for entering a time as two text boxes, minutes and seconds, with OK/Cancel buttons
 * below. OK, or Enter in either text box, parses both boxes, caps each at 59, clamps the result to
 * the parent item's MinValue and MaxValue, and passes it to MenuItemTime.SetValue, which closes
 * the panel. Cancel, or Escape, closes through the parent item, which also deselects it.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SFD.MenuControls;

namespace SFD.MenuControls
{
    public class TimePanel : Panel
    {
        private Label m_lblMin;
        private Label m_lblSec;

        private TextBox m_txtMin;
        private TextBox m_txtSec;

        // Bottom
        private Menu m_menu;

        private MenuItemTime m_parentItem;

        public TimePanel(string header, System.TimeSpan startValue, MenuItemTime parentItem)
            : base(header, 250, 160)
        {
            m_parentItem = parentItem;

            m_lblMin = new Label(" " + LanguageHelper.GetText("general.time.minute"));
            // Both boxes use the parent item's TextValidationItem, which governs the characters
            // shown while typing.
            m_txtMin = new TextBox(startValue.Minutes.ToString(), new Vector2(0, 50), 50, this, parentItem.TextValidationItem);
            // Neighbour ids index members: 0 minutes box, 1 seconds box, 2 menu.
            m_txtMin.NeighborRightId = 1;
            m_txtMin.NeighborDownId = 2;
            members.Add(m_txtMin);

            m_lblSec = new Label(" " + LanguageHelper.GetText("general.time.second"));
            m_txtSec = new TextBox(startValue.Seconds.ToString(), new Vector2(100, 50), 50, this, parentItem.TextValidationItem);
            m_txtSec.NeighborLeftId = 0;
            m_txtSec.NeighborDownId = 2;
            members.Add(m_txtSec);

            m_menu = new Menu(new Vector2(0, 100), Width, 56, this,
                        new MenuItem[] { 
								new MenuItemButton ("OK", new ControlEvents.ChooseEvent (ok)),
								new MenuItemButton ("Cancel", new ControlEvents.ChooseEvent (cancel))
							});
            m_menu.NeighborUpId = 0;
            members.Add(m_menu);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            // Labels are drawn after the base so they sit just right of each 50-wide text box, at
            // x 50 and 150.
            m_lblMin.Draw(batch, elapsed, Position + new Vector2(50, 50));
            m_lblSec.Draw(batch, elapsed, Position + new Vector2(150, 50));
        }

        public override void KeyPress(Keys key)
        {
            if (members == null) { return; }
            // The base handles the key first; Enter commits only when a text box is selected,
            // since the buttons handle Enter themselves.
            base.KeyPress(key);

            if (key == Keys.Enter)
            {
                if (SelectedMember == m_txtMin || SelectedMember == m_txtSec)
                {
                    ok(this);
                }
            }
            else if (key == Keys.Escape)
            {
                cancel(this);
            }
        }

        private void ok(object sender)
        {
            int m, s;

            m = 0;
            // A failed parse leaves m as 0, so empty or non-numeric text counts as zero minutes.
            int.TryParse(m_txtMin.Text, out m);
            m = Math.Min(m, 59);

            s = 0;
            int.TryParse(m_txtSec.Text, out s);
            s = Math.Min(s, 59);

            // Example: "75" and "30" give 59:30; with a MaxValue of 10:00 this is above the bound,
            // so m and s become 10 and 0.
            TimeSpan parsedValue = new System.TimeSpan(0, Math.Min(m, 59), Math.Min(s, 59));

            //If parsed value is less than minvalue or higher than maxvalue use those values
            if (parsedValue < m_parentItem.MinValue)
            {
                // Out-of-range input is replaced by the bound's Minutes and Seconds parts, and the
                // TimeSpan is rebuilt from them below.
                m = m_parentItem.MinValue.Minutes;
                s = m_parentItem.MinValue.Seconds;
            }
            else if (parsedValue > m_parentItem.MaxValue)
            {
                m = m_parentItem.MaxValue.Minutes;
                s = m_parentItem.MaxValue.Seconds;
            }

            m_parentItem.SetValue(new System.TimeSpan(0, m, s));
        }

        private void cancel(object sender)
        {
            m_parentItem.CloseSubPanel();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
