/*
 * Edits a Superfighters Deluxe translation by pairing a default language XML with a custom one in
 * a single DataTable that is bound to the grid. LoadXMLToSource fills each row with an id, the
 * default text and a SHA-1 hash of that text. LoadXMLToTarget then attaches the translated text
 * and the hash saved beside it, and CheckDataRowStatus labels each row OK, Text missing or Out of
 * date by comparing the two hashes. Grid edits, the target text box and the bulk Mark, Copy and
 * Clear commands all write the target columns, recompute the status and raise m_targetChangesMade.
 * SaveXML and SaveFile write the target text and hash back as XML, and WarnSave guards each action
 * that would drop unsaved edits; the source must be loaded before a target.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic;
using System.Reflection;
using SFD;

namespace SFDLanguageTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Holds the single table "main". DumpToFile reads that table through this data set, while
        /// every other method goes through m_viewDataSet.
        /// </summary>
        private DataSet m_xmlDataSet;
        /// <summary>
        /// The same "main" table, bound as the grid's DataSource, so row changes made here show in
        /// the grid and grid edits land here.
        /// </summary>
        private DataTable m_viewDataSet;
        /// <summary>
        /// Raised by every edit path and cleared only by a successful save or by loading or
        /// starting a file; WarnSave asks to save only while it is true.
        /// </summary>
        private bool m_targetChangesMade = false;

   

        /// <summary>
        /// Raised while dataGrid_Resize sets the two text column widths, so a nested call does not
        /// run the split again in the middle of the update.
        /// </summary>
        private bool m_internalResize = false;
        /// <summary>
        /// Raised while code writes textBoxTarget.Text, so textBoxTarget_TextChanged does not treat
        /// that write as a user edit that marks the row changed and OK.
        /// </summary>
        private bool m_textBoxTargetTextChangedInternal = false;

        /// <summary>
        /// Row captured when a grid cell edit begins; CellEndEdit finishes the update on this row
        /// rather than on whatever happens to be selected when the edit ends.
        /// </summary>
        private DataRow m_dataRowEdit = null;

        /// <summary>
        /// Display name written into the name attribute of the saved Texts element and shown in the
        /// target column header; "custom" is the value for a new, unnamed translation.
        /// </summary>
        private string m_targetLanguageName = "custom";
        /// <summary>
        /// Full path that Save writes to without asking; an empty value makes Save fall back to the
        /// Save As dialog.
        /// </summary>
        private string m_workingLanguageFile = "";

        /// <summary>
        /// Column names of the bound table. The grid generates its columns in the order Form1_Load
        /// adds them, so code that indexes Columns[0] to Columns[5] relies on that order, and
        /// RowFilter and DumpToFile repeat these names as literals.
        /// </summary>
        public string COLUMN_ID = "id";
        public string COLUMN_TEXT = "text";
        public string COLUMN_TEXT_HASH = "textHash";
        public string COLUMN_TEXT_TARGET = "textTarget";
        public string COLUMN_TEXT_TARGET_HASH = "textTargetHash";
        public string COLUMN_HASH_STATUS = "hashStatus";

        /// <summary>
        /// Values stored in the status column and shown in the grid; the bulk Mark, Copy and Clear
        /// commands select rows by comparing against these exact strings.
        /// </summary>
        public string HASH_STATUS_OK = "OK";
        public string HASH_STATUS_MISSING = "Text missing";
        public string HASH_STATUS_OUT_OF_DATE = "Out of date";

        /// <summary>
        /// Filled in Form1_Load; the language folder becomes the starting folder of the open and
        /// save dialogs.
        /// </summary>
        public string SFDUserDataPath="";
        public string ContentCustomPath = "";
        public string ContentCustomLanguagePath = "";
        

        public Form1()
        {
            InitializeComponent();

   
            

        }

        /// <summary>
        /// Created on first use by GetStringHash and then shared by all instances.
        /// </summary>
        private static System.Security.Cryptography.HashAlgorithm m_sha1;

        /// <summary>
        /// Sets up folders, the table and the grid before anything can be loaded. The grid only has
        /// columns once DataSource is assigned, so all column setup must follow that assignment.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {

            // Resolves to Documents\Superfighters Deluxe, then Content beneath it, then
            // Data/Misc/Language beneath that.
            SFDUserDataPath = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Superfighters Deluxe"));
            ContentCustomPath = Path.GetFullPath(Path.Combine(SFDUserDataPath, "Content"));
            ContentCustomLanguagePath = Path.GetFullPath(Path.Combine(ContentCustomPath, "Data/Misc/Language"));

            // Each folder is created parent first, and any failure is ignored inside
            // CreateDirectory.
            CreateDirectory(SFDUserDataPath);
            CreateDirectory(ContentCustomPath);
            CreateDirectory(ContentCustomLanguagePath);

            m_xmlDataSet = new DataSet();
            m_xmlDataSet.Tables.Add("main");

            

            // The order of these calls fixes the grid column indexes: 0 id, 1 text, 2 textTarget,
            // 3 hashStatus, 4 textHash, 5 textTargetHash.
            m_xmlDataSet.Tables["main"].Columns.Add(COLUMN_ID, typeof(string));
            m_xmlDataSet.Tables["main"].Columns.Add(COLUMN_TEXT, typeof(string));
            m_xmlDataSet.Tables["main"].Columns.Add(COLUMN_TEXT_TARGET, typeof(string));
            m_xmlDataSet.Tables["main"].Columns.Add(COLUMN_HASH_STATUS, typeof(string));
            m_xmlDataSet.Tables["main"].Columns.Add(COLUMN_TEXT_HASH, typeof(string));
            m_xmlDataSet.Tables["main"].Columns.Add(COLUMN_TEXT_TARGET_HASH, typeof(string));

            m_viewDataSet = m_xmlDataSet.Tables["main"];
            dataGridView.DataSource = m_viewDataSet;
            // ID and default text are read-only, so only the target column at index 2 accepts
            // typing. The status column is derived, and the two hash columns are hidden.
            dataGridView.Columns[0].ReadOnly = true;
            dataGridView.Columns[0].HeaderText = "ID";
            dataGridView.Columns[0].Width = 200;
            dataGridView.Columns[1].ReadOnly = true;
            dataGridView.Columns[1].HeaderText = "Default Text";
            dataGridView.Columns[1].Width = 200;

            dataGridView.Columns[2].ReadOnly = false;
            dataGridView.Columns[2].Width = 300;

            dataGridView.Columns[3].HeaderText = "Status";
            dataGridView.Columns[3].ReadOnly = true;
            dataGridView.Columns[3].Width = 100;
            dataGridView.Columns[4].Visible = false;
            dataGridView.Columns[5].Visible = false;

            // Sets the window title and the target column header, which has no custom text until
            // this call.
            UpdateCustomTextHeader();

            dataGridView.Update();

            string appPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

            // These SFD library calls run after the grid is ready; LoadDefaultSource later asks
            // LanguageFileTranslator for the file of the "Default" language.
            Constants.Paths.SetupPaths();
            LanguageFileTranslator.Load();

            // Runs the width split once now that the columns exist; Resize events raised earlier
            // were skipped because the grid had no columns.
            dataGrid_Resize(null, null);
        }

        /// <summary>
        /// Creates a folder and any missing parents, swallowing every error. If the last part of
        /// the path has an extension, it is taken as a file name and its containing folder is
        /// created instead; for example "C:\a\b.xml" creates "C:\a".
        /// </summary>
        public static void CreateDirectory(string path)
        {

            try
            {
                if (Path.HasExtension(path)) { path = Path.GetDirectoryName(path); }
                if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }
            }
            catch
            {

            }

        }



        /// <summary>
        /// Loads the game's default language file, found through LanguageFileTranslator, into the
        /// table. It returns false and warns the user when either the lookup or the file is
        /// missing, so callers can stop before loading a target.
        /// </summary>
        private bool LoadDefaultSource()
        {

            if (LanguageFileTranslator.ExistLanguageFileFromName("Default"))
            {
                string src = LanguageFileTranslator.GetLanguageFileFromName("Default");
                if (File.Exists(src))
                {
                    LoadXMLToSource(src);
                    return true;
                }
                
            }


            MessageBox.Show("Could not find default language XML to base custom language XML upon. Please select default language XML manually.\r\n\r\nIf you see this message the Superfighters Deluxe Language Tool.exe is probably moved from its original folder.\r\n\r\nThe default language XML can be found in your SFD installation folder\\Content\\Data\\misc\\Language\\language_default.xml if the game is up to date.", "Missing default language XML", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        private bool WarnSave()
        {

            // With no unsaved changes the caller may always go ahead.
            if (m_targetChangesMade)
            {
                DialogResult dialogResult = MessageBox.Show("You have unsaved changes. Do you want to save before you continue?", "Save changes?", MessageBoxButtons.YesNoCancel);

                // Cancel stops the caller. Yes goes ahead only if the Save As dialog completes and
                // the file is written. No goes ahead and the edits are lost.
                if (dialogResult == DialogResult.Cancel) { return false; }
                if (dialogResult == DialogResult.Yes) { return SaveXML(true); }

            }

            return true;
        }

        private void selectTargetToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (WarnSave())
            {
                // A target only fills rows whose ids already exist, so an empty table is first
                // filled from the default file; if that load fails, nothing is opened.
                if (m_viewDataSet.Rows.Count == 0)
                {
                    if (!LoadDefaultSource())
                    {
                        return;
                    }
                }

               

                OpenFileDialog dialog = new OpenFileDialog();

                // Opens in the custom language folder under Documents built in Form1_Load.
                dialog.InitialDirectory = ContentCustomLanguagePath;
                dialog.Filter = "*.xml|*.xml";
                if (dialog.ShowDialog() == DialogResult.OK && !String.IsNullOrEmpty(dialog.FileName))
                {
                    if (File.Exists(dialog.FileName))
                    {
                        // The chosen file replaces the target columns of the rows already loaded;
                        // the default texts stay as they are.
                        LoadXMLToTarget(dialog.FileName, m_viewDataSet);
                        UpdateCustomTextHeader();
                    }
                }
                dialog.Dispose();
            }
        }

        /// <summary>
        /// Puts the working file name in the title when there is one, e.g. "Superfighters Deluxe
        /// Language XML Editor (language_custom.xml)", and the display name in the target column
        /// header.
        /// </summary>
        private void UpdateCustomTextHeader()
        {
            string fname = Path.GetFileName(m_workingLanguageFile);

            if (!String.IsNullOrEmpty(fname))
	        {
		        this.Text = String.Format("Superfighters Deluxe Language XML Editor ({0})", fname);
	        }
            else
            {
                this.Text = "Superfighters Deluxe Language XML Editor";
            }


            dataGridView.Columns[2].HeaderText = String.Format("Text ({0})", m_targetLanguageName);
        }

        /// <summary>
        /// Replaces the whole table with the texts of a default language file, one row per Text
        /// element that has an id. Each row starts with an empty translation and so gets status
        /// Text missing; any earlier translation is discarded.
        /// </summary>
        private void LoadXMLToSource(string filepath)
        {
            m_viewDataSet.Clear();

            DataRow dataRow = null;
            if (File.Exists(filepath))
            {
                using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var reader = new XmlTextReader(stream))
                    {
                        reader.DtdProcessing = DtdProcessing.Ignore;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {

                                    case "Text":

                                        string id = reader.GetAttribute("id");
                                        // Moves to the node inside the element so that
                                        // reader.Value holds its text; the id was read first
                                        // because it is an attribute of the element itself.
                                        reader.Read();
                                        if (!String.IsNullOrEmpty(id))
                                        {
                                            string text = reader.Value;
                                            string textHash="";
                                            // Whitespace-only text is stored as empty and hashed
                                            // as empty, so the hash matches what the grid shows.
                                            if (String.IsNullOrWhiteSpace(text)) { text = ""; }
                                            // A translation counts as current when the hash stored
                                            // with it equals this value.
                                            textHash = GetStringHash(text);

                                            // Added with id, text and an empty target, then every
                                            // column is set by name so that the row does not
                                            // depend on column order.
                                            dataRow = m_viewDataSet.Rows.Add(new object[] { id, text, "" });
                                            dataRow[COLUMN_ID] = id;
                                            dataRow[COLUMN_TEXT] = text;
                                            
                                            dataRow[COLUMN_TEXT_HASH] = textHash;
                                            dataRow[COLUMN_TEXT_TARGET] = "";
                                            dataRow[COLUMN_TEXT_TARGET_HASH] = "";
                                            CheckDataRowStatus(dataRow);
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        reader.Close();
                    }
                    stream.Close();
                }
            }
       
        }

        /// <summary>
        /// Derives a row's status from its hashes alone. When textTargetHash equals textHash the
        /// row is OK, even if the translation is empty. Otherwise an empty translation is Text
        /// missing and a non-empty one is Out of date. Example: a translation saved against an
        /// older default text keeps the old hash, the reloaded default text hashes differently, so
        /// the row shows Out of date. textHash always comes from GetStringHash and is never empty,
        /// so an empty target hash never yields OK.
        /// </summary>
        private void CheckDataRowStatus(DataRow dataRow)
        {
            String textTarget = (String)dataRow[COLUMN_TEXT_TARGET];
            String textHash = (String)dataRow[COLUMN_TEXT_HASH];
            String textTargetHash = (String)dataRow[COLUMN_TEXT_TARGET_HASH];


            if (textHash == textTargetHash)
            {
                dataRow[COLUMN_HASH_STATUS] = HASH_STATUS_OK;
            }
            else
			{
                //No hash for translation yet, is Text Missing in translation
                if (String.IsNullOrEmpty(textTarget))
                {
                    dataRow[COLUMN_HASH_STATUS] = HASH_STATUS_MISSING;
                }
				else
				{
                    dataRow[COLUMN_HASH_STATUS] = HASH_STATUS_OUT_OF_DATE;
                }
			}


            
        }

        /// <summary>
        /// Fills the target columns from a translation file and takes the working file and display
        /// name from it. Each Text element whose id exists in the table supplies the text and the
        /// hash saved with it. Ids that are not in the table are skipped.
        /// </summary>
        private void LoadXMLToTarget(string fileName, DataTable dataTable)
        {
            // The display name defaults to the file name without its extension, e.g.
            // "language_custom" for language_custom.xml, until a name attribute on Texts replaces
            // it.
            m_targetLanguageName = Path.GetFileNameWithoutExtension(fileName);
            m_targetChangesMade = false;
            m_workingLanguageFile = fileName;


            // Maps each id to every row that carries it, so when the default file repeats an id,
            // each of those rows receives the translation.
            Dictionary<String, List<DataRow>> idDataRowDictionary = new Dictionary<string, List<DataRow>>();

            foreach (DataRow viewDataRow in m_viewDataSet.Rows)
            {
                // Rows the file never mentions stay in this reset state, so a text absent from the
                // translation file shows as Text missing.
                viewDataRow[COLUMN_TEXT_TARGET] = "";
                viewDataRow[COLUMN_TEXT_TARGET_HASH] = "";
                viewDataRow[COLUMN_HASH_STATUS] = HASH_STATUS_MISSING;
                string id = (String)viewDataRow[COLUMN_ID];
                if (!idDataRowDictionary.ContainsKey(id)) { idDataRowDictionary.Add(id, new List<DataRow>()); }
                idDataRowDictionary[id].Add(viewDataRow);

            }

            try
            {
                if (File.Exists(fileName))
                {
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (var reader = new XmlTextReader(stream))
                        {
                            reader.DtdProcessing = DtdProcessing.Ignore;
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        // An EditorHelp element makes the file count as unsaved
                                        // and unnamed: Save will ask for a path, and the name
                                        // falls back to "custom" unless a Texts name attribute
                                        // sets it.
                                        case "EditorHelp":
                                            m_workingLanguageFile = "";
                                            m_targetLanguageName = "custom";
                                            break;
                                        case "Texts":
                                            string name = reader.GetAttribute("name");
                                            if (!String.IsNullOrWhiteSpace(name))
                                            {
                                                // A blank name attribute keeps the name derived from
                                                // the file name.
                                                m_targetLanguageName = name;
                                            }
                                            break;
                                        case "Text":

                                            string id = reader.GetAttribute("id");
                                            // Both attributes are read before reader.Read moves
                                            // off the element.
                                            string hash = reader.GetAttribute("hash");
                                            reader.Read();
                                            if (!String.IsNullOrEmpty(id))
                                            {
                                                string text = reader.Value;
                                                if (String.IsNullOrEmpty(text)) { text = ""; }
                                                // A Text element without a hash attribute gets an
                                                // empty hash, so a non-empty translation shows Out
                                                // of date and an empty one shows Text missing.
                                                if (String.IsNullOrEmpty(hash)) { hash = ""; }

                                                if (idDataRowDictionary.ContainsKey(id))
                                                {

                                                    // Each row with this id gets the text and hash, and
                                                    // its status is recomputed.
                                                    foreach (DataRow viewDataRow in idDataRowDictionary[id])
                                                    {
                                                        viewDataRow[COLUMN_TEXT_TARGET] = text;
                                                        viewDataRow[COLUMN_TEXT_TARGET_HASH] = hash;
                                                        CheckDataRowStatus(viewDataRow);
                                                    }


                                                }
                                            }
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }


                            reader.Close();



                        }
                        stream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any read or parse error is shown in a message box, and rows filled before the
                // error keep their new values.
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Writes the translation and returns true only when a file was written. With saveAs false
        /// and a known working file it writes there directly; otherwise it asks for a path. On
        /// success the unsaved-changes flag is cleared.
        /// </summary>
        private bool SaveXML(bool saveAs)
        {
            bool saveStatus = false;

            if (!saveAs && !String.IsNullOrEmpty(m_workingLanguageFile))
            {
                saveStatus = true;
                try { SaveFile(m_workingLanguageFile); }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    saveStatus = false;
                }
            }
            else
            {
                SaveFileDialog dialog = new SaveFileDialog();

                dialog.InitialDirectory = ContentCustomLanguagePath;
                dialog.Filter = "*.xml|*.xml";

                if (!String.IsNullOrEmpty(m_workingLanguageFile))
                {
                    dialog.FileName = Path.GetFileName(m_workingLanguageFile);
                }
                else
                {
                    // A new translation named "custom" is offered as "language_custom.xml".
                    dialog.FileName = String.Format("language_{0}.xml",m_targetLanguageName);
                }

                dialog.OverwritePrompt = true;

                // Cancelling the dialog leaves saveStatus false, so WarnSave callers stop.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string filename = dialog.FileName;
               
                    saveStatus = true;
                    try { SaveFile(filename); }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        saveStatus = false;
                    }

                    // The path becomes the working file only after a successful write, so a failed
                    // Save As keeps the previous path.
                    if (saveStatus) { m_workingLanguageFile = filename; }
                }
                dialog.Dispose();

              
                

            }

            if (saveStatus) { m_targetChangesMade = false; }
            return saveStatus;
        }


        /// <summary>
        /// Writes a Texts root carrying the display name and one Text element per row in table
        /// order, each with the id, the translated text and the target hash. Status is not written;
        /// it is recomputed from the hashes when the file is loaded. FileMode.Create replaces an
        /// existing file.
        /// </summary>
        private void SaveFile(string filename)
        {

            this.Cursor = Cursors.WaitCursor;

            Thread.Sleep(10);

            using (Stream fileStream = System.IO.File.Open(filename, FileMode.Create))
            {
                using (TextWriter streamWriter = new StreamWriter(fileStream))
                {
                    // This name attribute is what LoadXMLToTarget reads back as the display name.
                    streamWriter.WriteLine(String.Format("<Texts name=\"{0}\">", m_targetLanguageName));

                    foreach (DataRow viewDataRow in m_viewDataSet.Rows)
                    {
                        string id = (String)viewDataRow[COLUMN_ID];
                        string text = (String)viewDataRow[COLUMN_TEXT_TARGET];
                        string textHash = (String)viewDataRow[COLUMN_TEXT_TARGET_HASH];

                        // Ampersands are escaped first, because doing it after the other two would
                        // turn "&lt;" into "&amp;lt;". Example: "A<B & C" becomes "A&lt;B &amp;
                        // C".
                        text = text.Replace("&", "&amp;");
                        text = text.Replace("<", "&lt;");
                        text = text.Replace(">", "&gt;");

                        // The hash written is textTargetHash, the default-text hash that the
                        // translation was last confirmed against.
                        streamWriter.WriteLine(String.Format("   <Text id=\"{0}\" hash=\"{2}\">{1}</Text>", id, text, textHash));
                    }

                    streamWriter.WriteLine("</Texts>");
                }
            }

            Thread.Sleep(10);

            this.Cursor = Cursors.Default;

        }

        /// <summary>
        /// Asks for a display name with the current one filled in. An empty or whitespace answer,
        /// which includes a cancelled box, keeps the current name; callers refresh the header
        /// afterwards.
        /// </summary>
        private void ChangeLanguageName()
        {

            string text = Microsoft.VisualBasic.Interaction.InputBox("Type a display name for your language.\r\nThis is the display name of your language as it will be seen in game.", "Language name", m_targetLanguageName, -1, -1);

            if (!String.IsNullOrWhiteSpace(text))
            {
                m_targetLanguageName = text;
            }


        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {


            string about = "This is a tool to create language XML files to be used for Superfighters Deluxe.\r\n\r\nBegin by selecting New and typing your translation into the custom text column. The status column will show the status for the translated text if it's missing, is out-of-date or is OK. Missing texts are non-translated text entries. Out-of-date are translated texts that are no longer up to date with the current version of Superfighters Deluxe. You can sort any column by pressing its header.\r\n\r\nWhen you are done with your translation choose save and place the finished XML in the folder [USER]\\Documents\\Superfighters Deluxe\\Content\\data\\misc\\language and you will be able to select your own language in the options menu in Superfighters Deluxe.";
            MessageBox.Show(about, "Superfighters Deluxe Language XML Editor", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shares the width left after the ID column, the status column, the row headers and a
        /// 20-pixel margin between the default and target text columns, keeping their current
        /// ratio. Example: a grid 966 wide with ID 200, status 100 and row headers 41 leaves 605;
        /// with text columns at 200 and 300 the ratios are 0.4 and 0.6, so they become 242 and 363.
        /// </summary>
        private void dataGrid_Resize(object sender, EventArgs e)
        {

            // Before Form1_Load binds the table the grid has no columns, so early Resize events
            // skip this block.
            if (!m_internalResize && dataGridView.Columns.Count > 3)
            {
                int margin = 20;

                int editColumnsWidth = dataGridView.Width - dataGridView.Columns[0].Width - dataGridView.Columns[3].Width - dataGridView.RowHeadersWidth - margin;

                float sourceWidth = ((float)dataGridView.Columns[1].Width) / ((float)dataGridView.Columns[1].Width + (float)dataGridView.Columns[2].Width);
                float targetWidth = ((float)dataGridView.Columns[2].Width) / ((float)dataGridView.Columns[1].Width + (float)dataGridView.Columns[2].Width);

                m_internalResize = true;
                dataGridView.Columns[1].Width = (int)Math.Round(sourceWidth * editColumnsWidth, 0);
                dataGridView.Columns[2].Width = (int)Math.Round(targetWidth * editColumnsWidth, 0);
                m_internalResize = false;
            }

        }

        /// <summary>
        /// Keeps the four visible columns filling the grid. When the default text column at display
        /// index 1 is resized, the target column takes the remaining width; any other change is
        /// taken up by the default text column. Both cases use the same 20-pixel margin.
        /// </summary>
        private void dataGridSource_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {

            int margin = 20;

            if (e.Column.DisplayIndex == 1)
            {
                // Example: a grid 966 wide with ID 200, default text 250, status 100 and row
                // headers 41 gives the target column 966 − 200 − 250 − 100 − 41 − 20 = 355.
                dataGridView.Columns[2].Width = dataGridView.Width - dataGridView.Columns[0].Width - dataGridView.Columns[1].Width - dataGridView.Columns[3].Width - dataGridView.RowHeadersWidth - margin;
            }
            else
            {
                dataGridView.Columns[1].Width = dataGridView.Width - dataGridView.Columns[0].Width - dataGridView.Columns[2].Width - dataGridView.Columns[3].Width - dataGridView.RowHeadersWidth - margin;
            }


        }

        /// <summary>
        /// Row header width is part of the width sum, so any change to it re-runs the split.
        /// </summary>
        private void dataGridSource_RowHeadersWidthChanged(object sender, EventArgs e)
        {
            dataGrid_Resize(null, null);
        }

        /// <summary>
        /// Shows the id and both texts of the selected row in the two panels below the grid.
        /// </summary>
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                // Grid rows are DataRowViews over the table, so .Row reaches the underlying
                // DataRow even when a column is sorted.
                var dataRow = ((DataRowView)dataGridView.SelectedCells[0].OwningRow.DataBoundItem).Row;
                groupBoxTarget.Text = String.Format("Text for ID: [{0}]", (String)dataRow[COLUMN_ID]);
                groupBoxSource.Text = groupBoxTarget.Text;

                // Without this flag the write below would reach textBoxTarget_TextChanged, which
                // gives any non-empty translation the default hash, so merely selecting an Out of
                // date row would turn it OK.
                m_textBoxTargetTextChangedInternal = true;
                textBoxSource.Text = (String)dataRow[COLUMN_TEXT];
                textBoxTarget.Text = (String)dataRow[COLUMN_TEXT_TARGET];
                m_textBoxTargetTextChangedInternal = false;
            }

        }
        /// <summary>
        /// Writes what the user types into the selected row. A non-empty translation takes the
        /// current default hash and becomes OK; an empty one gets an empty hash and becomes Text
        /// missing.
        /// </summary>
        private void textBoxTarget_TextChanged(object sender, EventArgs e)
        {
            if (!m_textBoxTargetTextChangedInternal)
            {
                if (dataGridView.SelectedCells.Count > 0)
                {
                    var dataRow = ((DataRowView)dataGridView.SelectedCells[0].OwningRow.DataBoundItem).Row;
                    dataRow[COLUMN_TEXT_TARGET] = textBoxTarget.Text;
                    dataRow[COLUMN_TEXT_TARGET_HASH] = (String.IsNullOrEmpty((String)dataRow[COLUMN_TEXT_TARGET])) ? "" : dataRow[COLUMN_TEXT_HASH];
                    CheckDataRowStatus(dataRow);
                    m_targetChangesMade = true;
                }
            }


        }

        private void dataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0 && e.RowIndex >= 0)
            {
                // A row index of -1 is the header row, which has no data row.
                m_dataRowEdit = ((DataRowView)dataGridView.SelectedCells[0].OwningRow.DataBoundItem).Row;
            }
        }

        /// <summary>
        /// Finishes an in-grid edit on the row captured at CellBeginEdit, using the same hash rule
        /// as textBoxTarget_TextChanged. It copies the new text into the target box under the
        /// internal flag, so that write is not handled as a second edit.
        /// </summary>
        private void dataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView.SelectedCells.Count > 0 && e.RowIndex >= 0 && m_dataRowEdit != null)
            {
                var dataRow = m_dataRowEdit;

                // A cleared cell can be committed as DBNull, and the String casts here and
                // elsewhere need a string.
                if (dataRow[COLUMN_TEXT_TARGET] == DBNull.Value)
                {
                    dataRow[COLUMN_TEXT_TARGET] = "";
                }

                m_textBoxTargetTextChangedInternal = true;
                textBoxTarget.Text = (String)dataRow[COLUMN_TEXT_TARGET];
                dataRow[COLUMN_TEXT_TARGET_HASH] = (String.IsNullOrEmpty((String)dataRow[COLUMN_TEXT_TARGET])) ? "" : dataRow[COLUMN_TEXT_HASH];
                CheckDataRowStatus(dataRow);
                m_textBoxTargetTextChangedInternal = false;
                m_targetChangesMade = true;


            }

            
        }

        /// <summary>
        /// Asks for confirmation, then copies textHash into textTargetHash for each row whose
        /// status equals status, making it OK without touching its text. Text missing rows marked
        /// this way stay empty but show OK. The changes flag is raised only when at least one row
        /// matched.
        /// </summary>
        private void MarkAllAsOK(string status)
        {

            if (MessageBox.Show(String.Format("Are you sure you want to mark all texts with status '{0}' as OK?",status), "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if ((String)((DataRow)dataRow)[COLUMN_HASH_STATUS] == status)
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then gives each row with an empty translation the current default
        /// hash, so those empty translations count as OK.
        /// </summary>
        private void MarkAllEmptyTextsAsOK()
        {

            if (MessageBox.Show("Are you sure you want to mark all empty texts as OK?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if (String.IsNullOrEmpty((String)((DataRow)dataRow)[COLUMN_TEXT_TARGET]))
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Matching is an exact, case-sensitive comparison of the translation with the default
        /// text; rows where both are empty also match.
        /// </summary>
        private void MarkAllIdenticalTextsAsOK()
        {

            if (MessageBox.Show("Are you sure you want to mark all identical texts as OK?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if ((String)((DataRow)dataRow)[COLUMN_TEXT_TARGET] == (String)((DataRow)dataRow)[COLUMN_TEXT])
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then marks every row OK whatever its text; the flag is raised
        /// only if the table has rows.
        /// </summary>
        private void MarkEverythingAsOK()
        {

            if (MessageBox.Show("Are you sure you want to mark all texts as OK?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                    CheckDataRowStatus((DataRow)dataRow);
                    m_targetChangesMade = true;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then replaces the translation of each row with the given status
        /// by its default text and hash, which makes the row OK. Passing the OK status overwrites
        /// translations that were already confirmed.
        /// </summary>
        private void CopyAll(string status)
        {

            if (MessageBox.Show(String.Format("Are you sure you want to copy all texts with status '{0}' from the default language to your custom language?",status), "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if ((String)((DataRow)dataRow)[COLUMN_HASH_STATUS] == status)
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = ((DataRow)dataRow)[COLUMN_TEXT];
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only rows with an empty translation receive the default text, so existing translations
        /// are kept.
        /// </summary>
        private void CopyAllEmptyTexts()
        {

            if (MessageBox.Show("Are you sure you want to copy all empty texts from the default language to your custom language?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if (String.IsNullOrEmpty((String)((DataRow)dataRow)[COLUMN_TEXT_TARGET]))
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = ((DataRow)dataRow)[COLUMN_TEXT];
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Every translation is overwritten by its default text, and every row becomes OK.
        /// </summary>
        private void CopyEverything()
        {

            if (MessageBox.Show("Are you sure you want to copy all texts from the default language to your custom language?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = ((DataRow)dataRow)[COLUMN_TEXT];
                    ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = ((DataRow)dataRow)[COLUMN_TEXT_HASH];
                    CheckDataRowStatus((DataRow)dataRow);
                    m_targetChangesMade = true;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then empties the text and hash of each row with the given status.
        /// Because textHash is never empty, each such row becomes Text missing.
        /// </summary>
        private void ClearAll(string status)
        {

            if (MessageBox.Show(String.Format("Are you sure you want to clear all texts with status '{0}'?",status), "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if ((String)((DataRow)dataRow)[COLUMN_HASH_STATUS] == status)
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = "";
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = "";
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rows whose translation exactly equals the default text are emptied and become Text
        /// missing.
        /// </summary>
        private void ClearAllIdenticalTexts()
        {

            if (MessageBox.Show("Are you sure you want to clear all identical texts as the default language?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if ((String)((DataRow)dataRow)[COLUMN_TEXT_TARGET] == (String)((DataRow)dataRow)[COLUMN_TEXT])
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = "";
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = "";
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rows with an empty translation also get an empty hash, so any that had been marked OK
        /// while empty go back to Text missing.
        /// </summary>
        private void ClearAllEmptyTexts()
        {

            if (MessageBox.Show("Are you sure you want to clear all empty texts?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    if (String.IsNullOrEmpty((String)((DataRow)dataRow)[COLUMN_TEXT_TARGET]))
                    {
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = "";
                        ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = "";
                        CheckDataRowStatus((DataRow)dataRow);
                        m_targetChangesMade = true;
                    }
                }
            }
        }

        /// <summary>
        /// Empties every translation and hash, leaving every row Text missing.
        /// </summary>
        private void ClearEverything()
        {

            if (MessageBox.Show("Are you sure you want to clear all texts?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                foreach (var dataRow in m_viewDataSet.Rows)
                {
                    ((DataRow)dataRow)[COLUMN_TEXT_TARGET] = "";
                    ((DataRow)dataRow)[COLUMN_TEXT_TARGET_HASH] = "";
                    CheckDataRowStatus((DataRow)dataRow);
                    m_targetChangesMade = true;
                }
            }
        }

        /// <summary>
        /// Acts on the row of the first selected cell, since the grid allows one selection at a
        /// time. It confirms the current translation, empty or not, against the current default
        /// text.
        /// </summary>
        private void MarkSelectedAsOK()
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                var dataRow = ((DataRowView)dataGridView.SelectedCells[0].OwningRow.DataBoundItem).Row;
                dataRow[COLUMN_TEXT_TARGET_HASH] = dataRow[COLUMN_TEXT_HASH];
                CheckDataRowStatus(dataRow);
                m_targetChangesMade = true;
            }
        }

        /// <summary>
        /// Empties the selected row's translation and hash so that the row shows Text missing.
        /// </summary>
        private void ClearSelected()
        {
            if (dataGridView.SelectedCells.Count > 0)
            {
                var dataRow = ((DataRowView)dataGridView.SelectedCells[0].OwningRow.DataBoundItem).Row;

                dataRow[COLUMN_TEXT_TARGET] = "";
                dataRow[COLUMN_TEXT_TARGET_HASH] = "";

                CheckDataRowStatus(dataRow);
                m_targetChangesMade = true;
            }
        }

        /// <summary>
        /// Row filter on the table's default view, written with the literal column name; only rows
        /// with an empty translation stay visible.
        /// </summary>
        private void emptyOnlyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView.DataSource != null)
            {
                ((DataTable)dataGridView.DataSource).DefaultView.RowFilter = "textTarget = ''";
            }
        }

        private void showAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // An empty filter shows every row again.
            if (dataGridView.DataSource != null)
            {
                ((DataTable)dataGridView.DataSource).DefaultView.RowFilter = "";
            }
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Closing is cancelled when the user cancels the save prompt or a requested save does
            // not complete.
            if (!WarnSave())
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Writes the loaded rows to a plain text or CSV file for reading elsewhere; the game does
        /// not use this format.
        /// </summary>
        private void dumpToTextfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("This will export your current language information to a plain textfile or a CSV file for easy copy-paste.\r\nThis type of exported file can not be used with the game itself.\r\nUse Save or Save As to be able to use the language file in the game.");

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Title = "Select dump file";
                saveFileDialog.FileName = "dump.txt";
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.Filter = "*.txt|*.txt|*.csv|*.csv";
                saveFileDialog.FilterIndex = 1;

                DialogResult dialogResult = saveFileDialog.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    if (DumpToFile(saveFileDialog.FileName))
                    {
                        if (MessageBox.Show("Export done, do you want to open the file?", "Open file?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // Opens the dump with the program the system associates with its
                            // extension; a failure is only reported.
                            try { Process.Start(saveFileDialog.FileName); }
                            catch (System.Exception e3)
                            {
                                MessageBox.Show(String.Format("Something went wrong opening the file: {0}", e3.ToString()), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Writes one line per row in table order and returns false after showing any error. A name
        /// ending in ".txt", matched case-sensitively, gives "default : translation" lines; any
        /// other name gives "id;default;translation" lines with no quoting. Encoding.Default is
        /// used here instead of the UTF-8 that SaveFile writes.
        /// </summary>
        private bool DumpToFile(string file)
        {
            try
            {
                using (Stream fileStream = System.IO.File.Create(file))
                {
                    using (StreamWriter streamWriter = new StreamWriter(fileStream, System.Text.Encoding.Default))
                    {
                        if (file.EndsWith(".txt"))
                        {
                            foreach (DataRow dataRow in m_xmlDataSet.Tables["main"].Rows)
                            {
                                streamWriter.WriteLine(String.Format("{0} : {1}", dataRow["text"], dataRow["textTarget"]));
                            }
                        }
                        else//csv
                        {
                            foreach (DataRow dataRow in m_xmlDataSet.Tables["main"].Rows)
                            {
                                streamWriter.WriteLine(String.Format("{0};{1};{2}", dataRow["id"], dataRow["text"], dataRow["textTarget"]));
                            }
                        }


                        streamWriter.Flush();
                        streamWriter.Close();
                    }

                }
                return true;
            }
            catch (System.Exception e3)
            {
                MessageBox.Show(String.Format("Something went wrong: {0}", e3.ToString()), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

        }
		

        private void saveTargetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveXML(false);
        }

        private void saveAsLanguageXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveXML(true);
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void exportToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Starts a translation from scratch: it resets the name, the flag and the working file,
        /// reloads the default file (which empties every translation), and asks for a display name
        /// only if that load succeeded.
        /// </summary>
        private void newLanguageXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (WarnSave())
            {
                m_targetLanguageName = "custom";
                m_targetChangesMade = false;
                m_workingLanguageFile = "";

                UpdateCustomTextHeader();

                // If the default file cannot be found, the table keeps its previous rows, while
                // the title already shows no file.
                if (LoadDefaultSource())
                {
                    ChangeLanguageName();
                    UpdateCustomTextHeader();
                }
            }

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (WarnSave())
            {
                this.Close();
            }
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        /// <summary>
        /// Lets the user pick any default file, not only the one LanguageFileTranslator finds.
        /// Loading it clears the table, so the current translation and working file are dropped and
        /// a new name is asked for.
        /// </summary>
        private void selectDefaultTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (WarnSave())
            {

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "*.xml|*.xml";
                if (dialog.ShowDialog() == DialogResult.OK && !String.IsNullOrEmpty(dialog.FileName))
                {
                    m_targetLanguageName = "custom";
                    m_targetChangesMade = false;
                    m_workingLanguageFile = "";

                    // The table is cleared inside LoadXMLToSource, so every row starts as Text
                    // missing.
                    LoadXMLToSource(dialog.FileName);

                    ChangeLanguageName();
                    UpdateCustomTextHeader();
                }
            }
        }

        private void buttonMarkTextAsOK_Click(object sender, EventArgs e)
        {
            MarkSelectedAsOK();
        }

		/// <summary>
		/// Returns the Base64 text of the SHA-1 digest of the UTF-8 bytes of input. The 20-byte
		/// digest always gives a 28-character string, so the result is never empty, even for "".
		/// Equal texts hash equally across sessions, which lets hashes saved in a file be compared
		/// with freshly computed ones.
		/// </summary>
		public static string GetStringHash(string input)
		{
			// The algorithm object is created once and reused by later calls.
			if (m_sha1 == null) { m_sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider(); }

			byte[] data = System.Text.Encoding.UTF8.GetBytes(input);

			data = m_sha1.ComputeHash(data);

			input = Convert.ToBase64String(data);

			return input;
		}

        private void markSelectedAsOKToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MarkSelectedAsOK();
        }

        private void clearSelectedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearSelected();
        }

        private void changeLanguageDisplayNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeLanguageName();
            UpdateCustomTextHeader();
        }

        private void markAllAsOKToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Setting the text raises textBoxTarget_TextChanged as a user edit, so the selected row
        /// gets the default text and, unless that text is empty, the current hash and status OK.
        /// </summary>
        private void buttonCopyQuick_Click(object sender, EventArgs e)
        {
            textBoxTarget.Text = textBoxSource.Text;
        }

        /// <summary>
        /// The Mark as OK menu passes one status constant to MarkAllAsOK for each item.
        /// </summary>
        private void outOfDateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MarkAllAsOK(HASH_STATUS_OUT_OF_DATE);
        }

        private void missingTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MarkAllAsOK(HASH_STATUS_MISSING);
        }

        private void allEmptyTextsToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            MarkAllEmptyTextsAsOK();
        }

        private void allIdenticalTextsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            MarkAllIdenticalTextsAsOK();
        }

        private void everythingToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            MarkEverythingAsOK();
        }

        /// <summary>
        /// The Copy menu passes each status constant to CopyAll.
        /// </summary>
        private void allOKToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopyAll(HASH_STATUS_OK);
        }

        private void allOutOfDateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopyAll(HASH_STATUS_OUT_OF_DATE);
        }

        private void allTextMissingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopyAll(HASH_STATUS_MISSING);
        }

        private void allEmptyTextsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            CopyAllEmptyTexts();
        }

        private void everythingToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            CopyEverything();
        }

        /// <summary>
        /// The Clear menu passes each status constant to ClearAll.
        /// </summary>
        private void allOKToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ClearAll(HASH_STATUS_OK);
        }

        private void allOutOfDateToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ClearAll(HASH_STATUS_OUT_OF_DATE);
        }

        private void allTextMissingToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ClearAll(HASH_STATUS_MISSING);
        }

        private void allIdenticalTextsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearAllIdenticalTexts();
        }

        private void allEmptyTextsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearAllEmptyTexts();
        }

        private void everythingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ClearEverything();
        }
    }
}
