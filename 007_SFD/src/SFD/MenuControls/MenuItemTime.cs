/*
 * Menu row that shows a name on the left and a minutes-and-seconds value on the right. Choosing
 * the row opens a TimePanel, marks the row HardFocus and lets the panel edit the value. The panel
 * calls SetValue, which stores the value, updates the value label and closes the panel. lblValue
 * is created only in Initialize, so Initialize must run before SetValue, ShowTempText or Draw.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.MenuControls
{
    public class MenuItemTime : MenuItem
    {
        /// <summary>
        /// Bounds read by TimePanel when it clamps entered values; this class does not check them
        /// itself.
        /// </summary>
        public System.TimeSpan MinValue;
        public System.TimeSpan MaxValue;

        /// <summary>
        /// Only the Minutes and Seconds components are shown and edited, so any hours or days in a
        /// value do not appear in the label.
        /// </summary>
        public System.TimeSpan Value { get; set; }

        /// <summary>
        /// The textvalidation item for typing in a time value. 
        /// (Should not be used for setting value, only for displaying characters while typing)
        /// </summary>
        public TextValidationItem TextValidationItem { get; set; }

        /// <summary>
        /// The textvalidation item for setting a value
        /// </summary>
        public TextValidationItem TextSetValidationItem { get; set; }

        private string name;
        private Label lblName;
        private Label lblValue;

        public bool EnabledStyle = true;

        public MenuItemTime(string name, System.TimeSpan value, System.TimeSpan minValue, System.TimeSpan maxValue) : base()
        {
            this.name = name;
            Value = value;

            lblName = new Label(name);

            TextValidationItem = new TextValidationItem(); //none by default
            TextSetValidationItem = new TextValidationItem(); //none by default

            // Opening the time editor is attached to the item's own choose event, so choosing the
            // row is what opens the panel.
            this.ChooseEvent += new ControlEvents.ChooseEvent(openTextPanel);

            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);

            // Name and value labels each take half of the menu width.
            lblName.Width = parentMenu.Width / 2;
          
            lblValue = new Label(GetStringValue());
            lblValue.Width = parentMenu.Width / 2;
            lblValue.TextAlign = Align.Right;
            lblValue.PushOffsetText = true;
        }
       

        public override void Select()
        {
            base.Select();
            lblName.SetScrollingText(true);
            lblValue.SetScrollingText(true);
        }

        public override void Deselect()
        {
            base.Deselect();
            lblName.SetScrollingText(false);
            lblValue.SetScrollingText(false);
        }

        /// <summary>
        /// Opens the subpanel for choosing the new time value
        /// </summary>
        /// <param name="sender"></param>
        private void openTextPanel(object sender)
        {
            TimePanel sliderPanel = new TimePanel(name, Value, this);
            ParentMenu.OpenSubPanel(sliderPanel);
            // HardFocus draws the item with a blue frame around a black fill while the sub panel
            // is open.
            this.Focus = Focus.HardFocus;
        }

        /// <summary>
        /// Sets the value of this item 
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(System.TimeSpan value)
        {
            // An equal value skips the update, but the sub panel is closed in either case, so
            // confirming an unchanged value still dismisses it.
            if (Value != value)
            {
                TextValidationEventArgs ea = new TextValidationEventArgs();

                //Validation
                if (!ea.Invalid)
                {
                    Value = value;
                    lblValue.SetText(GetStringValue());
                }
            }

            ParentMenu.CloseSubPanel();
        }

        /// <summary>
        /// Returns the current value as a string
        /// </summary>
        /// <returns></returns>
        public string GetStringValue()
        {
            // Example: 2:00 gives "2" and the minute text; 2:30 gives "2", minute text, a space,
            // "30" and second text; 0:45 gives "45" and the second text.
            if (Value.Minutes > 0)
            {
                if (Value.Seconds == 0)
                {
                    return string.Format("{0} {1}", Value.Minutes, LanguageHelper.GetText("general.time.minute"));
                }
                else
                {
                    return string.Format("{0}{1} {2}{3}",
                        Value.Minutes, LanguageHelper.GetText("general.time.minute"), 
                        Value.Seconds, LanguageHelper.GetText("general.time.second")
                    );
                }
            }
            else
            {
                return string.Format("{0} {1}", Value.Seconds, LanguageHelper.GetText("general.time.second"));
            }
        }

        /// <summary>
        /// Changes only the displayed text; Value stays as it is, and the next SetValue replaces
        /// the text.
        /// </summary>
        public void ShowTempText(string value)
        {
            lblValue.SetText(value);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            // When the parent menu loses focus, scrolling stops even if the item is still marked
            // selected.
            if (ParentMenu != null && ParentMenu.Focus == Focus.None) { lblName.SetScrollingText(false); lblValue.SetScrollingText(false); }


            lblName.Color = this.EnabledStyle? Color.White : Color.Gray;
            lblValue.Color = this.EnabledStyle? Color.White : Color.Gray;

            base.Draw(batch, elapsed);
            lblName.Draw(batch, elapsed, Position);
            // The value label is placed at the item's right edge and uses right alignment, set in
            // Initialize.
            lblValue.Draw(batch, elapsed, new Vector2(Position.X + ParentMenu.Width, Position.Y));
        }
    }
}
