/*
 * Drives the language tool's main form in-process. Each test gets its own STA thread and a freshly
 * shown Form1, calls the form's private menu and button handlers by name, and reads results from
 * the DataTable bound to the grid. A handler that opens a modal dialog does not return until that
 * dialog closes, so answers are queued with Answer before the Click that opens them. A 50 ms timer
 * on the same thread then applies the answers one per tick, in queue order. Files go to a temp
 * folder per test, and files saved under the test's random language name in the user's custom
 * language folder are deleted afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SFDLanguageTool;
using Xunit;

namespace SFD.Tests
{
    // The language tool's jobs, each through Form1's own menu and button handlers (run under xvfb-run).
    // Modal dialogs (message boxes, the name box, file dialogs) are answered by a timer on the form's thread.
    public class LanguageToolTests : IDisposable
    {
        /// <summary>
        /// A temp folder for this test only, removed with everything in it by Dispose.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "sfd-langtool-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A random language name per test, so Dispose can find and delete exactly the files this
        /// test saved into the shared custom language folder.
        /// </summary>
        private readonly string m_name = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public LanguageToolTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
            // Only files whose names contain this test's language name are deleted, so other
            // languages in the folder are left alone.
            if (Directory.Exists(CustomLanguageDir))
            {
                foreach (string file in Directory.GetFiles(CustomLanguageDir, "*" + m_name + "*")) { File.Delete(file); }
            }
        }

        private static string CustomLanguageDir
        {
            // The custom language folder under the user's documents. The save-as test expects
            // language_<name>.xml to land here.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Superfighters Deluxe/Content/Data/Misc/Language"); }
        }

        #region New, open, edit

        [Fact]
        public void NewTranslation_FromDefault_AsksTheNameAndListsEveryTextAsMissing()
        {
            Run(tool =>
            {
                // The click below opens the name box modally, so the answer must already be queued
                // when it opens.
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                // Column 2 holds the target texts, and its header carries the language name.
                Assert.Equal(String.Format("Text ({0})", m_name), tool.Grid.Columns[2].HeaderText);
                Assert.Contains(tool.Rows, r => (string)r["id"] == "button.back" && (string)r["text"] == "Back");
                // A new translation has no texts yet, so every default text's row reports its text
                // as missing.
                Assert.All(tool.Rows, r => Assert.Equal("Text missing", r["hashStatus"]));
            });
        }

        [Fact]
        public void Open_ReadsTheTranslation_StatusByHash()
        {
            // The first hash matches the current default "Back", so that row is OK. The second was
            // taken from a different text, so it no longer matches the default for button.cancel.
            // button.ok is left out of the file entirely.
            string file = WriteLanguage("Svenska",
                Text("button.back", "Tillbaka", Form1.GetStringHash("Back")),
                Text("button.cancel", "Avbryt", Form1.GetStringHash("an older default text")));
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Answer(Choose(file));
                tool.Click("selectTargetToolStripMenuItem_Click");
                // The header takes the name attribute of the opened file, not the name typed for
                // the new translation.
                Assert.Equal("Text (Svenska)", tool.Grid.Columns[2].HeaderText);
                Assert.Equal("OK", tool.Row("button.back")["hashStatus"]);
                Assert.Equal("Tillbaka", tool.Row("button.back")["textTarget"]);
                Assert.Equal("Out of date", tool.Row("button.cancel")["hashStatus"]);
                Assert.Equal("Text missing", tool.Row("button.ok")["hashStatus"]);
            });
        }

        [Fact]
        public void EditText_InTheTextBoxAndInTheGrid_IsOk()
        {
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Select("button.back");
                // Setting the private text box's Text is enough for the form to update the
                // selected row's target and status.
                tool.Control<TextBox>("textBoxTarget").Text = "Tillbaka";
                Assert.Equal("OK", tool.Row("button.back")["hashStatus"]);

                tool.Select("button.cancel");
                // The bound DataRow is written between the begin-edit and end-edit handlers,
                // called as a user's edit of column 2 would call them. After the end handler the
                // row is OK and the text box shows the new text.
                tool.Invoke("dataGridView_CellBeginEdit", new DataGridViewCellCancelEventArgs(2, tool.Grid.CurrentCell.RowIndex));
                tool.Row("button.cancel")["textTarget"] = "Avbryt";
                tool.Invoke("dataGridView_CellEndEdit", new DataGridViewCellEventArgs(2, tool.Grid.CurrentCell.RowIndex));
                Assert.Equal("OK", tool.Row("button.cancel")["hashStatus"]);
                Assert.Equal("Avbryt", tool.Control<TextBox>("textBoxTarget").Text);
            });
        }

        #endregion

        #region Copy, mark as OK, clear

        [Fact]
        public void CopyMarkAndClear_OneText()
        {
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Select("button.back");
                // The quick copy puts the default text ("Back") into the target, and a copied text
                // counts as OK.
                tool.Click("buttonCopyQuick_Click");
                Assert.Equal("Back", tool.Row("button.back")["textTarget"]);
                Assert.Equal("OK", tool.Row("button.back")["hashStatus"]);

                tool.Click("clearSelectedToolStripMenuItem_Click");
                Assert.Equal("", tool.Row("button.back")["textTarget"]);
                Assert.Equal("Text missing", tool.Row("button.back")["hashStatus"]);

                // The status becomes OK even though the target text is empty after the clear.
                tool.Click("buttonMarkTextAsOK_Click");
                Assert.Equal("OK", tool.Row("button.back")["hashStatus"]);
            });
        }

        [Fact]
        public void CopyMarkAndClear_InBulk_AfterConfirming()
        {
            // The file's only text has a hash from another text, so button.back opens as out of
            // date and every other id as missing.
            string file = WriteLanguage(m_name, Text("button.back", "Tillbaka", Form1.GetStringHash("an older default text")));
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Answer(Choose(file));
                tool.Click("selectTargetToolStripMenuItem_Click");

                // Each bulk action first asks for confirmation. Answering No leaves the missing
                // texts empty.
                tool.Answer(Press("No"));
                tool.Click("allTextMissingToolStripMenuItem_Click");
                Assert.Equal("", tool.Row("button.ok")["textTarget"]);

                tool.Answer(Press("Yes"));
                // Yes copies the default text into the missing rows only. The out-of-date row
                // keeps its status.
                tool.Click("allTextMissingToolStripMenuItem_Click");
                Assert.Equal("Ok", tool.Row("button.ok")["textTarget"]);
                Assert.Equal("Out of date", tool.Row("button.back")["hashStatus"]);

                tool.Answer(Press("Yes"));
                // Fixing out-of-date rows keeps their translated text and only marks them OK, so
                // every row is now OK.
                tool.Click("outOfDateToolStripMenuItem_Click");
                Assert.Equal("Tillbaka", tool.Row("button.back")["textTarget"]);
                Assert.All(tool.Rows, r => Assert.Equal("OK", r["hashStatus"]));

                tool.Answer(Press("Yes"));
                // Clearing everything empties every target, and every row goes back to missing.
                tool.Click("everythingToolStripMenuItem_Click");
                Assert.All(tool.Rows, r => Assert.Equal("", r["textTarget"]));
                Assert.All(tool.Rows, r => Assert.Equal("Text missing", r["hashStatus"]));
            });
        }

        #endregion

        #region Rename, save, dump, unsaved changes

        [Fact]
        public void Rename_ChangesTheLanguageName()
        {
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Answer(Type("Svenska"));
                tool.Click("changeLanguageDisplayNameToolStripMenuItem_Click");
                Assert.Equal("Text (Svenska)", tool.Grid.Columns[2].HeaderText);
            });
        }

        [Fact]
        public void SaveAs_WritesLanguageNameXmlInDocuments_ThenSaveWritesTheSameFile()
        {
            string expected = Path.Combine(CustomLanguageDir, "language_" + m_name + ".xml");
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Select("button.back");
                tool.Control<TextBox>("textBoxTarget").Text = "Tillbaka";
                // Save is pressed without typing a path, so the dialog's proposed file is used.
                // The assertion expects that file as language_<name>.xml in the custom language
                // folder.
                tool.Answer(Press("Save"));
                tool.Click("saveAsLanguageXMLToolStripMenuItem_Click");
                // The file stores the hash of the default text next to the translation; this hash
                // is what later status checks compare against.
                Assert.Contains("hash=\"" + Form1.GetStringHash("Back") + "\">Tillbaka</Text>", File.ReadAllText(expected));

                tool.Control<TextBox>("textBoxTarget").Text = "Bak & fram";
                // No answer is queued here: after a save-as, Save writes to the same file without
                // a dialog.
                tool.Click("saveTargetToolStripMenuItem_Click");
                // The ampersand is written escaped as XML requires.
                Assert.Contains(">Bak &amp; fram</Text>", File.ReadAllText(expected));
                Assert.StartsWith(String.Format("<Texts name=\"{0}\">", m_name), File.ReadAllText(expected));
            });
            // Runs after the tool has closed: once reloaded, the game's own translator lists the
            // new language by the name in the file.
            LanguageFileTranslator.Load();
            Assert.Contains(m_name, LanguageFileTranslator.ListLanguageNames());
        }

        [Fact]
        public void Dump_ToTxtAndCsv()
        {
            string txt = Path.Combine(m_dir, "dump.txt");
            string csv = Path.Combine(m_dir, "dump.csv");
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Select("button.back");
                tool.Control<TextBox>("textBoxTarget").Text = "Tillbaka";
                // Each dump shows a message box (OK), then a file dialog, then a question answered
                // No. The chosen extension selects the format: .txt writes "default : target"
                // lines and .csv writes "id;default;target" lines.
                tool.Answer(Press("OK"), Choose(txt), Press("No"));
                tool.Click("dumpToTextfileToolStripMenuItem_Click");
                tool.Answer(Press("OK"), Choose(csv), Press("No"));
                tool.Click("dumpToTextfileToolStripMenuItem_Click");
            });
            // Read only after Run returns, once the tool has closed.
            Assert.Contains("Back : Tillbaka", File.ReadAllLines(txt));
            Assert.Contains("button.back;Back;Tillbaka", File.ReadAllLines(csv));
        }

        [Fact]
        public void UnsavedChanges_AreWarnedOnExit_CancelKeepsTheToolOpen()
        {
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Select("button.back");
                tool.Control<TextBox>("textBoxTarget").Text = "Tillbaka";
                // Cancel answers the unsaved-changes question. Unanswered being 0 proves the
                // question was asked, and the form stays visible.
                tool.Answer(Press("Cancel"));
                tool.Click("exitToolStripMenuItem_Click");
                Assert.Equal(0, tool.Unanswered);
                Assert.True(tool.Form.Visible);

                // Two No answers are queued for this exit, and the form ends up disposed.
                tool.Answer(Press("No"), Press("No"));
                tool.Click("exitToolStripMenuItem_Click");
                Assert.True(tool.Form.IsDisposed);
            });
        }

        #endregion

        #region Out of date

        [Fact]
        public void Translation_IsOutOfDate_AfterTheDefaultTextChanges()
        {
            // The default language file sits in the Content folder beside the test assembly.
            string defaultFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content/Data/Misc/Language/language_default.xml");
            string changedDefault = Path.Combine(m_dir, "language_changed.xml");
            // Only the default text of "Back" changes, so the hash saved with "Tillbaka" no longer
            // matches it.
            File.WriteAllText(changedDefault, File.ReadAllText(defaultFile).Replace(">Back<", ">Go back<"));
            string saved = Path.Combine(m_dir, "language_" + m_name + ".xml");
            Run(tool =>
            {
                tool.Answer(Type(m_name));
                tool.Click("newLanguageXMLToolStripMenuItem_Click");
                tool.Select("button.back");
                tool.Control<TextBox>("textBoxTarget").Text = "Tillbaka";
                // Choosing a path saves into the temp folder instead of the user's documents.
                tool.Answer(Choose(saved));
                tool.Click("saveAsLanguageXMLToolStripMenuItem_Click");

                // Picking a new default file opens a file dialog and then the name box, so the
                // answers are queued in that order.
                tool.Answer(Choose(changedDefault), Type(m_name));
                tool.Click("selectDefaultTextToolStripMenuItem_Click");
                tool.Answer(Choose(saved));
                tool.Click("selectTargetToolStripMenuItem_Click");
                Assert.Equal("Go back", tool.Row("button.back")["text"]);
                Assert.Equal("Out of date", tool.Row("button.back")["hashStatus"]);
            });
        }

        #endregion

        #region Helpers

        private string WriteLanguage(string name, params string[] texts)
        {
            // Named language_<name>.xml, the same pattern the tool uses when it saves.
            string file = Path.Combine(m_dir, "language_" + name + ".xml");
            File.WriteAllText(file, String.Format("<Texts name=\"{0}\">\n{1}\n</Texts>\n", name, String.Join("\n", texts)));
            return file;
        }

        private static string Text(string id, string text, string hash)
        {
            // The format's argument order puts the hash attribute before the text even though the
            // hash is the last argument.
            return String.Format("   <Text id=\"{0}\" hash=\"{2}\">{1}</Text>", id, text, hash);
        }

        // Answers for modal dialogs, in the order they open
        private static Action<Form> Press(string button)
        {
            // First throws if the dialog has no button with exactly this label.
            return dialog => Find<Button>(dialog).First(b => b.Text == button).PerformClick();
        }

        private static Action<Form> Type(string text)
        {
            return dialog =>
            {
                // Fills the dialog's first text box, searched depth-first, then confirms with its
                // OK button.
                Find<TextBox>(dialog).First().Text = text;
                Press("OK")(dialog);
            };
        }

        private static Action<Form> Choose(string path)
        {
            return dialog =>
            {
                // The path goes into the first editable ComboBox of exactly that type; the type
                // check skips derived combo boxes. The Open or Save button then confirms it.
                Find<ComboBox>(dialog).First(c => c.DropDownStyle != ComboBoxStyle.DropDownList && c.GetType() == typeof(ComboBox)).Text = path;
                Find<Button>(dialog).First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            };
        }

        private static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            // Searches depth-first and lazily, yielding each parent before its own children.
            foreach (Control control in parent.Controls)
            {
                if (control is T) { yield return (T)control; }
                foreach (T child in Find<T>(control)) { yield return child; }
            }
        }

        // The tool finds Content/ beside the entry assembly; in the test runner's domain there is none, so the tool's
        // own Main is run once first (it starts, its window is closed at once) to make the tool the entry assembly.
        private static void StartTheToolOnce()
        {
            // The lock makes parallel test classes start the tool only once. A non-null entry
            // assembly shows this has already happened.
            lock (typeof(LanguageToolTests))
            {
                if (Assembly.GetEntryAssembly() != null) { return; }
                Thread thread = new Thread(() =>
                {
                    // Once the tool's message loop goes idle, every open form is closed so its
                    // Main returns. The list is copied first because closing a form changes
                    // Application.OpenForms.
                    EventHandler close = (s, e) => { foreach (Form form in new ArrayList(Application.OpenForms)) { form.Close(); } };
                    Application.Idle += close;
                    AppDomain.CurrentDomain.ExecuteAssembly(typeof(Form1).Assembly.Location);
                    Application.Idle -= close;
                });
                // Windows Forms and its dialogs need a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join(TimeSpan.FromMinutes(1));
            }
        }

        /// <summary>
        /// Runs the body on its own STA thread with a new Tool. The tool is closed in finally even
        /// when the body fails, and a body still running after one minute fails the test.
        /// </summary>
        private static void Run(Action<Tool> body)
        {
            StartTheToolOnce();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                Tool tool = null;
                try
                {
                    tool = new Tool();
                    body(tool);
                }
                catch (Exception e) { error = e; }
                finally
                {
                    if (tool != null) { tool.Close(); }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(1)), "the tool hangs");
            // The failure from the tool's thread is rethrown on the test thread, keeping the
            // original as the inner exception for its stack trace.
            if (error != null) { throw new Exception(error.Message, error); }
        }

        /// <summary>
        /// Wraps one shown Form1 and its queue of dialog answers. The timer fires only while this
        /// thread pumps messages, that is, inside a modal dialog's loop or an Application.DoEvents
        /// call.
        /// </summary>
        private class Tool
        {
            public readonly Form1 Form = new Form1();
            private readonly Queue<Action<Form>> m_answers = new Queue<Action<Form>>();
            private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer { Interval = 50 };

            public Tool()
            {
                Form.Show();
                // Lets the form finish showing before any handler is called.
                Application.DoEvents();
                m_timer.Tick += (s, e) =>
                {
                    // Answers at most one dialog per tick: the first visible modal form that is
                    // not the tool itself. A dialog with no queued answer stays open, and Run's
                    // time limit then ends the test.
                    foreach (Form dialog in new ArrayList(Application.OpenForms))
                    {
                        if (dialog != Form && dialog.Modal && dialog.Visible && m_answers.Count > 0)
                        {
                            m_answers.Dequeue()(dialog);
                            break;
                        }
                    }
                };
                m_timer.Start();
            }

            /// <summary>
            /// Lets a test check that every queued answer was used.
            /// </summary>
            public int Unanswered { get { return m_answers.Count; } }

            public DataGridView Grid { get { return Control<DataGridView>("dataGridView"); } }

            /// <summary>
            /// Rows come from the bound DataTable in table order, not from the grid's rows.
            /// </summary>
            public IEnumerable<DataRow> Rows { get { return ((DataTable)Grid.DataSource).Rows.Cast<DataRow>(); } }

            public DataRow Row(string id)
            {
                // First throws if no row has this id.
                return Rows.First(r => (string)r["id"] == id);
            }

            public T Control<T>(string field)
            {
                // The name is the form's private field name, not the control's Name property.
                return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            }

            public void Answer(params Action<Form>[] answers)
            {
                foreach (Action<Form> answer in answers) { m_answers.Enqueue(answer); }
            }

            public void Click(string handler)
            {
                Invoke(handler, EventArgs.Empty);
            }

            public void Invoke(string handler, EventArgs e)
            {
                // Handlers are called with a null sender. DoEvents then runs the messages the
                // handler posted before the test checks the result.
                typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, e });
                Application.DoEvents();
            }

            public void Select(string id)
            {
                // Maps the DataRow to its grid row through DataBoundItem. Setting the current cell
                // in column 2, the target text, runs the form's selection handling as a click
                // there would.
                DataGridViewRow row = Grid.Rows.Cast<DataGridViewRow>().First(r => ((DataRowView)r.DataBoundItem).Row == Row(id));
                Grid.CurrentCell = row.Cells[2];
                Application.DoEvents();
            }

            public void Close()
            {
                m_timer.Stop();
                if (!Form.IsDisposed)
                {
                    // Clears the form's unsaved-changes flag before closing, since the exit test
                    // shows that edits otherwise lead to a question that nobody would answer here.
                    typeof(Form1).GetField("m_targetChangesMade", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, false);
                    Form.Close();
                }
            }
        }

        #endregion
    }
}
