/*
 * A menu row that edits a string through a TextPanel. It has two validation hooks.
 * TextValidationItem is passed to the panel's TextBox and checked on every keystroke.
 * TextSetValidationItem is checked once, in SetValue, when the edit is committed. Whether or not
 * the text is accepted, SetValue closes the panel and returns the row to Selected focus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SFD.MenuControls
{
    public class MenuItemText : MenuItem
    {
        private readonly string name;
        private Label lblName, lblValue;

        public string Value { get; set; }

        /// <summary>
        /// Handlers reject text by setting Invalid on the event args. Both items start with no
        /// subscribers, so all text is accepted until a handler is added.
        /// </summary>
        public TextValidationItem TextValidationItem { get; set; }
        public TextValidationItem TextSetValidationItem { get; set; }

        public MenuItemText(string name, string value)
        {
            this.name = name;
            this.Value = value;

            this.lblName = new Label(name);
            this.TextValidationItem = new TextValidationItem();
            this.TextSetValidationItem = new TextValidationItem();

            ChooseEvent += new ControlEvents.ChooseEvent(this.openTextPanel);
        }

        public override void Initialize(Menu parentMenu)
        {
            base.Initialize(parentMenu);

            this.lblName.Width = parentMenu.Width / 2;

            // lblValue is created here, so SetValue and ShowTempText need Initialize to have run
            // first.
            this.lblValue = new Label(this.Value);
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

        private void openTextPanel(object sender)
        {
            // The panel starts with the current Value and keeps this row so it can call SetValue
            // or close itself.
            TextPanel textPanel = new TextPanel(this.name, Value, this);
            this.ParentMenu.OpenSubPanel(textPanel);

            this.Focus = Focus.HardFocus;

            
        }

        public void SetValue(string value)
        {
            TextValidationEventArgs eventArgs = new TextValidationEventArgs();

            if (this.TextSetValidationItem != null)
                this.TextSetValidationItem.InvokeTextValidation(value, eventArgs);

            // Rejected text leaves Value and the label unchanged, but the panel is still closed
            // below.
            if (!eventArgs.Invalid)
            {
                this.Value = value;
                this.lblValue.SetText(this.Value);
            }

            this.ParentMenu.CloseSubPanel();
            this.Focus = Focus.Selected;
        }

        /// <summary>
        /// Changes only the displayed text. Value stays as it is until the next SetValue.
        /// </summary>
        public void ShowTempText(string value)
        {
            this.lblValue.SetText(value);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            if (this.ParentMenu != null)
            if (this.ParentMenu.Focus == Focus.None)
            {
                this.lblName.SetScrollingText(false);
                this.lblValue.SetScrollingText(false);
            }

            base.Draw(batch, elapsed);

            this.lblName.Draw(batch, elapsed, this.Position);
            this.lblValue.Draw(batch, elapsed, new Vector2(this.Position.X + this.ParentMenu.Width, this.Position.Y));
        }
    }
}
