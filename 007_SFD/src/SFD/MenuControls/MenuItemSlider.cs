/*
 * A menu row showing a name and an integer. Choosing it opens a SliderPanel started at the current
 * value, with the row's range and step. The panel reports back through SetValue, which updates the
 * value label, closes the sub panel and returns the row to Selected focus. ValueChangedEvent is
 * raised only when the number actually changes.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.MenuControls
{
    public class MenuItemSlider : MenuItem
    {
        private readonly string name;
        private Label lblName, lblValue;

        /// <summary>
        /// Setting Value directly skips the label and the event. SetValue is the call that keeps
        /// lblValue in step with Value.
        /// </summary>
        public int Value { get; set; }

        public event MenuItemValueChangedEvent ValueChangedEvent;

        private int minValue;
        private int maxValue;
        /// <summary>
        /// Step for the slider's Left and Right keys. minValue and maxValue limit only the slider;
        /// SetValue itself does not clamp.
        /// </summary>
        private int keyIncrementValue = 1;

        public bool EnabledStyle = true;
        
        public MenuItemSlider(string name, int value, int minValue = 0, int maxValue = 100, int keyIncrementValue = 1)
        {
            this.name = name;
            this.Value = value;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.keyIncrementValue = keyIncrementValue;

            this.lblName = new Label(name);
            this.lblValue = new Label(this.Value.ToString());
                 
            ChooseEvent += new ControlEvents.ChooseEvent(this.openSliderPanel);
        }


        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);

            this.lblName.Width = parentMenu.Width / 2;
            this.lblValue.Width = parentMenu.Width / 2;
            this.lblValue.TextAlign = Align.Right;
            this.lblValue.PushOffsetText = true;
        }

        public override void Select()
        {
            base.Select();
            this.lblName.SetScrollingText(true);
            this.lblValue.SetScrollingText(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            this.lblName.SetScrollingText(false);
            this.lblValue.SetScrollingText(false);
        }
        
        private void openSliderPanel(object sender)
        {
            SliderPanel sliderPanel = new SliderPanel(this.name, this.Value, this, minValue, maxValue, keyIncrementValue);
            this.ParentMenu.OpenSubPanel(sliderPanel);

            // The row holds HardFocus while the slider panel is open. SetValue puts it back to
            // Selected.
            this.Focus = Focus.HardFocus;

            
        }

        public void SetValue(int value)
        {
            bool valueChanged = this.Value != value;

            this.Value = value;
            this.lblValue.SetText(this.Value.ToString());
            // lblValue is built in the constructor, so with a null ParentMenu SetValue still
            // updates the value and label and only skips closing a panel.
            if (ParentMenu != null)
                this.ParentMenu.CloseSubPanel();
            this.Focus = Focus.Selected;

            // Subscribers are told only about a real change. Committing the same number raises
            // nothing.
            if (this.ValueChangedEvent != null)
            {
                if(valueChanged)
                {
                    this.ValueChangedEvent.Invoke(this);
                }
            }
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            if (this.ParentMenu != null)
            if (this.ParentMenu.Focus == Focus.None)
            {
                this.lblName.SetScrollingText(false);
                this.lblValue.SetScrollingText(false);
            }

            this.lblName.Color = this.EnabledStyle ? Color.White : Color.Gray;
            this.lblValue.Color = this.EnabledStyle ? Color.White : Color.Gray;

            base.Draw(batch, elapsed);
            this.lblName.Draw(batch, elapsed, this.Position);
            // The value label is drawn from the menu's right edge and is right-aligned.
            this.lblValue.Draw(batch, elapsed, new Vector2(this.Position.X + this.ParentMenu.Width, this.Position.Y));
        }
    }
}
