/*
 * A horizontal bar element holding an integer between MinValue and MaxValue. Its number is
 * centered on top, and the filled part grows in proportion to the value. A mouse press sets the
 * value from the press position, and the Left and Right keys step it by KeyIncrementValue. Both go
 * through SetValue, which clamps the value and refreshes the label. Up and Down move selection to
 * neighbor members in the parent panel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.MenuControls;
using Microsoft.Xna.Framework.Input;
using SFD.Input;

namespace SFD.MenuControls
{
    public class Slider : Element
    {
        private Label label;

        public int Value { get; set; }
        public int MinValue
        {
            get;
            private set;
        }
        public int MaxValue
        {
            get;
            private set;
        }
        public int KeyIncrementValue
        {
            get;
            private set;
        }

        public Slider(int startValue, Vector2 localPosition, int width, Panel parentPanel, int minValue, int maxValue, int keyIncrementValue = 1)
            : base(localPosition, width, 32, parentPanel)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;

            this.KeyIncrementValue = keyIncrementValue;

            // The start value is stored as given and is not clamped.
            this.Value = startValue;
            this.label = new Label(this.Value.ToString());
            this.label.Width = this.Width;
            this.label.TextAlign = Align.Center;
            this.ShowBorder = true;
        }

        public override void MouseDown(Rectangle mouseSelection)
        {
            float localX = mouseSelection.X - this.Position.X;
            float fillRatio = localX / this.Width;

            // Example: Min 0, Max 100 and width 200, with a press 50 pixels in, give ratio 0.25
            // and value 25. Presses past either end produce out-of-range numbers that SetValue
            // clamps.
            int v = (int)System.Math.Round(this.MinValue + (this.MaxValue - this.MinValue) * fillRatio);
            this.SetValue(v);
        }

        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Down:
                    this.ParentPanel.SelectMember(this.NeighborDownId);
                    break;
                case Keys.Left:
                    this.SetValue(this.Value - this.KeyIncrementValue);
                    break;
                case Keys.Up:
                    this.ParentPanel.SelectMember(this.NeighborUpId);
                    break;
                case Keys.Right:
                    this.SetValue(this.Value + this.KeyIncrementValue);
                    break;
            }

            // The base handler runs for every key, after the switch.
            base.KeyPress(key);
        }

        public void SetValue(int value)
        {
            // Example: with Min 0 and Max 100, 105 becomes 100 and −3 becomes 0.
            if (value > this.MaxValue)
                value = this.MaxValue;

            if (value < this.MinValue)
                value = this.MinValue;

            this.Value = value;
            this.label.SetText(value.ToString());
        }

        public float FillRatio
        {
            get
            {
                // The value's position in the range as 0 to 1. Example: Min 20, Max 60 and Value
                // 30 give 0.25.
                return (float)(this.Value - this.MinValue) / (this.MaxValue - this.MinValue);
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);

            int w = (int)(this.FillRatio * this.Width);
            Rectangle rect = new Rectangle((int)this.Position.X, (int)this.Position.Y, w, this.Height);
            // Keeps the fill 2 pixels inside the element's edges on every side.
            rect.Inflate(-2, -2);
            batch.Draw(Constants.WhitePixel, rect, Constants.COLORS.MENU_BLUE);

            this.label.Draw(batch, elapsed, new Vector2(this.Position.X + this.Width / 2, this.Position.Y));
        }
    }
}
