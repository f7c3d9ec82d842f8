using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SFD.SFDOnlineServices;
using SFD.States;

namespace SFD
{
	/// <summary>
	/// Entry point and crash reporting. ShowError reports only the first error it counts, and then
	/// shuts the game down.
	/// </summary>
	internal static class Program
	{
		#region Members
		/// <summary>
		/// Counts the errors that reached the dialog stage. Only the first one gets a dialog, a
		/// crash report file and a game shutdown.
		/// </summary>
		internal static int m_totErrorsShown = 0;
		#endregion

		#region Methods
		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				//Set thread exception handling
				Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
				// SetUnhandledExceptionMode throws once any window exists, so this runs first and
				// is wrapped in an empty catch.
				Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			}
			catch { }

			//Check the paths
			Constants.Paths.SetupPaths();

			//Register the map file type and handle map files passed as arguments
			ProgramCheck check = new ProgramCheck();
			// True means .sfdm map files were passed in and have been handled (or failed), so the
			// game is not started.
			if(check.DoCheck(args))
			{
				return;
			}
			//End of check

			//Start the culture settings for sv-SE, en-US
			try
			{
				// Formatting uses sv-SE while UI text uses en-US. On failure AppCultureInfo is
				// reset to null before the error is shown.
				Constants.AppCultureInfo = new CultureInfo("sv-SE");
				Constants.AppUICultureInfo = new CultureInfo("en-US");

				//Main thread
				Constants.SetThreadCultureInfo(Thread.CurrentThread);
			}
			catch(Exception e)
			{
				Constants.AppCultureInfo = null;
				ShowError(e, "Startup Error");
				return;
			}

			//Begin by updating the temp folder if a newer version is present
			try
			{
				CheckTempFolderUpdate tempCheck = new CheckTempFolderUpdate();
				StartStatus status = tempCheck.CheckTempFolder(args);
				if(status == StartStatus.RestartRequired)
				{
					// Up to 4 launcher start attempts, 500 ms apart. The game never runs after a
					// restart request, even if every attempt fails.
					for (int i = 4; i > 0; i--) 
					{
						//Since we just updated the game we should wait a little to allow the launcher to access the required files
						Thread.Sleep(500);
						//Try some error checking
						try
						{
							//Start the launcher again
							System.Diagnostics.Process.Start("Superfighters Deluxe Launcher.exe", "startedFromGame");
							return;
						}
						catch
						{
						}
					}
					
					return;
				}
			}
			catch(Exception e)
			{
				ShowError(e, "Unhandled Startup Exception");
				return;
			}
			//Actually run the game
			try
			{
				// Disposing the game after Run returns frees its resources before Main exits.
				using(GameSFD game = new GameSFD())
				{
					game.Run();
				}
			}
			catch(System.IO.IOException e)
			{
				MessageBox.Show(e.Message + "\r\nMake sure no other process is using the resource and try again.", "IOException", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch(AccessViolationException e)
			{
				MessageBox.Show(e.Message, "AccessViolationException", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			//Backup in case of missed XNA exception handling (not very likely)
			catch(Exception e)
			{
				//If we were closing down the game when the exception occurured, exit silently
				if(GameSFD.Closing)
				{
					return;
				}
				ShowError(e, "Fatal Unhandled Exception");
			}
		}

        /// <summary>Handles unhandled thread exceptions from outside the game thread.</summary>
        /// <param name="sender">Object which invoked this event.</param>
        /// <param name="e">Arguments relevant to the unhandled thread exception.</param>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
			ShowError(e.Exception, "Fatal Unhandled Thread Exception");
			Application.Exit();
        }

        /// <summary>Handles unhandled app exceptions from outside the game thread and any other thread managed by the app domain.</summary>
        /// <param name="sender">Object which invoked this event.</param>
        /// <param name="e">Arguments relevant to the unhandled app exception.</param>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
			Exception exception = null;

			// ExceptionObject need not be an Exception. A null here makes ShowError use its
			// placeholder exception.
			if(e.ExceptionObject is Exception)
			{
				exception = (Exception)e.ExceptionObject;
			}

			ShowError(exception, "Fatal Unhandled App Exception");
			Application.Exit();
        }

		/// <summary>Displays an SFD error dialog.</summary>
		/// <param name="exception">The exception thrown.</param>
		/// <param name="error">Defines the error, and extra information if needed.</param>
		public static void ShowError(Exception exception, string error)
		{
			if(exception == null)
			{
				exception = new Exception("-- Null Exception --");
			}

			// The handle is read before the Closing check, and the game may be null when this runs
			// early in startup.
			GameSFD game = GameSFD.Handle;

			//Don't show errors while the game is closing
			if(GameSFD.Closing)
			{
				return;
			}

			if(game != null)
			{
				// During an editor test run, errors go to the editor once (ErrorShown latch) and
				// return before the counter. The game keeps running and no crash report is
				// written.
				if(game.CurrentState == State.EditorTestRun)
				{
					if(!StateEditorTest.ErrorShown)
					{
						StateEditorTest.ErrorShown = true;
						StateEditorTest.EditorErrorActive = true;
						StateEditorTest.ShowError(new Exception(exception.ToString() + "\r\n" + error));
					}
					return;
				}
			}

			//Virtualscreensetting when error occurs:
			if(GameSFD.FULLSCREEN == FullscreenMode.ExclusiveFullscreen || GameSFD.FULLSCREEN == FullscreenMode.FullscreenWindowBorderless)
			{
				if(game != null)
				{
					// Fullscreen is left before any dialog so the dialog can be seen. The dialog
					// thread waits for this change.
					game.SetFullscreen(FullscreenMode.Window);
				}
			}

			m_totErrorsShown++;

			//Only the first error is shown
			if(Program.m_totErrorsShown > 1)
			{
				//Goodbye  ('-')/
				return;
			}

			//Get data used to create a beutiful error message in the dialog displayed
			string FullTitle = "Superfighters Deluxe Pre-Alpha v.1.10.2b - Unhandled Error";
			int indexToInsertLatestMessages = 0;
			// The out index marks where the console messages go: after the status header, before
			// the error text.
			string manualSend = CreateErrorMessage(exception, error, out indexToInsertLatestMessages);
			string showMsg = manualSend;
			string errorVersion = "Pre-Alpha v.1.10.2b";
			State errorState = (game != null) ? game.CurrentState : State.Unknown;
            LoadState errorLoadState = new LoadState { Active = false, Section = State.Unknown };
            if(game != null)
            {
                errorLoadState.Active = game.LoadingState.Active;
                errorLoadState.Section = game.LoadingState.Section;
            }
			string errorArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
			string errorArchWOW = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
			// The source is parsed before the console messages are inserted, so "ERROR:" lines
			// from the console never reach ErrorSource.
			string errorSource = ParseErrorSource(manualSend);

			//Insert the latest console messages into the report
			manualSend = manualSend.Insert(indexToInsertLatestMessages, ConsoleOutput.GetLatestMessages() + "\r\n");

			bool basicIOException = false;
			if(exception != null)
			{
				//Does the exception fall in the category of a basic systemic IO (Input/Output) error?
				if(exception is System.IO.FileNotFoundException || exception is System.IO.DirectoryNotFoundException)
				{
					basicIOException = true;
				}
			}

			//Time to actually show an error message
			ThreadStart ts = delegate()
			{
				Constants.SetThreadCultureInfo(Thread.CurrentThread);

				//This will ensure that the error message will be correctly shown after we've gone out-of-fullscreen, which takes a tad longer than just simply showing it
				int waitSafety = 400;
				while((GameSFD.FULLSCREEN == FullscreenMode.ExclusiveFullscreen || GameSFD.FULLSCREEN == FullscreenMode.FullscreenWindowBorderless) && waitSafety > 0)
				{
					Thread.Sleep(10);
					waitSafety--;
				}

				string messageOut = showMsg;

				//Only show these messages if it is not a basic IO exception (meaning that it's probably not our fault)
				if(!basicIOException)   //If it's not a known error triggered by a basic IO saying "Directory or file not found" with the name of the directory or file not found, we display the default message
				{
					messageOut += "\r\n \r\nA crash report has been generated.\r\nIf you see this error often, make sure your game is up-to-date and try perform a 'force update' from the launcher.\r\n\r\nDo you want to send the crash report?";
				}
				else   //We have a basic IO exception, so we show a nicer error instead which doesn't say the thing about crash reports
				{
					// For missing file or folder errors, the exception message comes first and the
					// crash report offer is left out.
					messageOut = exception.Message + "\r\nMake sure the folder or file exist and try again.\r\n\r\n" + messageOut;
				}

				using(SFDErrorDialog sed = new SFDErrorDialog(messageOut, basicIOException))
				{
					if(!basicIOException)
					{
						sed.SetOKText("Send crash report");
						sed.SetCancelText("Cancel");
					
						if(sed.ShowDialog() == DialogResult.Yes)
						{
							//Send da report
							try
							{
								SFDServices sfdServices = new SFDServices();
								SFDGameError GameError = new SFDGameError();
								GameError.Arch = errorArch;
								GameError.ArchWOW = errorArchWOW;
								GameError.CurrentState = errorState.ToString();
								GameError.ErrorMessage = manualSend;
								GameError.ErrorSource = errorSource;
								GameError.GameVersion = errorVersion;
								GameError.LoadActive = errorLoadState.Active;
								GameError.LoadStateSection = errorLoadState.Section.ToString();
								sfdServices.SFDReportGameError(GameError);

								//Success is shown
								MessageBox.Show("Report successfully sent!", "Success!", MessageBoxButtons.OK, MessageBoxIcon.Information);
								//Clean up
								sfdServices.Dispose();
								sfdServices = null;
							}
							catch(Exception x)
							{
								MessageBox.Show("Error: Failed to send crash report\r\n" + x.ToString(), "Failure!", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}
					else
					{
						sed.ShowDialog();
					}
				}
				// Exiting the game after the dialog closes ends the process even when no report
				// was sent.
				try
				{
					if(GameSFD.Handle != null)
					{
						GameSFD.Handle.Exit();
					}
				}
				catch
				{
				}
				Application.Exit();
			};

			Thread graphicsThread = new Thread(ts);
			graphicsThread.Start();

			//Dump error log
			try
			{
				// The crash file is written whether or not the user sends the report. Write
				// failures are ignored.
				Reports.Create("sfd_crash", FullTitle + "\r\n \r\n" + manualSend);
			}
			catch 
            {
            }
			
			//Let the main game know that the error message is shown, so it stops
			if(game != null)
			{
				try
				{
					// Tells the game to stop now that the dialog is up. Exceptions are swallowed
					// because the game may be in a broken state.
					game.ErrorShown();
				}
				catch
				{
				}
			}
		}

		/// <summary>Constructs an error message based on the parameters passed.</summary>
		/// <param name="exception">The exception whose properties are parsed in the process of constructing the final error message.</param>
		/// <param name="error">The additional properties to be appended to the message.</param>
		/// <param name="indexToInsertLatestMessages">The index to insert a particular bit of error data.</param>
		internal static string CreateErrorMessage(Exception exception, string error, out int indexToInsertLatestMessages)
		{
			GameSFD game = GameSFD.Handle;

			//State things
			State state = State.Unknown;
			LoadState loadState = new LoadState { Section = State.Unknown, Active = false };
			if(game != null)
			{
				state = game.CurrentState;
				loadState = game.LoadingState;
			}

			//Title
			string title = "Superfighters Deluxe Pre-Alpha v.1.10.2b - Unhandled Error";
			string manualSend = title + "\r\n" + "Status: " + state.ToString() + ", " + ((loadState.Active) ? ("True") : ("False")) + ", " + loadState.Section.ToString() + "\r\n";

			//Not checking for GraphicsDevice being null will cause an null reference exception, which is logged by the Windows error dialog to hide the original exception
			string graphicsStatus = "?";
			// Each level of the graphics chain is null-checked. Without this, a null
			// GraphicsDevice would throw here and hide the exception being reported.
			if(GameSFD.Handle != null)
			{
				if(GameSFD.Handle.GraphicsDeviceManager != null)
				{
					if(GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice == null)
					{
						graphicsStatus = "GraphicsDeviceManager.GraphicsDevice is null";
					}
					else
					{
						graphicsStatus = GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice.GraphicsDeviceStatus.ToString();
					}

					// Flags when the manager's device and the game's own device are different
					// objects.
					if(GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice != GameSFD.Handle.GraphicsDevice)
					{
						graphicsStatus += " & GraphicsDeviceA != GraphicsDeviceB";
					}
				}
				else
				{
					graphicsStatus = "GraphicsDeviceManager is null";
				}
			}
			manualSend += String.Format("GraphicsDeviceStatus: {0}\r\n", graphicsStatus);

			//Exception manual stuff
			manualSend += "\r\n";
			// The index is taken before the error text is appended, so any insertion here pushes
			// the error text down.
			indexToInsertLatestMessages = manualSend.Length;
			manualSend += error + "\r\n";
			manualSend += "> Exception:\r\n";
			manualSend += CreateErrorMessage(exception);
			manualSend += "\r\n";

			//Other data for reports
			string errorArch = "?";
			string errorArchWOW = "?";
			try
			{
				errorArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
				errorArchWOW = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
			}
			catch
			{
			}
			string errorOS = "?";
			if(Environment.OSVersion != null)
			{
				try
				{
					errorOS = Environment.OSVersion.ToString();
				}
				catch
				{
				}
			}

			manualSend += string.Format("\r\nAdditional data\r\narch:{0}, archWOW:{1}\r\nOS:{2}\r\nUTD:{3}", errorArch, errorArchWOW, errorOS, Constants.UpToDate.ToString());
			return manualSend;
		}

		/// <summary>Constructs an error message based upon the an <see cref="Exception"/> and its associated <see cref="Exception.InnerException"/>.</summary>
		/// <param name="exception">The exception whose properties are parsed to form an error message.</param>
		internal static string CreateErrorMessage(Exception exception)
		{
			string manualSend = String.Format("{0} \r\n", exception.Message);

			if(exception.InnerException != null)
			{
				// Inner exceptions are formatted recursively, each nested between "-------->>" and
				// "<<--------" markers.
				manualSend += String.Format("-------->>\r\nInnerException:\r\n{0}\r\n<<--------\r\n", CreateErrorMessage(exception.InnerException));
			}

			if(exception.TargetSite != null)
			{
				manualSend += "> TargetSite:\r\n" + exception.TargetSite.ToString() + "\r\n";
			}

			// Reading Source can itself throw, so it is guarded to keep the report intact.
			try
			{
				if(!String.IsNullOrEmpty(exception.Source))
				{
					manualSend += "> Source:\r\n" + exception.Source + "\r\n";
				}
			}
			catch
			{
			}

			manualSend += "> StackTrace:\r\n" + exception.StackTrace + "\r\n";
			manualSend += "> FullException:\r\n" + exception.ToString() + "\r\n";

			return manualSend;
		}

		/// <summary>Collects all lines starting with "ERROR:" in an error message and joins them with " | ".</summary>
		/// <param name="msg">The error message to search.</param>
		internal static string ParseErrorSource(string msg)
		{
			List<string> errorList = new List<string>(5);

			// The search is case-insensitive on an uppercased copy, but the text is cut from the
			// original so its casing is kept.
			string msgUppercase = msg.ToUpper();
			int startIndex = 0;

			int errorIndex = msgUppercase.IndexOf("ERROR:", startIndex);

			while(errorIndex != -1)
			{
				int endLine = msgUppercase.IndexOf("\r\n", errorIndex);

				//If the index points nowhere, we want the end of the string
				if(endLine == -1)
				{
					endLine = msgUppercase.Length;
				}

				// Example: "Error: a\r\nx\r\nERROR: b" gives "Error: a" and "ERROR: b", returned
				// as "Error: a | ERROR: b".
				string errorOut = msg.Substring(errorIndex, endLine - errorIndex);
				errorList.Add(errorOut);

				// Resuming one character before the line end can't match "ERROR:" on the same
				// line, and the search still moves forward.
				startIndex = endLine - 1;

				errorIndex = msgUppercase.IndexOf("ERROR:", startIndex);
			}

			string parsedError = "";
			for(int i = 0; i < errorList.Count; i++)
			{
				parsedError += errorList[i];

				if(i < errorList.Count - 1)
				{
					parsedError += " | ";
				}
			}

			// Returns an empty string when no "ERROR:" line exists.
			return parsedError;
		}
		#endregion

	}

	/// <summary>
	/// Registers the .sfdm map file type for the current user and handles any map files given on
	/// the command line.
	/// </summary>
	public class ProgramCheck
	{
		public bool DoCheck(string[] args)
		{
			try
			{
				Microsoft.VisualBasic.Devices.Computer pc = new Microsoft.VisualBasic.Devices.Computer();

				// The HKCU\Software\Classes keys link .sfdm to the SuperfightersDeluxe ProgId, so
				// no admin rights are needed.
				Microsoft.Win32.RegistryKey fileClass = pc.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.sfdm");
				if(fileClass == null)
				{
					fileClass = pc.Registry.CurrentUser.CreateSubKey(@"Software\Classes\.sfdm");
					fileClass.SetValue("", "SuperfightersDeluxe", Microsoft.Win32.RegistryValueKind.String);
				}

				fileClass = pc.Registry.CurrentUser.OpenSubKey(@"Software\Classes\.sfdm\OpenWithProgids");
				if(fileClass == null)
				{
					fileClass = pc.Registry.CurrentUser.CreateSubKey(@"Software\Classes\.sfdm\OpenWithProgids");
					fileClass.SetValue("SuperfightersDeluxe", "", Microsoft.Win32.RegistryValueKind.String);
				}
                else
                {
                    object objF = fileClass.GetValue("SuperfightersDeluxe");
                    if (objF == null)
                    {
                        fileClass = pc.Registry.CurrentUser.CreateSubKey(@"Software\Classes\.sfdm\OpenWithProgids");
                        fileClass.SetValue("SuperfightersDeluxe", "", Microsoft.Win32.RegistryValueKind.String);
                    }
                }

				fileClass = pc.Registry.CurrentUser.OpenSubKey(@"Software\Classes\SuperfightersDeluxe\shell\open\command");
				if(fileClass == null)
				{
					fileClass = pc.Registry.CurrentUser.CreateSubKey(@"Software\Classes\SuperfightersDeluxe\shell\open\command");
					// "%1" passes the opened file's path as the argument that DoCheck later reads.
					fileClass.SetValue("", String.Format("\"{0}\" \"%1\"", System.Reflection.Assembly.GetEntryAssembly().Location), Microsoft.Win32.RegistryValueKind.String);
				}
                else
                {
                    object obj = fileClass.GetValue("SuperfightersDeluxe");
                    string val = String.Format("\"{0}\" \"%1\"", Assembly.GetEntryAssembly().Location);
                    if (obj == null || obj != typeof(string) || (obj as string) != val)
                    {
                        fileClass = pc.Registry.CurrentUser.CreateSubKey(@"Software\Classes\SuperfightersDeluxe\shell\open\command");
                        fileClass.SetValue("", val, Microsoft.Win32.RegistryValueKind.String);
                    }
                }
			}

			catch
			{
			}

			try
			{
				if(args != null)
				{
					List<string> paths = new List<string>();
					foreach(string sfdm in args)
					{
						// The extension match is case-sensitive, so a file ending in ".SFDM" is
						// not treated as a map.
						if(sfdm.EndsWith(".sfdm"))
						{
							paths.Add(sfdm);
						}
					}

					if(paths.Count > 0)
					{
						MapInstallerReplaceDialog miInstaller = new MapInstallerReplaceDialog(paths.ToArray());
						DialogResult the = miInstaller.ShowDialog();
						miInstaller.Dispose();
						miInstaller = null;

						// Only OK and Cancel count as handled. Any other result is reported as a
						// failure.
						if(the != System.Windows.Forms.DialogResult.Cancel && the != System.Windows.Forms.DialogResult.OK)
						{
							MessageBox.Show("Failed to handle map.", "Nope!", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						// Returns true whenever a map path was present, whatever the dialog
						// result, so the game doesn't start.
						return true;
					}
				}
			}
			catch(Exception)
			{
				MessageBox.Show("Failed to process map.", "Nope!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return true;
			}

			return false;
		}
	}
}
