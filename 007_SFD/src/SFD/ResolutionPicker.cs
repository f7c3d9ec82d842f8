/*
 * Lets the player pick a display resolution and a fullscreen mode and applies them to the game.
 * The constructor fills the three mode choices once. Each time the form is shown, the Shown
 * handler rebuilds the resolution list from the game's list and preselects the current size and
 * mode. OK, Enter or a double-click on the list hands the chosen list index and mode to the game's
 * SetGraphicsMode and closes the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SFD
{
    /// <summary>
    /// Quick resolution picker (F10): the display resolutions and the fullscreen mode.
    /// </summary>
    public class ResolutionPicker : Form
    {
        private GameSFD m_game;

        private IContainer components = null;
        private ListBox listBoxResolutions;
        private ComboBox comboBoxMode;
        private Button buttonOK;
        private Button buttonCancel;

        public ResolutionPicker(GameSFD game)
        {
            InitializeComponent();
            m_game = game;

            this.Text = LanguageHelper.GetText("menu.settings.resolution");
            this.buttonOK.Text = LanguageHelper.GetText("button.ok");
            this.buttonCancel.Text = LanguageHelper.GetText("button.cancel");
            // The items are the enum names, so buttonOK_Click can turn the selected text back into
            // a FullscreenMode with Enum.Parse.
            this.comboBoxMode.Items.Add(FullscreenMode.Window.ToString());
            this.comboBoxMode.Items.Add(FullscreenMode.FullscreenWindowBorderless.ToString());
            this.comboBoxMode.Items.Add(FullscreenMode.ExclusiveFullscreen.ToString());

            this.Shown += new EventHandler(ResolutionPicker_Shown);
        }

        private void ResolutionPicker_Shown(object sender, EventArgs e)
        {
            // The list is cleared and refilled on every show, in the game's order, so entry i of
            // the list box always stands for entry i of the game's resolution list; buttonOK_Click
            // passes on that index.
            this.listBoxResolutions.Items.Clear();
            for (int i = 0; i < m_game.m_availableDisplayResolutions.Count; i++)
            {
                Microsoft.Xna.Framework.Point resolution = m_game.m_availableDisplayResolutions[i];
                this.listBoxResolutions.Items.Add(String.Format("{0} x {1}", resolution.X, resolution.Y));
                if (resolution.X == GameSFD.WIDTH && resolution.Y == GameSFD.HEIGHT)
                {
                    this.listBoxResolutions.SelectedIndex = i;
                }
            }
            // If the current mode's name is not among the items, IndexOf gives -1 and the first
            // item, Window, is chosen instead.
            this.comboBoxMode.SelectedIndex = this.comboBoxMode.Items.IndexOf(GameSFD.FULLSCREEN.ToString());
            if (this.comboBoxMode.SelectedIndex < 0)
            {
                this.comboBoxMode.SelectedIndex = 0;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            FullscreenMode mode = (FullscreenMode)Enum.Parse(typeof(FullscreenMode), (string)this.comboBoxMode.SelectedItem);
            // With no resolution selected, the form only closes and the chosen mode is not applied
            // either.
            if (this.listBoxResolutions.SelectedIndex >= 0)
            {
                m_game.SetGraphicsMode(this.listBoxResolutions.SelectedIndex, mode);
            }
            this.Close();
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
            this.listBoxResolutions = new ListBox();
            this.comboBoxMode = new ComboBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // listBoxResolutions
            // 
            this.listBoxResolutions.Location = new Point(12, 12);
            this.listBoxResolutions.Name = "listBoxResolutions";
            this.listBoxResolutions.Size = new Size(260, 186);
            this.listBoxResolutions.TabIndex = 0;
            this.listBoxResolutions.DoubleClick += new EventHandler(buttonOK_Click);
            // 
            // comboBoxMode
            // 
            this.comboBoxMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxMode.Location = new Point(12, 206);
            this.comboBoxMode.Name = "comboBoxMode";
            this.comboBoxMode.Size = new Size(260, 21);
            this.comboBoxMode.TabIndex = 1;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new Point(116, 236);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Click += new EventHandler(buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(197, 236);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            // 
            // ResolutionPicker
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(284, 271);
            this.Controls.Add(this.listBoxResolutions);
            this.Controls.Add(this.comboBoxMode);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ResolutionPicker";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }
    }
}
