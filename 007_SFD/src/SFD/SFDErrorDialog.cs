/*
 * Shows a read-only, scrollable message with buttons that set the dialog's result. By default OK
 * or Enter returns Yes, and Cancel or Escape returns No. With okOnly set, Cancel is hidden and the
 * result becomes OK. Callers can relabel the title and both buttons through the three setters.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SFD
{
    /// <summary>
    /// The game's error dialog: a message and OK (Yes) / Cancel (No) buttons, or only OK.
    /// </summary>
    public class SFDErrorDialog : Form
    {
        private IContainer components = null;
        private TextBox textBoxMessage;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Creates the dialog
        /// </summary>
        /// <param name="message">The message shown</param>
        /// <param name="okOnly">Show only the OK button; ShowDialog then returns OK instead of Yes/No</param>
        public SFDErrorDialog(string message, bool okOnly)
        {
            InitializeComponent();

            this.textBoxMessage.Text = message;
            // CancelButton is pointed at OK, so Escape gives the same OK result as clicking it.
            if (okOnly)
            {
                this.buttonCancel.Visible = false;
                this.buttonOK.DialogResult = DialogResult.OK;
                this.CancelButton = this.buttonOK;
            }
        }

        public void SetTitleText(string text)
        {
            this.Text = text;
        }

        public void SetOKText(string text)
        {
            this.buttonOK.Text = text;
        }

        public void SetCancelText(string text)
        {
            this.buttonCancel.Text = text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBoxMessage = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // textBoxMessage
            // 
            this.textBoxMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxMessage.Location = new Point(12, 12);
            this.textBoxMessage.Multiline = true;
            this.textBoxMessage.Name = "textBoxMessage";
            this.textBoxMessage.ReadOnly = true;
            this.textBoxMessage.ScrollBars = ScrollBars.Both;
            this.textBoxMessage.Size = new Size(560, 300);
            this.textBoxMessage.TabIndex = 2;
            this.textBoxMessage.WordWrap = false;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.Yes;
            this.buttonOK.Location = new Point(332, 322);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(140, 27);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.No;
            this.buttonCancel.Location = new Point(482, 322);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(90, 27);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            // 
            // SFDErrorDialog
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(584, 361);
            this.Controls.Add(this.textBoxMessage);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MinimizeBox = false;
            this.Name = "SFDErrorDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Superfighters Deluxe - Error";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
