/*
 * A single-line text input element plus the validation plumbing it uses. TextValidationItem wraps
 * an event whose handlers get the proposed text and a TextValidationEventArgs, and can veto the
 * edit by setting Invalid. TextBox turns arrow keys into neighbor navigation and every other key
 * into an edit. Backspace drops the last character, Enter is ignored and modifier keys are
 * skipped. Any other key appends its character when the length, spacing, validation and the
 * label's TestText all allow it. Draw sends Text to the label every frame and shows a cursor only
 * while focused.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Input;

namespace SFD.MenuControls
{
    public class TextValidationEventArgs
    {
        public bool Invalid
        {
            get;
            set;
        }
        /// <summary>
        /// Invalid starts false, so an edit passes unless some handler sets it.
        /// </summary>
        public TextValidationEventArgs()
        {
            Invalid = false;
        }
    }

    public class TextValidationItem
    {
        public event TextValidationEvent TextValidationEvent;
        internal void InvokeTextValidation(string textToValidate, TextValidationEventArgs e)
        {
            // With no subscribers nothing runs, and the args keep Invalid false.
            if (this.TextValidationEvent != null)
                this.TextValidationEvent.Invoke(textToValidate, e);
        }
    }

    public class TextBox : Element
    {
        private Label label;

        public const int DEFAULT_MAX_CHARS = 24;
        /// <summary>
        /// The limit applies only to typed characters. The constructor and SetText accept longer
        /// text.
        /// </summary>
        private int maxChars = DEFAULT_MAX_CHARS;
        public void SetMaxChars(int newMaxChars)
        {
            this.maxChars = newMaxChars;
        }

        public const int HEIGHT = 32;

        public string Text { get; protected set; }
        public TextValidationItem TextValidationItem
        {
            get;
            set;
        }

        public TextBox(string text, Vector2 localPosition, int Width, Panel parentPanel, TextValidationItem validationItem)
            : base(localPosition, Width, 32, parentPanel)
        {
            this.ShowBorder = true;

            this.Text = text;
            this.label = new Label(this.Text);
            this.label.Width = Width - 2;
            this.label.SetScrollingText(false);
            this.label.ShowLast = true;
            this.label.ShowEndDotsOnLimitedText = false;
            this.label.PushOffsetText = true;

            // May be null, in which case edits skip validation.
            this.TextValidationItem = validationItem;
        }

        public void SetText(string text)
        {
            this.Text = text;
            this.label.SetText(this.Text);
        }

        public override void Draw(SpriteBatch batch, float elapsed)
        {
            base.Draw(batch, elapsed);

            string text = this.Text;
            // When focused, the label shows an underscore cursor and no end dots. When unfocused,
            // it shows no cursor and adds end dots to text that does not fit.
            if (this.Focus != Focus.None)
            {
                this.label.CursorCharacter = '_';
                this.label.ShowEndDotsOnLimitedText = false;
            }
            else
            {
                this.label.CursorCharacter = '\0';
                this.label.ShowEndDotsOnLimitedText = true;
            }
            // The Backspace path changes Text without touching the label, so this per-frame
            // SetText keeps the label in step.
            this.label.SetText(text);
            this.label.Draw(batch, elapsed, this.Position);
        }

        public override void KeyPress(Keys key)
        {
            switch (key)
            {
                case Keys.Down:
                    this.ParentPanel.SelectMember(this.NeighborDownId);
                    break;

                case Keys.Left:
                    this.ParentPanel.SelectMember(this.NeighborLeftId);
                    break;

                case Keys.Up:
                    this.ParentPanel.SelectMember(this.NeighborUpId);
                    break;

                case Keys.Right:
                    this.ParentPanel.SelectMember(this.NeighborRightId);
                    break;

                // Every key other than an arrow becomes an edit. Enter also reaches ReadKey, which
                // does nothing with it, leaving Enter for the owning panel.
                default:
                    this.ReadKey(key);
                    break;
            }
        }


        private void ReadKey(Keys key)
        {
            switch (key)
            {
                case Keys.Back:
                    if (this.Text.Length > 0)
                    {
                        // The shortened text is validated before it is assigned, and rejected text
                        // leaves Text unchanged. On empty text, Backspace does nothing.
                        string validateText = Text.Remove(Text.Length - 1, 1);
                        if (this.TextValidationItem != null)
                        {
                            TextValidationEventArgs eventsArgs = new TextValidationEventArgs();
                            this.TextValidationItem.InvokeTextValidation(validateText, eventsArgs);
                            if (eventsArgs.Invalid)
                            {
                                return;
                            }
                        }
                        Text = validateText;
                    }
                    
                    break;

                case Keys.Enter:
                    break;
                default:
                    // Modifier keys return early and add nothing.
                    if (SFD.Input.Keyboard.ValidKey(key, SFD.Input.Keyboard.KeySelection.Modifiers))
                        return;

                    string newChar = SFD.Input.Keyboard.KeyToString(key);

                    if (this.Text.Length < maxChars)
                    {
                        // A space is refused when the text already ends in three spaces, so "ab  "
                        // gains a third space but "ab   " stays as it is.
                        if (!this.Text.EndsWith("   ") || newChar != " ")
                        {
                            string newText = this.Text + newChar;  
                            if (this.TextValidationItem != null)
                            {
                                TextValidationEventArgs eventsArgs = new TextValidationEventArgs();
                                this.TextValidationItem.InvokeTextValidation(newText, eventsArgs);
                                if (eventsArgs.Invalid)
                                {
                                    return;
                                }
                            }

                            // TestText is the last check. When it fails, nothing changes.
                            if (this.label.TestText(newText)) {
                                this.Text = newText;
                                this.label.SetText(this.Text);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
