/*
 * Main launcher window. When it is shown, it starts one background thread that runs
 * SFDUpdate.RunUpdate and loads a news page. A 25 ms timer polls SFDUpdate's static status and
 * switches between the start and download panels. After an update it moves staged temp files into
 * place and starts the game. Error paths go through ShowError, which stops the timer and shows the
 * Try Again and Help buttons. Try Again and Force Update close the current update thread, start a
 * new one and release it through SFDUpdate.UpdateWaitHandle. Closing the form stops the timer,
 * closes SFDUpdate and aborts the thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace SFDLauncher
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The only background update thread, or null when none is running. StartUpdateThread
        /// creates a thread only when this is null, and CloseUpdateThread sets it back to null.
        /// </summary>
        private Thread updateThread;
        /// <summary>
        /// When true, a check that completes with no update launches the game straight away, and
        /// StartGame retries the launch.
        /// </summary>
        private bool softStart;
        /// <summary>
        /// Ticks counted toward the next change of the animated dots. At 25 ms per tick, 11 ticks
        /// is about 275 ms.
        /// </summary>
        private int dotsTicks = 0;
        /// <summary>
        /// Cycles through ".", "..", "": when the string grows to "..." it is cut back to empty.
        /// </summary>
        private string dotsString = ".";
        /// <summary>
        /// Records whether the previous tick saw Completed, so a completion is acted on only when
        /// two ticks in a row see it.
        /// </summary>
        private bool lastCompleted = false;

        //Tooltips
        private ToolTip toolTip = new ToolTip();

        public Form1()
        {
            try
            {
                // A culture failure is ignored and the thread keeps its default culture.
                CultureInfo c = new CultureInfo( "sv-SE" );
                Thread.CurrentThread.CurrentCulture = c;
            }
            catch ( Exception ) { }

            try
            {
                InitializeComponent();

                // Removes a staging folder left from an earlier run if it is empty.
                TempFolder.ProcessTempFolder( TempFolderAction.DeleteIfEmpty );

                //Tooltips
                toolTip.SetToolTip( linkLabelForceUpdate, "This will force any file not matching the server to be downloaded." );
                toolTip.SetToolTip( linkLabelMapsFolder, "This will open the folder containing all downloaded maps. Place custom maps here to be able to play them." );
                toolTip.SetToolTip( btnHelp, "Show basic troubleshooting." );
                toolTip.SetToolTip( btnTryAgain, "Try download the update again." );
                toolTip.SetToolTip( btnStartGame, "Launch Superfighters Deluxe." );
                toolTip.SetToolTip( btnDownloadAbort, "Cancel download." );
                toolTip.SetToolTip( btnDownloadStart, "Start download the latest update." );

                // Starts each launch with a normal update; only the Force Update link sets this to
                // true.
                SFDUpdate.ForceUpdate = false;
            }
            catch ( Exception e1 )
            {
                // Any startup failure is shown to the user and the form still opens.
                MessageBox.Show( e1.ToString() ,
                    "SFDLauncher - Unhandled Exception (1) - Please Report This" , MessageBoxButtons.OK );
            }
        }

        private void Form1_Shown( object sender, EventArgs e )
        {
            // The update thread starts before the page loads, so the check runs while the browser
            // is still hidden.
            StartUpdateThread();
            // The no-cache header, together with a full refresh, asks for a fresh copy of the page
            // instead of a cached one.
            webBrowser1.Navigate( "http://selritor.com/SFD/SFDUpdates.aspx", "_self", null,
                                           "Cache-Control: no-cache\r\n" );
            webBrowser1.Refresh(WebBrowserRefreshOption.Completely);

            //Webbrowser Tracking
            webBrowser1.Navigating += new WebBrowserNavigatingEventHandler( webBrowser1_Navigating );
        }

        /// <summary>
        /// Thread body. Every exception from the update is caught here, so a failure reaches the UI
        /// only through SFDUpdate.CurrentStatus. The abort sent by CloseUpdateThread also lands in
        /// this catch.
        /// </summary>
        private void RunUpdate()
        {
            try
            {
                SFDUpdate.RunUpdate();
            }
            catch ( Exception e3 )
            {
                if ( e3 is ThreadAbortException )
                {
                    return;
                }
            }
        }

        //Timers

        private void timerStatus_Tick( object sender, EventArgs e )
        {
            try
            {
                CultureInfo c = new CultureInfo( "sv-SE" );
                // After CloseUpdateThread, updateThread is null; the exception this throws is
                // swallowed by the empty catch below.
                updateThread.CurrentCulture = c;
            }
            catch ( Exception ) { }

            try
            {
                // The timer is turned off inside this branch, so the completion steps run once per
                // polling session.
                if ( SFDUpdate.CurrentStatus == SFDUpdate.Status.Completed && lastCompleted )
                {
                    btnDownloadStart.Visible = false;
                    panelStart.Visible = true;
                    panelUpdate.Visible = false;
                    timerStatus.Enabled = false;

                    lblStatusStart.Text = SFDUpdate.GetStatusText;

                    // A direct launch is done only when nothing new was downloaded; if an update
                    // exists, ApplyUpdate below launches the game instead.
                    if ( softStart && !SFDUpdate.UpdateAvailable )
                    {
                        //No need for valid package prompt.
                        btnStartGame_Click( null, null );
                    }

                    if ( SFDUpdate.UpdateAvailable )
                    {
                        ApplyUpdate();
                    }
                }
                else if ( SFDUpdate.CurrentStatus == SFDUpdate.Status.Paused )
                {
                    // The update thread is waiting for the user. The timer keeps running so the
                    // label stays current, and the Download button appears only when an update
                    // exists.
                    lblStatusStart.Text = SFDUpdate.GetStatusText;

                    if ( SFDUpdate.UpdateAvailable )
                    {
                        btnDownloadStart.Visible = true;
                    }
                }
                else if ( SFDUpdate.CurrentStatus == SFDUpdate.Status.Failed )
                {
                    //This is a serious error. Process earlier files and disable launcher.
                    
                    TempFolder.ProcessTempFolder( TempFolderAction.DeleteIfEmpty );
                    // ShowError stops the timer. The return skips the lastCompleted update, and
                    // that field matters again only after Try Again resets it.
                    ShowError( SFDUpdate.GetStatusText );
                    return;
                }
                else if ( SFDUpdate.CurrentStatus == SFDUpdate.Status.FailedIO )
                {
                    // Same handling as Failed, plus a dialog suggesting the launcher be run with
                    // administrator rights.
                    TempFolder.ProcessTempFolder( TempFolderAction.DeleteIfEmpty );
                    ShowError( SFDUpdate.GetStatusText );

                    MessageBox.Show( "Missing required IO rights for the game to update correctly.\r\nTry to run the launcher as administrator.\r\n\r\nPress Help for a complete error list." ,
                        "Administrator privileges missing" ,
                        MessageBoxButtons.OK ,
                        MessageBoxIcon.Exclamation );
                    return;
                }
                else if ( SFDUpdate.CurrentStatus == SFDUpdate.Status.InProgress )
                {
                    if ( SFDUpdate.AnimateDots )
                    {
                        //Update dots only in status messages
                        dotsTicks++;

                        // With the counter reset to 0, the dots change on every 11th tick.
                        if ( dotsTicks > 10 )
                        {
                            dotsString += ".";

                            if ( dotsString == "..." )
                            {
                                dotsString = "";
                            }

                            dotsTicks = 0;
                        }

                        lblStatusStart.Text = SFDUpdate.GetStatusText + dotsString;
                        lblStatusDownload.Text = SFDUpdate.GetStatusText + dotsString;
                    }
                    else
                    {
                        // Without animation only the download label is refreshed, and the start
                        // panel keeps its last text.
                        lblStatusDownload.Text = SFDUpdate.GetStatusText;
                    }
                    // Progress is read as a fraction and truncated to a percentage: 0.425 gives
                    // 42, on the bar's default 0 to 100 range.
                    progressBar1.Value = ( int )( SFDUpdate.GetProgress * 100.0f );
                }

                lastCompleted = SFDUpdate.CurrentStatus == SFDUpdate.Status.Completed;
            }
            catch ( Exception e1 )
            {
                MessageBox.Show( e1.ToString() ,
                    "SFDLauncher - Unhandled Exception (4) - Please Report This" , MessageBoxButtons.OK );
            }
        }

        //Threads, shutdown and start of game:

        private void Form1_FormClosing( object sender, FormClosingEventArgs e )
        {
            // The timer is stopped first so that no tick reads status or touches the thread while
            // it is being torn down.
            timerStatus.Enabled = false;
            CloseUpdateThread();
        }

        private void StartUpdateThread()
        {
            try
            {
                if ( updateThread == null )
                {
                    // A new handle is made, initially unset, and stored before the thread starts.
                    // btnDownloadStart_Click signals it with Set.
                    SFDUpdate.UpdateWaitHandle = new AutoResetEvent( false );
                    updateThread = new Thread( new ThreadStart( RunUpdate ) );

                    try
                    {
                        CultureInfo c = new CultureInfo( "sv-SE" );
                        updateThread.CurrentCulture = c;
                    }
                    catch ( Exception ) { }

                    // Nothing happens if a thread already exists, so repeated clicks do not start
                    // a second update.
                    updateThread.Start();
                }
            }
            catch ( Exception e1 )
            {
                MessageBox.Show( e1.ToString() ,
                    "SFDLauncher - Unhandled Exception (2) - Please Report This" , MessageBoxButtons.OK );
            }
        }

        private void CloseUpdateThread()
        {
            // SFDUpdate is closed before the abort. Join then blocks the UI thread until the
            // worker ends, and the null lets a later StartUpdateThread create a fresh thread.
            SFDUpdate.Close();

            if ( updateThread != null )
            {
                updateThread.Abort();
                updateThread.Join();
                updateThread = null;
            }
        }

        /// <summary>
        /// Returns whether the game executable in the working directory could be started with the
        /// given arguments. Each try waits 100 ms first.
        /// </summary>
        private bool StartGame( string args )
        {
            if ( softStart )
            {
                // A soft start makes four tries with 500 ms between failed tries, about 1.9 s of
                // waiting in all before it returns false.
                int softRetry = 4;

                while ( softRetry > 0 )
                {
                    try
                    {
                        System.Threading.Thread.Sleep( 100 );
                        Process.Start( "Superfighters Deluxe.exe" , args );
                        return true;
                    }
                    catch ( Exception )
                    {
                        softRetry--;

                        if ( softRetry != 0 )
                        {
                            Thread.Sleep( 500 );
                        }
                    }
                }

                return false;
            }

            try
            {
                System.Threading.Thread.Sleep( 100 );
                Process.Start( "Superfighters Deluxe.exe" , args );
                return true;
            }
            catch ( Exception )
            {
                return false;
            }
        }

        private void Form1_FormClosed( object sender, FormClosedEventArgs e )
        {
            try
            {
                // FormClosing has already called this, so here the thread is normally null and
                // only SFDUpdate.Close runs again.
                CloseUpdateThread();

                System.GC.Collect();
            }
            catch ( Exception e3 )
            {
                MessageBox.Show( e3.ToString() ,
                    "SFDLauncher - Unhandled Exception (3) - Please Report This" , MessageBoxButtons.OK );
            }
        }

        /// <summary>
        /// Runs on the UI thread from the timer once a downloaded update has completed. It moves
        /// every staged file from the temp folder into place and tells SFDUpdate the update is
        /// finished. It then waits 2 s and launches the game with "processTemp upToDate". On any
        /// failure it shows an error and deletes SFD.filelist.
        /// </summary>
        private void ApplyUpdate()
        {
            bool updateRequired = true;

            if ( updateRequired )
            {
                if ( !TempFolder.ProcessTempFolder( TempFolderAction.MoveAll ) )
                {
                    ShowError( "Error 13: Finalizing files failed. Game may have become broken." );
                    RemoveSFDFilelist();
                    return;
                }
                else
                {
                    SFDUpdate.UpdateCompleted();
                }
            }

            // This sleep blocks the UI thread, so the window does not respond for those 2 s.
            Thread.Sleep( 2000 );

            if ( !StartGame( "processTemp upToDate" ) )
            {
                ShowError( "Error 10: The game could not start." );
                RemoveSFDFilelist();
                return;
            }
            else
            {
                // A successful launch closes the launcher, which runs the shutdown of the update
                // thread.
                Close();
            }
        }

        private void btnStartGame_Click( object sender, EventArgs e )
        {
            linkLabelForceUpdate.Visible = false;

            string arg = "";

            // "upToDate" is passed only when the updater is idle and has no update pending; in any
            // other state the game starts with no arguments.
            if ( !SFDUpdate.UpdateAvailable && SFDUpdate.CurrentStatus == SFDUpdate.Status.Idle )
            {
                arg = "upToDate";
            }

            if ( !StartGame( arg ) )
            {
                ShowError( "Error 10: The game could not start." );
                RemoveSFDFilelist();

                return;
            }
            else
            {
                Close();
            }
        }


        // Remove specified sfd files

        private void RemoveSFDSpecificFiles()
        {
            // Deletes every file under ./Content whose name matches *.sfd*, searching recursively.
            // After each delete, the file's folder is removed once no files remain anywhere
            // beneath it.
            if ( Directory.Exists( @"./Content" ) )
            {
                string[] contentSFDFiles = Directory.GetFiles( @"./Content" , "*.sfd*" , SearchOption.AllDirectories );

                foreach ( string file in contentSFDFiles )
                {
                    try
                    {
                        if ( File.Exists( file ) )
                        {
                            File.Delete( file );

                            // Only remove directory if it's empty
                            string folder = Path.GetDirectoryName( file );
                            System.Threading.Thread.Sleep( 5 );

                            // Directory.Delete is not recursive, so it throws if empty subfolders
                            // remain. That exception is swallowed like any other failure here.
                            if ( Directory.GetFiles( folder , "*" , SearchOption.AllDirectories ).Length <= 0 )
                            {
                                Directory.Delete( folder );
                            }
                        }
                    }
                    catch ( Exception ) { }
                }
            }
        }

        // Remove config file

        private void RemoveSFDConfig()
        {
            // Deletes config.ini in the working directory if it exists; failures are ignored.
            string configfile = Path.GetFullPath( @"./config.ini" );

            try
            {
                if ( File.Exists( configfile ) )
                {
                    File.Delete( configfile );
                }
            }
            catch ( Exception ) { }
        }

        // Remove filelist

        private void RemoveSFDFilelist()
        {
            // Deletes SFD.filelist in the working directory if it exists; failures are ignored.
            string filelist = Path.GetFullPath( @"./SFD.filelist" );

            try
            {
                if ( File.Exists( filelist ) )
                {
                    File.Delete( filelist );
                }
            }
            catch ( Exception ) { }
        }

        /// <summary>
        /// Displays an error to user and gives retry and help options.
        /// </summary>
        /// <param name="errorMessage">The error message to display.</param>
        private void ShowError( string errorMessage )
        {
            // Opaque red-orange (A 255, R 248, G 56, B 0) marks the label as an error.
            // btnTryAgain_Click sets it back to white.
            lblStatusStart.ForeColor = Color.FromArgb( 255 , 248 , 56 , 0 );
            lblStatusStart.Text = errorMessage;

            panelStart.Visible = true;
            panelUpdate.Visible = false;
            // Stopping the timer freezes this message. Polling starts again only through
            // btnTryAgain_Click.
            timerStatus.Enabled = false;

            //Enable Start Game
            softStart = false;

            //Display "Try again"
            btnTryAgain.Visible = true;
            btnStartGame.Visible = true;
            btnDownloadStart.Visible = false;

            //Browser hack
            panelStart.Visible = true;
            panelUpdate.Visible = false;

            //Try Play and Try Again buttons
            btnHelp.Visible = true;
        }

        /// <summary>
        /// Shows the download panel and lets the waiting update thread continue.
        /// </summary>
        private void btnDownloadStart_Click( object sender, EventArgs e )
        {
            linkLabelForceUpdate.Visible = false;

            panelUpdate.Visible = true;
            panelStart.Visible = false;

            //Start Download
            StartUpdateThread();
            // The handle exists here because StartUpdateThread creates it together with any new
            // thread. If a thread was already running, its existing handle is signalled.
            SFDUpdate.UpdateWaitHandle.Set();
        }

        // Cancel downloading update
        private void btnDownloadAbort_Click( object sender, EventArgs e )
        {
            // Closing the thread ends the download; a later Try Again or Download click starts a
            // fresh thread.
            CloseUpdateThread();

            lblStatusStart.Text = "Download cancelled.";

            panelUpdate.Visible = false;
            panelStart.Visible = true;
        }

        private void webBrowser1_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e )
        {
            // The browser stays hidden until its first page finishes loading.
            webBrowser1.Visible = true;
        }

        // This is the big "action logic" reset button

        private void btnTryAgain_Click( object sender, EventArgs e )
        {
            //Reset status
            SFDUpdate.LastError = "";
            // Resets the updater's timeout to 60 000 ms before the retry.
            SFDUpdate.LOCAL_TIMEOUT_MS = 1000 * 60; //60s

            //Cancel the previous thread since it failed
            CloseUpdateThread();
            // Clearing this makes a new Completed status wait for two consecutive ticks again.
            lastCompleted = false;

            //Clean up controls
            lblStatusStart.ForeColor = Color.White;
            // The timer is switched on only after the old thread is closed, so polling follows the
            // new thread.
            timerStatus.Enabled = true;
            btnHelp.Visible = false;
            btnTryAgain.Visible = false;
            btnStartGame.Visible = true;
            btnDownloadStart.Visible = true;

            //Run download now 
            btnDownloadStart_Click( null, null );

        }

        // Help

        private void btnHelp_Click( object sender, EventArgs e )
        {
            // The error codes listed match the "Error N" texts the updater and this form display.
            // The last error recorded by SFDUpdate is appended when one is set.
            string helpText = "Make sure nothing is blocking Superfighters Deluxe and you have administrator privileges.\n\n" +
                "Error 1: Unable to connect to server, make sure you have an active internet connection.\n" +
                "Error 2: Server is unavailable for the moment, try again later.\n" +
                "Error 3: Server returned invalid data, try again later.\n" +
                "Error 4: Server returned invalid data, try again later.\n" +
                "Error 5: Problem downloading file, make sure you have an active internet connection.\n" +
                "Error 6: Problem downloading file, server problem, try again later.\n" +
                "Error 7: Problem downloading file, server problem, try again later.\n" +
                "Error 8: Problem downloading file, try again later.\n" +
                "Error 9: Problem downloading file, try again later.\n" +
                "Error 10: The game could not start, try to restart the launcher.\n" +
                "Error 11: Problem removing file, make sure you have administrator privileges. \n" +
                "Error 12: Problem saving file, make sure you have administrator privileges.\n" +
                "Error 13: Finilizing files failed, try to restart the launcher and make sure you have administrator privileges.\n" +
                "Error 14: Server problem, try again later.\n" +
                "Error 15-26: Make sure you have administrator privileges. The launcher was unable to create/delete folders/files in order to update the game correctly.\n" +
                "\n" +
                "Error 27: Make sure you have administrator privileges. The launcher was unable to copy files in order to update the game correctly.\n" +
                "\n" + ( string.IsNullOrEmpty( SFDUpdate.LastError ) ? "" : ( "Last known error: " + SFDUpdate.LastError ) );

            MessageBox.Show( helpText , "Basic Troubleshooting" , MessageBoxButtons.OK , MessageBoxIcon.Asterisk );
        }

        private void linkLabelForceUpdate_LinkClicked( object sender, LinkLabelLinkClickedEventArgs e )
        {
            if ( MessageBox.Show( "This will force any file not matching the server to be removed or downloaded.\n\nDo you want to continue?" ,
                "Force Update" , MessageBoxButtons.YesNo ) == DialogResult.Yes )
            {
                // After confirmation this deletes the content .sfd files, the file list, the
                // config and the whole temp folder. It then sets ForceUpdate and restarts the
                // update through the Try Again path.
                RemoveSFDSpecificFiles();
                RemoveSFDFilelist();
                RemoveSFDConfig();
                TempFolder.ProcessTempFolder( TempFolderAction.DeleteAll );

                SFDUpdate.ForceUpdate = true;

                linkLabelForceUpdate.Visible = false;

                btnTryAgain_Click( null , null );
            }
        }

        private void webBrowser1_Navigating( object sender, WebBrowserNavigatingEventArgs e )
        {
            // Every navigation inside the embedded browser is cancelled, so the page itself never
            // changes.
            e.Cancel = true;
            
            try
            {
                // http and https links that do not point to the news page are handed to
                // Process.Start, which opens them outside the launcher.
                if ( !e.Url.AbsoluteUri.EndsWith("selritor.com/SFD/SFDUpdates.aspx") &&
                    ( e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps ) )
                {
                    System.Diagnostics.Process.Start( e.Url.AbsoluteUri );
                }
            }
            catch
            {
                // If opening a link fails, all further navigation in the browser is turned off.
                webBrowser1.AllowNavigation = false;
            }
        }

        private void linkLabelMapsFolder_LinkClicked( object sender , LinkLabelLinkClickedEventArgs e )
        {
            try
            {
                // Builds the full path of the downloaded-maps folder under the user's Documents
                // folder.
                string path = Path.GetFullPath( Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.MyDocuments ) ,
                    @"Superfighters Deluxe/Maps/Downloaded" ) );

                if ( !Directory.Exists( path ) )
                {
                    try
                    {
                        // A missing folder is created first so that Explorer has something to
                        // open. A failure here reports the error and stops.
                        Directory.CreateDirectory( path );
                    }
                    catch ( Exception ex )
                    {
                        MessageBox.Show( string.Format( "Could not open the folder\r\n\"{0}\"" , ex.Message ) ,
                            "Open folder failed" , MessageBoxButtons.OK , MessageBoxIcon.Error );
                        return;
                    }
                }

                // Opens the folder in Explorer; any failure is shown in the same error dialog.
                System.Diagnostics.Process.Start( "explorer.exe" , path );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( string.Format( "Could not open the folder\r\n\"{0}\"" , ex.Message ) ,
                    "Open folder failed" , MessageBoxButtons.OK , MessageBoxIcon.Error );
            }
        }

        private void Form1_Load( object sender , EventArgs e )
        {

        }
    }
}
