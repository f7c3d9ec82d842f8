/*
 * A row of colour swatches with a moving cursor and a separately committed selection. Left and
 * Right, or hovering the mouse, move the cursor through Select, which ignores out-of-range ids;
 * only Enter copies the cursor into the selection read by SelectedColor. Hit-testing and drawing
 * share the same swatch layout, centred in the parent panel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    public class ColorPicker : Element
    {

        private const int ITEM_WIDTH = 24;

        private Color[] colors;
        /// <summary>
        /// currentId is the highlighted cursor; selectedColorId is the committed choice.
        /// </summary>
        private int currentId;
        private int selectedColorId;

        public Color SelectedColor { get { return colors[selectedColorId]; } }

        public ColorPicker(Vector2 localPosition, Panel parentPanel, int startId, params Color[] colors)
            : base(localPosition, colors.Length * ITEM_WIDTH, 32, parentPanel)
        {
            this.ShowBorder = false;
            this.colors = colors;
            currentId = startId;
            selectedColorId = startId;
        }

        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Down: { ParentPanel.SelectMember(NeighborDownId); break; }
                case Keys.Left: { Select(currentId - 1); break; }
                case Keys.Up: { ParentPanel.SelectMember(NeighborUpId); break; }
                case Keys.Right: { Select(currentId + 1); break; }
                case Keys.Enter: { selectedColorId = currentId; break; }
            }
        }

        public override void MouseMove(Rectangle currentSelection, Rectangle previousSelection)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                // Swatch i starts at Position.X + i*24 plus half the panel width minus half this
                // control's width; with 5 colours (width 120) in a 400-wide panel that offset is
                // 140. The loop does not stop early, so the last overlapping swatch wins.
                if (currentSelection.Intersects(new Rectangle((int)Position.X + (i * ITEM_WIDTH) + (ParentPanel.Width / 2) - (Width / 2), (int)Position.Y, ITEM_WIDTH, ITEM_WIDTH)))
                {
                    Select(i);
                }
            }
        }

        public void Select(int id)
        {
            // Out-of-range ids are ignored, so Left on the first swatch keeps the cursor at 0.
            if (!(id < 0 || id > colors.Length - 1))
            {
                currentId = id;
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);
            {
                Rectangle r;
                for (int i = 0; i < colors.Length; i++)
                {
                    r = new Rectangle((int)Position.X + (i * ITEM_WIDTH) + (ParentPanel.Width / 2) - (Width / 2), (int)Position.Y, ITEM_WIDTH, ITEM_WIDTH);
                    // Each 24x24 cell shrinks to 20x20; the cursor and selection frames grow back
                    // to 24, draw a border, then return to 20.
                    r.Inflate(-2, -2);
                    if (i == currentId)
                    {
                        r.Inflate(2, 2);
                        batch.Draw(Constants.WhitePixel, r, Constants.COLORS.MENU_BLUE);
                        r.Inflate(-2, -2);
                        batch.Draw(Constants.WhitePixel, r, Color.Black);
                    }
                    // Drawn after the cursor frame, so a swatch that is both current and selected
                    // shows the white frame.
                    if (i == selectedColorId)
                    {
                        r.Inflate(2, 2);
                        batch.Draw(Constants.WhitePixel, r, Color.White);
                        r.Inflate(-2, -2);
                        batch.Draw(Constants.WhitePixel, r, Color.Black);
                    }
                    // The final shrink leaves a 16x16 colour square inside any frame.
                    r.Inflate(-2, -2);
                    batch.Draw(Constants.WhitePixel, r, colors[i]);
                }
            }
        }

    }
}
