/*
 * A modal panel for MenuItemText: a TextBox at member index 0 above an OK/Cancel menu at index 1,
 * 250 wide and TextBox.HEIGHT × 5 = 160 tall. The text box gets the item's per-keystroke
 * TextValidationItem. OK, or Enter while the text box is selected, passes the text to the item's
 * SetValue for final validation. Cancel or Escape only closes the sub panel, leaving the value
 * unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Input;
using SFD.MenuControls;

namespace SFD.MenuControls
{
    public class TextPanel : Panel
    {
        private TextBox txtBox;

        private Menu menu;
        private readonly MenuItemText parentItem;

        public TextPanel(string header, string startText, MenuItemText parentItem)
            : base(header, 250, TextBox.HEIGHT * 5)
        {
            this.parentItem = parentItem;
            this.txtBox = new TextBox(startText, new Vector2(0, 50), this.Width, this, parentItem.TextValidationItem);
            this.txtBox.NeighborDownId = 1;
            this.members.Add(this.txtBox);

            this.menu = new Menu(new Vector2(0, 100), this.Width, 75, this, new MenuItem[]{
                new MenuItemButton("OK", ok),
                new MenuItemButton("Cancel", cancel)
            });
            this.menu.NeighborUpId = 0;
            this.members.Add(menu);
        }

        public override void KeyPress(Keys key)
        {
            if (this.members == null)
                return;

            // The base routes the key to the selected member first, and only then are Enter and
            // Escape checked.
            base.KeyPress(key);

            if (key == Keys.Enter && this.SelectedMember == this.txtBox)
            {
                this.ok(this);
            }
            else if (key == Keys.Escape)
            {
                this.cancel(this);
            }
        }


        private void ok(object sender)
        {
            this.parentItem.SetValue(txtBox.Text);
        }

        private void cancel(object sender)
        {
            this.parentItem.CloseSubPanel();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
