/*
 * Drop-down list opened over a LobbySlot: a borderless panel 250 pixels high and as wide as the
 * slot, holding a Menu of the given buttons. The slot's Value is preselected as an item index. The
 * panel sits on the slot's top-left corner, closes through its parent on Escape or on any click
 * outside its area, and otherwise passes input on to its members.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    public class LobbySlotDropdownPanel : Panel
    {
        private LobbySlot parentSlot;

        public LobbySlotDropdownPanel(LobbySlot parentSlot, params MenuItemButton[] items)
            : base(parentSlot.Width, 250)
        {
            this.parentSlot = parentSlot;
            Menu GSMenu = new Menu(new Vector2(0, 0), Width, Height, this, items);
            GSMenu.Initialize();
            // An out-of-range Value is ignored by SelectItem, leaving item 0 selected.
            GSMenu.SelectItem(parentSlot.Value);
            members.Add(GSMenu);

            ShowBorder = false;
        }

        public override void Initialize(Panel parentPanel, SFD.GameSFD game)
        {
            base.Initialize(parentPanel, game);
        }

        public override void UpdatePosition()
        {
            this.Position = new Vector2(parentSlot.Position.X, parentSlot.Position.Y);
        }

        public override void MouseClick(Rectangle mouseSelection)
        {
            if (!mouseSelection.Intersects(this.Area))
            {
                ParentPanel.CloseSubPanel();
                return;
            }

            base.MouseClick(mouseSelection);
        }

        public override void KeyPress(Keys key)
        {
            if (key == Keys.Escape)
            {
                ParentPanel.CloseSubPanel();
                return;
            }

            base.KeyPress(key);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            Rectangle area = this.Area;
            // A 2-pixel blue frame is drawn just outside the panel area, then a black fill over
            // the area itself.
            area.Inflate(2, 2);
            batch.Draw(Constants.WhitePixel, area, Constants.COLORS.MENU_BLUE);
            area.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, area, Color.Black);

            base.Draw(batch, elapsed);
        }
    }
}
