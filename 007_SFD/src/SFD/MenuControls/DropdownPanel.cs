/*
 * Shows a dropdown's choices as a pop-up panel beside its owning MenuItemDropdown. The constructor
 * builds a Menu that fills the panel and preselects the owner's current ValueId. Clicking outside
 * the panel or pressing Escape deselects the owner and asks it to close this sub-panel. Other
 * input goes to the base Panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
namespace SFD.MenuControls
{
    public class DropdownPanel : Panel
    {
        /// <summary>
        /// Owning dropdown item, used for position, initial selection and closing.
        /// </summary>
        private MenuItemDropdown parentItem;
        /// <summary>
        /// Panel width is half the owner's width and height is fixed at 168.
        /// </summary>
        public DropdownPanel(MenuItemDropdown parentItem, MenuItem[] items)
            : base(parentItem.Width / 2, 168)
        {
            this.parentItem = parentItem;
            Menu menu = new Menu(new Vector2(0,0), this.Width, this.Height, this, items);
            menu.Initialize();
            menu.SelectItem(parentItem.ValueId);
            this.members.Add(menu);
            this.ShowBorder = false;
        }

        public override void Initialize(Panel parentPanel, GameSFD game)
        {
            base.Initialize(parentPanel, game);
        }

        public override void UpdatePosition()
        {
            // Puts the panel over the right half of the owner item, level with its top edge.
            this.Position = new Vector2(parentItem.Position.X + parentItem.Width / 2, parentItem.Position.Y);
        }

        public override void MouseClick(Rectangle mouseSelection)
        {
            // A click outside the panel closes it and is not passed on to the menu.
            if (!mouseSelection.Intersects(this.Area))
            {
                Close();
                return;
            }
            base.MouseClick(mouseSelection);
        }

        public void Close()
        {
            this.parentItem.Deselect();
            this.parentItem.CloseSubPanel();
        }

        public override void KeyPress(Keys key)
        {
            if (key == Keys.Escape)
            {
                Close();
                return;
            }
            base.KeyPress(key);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            Rectangle area = this.Area;
            // Inflate by 2 and fill blue, then shrink back and fill black, which leaves a 2-pixel
            // blue frame around the panel.
            area.Inflate(2, 2);
            batch.Draw(Constants.WhitePixel, area, Constants.COLORS.MENU_BLUE);
            area.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, area, Color.Black);
            // Paints a 2x28 black strip over the left frame edge at the panel's top.
            area = new Rectangle((int)this.Position.X-2, (int)this.Position.Y, 2, 28);
            batch.Draw(Constants.WhitePixel, area, Color.Black);
            base.Draw(batch, elapsed);
        }
    } //DropdownPanel
}
