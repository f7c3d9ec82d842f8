/*
 * A menu row used as a heading. Its label is replaced with a centered blue Font1 label, and
 * choosing it runs an empty handler, so nothing happens. Draw paints a 2-pixel line on each side
 * of the text instead of calling the button's own drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class MenuItemSeparator : MenuItemButton
    {
        public MenuItemSeparator(string text) : base(text, null)
        {

            this.lblName = new Label(text, Constants.Font1, Constants.COLORS.MENU_BLUE, false);
            this.ChooseEvent += new SFD.MenuControls.ControlEvents.ChooseEvent(this.empty);
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);

            this.lblName.TextAlign = Align.Center;
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            //Draw the separators on each side of text
            if (lblName.Text != "")
            {
                // Each line is half the width minus half the text length minus a 4-pixel gap, at
                // Y+13. Example: with width 200 and text length 60, each line is 66 pixels long
                // and the right line starts at X+134.
                batch.Draw(Constants.WhitePixel, new Rectangle((int)this.Position.X, (int)this.Position.Y + 14 - 1, this.Width / 2 - this.lblName.GetTextLength() / 2 - 4, 2), Constants.COLORS.MENU_BLUE);
                batch.Draw(Constants.WhitePixel, new Rectangle((int)this.Position.X + this.Width / 2 + this.lblName.GetTextLength() / 2 + 4, (int)this.Position.Y + 14 - 1, this.Width / 2 - this.lblName.GetTextLength() / 2 - 4, 2), Constants.COLORS.MENU_BLUE);
            }

            this.lblName.Draw(batch, elapsed, new Vector2(this.Position.X + this.Width / 2, this.Position.Y));
        }

        private void empty(object sender)
        {
           
        }

    }
}
