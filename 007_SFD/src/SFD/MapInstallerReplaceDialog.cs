/*
 * Installs map files one at a time from a queue, copying each into the custom maps folder and
 * collecting one result line per file. Work starts when the form is first shown; ProcessNext
 * drains the queue until a file's name already exists in the folder, then stores that pair and
 * returns, leaving Replace and Skip visible. Either button records the choice and calls
 * ProcessNext again to resume. When the queue is empty the collected lines are shown with an OK
 * button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SFD
{
    /// <summary>
    /// Installs .sfdm files given as arguments into the user's custom maps folder,
    /// asking before it replaces a map and refusing files that are not maps.
    /// </summary>
    public class MapInstallerReplaceDialog : Form
    {
        private Queue<string> m_paths;
        /// <summary>
        /// This and m_currentTarget hold the pending pair only while Replace and Skip are shown.
        /// </summary>
        private string m_currentPath;
        private string m_currentTarget;
        private List<string> m_results;
        private int m_installed;

        private IContainer components = null;
        private Label labelMessage;
        private Button buttonReplace;
        private Button buttonSkip;
        private Button buttonOK;

        public MapInstallerReplaceDialog(string[] paths)
        {
            InitializeComponent();
            m_paths = new Queue<string>(paths);
            m_results = new List<string>();
            this.Shown += new EventHandler(MapInstallerReplaceDialog_Shown);
        }

        private void MapInstallerReplaceDialog_Shown(object sender, EventArgs e)
        {
            ProcessNext();
        }

        /// <summary>
        /// Checks that the file starts with a map header
        /// </summary>
        private static bool IsMap(string path)
        {
            try
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (BinaryReader reader = new BinaryReader(fileStream))
                    {
                        // The first length-prefixed string must match the header; a short or
                        // malformed file throws, which the catch turns into false.
                        if (reader.ReadString() != "h_gv")
                        {
                            return false;
                        }
                    }
                }
                return MapHandler.LoadMapInfo(path) != null;
            }
            catch
            {
                return false;
            }
        }

        private void ProcessNext()
        {
            while (m_paths.Count > 0)
            {
                string path = m_paths.Dequeue();
                string name = Path.GetFileName(path);
                if (!File.Exists(path) || !IsMap(path))
                {
                    m_results.Add(string.Format("'{0}' is not a Superfighters Deluxe map.", name));
                    continue;
                }

                string target = Path.Combine(Constants.Paths.CustomMapsPath, name);
                if (File.Exists(target))
                {
                    // Equal full paths mean the argument is the installed file itself, so it is
                    // reported and skipped without asking.
                    if (Path.GetFullPath(target) == Path.GetFullPath(path))
                    {
                        m_results.Add(string.Format("'{0}' is already installed.", name));
                        continue;
                    }
                    m_currentPath = path;
                    m_currentTarget = target;
                    ShowQuestion(string.Format("A map named '{0}' is already installed.\r\nDo you want to replace it?", name));
                    // Waits for a click; the rest of the queue is handled when Replace or Skip
                    // calls ProcessNext.
                    return;
                }
                Install(path, target);
            }
            ShowResult();
        }

        private void Install(string path, string target)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Overwrite is allowed because this is reached only for a new name or after Replace
            // was clicked.
            File.Copy(path, target, true);
            m_installed++;
            m_results.Add(string.Format("'{0}' installed.", Path.GetFileName(path)));
        }

        private void ShowQuestion(string text)
        {
            labelMessage.Text = text;
            buttonReplace.Visible = true;
            buttonSkip.Visible = true;
            buttonOK.Visible = false;
        }

        private void ShowResult()
        {
            labelMessage.Text = string.Join("\r\n", m_results.ToArray());
            buttonReplace.Visible = false;
            buttonSkip.Visible = false;
            buttonOK.Visible = true;
            // For example, two non-maps and one skipped replace leave m_installed at 0, so OK
            // closes the dialog with Cancel.
            buttonOK.DialogResult = m_installed > 0 ? DialogResult.OK : DialogResult.Cancel;
        }

        private void buttonReplace_Click(object sender, EventArgs e)
        {
            Install(m_currentPath, m_currentTarget);
            ProcessNext();
        }

        private void buttonSkip_Click(object sender, EventArgs e)
        {
            m_results.Add(string.Format("'{0}' not replaced.", Path.GetFileName(m_currentPath)));
            ProcessNext();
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
            this.labelMessage = new Label();
            this.buttonReplace = new Button();
            this.buttonSkip = new Button();
            this.buttonOK = new Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new Size(360, 100);
            this.labelMessage.TabIndex = 0;
            // 
            // buttonReplace
            // 
            this.buttonReplace.Location = new Point(135, 120);
            this.buttonReplace.Name = "buttonReplace";
            this.buttonReplace.Size = new Size(75, 23);
            this.buttonReplace.TabIndex = 1;
            this.buttonReplace.Text = "Replace";
            this.buttonReplace.Visible = false;
            this.buttonReplace.Click += new EventHandler(buttonReplace_Click);
            // 
            // buttonSkip
            // 
            this.buttonSkip.Location = new Point(216, 120);
            this.buttonSkip.Name = "buttonSkip";
            this.buttonSkip.Size = new Size(75, 23);
            this.buttonSkip.TabIndex = 2;
            this.buttonSkip.Text = "Skip";
            this.buttonSkip.Visible = false;
            this.buttonSkip.Click += new EventHandler(buttonSkip_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(297, 120);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.Visible = false;
            // 
            // MapInstallerReplaceDialog
            // 
            this.ClientSize = new Size(384, 155);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonReplace);
            this.Controls.Add(this.buttonSkip);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MapInstallerReplaceDialog";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Superfighters Deluxe - Map installer";
            this.ResumeLayout(false);
        }
    }
}
