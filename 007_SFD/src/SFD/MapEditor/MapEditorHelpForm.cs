/*
 * Builds a window that lists map editor help categories on the left and shows the selected entry's
 * text on the right. The constructor loads the help data, adds each entry's Category to the list
 * and selects the first, which fires the selection handler to fill the text box. ShowEntry lets
 * callers jump to an entry by category or name, and a user close only hides the form so the same
 * instance can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SFD.MapEditor
{
    /// <summary>
    /// Shows the map editor help entries (MapEditorHelp) by category.
    /// </summary>
    public class MapEditorHelpForm : Form
    {
        private ListBox listBoxEntries;
        private TextBox textBoxEntry;

        public MapEditorHelpForm()
        {
            this.Text = "Map Editor Help";
            this.Size = new Size(640, 420);
            this.StartPosition = FormStartPosition.CenterParent;

            this.listBoxEntries = new ListBox();
            this.listBoxEntries.Dock = DockStyle.Left;
            this.listBoxEntries.Width = 220;
            this.listBoxEntries.SelectedIndexChanged += new EventHandler(this.listBoxEntries_SelectedIndexChanged);

            this.textBoxEntry = new TextBox();
            this.textBoxEntry.Dock = DockStyle.Fill;
            this.textBoxEntry.Multiline = true;
            this.textBoxEntry.ReadOnly = true;
            this.textBoxEntry.ScrollBars = ScrollBars.Vertical;

            // Adding the fill-docked text box before the left-docked list lets the list keep its
            // 220-pixel strip while the text box takes the remaining width.
            this.Controls.Add(this.textBoxEntry);
            this.Controls.Add(this.listBoxEntries);

            MapEditorHelp.LoadMapEditorHelp();
            if (MapEditorHelp.EditorHelp != null)
            {
                foreach (MapEditorHelp.MapEditorEntry entry in MapEditorHelp.EditorHelp.Entries)
                {
                    this.listBoxEntries.Items.Add(entry.Category);
                }
            }
            // Setting index 0 raises SelectedIndexChanged, so the first entry is shown at once;
            // with no entries nothing is selected and the text box stays empty.
            if (this.listBoxEntries.Items.Count > 0)
            {
                this.listBoxEntries.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Shows the entry of the given category or name
        /// </summary>
        public void ShowEntry(string entryName)
        {
            for (int i = 0; i < this.listBoxEntries.Items.Count; i++)
            {
                string category = (string)this.listBoxEntries.Items[i];
                MapEditorHelp.MapEditorEntry entry = MapEditorHelp.GetEditorEntry(category);
                // Matches either the list text itself or the Name of the entry found by that
                // category; the first match wins, and with no match the selection is left
                // unchanged.
                if (category == entryName || (entry != null && entry.Name == entryName))
                {
                    this.listBoxEntries.SelectedIndex = i;
                    return;
                }
            }
        }

        private void listBoxEntries_SelectedIndexChanged(object sender, EventArgs e)
        {
            MapEditorHelp.MapEditorEntry entry = this.listBoxEntries.SelectedItem != null ? MapEditorHelp.GetEditorEntry((string)this.listBoxEntries.SelectedItem) : null;
            if (entry == null)
            {
                this.textBoxEntry.Text = "";
                return;
            }
            string text = entry.Text + Environment.NewLine + Environment.NewLine;
            foreach (MapEditorHelp.MapEditorEntryItem item in entry.Items)
            {
                // A picture item is shown as its Value in brackets on its own line, so Value
                // "arrow" becomes "[arrow]".
                if (item.Type == MapEditorHelp.MapEditorEntryItem.EntryType.Picture)
                {
                    text += string.Format("[{0}]", item.Value) + Environment.NewLine;
                }
                else
                {
                    text += item.Value + Environment.NewLine;
                }
            }
            this.textBoxEntry.Text = text;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close becomes a hide; other close reasons go through normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
