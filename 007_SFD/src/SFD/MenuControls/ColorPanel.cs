/*
 * Shows a color picker above an OK/back menu, and writes a color back to the owning profile item
 * when either button is chosen. OK applies the picker's current selection, while back reapplies
 * the color captured when the panel was built.
 */
namespace SFD.MenuControls
{
    using Microsoft.Xna.Framework;
    using System;

    public class ColorPanel : Panel
    {
        private MenuItemProfile parentItem;
        private ColorPicker colorPicker;
        private Color startColor;

        public ColorPanel(int startValue, MenuItemProfile parentItem) : base(250, 0x7d)
        {
            this.parentItem = parentItem;
            this.colorPicker = new ColorPicker(Vector2.Zero, this, startValue, new Color[] { Color.Red, Color.Blue, Color.Green, Color.Yellow });
            // Captured right after the picker is built from startValue, so cancel can restore the
            // initial color.
            this.startColor = this.colorPicker.SelectedColor;
            // The neighbor ids 1 and 0 match the order in which the picker and menu are added to
            // members.
            this.colorPicker.NeighborDownId = 1;
            base.members.Add(this.colorPicker);
            Menu item = new Menu(new Vector2(0f, 50f), base.Width, 0x4b, this, new MenuItem[] { new MenuItemButton(LanguageHelper.GetText("button.ok").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.ok)), new MenuItemButton(LanguageHelper.GetText("button.back").ToUpperInvariant(), new ControlEvents.ChooseEvent(this.cancel)) });
            item.NeighborUpId = 0;
            base.members.Add(item);
        }

        private void cancel(object sender)
        {
            this.parentItem.SetColor(this.startColor);
        }

        private void ok(object sender)
        {
            this.parentItem.SetColor(this.colorPicker.SelectedColor);
        }
    }
}
