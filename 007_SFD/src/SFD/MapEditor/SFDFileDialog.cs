/*
 * A modal Windows Forms dialog that shows the file names of a caller-supplied MapInfo list and
 * lets the user pick a map to load or type a name to save under. The constructor adds one list box
 * row per map in list order, so row i always stands for m_mapList[i]; selecting a row copies that
 * map's name into the text box and stores it in MapToLoad. Accept checks the typed name, makes it
 * end in ".sfdm" and, in Save mode, asks before reusing a name already in the list, then sets
 * DialogResult to OK. The Load handler runs after the constructor and replaces the accept button
 * caption that the constructor set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SFD.MapEditor
{
    /// <summary>
    /// Open/Save File Dialog for maps.
    /// </summary>
    public class SFDFileDialog : Form
    {
        public enum Mode
        {
            Save,
            Load
        }
        private Mode m_mode = Mode.Load;

        /// <summary>
        /// Gets or sets the title of the dialog.
        /// </summary>
        public string Title
        {
            get { return base.Text; }
            set { base.Text = value; }
        }
        /// <summary>
        /// Gets or sets the filename that was selected.
        /// </summary>
        public string FileName
        {
            get { return this.textBoxFileName.Text; }
            set { this.textBoxFileName.Text = value; }
        }
        /// <summary>
        /// Kept by reference; its order must match the list box rows because selection is looked up
        /// by row index.
        /// </summary>
        private List<MapInfo> m_mapList;
        /// <summary>
        /// Get the MapInfo that the user requested to load.
        /// </summary>
        public MapInfo MapToLoad { get; private set; }

        private IContainer components = null;
        private ListBox listBoxFiles;
        private Button buttonAccept;
        private Button buttonCancel;
        private Label label1;
        private TextBox textBoxFileName;

        public SFDFileDialog(Mode mode, List<MapInfo> mapList)
        {
            InitializeComponent();

            this.m_mode = mode;
            m_mapList = mapList;

            FileName = "";

            // Accept starts disabled and only textBoxFileName_TextChanged turns it back on, once
            // the text is non-empty.
            buttonAccept.Enabled = false;

            switch (m_mode)
            {
                case Mode.Save:
                    Title = LanguageHelper.GetText("mapEditor.saveMap");
                    buttonAccept.Text = LanguageHelper.GetText("button.save");
                    break;
                case Mode.Load:
                    Title = LanguageHelper.GetText("mapEditor.loadMap");
                    buttonAccept.Text = LanguageHelper.GetText("button.load");
                    // In Load mode the name cannot be typed, so only a list selection fills the
                    // text box and enables Accept.
                    textBoxFileName.Enabled = false;
                    break;
            }

            foreach (MapInfo mapInfo in m_mapList)
            {
                listBoxFiles.Items.Add(String.Format("{0}", mapInfo.FileName));
            }
        }

        private void listBoxFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the text box and MapToLoad pointing at the same list entry.
            textBoxFileName.Text = m_mapList[listBoxFiles.SelectedIndex].FileName;
            MapToLoad = m_mapList[listBoxFiles.SelectedIndex];
        }

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            string toCheck = textBoxFileName.Text;
            // Checks run in order and the first failure shows a message and leaves the dialog
            // open: leading period, then "..", then bad characters.
            if (toCheck.StartsWith(@"."))
            {
                MessageBox.Show(LanguageHelper.GetText("error.invalidFileName.startsWithPeriod"), LanguageHelper.GetText("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (toCheck.Contains(@".."))
            {
                MessageBox.Show(LanguageHelper.GetText("error.invalidFileName.containsDoublePeriod"), LanguageHelper.GetText("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Examples: "arena." becomes "arena.sfdm", "arena" becomes "arena.sfdm", and
            // "arena.sfdm" is unchanged.
            if (toCheck.EndsWith("."))
            {
                toCheck += "sfdm";
            }
            if (!toCheck.EndsWith(".sfdm"))
            {
                toCheck += ".sfdm";
            }

            // Runs after the extension is added, so the final name is checked; the first invalid
            // character found is named in the error.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                foreach (char d in toCheck)
                {
                    if (c == d)
                    {
                        MessageBox.Show(LanguageHelper.GetText("error.invalidFileName.containsInvalidCharacter", c.ToString()), LanguageHelper.GetText("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            switch (m_mode)
            {
                case Mode.Save:
                    {
                        bool bFound = false;
                        foreach (MapInfo mapInfo in m_mapList)
                        {
                            // Case-insensitive, so "Arena.SFDM" counts as an existing
                            // "arena.sfdm".
                            if (mapInfo.FileName.ToUpper() == toCheck.ToUpper())
                            {
                                bFound = true;
                                break;
                            }
                        }
                        if (!bFound)
                        {
                            FileName = toCheck;
                            base.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            // Answering No leaves DialogResult unset, so the dialog stays open for
                            // another name.
                            if (MessageBox.Show(LanguageHelper.GetText("question.replaceExistingFile", toCheck), LanguageHelper.GetText("general.overwrite"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                FileName = toCheck;
                                base.DialogResult = DialogResult.OK;
                            }
                        }
                    }
                    break;
                case Mode.Load:
                    // MapToLoad is not changed here; it still holds the entry from the last row
                    // selection.
                    FileName = toCheck;
                    base.DialogResult = DialogResult.OK;
                    break;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.Cancel;
        }

        private void listBoxFiles_DoubleClick(object sender, EventArgs e)
        {
            // A double-click acts like Accept only when a row is selected; the null arguments are
            // fine because the accept handler does not read them.
            if (listBoxFiles.SelectedIndex != -1)
            {
                buttonAccept_Click(null, null);
            }
        }

        private void textBoxFileName_TextChanged(object sender, EventArgs e)
        {
            buttonAccept.Enabled = textBoxFileName.Text.Length > 0;
        }

        private void SFDFileDialog_Load(object sender, EventArgs e)
        {
            // Replaces the Save or Load caption set in the constructor with the generic OK text.
            buttonAccept.Text = LanguageHelper.GetText("button.ok");
            buttonCancel.Text = LanguageHelper.GetText("button.cancel");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and layout; AcceptButton and CancelButton map Enter to Accept and
        /// Escape to Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SFDFileDialog));
            this.listBoxFiles = new ListBox();
            this.buttonAccept = new Button();
            this.buttonCancel = new Button();
            this.label1 = new Label();
            this.textBoxFileName = new TextBox();
            this.SuspendLayout();
            // 
            // listBoxFiles
            // 
            this.listBoxFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listBoxFiles.Cursor = Cursors.Default;
            this.listBoxFiles.FormattingEnabled = true;
            this.listBoxFiles.Location = new Point(12, 12);
            this.listBoxFiles.Name = "listBoxFiles";
            this.listBoxFiles.ScrollAlwaysVisible = true;
            this.listBoxFiles.Size = new Size(310, 251);
            this.listBoxFiles.TabIndex = 0;
            this.listBoxFiles.SelectedIndexChanged += new EventHandler(this.listBoxFiles_SelectedIndexChanged);
            this.listBoxFiles.DoubleClick += new EventHandler(this.listBoxFiles_DoubleClick);
            // 
            // buttonAccept
            // 
            this.buttonAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonAccept.Location = new Point(166, 299);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(75, 23);
            this.buttonAccept.TabIndex = 1;
            this.buttonAccept.Text = "Ok";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(247, 299);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 276);
            this.label1.Name = "label1";
            this.label1.Size = new Size(54, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "FileName:";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxFileName.Location = new Point(72, 273);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.Size = new Size(250, 20);
            this.textBoxFileName.TabIndex = 4;
            this.textBoxFileName.TextChanged += new EventHandler(this.textBoxFileName_TextChanged);
            // 
            // SFDFileDialog
            // 
            this.AcceptButton = this.buttonAccept;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(334, 334);
            this.Controls.Add(this.textBoxFileName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.listBoxFiles);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SFDFileDialog";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "SFDFileDialog";
            this.TopMost = true;
            this.Load += new EventHandler(this.SFDFileDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
