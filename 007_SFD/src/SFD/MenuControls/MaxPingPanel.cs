/*
 * Sub panel for choosing a value with a slider, then confirming or cancelling through an OK/Cancel
 * menu. OK hands the slider value to the MenuItemSlider that opened it. Cancel, or Escape,
 * reselects that item and closes this panel through its parent.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    public class MaxPingPanel : Panel
    {
        private MenuItemSlider parentItem;

        // Middle
        private Slider slider;

        public MaxPingPanel (string header, int startValue, MenuItemSlider parentItem)
            : base (header, 250, 175)
		{
            this.parentItem = parentItem;

			// Middle
			this.slider = new Slider (startValue, new Vector2 (0, 50), Width, this, 0, 100, 1);

            // Neighbour ids are indexes into members: 1 is the menu added below, and the menu's
            // up-neighbour 0 is this slider, so arrow keys move between them.
            this.slider.NeighborDownId = 1;

			members.Add (this.slider);

			// Bottom
			Menu menu = new Menu (new Vector2 (0, 100), Width, 75, this,
						new MenuItem[] { 
								new MenuItemButton ("OK", new ControlEvents.ChooseEvent (this.ok)),
								new MenuItemButton ("Cancel", new ControlEvents.ChooseEvent (this.cancel))
							});
            menu.NeighborUpId = 0;
			members.Add (menu);
		}

        public override void KeyPress(Keys key)
        {
            // Returns early when members is null, so no key is handled and ok or cancel cannot
            // run.
            if (members == null) { return; }
            // The base handles the key first, then Enter on the slider acts as a shortcut for OK;
            // Enter on the menu buttons is left to their own choose events.
            base.KeyPress(key);

            if (key == Keys.Enter)
            {
                if (SelectedMember == this.slider)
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
            //set new value
            parentItem.SetValue(slider.Value);
        }

        private void cancel(object sender)
        {
            // The parent item is reselected before the panel closes, so focus returns to the item
            // that opened it.
            parentItem.Select();
            ParentPanel.CloseSubPanel();
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw (batch, elapsed);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
