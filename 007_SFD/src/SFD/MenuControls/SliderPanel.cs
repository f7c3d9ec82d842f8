/*
 * A modal panel for MenuItemSlider: a Slider at member index 0 and an OK/Cancel menu at index 1.
 * The neighbor ids link the two, so Up and Down move between them. OK, or Enter while the slider
 * is selected, sends the slider value to the item's SetValue, which closes the panel. Cancel or
 * Escape reselects the item and closes the panel without changing its value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    public class SliderPanel : Panel
    {
        private MenuItemSlider parentItem;
        private Slider slider;
        

        public SliderPanel(string header, int startValue, MenuItemSlider parentItem, int minValue, int maxValue, int keyIncrementValue = 1)
            : base(header, 250, 175)
        {
            this.parentItem = parentItem;
            this.slider = new Slider(startValue, new Vector2(0, 50), this.Width, this, minValue, maxValue, keyIncrementValue);
            // Index 1 is the OK/Cancel menu, added second.
            this.slider.NeighborDownId = 1;
            this.members.Add(this.slider);

            Menu menu = new Menu(new Vector2(0, 100), this.Width, 75, this, new MenuItem[]{
                new MenuItemButton("OK", ok),
                new MenuItemButton("Cancel", cancel)
            });
            menu.NeighborUpId = 0;

            this.members.Add(menu);
        }

        public override void KeyPress(Keys key)
        {
            if (this.members == null)
                return;

            base.KeyPress(key);

            if (key == Keys.Enter && this.SelectedMember == this.slider)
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
            this.parentItem.SetValue(slider.Value);
        }

        /// <summary>
        /// The item's value is left untouched. Reselecting it restores its selected look before the
        /// panel closes.
        /// </summary>
        private void cancel(object sender)
        {
            this.parentItem.Select();
            this.ParentPanel.CloseSubPanel();
        }
        
        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
