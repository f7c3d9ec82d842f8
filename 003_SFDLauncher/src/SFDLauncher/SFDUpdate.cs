using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using M5CalcFiles;

namespace SFDLauncher
{
    /// <summary>
    /// Compares the update server's file list with the game folder and downloads the files that differ into the temp folder
    /// </summary>
    public static class SFDUpdate
    {
        /// <summary>
        /// The states of an update, read by the launcher window
        /// </summary>
        public enum Status
        {
            Idle,
            InProgress,
            Paused,
            Completed,
            Failed,
            FailedIO
        }

        /// <summary>
        /// Address of the update server, the setting "UpdateServer" of the launcher's config
        /// </summary>
        public static string UPDATE_SERVER = ConfigurationManager.AppSettings["UpdateServer"];

        /// <summary>
        /// Time in milliseconds before a request to the update server fails
        /// </summary>
        public static int LOCAL_TIMEOUT_MS = 1000 * 20;

        /// <summary>
        /// Set to let a paused update start downloading
        /// </summary>
        public static AutoResetEvent UpdateWaitHandle;

        /// <summary>
        /// Download every file of the server's list
        /// </summary>
        public static bool ForceUpdate;

        /// <summary>
        /// The last exception or problem, shown in the help text
        /// </summary>
        public static string LastError = "";

        public static Status CurrentStatus { get; private set; }

        public static string GetStatusText { get; private set; }

        /// <summary>
        /// Download progress from 0 to 1
        /// </summary>
        public static float GetProgress { get; private set; }

        public static bool AnimateDots { get; private set; }

        public static bool UpdateAvailable { get; private set; }


        /// <summary>
        /// Check for updates, wait on UpdateWaitHandle if there is one, then download it into the temp folder
        /// </summary>
        public static void RunUpdate()
        {
            UpdateAvailable = false;
            GetProgress = 0f;
            // Dots animate only while the check is running.
            SetStatus(Status.InProgress, "Checking for updates", true);

            List<DownloadFileInfo> files = GetChangedFiles();
            // Null means GetChangedFiles has already set a failure status.
            if (files == null)
            {
                return;
            }

            if (files.Count == 0)
            {
                SetStatus(Status.Completed, "Superfighters Deluxe is up to date.", false);
                return;
            }

            UpdateAvailable = true;
            SetStatus(Status.Paused, "An update is available (" + files.Count + " files).", false);
            // Blocks this thread until the launcher sets the handle. UpdateWaitHandle must be
            // created before RunUpdate, or this throws.
            UpdateWaitHandle.WaitOne();

            for (int i = 0; i < files.Count; i++)
            {
                SetStatus(Status.InProgress, "Downloading " + files[i].FilenameOnly + " (" + (i + 1) + "/" + files.Count + ")", false);
                if (!DownloadFile(files[i]))
                {
                    return;
                }
                // E.g. after file 3 of 4, progress is 0.75.
                GetProgress = (i + 1) / (float)files.Count;
            }

            SetStatus(Status.Completed, "Update downloaded.", false);
        }


        /// <summary>
        /// Stop reporting on the update, the launcher aborts its thread next
        /// </summary>
        public static void Close()
        {
            // Only the status changes; the status text and progress stay as they were.
            CurrentStatus = Status.Idle;
        }


        /// <summary>
        /// The downloaded files were moved from the temp folder into the game folder
        /// </summary>
        public static void UpdateCompleted()
        {
            UpdateAvailable = false;
            GetStatusText = "Update completed.";
        }


        /// <summary>
        /// Read the server's file list and return the files that differ from the game folder
        /// </summary>
        /// <returns>The files to download, or null if it failed</returns>
        private static List<DownloadFileInfo> GetChangedFiles()
        {
            string fileList;
            try
            {
                using (WebDownload web = new WebDownload(LOCAL_TIMEOUT_MS))
                {
                    // Without a trailing '/' the last segment of UPDATE_SERVER is replaced. A base
                    // ending in /sfd/ gives /sfd/filelist, but one ending in /sfd gives /filelist.
                    fileList = web.DownloadString(new Uri(new Uri(UPDATE_SERVER), "filelist"));
                }
            }
            catch (WebException e)
            {
                // ProtocolError means the server answered with an HTTP error status. Any other
                // status means no usable connection.
                Fail(Status.Failed, e.Status == WebExceptionStatus.ProtocolError ? "Error 2: Server is unavailable." : "Error 1: Unable to connect to server.", e.Message);
                return null;
            }
            catch (Exception e)
            {
                Fail(Status.Failed, "Error 1: Unable to connect to server.", e.Message);
                return null;
            }

            // A reply equal to FileHashCalc.EXCEPTION_LOCAL counts as invalid too.
            if (string.IsNullOrEmpty(fileList) || fileList == FileHashCalc.EXCEPTION_LOCAL)
            {
                Fail(Status.Failed, "Error 3: Server returned invalid data.", "Empty file list");
                return null;
            }

            List<DownloadFileInfo> changed = new List<DownloadFileInfo>();
            try
            {
                // Reloaded on every check. GetLocalMD5 adds any file it has to hash to this list.
                LocalFileListHandler.LoadLocalFileList();

                // Unlike the local list, empty entries are not skipped here, so a trailing caret
                // fails as an invalid entry.
                foreach (string line in fileList.Split('^'))
                {
                    string[] parts = line.Split('|');
                    if (parts.Length != 2)
                    {
                        Fail(Status.Failed, "Error 4: Server returned invalid data.", "Invalid file list entry: " + line);
                        return null;
                    }

                    DownloadFileInfo file = new DownloadFileInfo(parts[0], parts[1]);
                    // GetLocalMD5 returns null for a missing file, so that file counts as changed.
                    if (ForceUpdate || LocalFileListHandler.GetLocalMD5(file.LocalFile) != file.SourceMD5)
                    {
                        changed.Add(file);
                    }
                }
            }
            catch (IOException e)
            {
                // Errors reading local files map to FailedIO. Any other exception is blamed on the
                // server's data.
                Fail(Status.FailedIO, "Error 15: Unable to read the game's files.", e.Message);
                return null;
            }
            catch (UnauthorizedAccessException e)
            {
                Fail(Status.FailedIO, "Error 15: Unable to read the game's files.", e.Message);
                return null;
            }
            catch (Exception e)
            {
                Fail(Status.Failed, "Error 4: Server returned invalid data.", e.Message);
                return null;
            }

            try
            {
                // Saved even when nothing changed, so hashes computed during the comparison are
                // kept.
                LocalFileListHandler.SaveLocalFileList();
            }
            catch (Exception e)
            {
                Fail(Status.FailedIO, "Error 16: Unable to save the game's file list.", e.Message);
                return null;
            }

            return changed;
        }


        /// <summary>
        /// Download one file into the temp folder and check its MD5 hash
        /// </summary>
        /// <returns>True if succesful</returns>
        private static bool DownloadFile(DownloadFileInfo file)
        {
            byte[] data;
            try
            {
                using (WebDownload web = new WebDownload(LOCAL_TIMEOUT_MS))
                {
                    // EscapeUriString keeps '/', so files in subfolders keep their path on the
                    // server.
                    data = web.DownloadData(new Uri(new Uri(UPDATE_SERVER), "files/" + Uri.EscapeUriString(file.SourceFile)));
                }
            }
            catch (WebException e)
            {
                Fail(Status.Failed, e.Status == WebExceptionStatus.ProtocolError ? "Error 6: Problem downloading file." : "Error 5: Problem downloading file.", e.Message);
                return false;
            }
            catch (Exception e)
            {
                Fail(Status.Failed, "Error 8: Problem downloading file.", e.Message);
                return false;
            }

            // The hash is checked before the temp folder is touched, so a bad download leaves any
            // earlier temp file in place.
            if (FileHashCalc.MD5Calc(data) != file.SourceMD5)
            {
                Fail(Status.Failed, "Error 7: Problem downloading file.", "Wrong MD5 hash for " + file.SourceFile);
                return false;
            }

            try
            {
                // Creates any subfolders the file needs inside the temp folder.
                Directory.CreateDirectory(Path.GetDirectoryName(file.TempFullPath));
            }
            catch (Exception e)
            {
                Fail(Status.FailedIO, "Error 17: Unable to create the temp folder.", e.Message);
                return false;
            }

            try
            {
                if (File.Exists(file.TempFullPath))
                {
                    File.Delete(file.TempFullPath);
                }
            }
            catch (Exception e)
            {
                Fail(Status.FailedIO, "Error 11: Problem removing file.", e.Message);
                return false;
            }

            try
            {
                File.WriteAllBytes(file.TempFullPath, data);
            }
            catch (Exception e)
            {
                Fail(Status.FailedIO, "Error 12: Problem saving file.", e.Message);
                return false;
            }

            return true;
        }


        private static void SetStatus(Status status, string text, bool animateDots)
        {
            GetStatusText = text;
            AnimateDots = animateDots;
            CurrentStatus = status;
        }

        /// <summary>
        /// LastError holds the detail message; the status text holds the short numbered error.
        /// </summary>
        private static void Fail(Status status, string text, string error)
        {
            LastError = error;
            SetStatus(status, text, false);
        }
    }
}
