/*
 * A vertical scroll bar drawn just to the right of a menu. Its height is the menu's row count
 * times 28 pixels, and its handle is 28 pixels tall. Update turns the menu's top item into a
 * handle offset. MouseClick scrolls the menu one step at a time until the handle reaches the
 * click. All positions are relative to the parent menu, so Initialize must run before Position,
 * Area or Draw are used.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class ScrollBar
    {
        public const int WIDTH = 12;

        public bool Visible;
        public bool Selected;

        private Menu parentMenu { get; set; }

        public Vector2 LocalPosition { get; set; }
        public Vector2 Position
        {
            get
            {
                return this.parentMenu.Position + this.LocalPosition;
            }
        }

        public int Height { get; set; }

        public Rectangle Area
        {
            get
            {
                return new Rectangle((int)Position.X, (int)Position.Y, WIDTH, Height);
            }
        }

        private Rectangle handle
        {
            get
            {
                return new Rectangle((int)Position.X, this.handlePosition, WIDTH, 28);
            }
        }

        private int localHandlePosition;
        private int handlePosition
        {
            get
            {
                return (int)Position.Y + localHandlePosition;
            }
        }

        public ScrollBar()
        {
        }

        public void Initialize(Menu parentMenu)
        {
            this.parentMenu = parentMenu;

            this.LocalPosition = new Vector2(parentMenu.Width, 0);
            // The menu's Height counts rows: 8 rows give a 224-pixel bar.
            this.Height = parentMenu.Height * 28;
        }

        public void Update(int topItem, int itemCount)
        {
            // Example: 12 items, 8 visible rows and top item 2 give 2/4 × (224−28) = 98 pixels
            // down. The handle ranges from 0 to Height−28.
            this.localHandlePosition = (int)((float)topItem / (itemCount - this.parentMenu.Height) * (this.Height - 28));
        }

        public void MouseClick(Rectangle mouseSelection)
        {
            if (mouseSelection.Y > this.handlePosition)
            {
                // The loop ends only when the handle passes the click point or reaches an end. It
                // therefore depends on each Scroll call moving localHandlePosition.
                while (mouseSelection.Y > this.handlePosition && this.localHandlePosition < this.Height - 28)
                {
                    this.parentMenu.Scroll(1);
                }
            }
            else if (mouseSelection.Y < this.handlePosition)
            {
                while (mouseSelection.Y < this.handlePosition && this.localHandlePosition > 0)
                {
                    this.parentMenu.Scroll(-1);
                }
            }
        }


        public void Draw(SpriteBatch batch, float elapsed)
        {
            if (!this.Visible)
                return;

            Rectangle rect;
            Color color = this.Selected ? Color.White : Constants.COLORS.MENU_BLUE;

            rect = this.Area;
            batch.Draw(Constants.WhitePixel, rect, color);

            // The black inner fill leaves a 2-pixel colored border. The handle gets a 2-pixel
            // black margin around its colored body.
            rect.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, rect, Color.Black);

            rect = this.handle;
            rect.Inflate(2, 2);
            batch.Draw(Constants.WhitePixel, rect, Color.Black);

            rect.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, rect, color);
        }
    }
}
