/*
 * Runs the launcher window in-process against the local update server. Each test gets a fresh temp
 * game folder, which becomes the current directory, and a second temp folder holding what the
 * server offers. Tests start the server and the launcher, then pump the WinForms message loop
 * until a control shows the expected state. Buttons and link labels are driven through private
 * fields and methods found by reflection. A compiled recorder program takes the game's place, so a
 * started game appears as started.txt holding its arguments, and AnswerDialogs answers message
 * boxes from a timer.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using SFDLauncher;
using Xunit;

namespace SFD.Tests
{
    /// <summary>
    /// These tests change process-wide state: the current directory, SFDUpdate.UPDATE_SERVER and
    /// the thread culture, so they must not overlap with other tests.
    /// </summary>
    [CollectionDefinition("Launcher", DisableParallelization = true)]
    public class LauncherCollection
    {
    }

    // The launcher window (Form1) and SFDUpdate against stubs/UpdateServer, in a game folder of its own (the launcher works in the current folder).
    [Collection("Launcher")]
    public class LauncherTests : IDisposable
    {
        // Stands in for the game: writes the arguments it was started with to started.txt.
        private static readonly string RecorderExe = CompileRecorder();

        /// <summary>
        /// The directory and culture from before the test, restored in Dispose.
        /// </summary>
        private readonly string m_oldDirectory = Environment.CurrentDirectory;
        private readonly System.Globalization.CultureInfo m_oldCulture = Thread.CurrentThread.CurrentCulture;
        private readonly string m_game = NewFolder();
        private readonly string m_served = NewFolder();
        /// <summary>
        /// A loopback address on a port that was free when the test object was built.
        /// </summary>
        private readonly string m_prefix = "http://127.0.0.1:" + FreePort() + "/";
        private UpdateServer.Server m_server;
        private Form1 m_form;

        public LauncherTests()
        {
            // The served folder holds the recorder under the game's file name plus newer tiles,
            // while the game folder has only old tiles. That makes the two differing files the
            // first test expects.
            File.Copy(RecorderExe, Path.Combine(m_served, "Superfighters Deluxe.exe"));
            Write(m_served, "Content/Data/tiles.sfdx", "new tiles");
            Write(m_game, "Content/Data/tiles.sfdx", "old tiles");
            // The launcher works in the current folder, so the relative paths in the assertions
            // resolve inside m_game.
            Environment.CurrentDirectory = m_game;
            // Points the launcher's update check at this test's local server.
            SFDUpdate.UPDATE_SERVER = m_prefix;
        }

        public void Dispose()
        {
            if (m_form != null && !m_form.IsDisposed)
            {
                m_form.Close();
            }
            if (m_server != null)
            {
                m_server.Stop();
            }
            Environment.CurrentDirectory = m_oldDirectory;
            Thread.CurrentThread.CurrentCulture = m_oldCulture;
            Directory.Delete(m_game, true);
            Directory.Delete(m_served, true);
        }

        [Fact]
        public void UpdateIsCheckedDownloadedAppliedAndGameStartedWithProcessTemp()
        {
            // The launcher checks for updates by itself once shown; Pump keeps its message loop
            // running until the download button appears.
            StartServer();
            StartLauncher();
            Assert.True(Pump(() => Control("btnDownloadStart").Visible));
            Assert.Equal("An update is available (2 files).", Control("lblStatusStart").Text);

            ((Button)Control("btnDownloadStart")).PerformClick();

            Assert.True(Pump(() => File.Exists("started.txt")));
            // The recorder saw exactly these two arguments. The form has closed, the new file is
            // in place, and the temp download folder is gone.
            Assert.Equal("processTemp upToDate", File.ReadAllText("started.txt"));
            Assert.True(m_form.IsDisposed);
            Assert.Equal("new tiles", File.ReadAllText("Content/Data/tiles.sfdx"));
            Assert.False(Directory.Exists("temp"));
            // The file list written after the update names each file followed by a "|" separator.
            Assert.Contains("Content/Data/tiles.sfdx|", File.ReadAllText("SFD.filelist"));
        }

        [Fact]
        public void StartGameWhenUpToDate()
        {
            // With the same tiles and the same recorder exe as the served folder, nothing differs,
            // so the launcher reports it is up to date.
            Write(m_game, "Content/Data/tiles.sfdx", "new tiles");
            File.Copy(RecorderExe, "Superfighters Deluxe.exe");
            StartServer();
            StartLauncher();
            Assert.True(Pump(() => Control("lblStatusStart").Text == "Superfighters Deluxe is up to date."));

            ((Button)Control("btnStartGame")).PerformClick();

            Assert.True(Pump(() => File.Exists("started.txt")));
            Assert.True(m_form.IsDisposed);
        }

        [Fact]
        public void TryAgainAfterServerWasUnreachable()
        {
            // No server is running yet, so the check fails with error 1 and offers Try again.
            StartLauncher();
            Assert.True(Pump(() => Control("btnTryAgain").Visible));
            Assert.StartsWith("Error 1:", Control("lblStatusStart").Text);

            StartServer();
            ((Button)Control("btnTryAgain")).PerformClick();

            Assert.True(Pump(() => File.Exists("started.txt")));
            Assert.Equal("processTemp upToDate", File.ReadAllText("started.txt"));
            Assert.Equal("new tiles", File.ReadAllText("Content/Data/tiles.sfdx"));
        }

        [Fact]
        public void HelpListsErrorsAndLastError()
        {
            StartLauncher();
            Assert.True(Pump(() => Control("btnHelp").Visible));

            // The help button shows a single message box listing the error codes and the last
            // error.
            List<string> shown = AnswerDialogs(DialogResult.OK, () => ((Button)Control("btnHelp")).PerformClick());

            Assert.Single(shown);
            Assert.Contains("Error 13: Finilizing files failed", shown[0]);
            Assert.Contains("Last known error: " + SFDUpdate.LastError, shown[0]);
        }

        [Fact]
        public void ForceUpdateRemovesContentAndConfigAndDownloadsEveryFile()
        {
            Write(m_game, "Content/Data/tiles.sfdx", "new tiles");
            Write(m_game, "config.ini", "[SFD]");
            File.Copy(RecorderExe, "Superfighters Deluxe.exe");
            DateTime exeTime = File.GetLastWriteTimeUtc("Superfighters Deluxe.exe");
            StartServer();
            StartLauncher();
            Assert.True(Pump(() => Control("lblStatusStart").Text == "Superfighters Deluxe is up to date."));
            // Waits over a second so the exe rewritten by the forced update can get a last-write
            // time different from exeTime.
            Thread.Sleep(1100);

            // The force-update link asks for confirmation first. After Yes, config.ini is removed
            // and every file is downloaded again, including the unchanged exe.
            List<string> shown = AnswerDialogs(DialogResult.Yes, () => Click((LinkLabel)Control("linkLabelForceUpdate")));

            Assert.Contains("force any file", shown[0]);
            Assert.True(Pump(() => File.Exists("started.txt")));
            Assert.Equal("processTemp upToDate", File.ReadAllText("started.txt"));
            Assert.False(File.Exists("config.ini"));
            Assert.Equal("new tiles", File.ReadAllText("Content/Data/tiles.sfdx"));
            Assert.NotEqual(exeTime, File.GetLastWriteTimeUtc("Superfighters Deluxe.exe"));
        }

        [Fact]
        public void MapsFolderIsCreatedAndOpened()
        {
            // The explorer.exe stand-in that the build puts into the install folder beside the launcher
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "install", "explorer.exe"), "explorer.exe");
            StartLauncher();

            Click((LinkLabel)Control("linkLabelMapsFolder"));

            // The Downloaded maps folder under the user's documents is created before it is
            // opened.
            string maps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Superfighters Deluxe", "Maps", "Downloaded");
            Assert.True(Directory.Exists(maps));
            Process explorer = null;
            Assert.True(Pump(() => (explorer = StartedExplorer()) != null));
            try
            {
                // Mono runs it as "mono explorer.exe <folder>"; its window stays open on the folder
                Assert.Equal(new[] { "explorer.exe" }.Concat(maps.Split(' ')), File.ReadAllText("/proc/" + explorer.Id + "/cmdline").TrimEnd('\0').Split('\0').Skip(1));
                Assert.False(explorer.WaitForExit(2000));
            }
            finally
            {
                // Killed in finally so the explorer window never outlives the test.
                explorer.Kill();
            }
        }

        [Fact]
        public void FileWithWrongMD5IsRefused()
        {
            StartServer();
            StartLauncher();
            Assert.True(Pump(() => Control("btnDownloadStart").Visible));
            // The served file changes after the launcher read the list, so the download no longer
            // matches the listed MD5. It fails with error 7, the old file stays, nothing is left
            // in temp, and the game is not started.
            Write(m_served, "Content/Data/tiles.sfdx", "changed on the server after the list was read");

            ((Button)Control("btnDownloadStart")).PerformClick();

            Assert.True(Pump(() => Control("btnTryAgain").Visible));
            Assert.StartsWith("Error 7:", Control("lblStatusStart").Text);
            Assert.Equal("old tiles", File.ReadAllText("Content/Data/tiles.sfdx"));
            Assert.False(File.Exists("temp/Content/Data/tiles.sfdx"));
            Assert.False(File.Exists("started.txt"));
        }

        #region helpers

        private void StartServer()
        {
            m_server = new UpdateServer.Server(m_served, m_prefix);
            m_server.Start();
        }

        private void StartLauncher()
        {
            m_form = new Form1();
            m_form.Show();
        }

        private Control Control(string name)
        {
            // The name is the form's private field name.
            return (Control)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
        }

        private static void Click(LinkLabel link)
        {
            // Calls the protected OnLinkClicked with the label's first link, which raises
            // LinkClicked as a user's click would.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        // Runs the action and answers every message box it shows; returns their texts.
        private static List<string> AnswerDialogs(DialogResult answer, Action action)
        {
            List<string> shown = new List<string>();
            // The timer ticks on the UI thread, including inside a modal box's own message loop.
            // It is disposed when the action returns, so only boxes opened during the action are
            // answered.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Application.OpenForms is copied first because closing a box changes that
                    // collection.
                    List<Form> forms = new List<Form>();
                    foreach (Form form in Application.OpenForms)
                    {
                        forms.Add(form);
                    }
                    foreach (Form form in forms)
                    {
                        // Launcher message boxes are recognised by their private msgbox_text
                        // field. Setting DialogResult on a modal form closes it.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text != null && form.Visible)
                        {
                            shown.Add((string)text.GetValue(form));
                            form.DialogResult = answer;
                        }
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        private static bool Pump(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Runs the form's pending messages on this thread for up to 20 seconds, then reports
            // the condition one last time.
            while (!done() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        private static Process StartedExplorer()
        {
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    // Matching "explorer.exe" between NUL bytes finds it as a whole argument, not
                    // as part of a path. Processes that exit between listing and reading throw
                    // IOException and are skipped.
                    if (File.ReadAllText("/proc/" + process.Id + "/cmdline").Contains("\0explorer.exe\0"))
                    {
                        return process;
                    }
                }
                catch (IOException)
                {
                }
            }
            return null;
        }

        private static void Write(string folder, string file, string text)
        {
            string path = Path.Combine(folder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "sfd_launcher_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped so the update
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string CompileRecorder()
        {
            string path = Path.Combine(NewFolder(), "recorder.exe");
            CompilerParameters parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            // The recorder writes its arguments to started.tmp and then renames it. A test waiting
            // for started.txt therefore only sees a file that is already complete.
            new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class Recorder { static void Main(string[] a) { System.IO.File.WriteAllText(\"started.tmp\", string.Join(\" \", a)); System.IO.File.Move(\"started.tmp\", \"started.txt\"); } }");
            return path;
        }

        #endregion
    }
}
