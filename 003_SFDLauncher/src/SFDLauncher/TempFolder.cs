using System;
using System.Collections.Generic;
using System.Linq;

namespace SFDLauncher
{
    /// <summary>
    /// This enum is a list of actions that can be applied to the temp folder
    /// </summary>
    public enum TempFolderAction
    {
        DeleteAll,
        MoveAll,
        DeleteIfEmpty
    }


    public static class TempFolder
    {
        //A list of all files that can remain in the temp folder
        private static string[] launcherFiles = { "Superfighters Deluxe Launcher.exe" };


        /// <summary>
        /// Process the temp folder on disk and apply the TempFolderAction
        /// </summary>
        /// <param name="action">The action to perform on the temp folder</param>
        /// <returns>True if succesful</returns>
        public static bool ProcessTempFolder(TempFolderAction action)
        {
            // Resolved against the current working directory, not the executable's folder, so the
            // launcher must be started from its own directory.
            string tempPath = System.IO.Path.GetFullPath(@"./temp");

            //If the folder doesn't exist, nothing needs to be done
            if (!System.IO.Directory.Exists(tempPath))
            {
                return true;
            }

           
            try
            {
                //Perform the specified action
                switch (action)
                {
                    case TempFolderAction.DeleteIfEmpty:
                        // Only files count, searched in every subfolder, so a tree holding nothing
                        // but empty folders is treated as empty and removed.
                        if (System.IO.Directory.GetFiles(tempPath, "*", System.IO.SearchOption.AllDirectories).Length <= 0)
                        {
                            System.IO.Directory.Delete(tempPath, true);
                        }
                        break;
                    case TempFolderAction.DeleteAll:
                        System.IO.Directory.Delete(tempPath, true);
                        break;
                    case TempFolderAction.MoveAll:
                        // The local file list is saved only when every file was moved.
                        bool success = ProcessTempFolderMoveAll(tempPath);
                        if (success)
                        {
                            LocalFileListHandler.SaveLocalFileList();
                        }
                        return success;
                }
            }
            catch
            {
                // Any failure, such as a locked file during the recursive delete, is reported as
                // false instead of thrown.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Move all files from the temp folder to the launcher root path
        /// </summary>
        /// <param name="tempPath">Absolute path to the temp folder</param>
        /// <returns>True if succesful</returns>
        private static bool ProcessTempFolderMoveAll(string tempPath)
        {
            string exePath = System.IO.Path.GetFullPath(@".");
            string[] allTempFiles = System.IO.Directory.GetFiles(tempPath, "*", System.IO.SearchOption.AllDirectories);
            bool failed = false;

            //Move all the files to the exePath
            foreach (string file in allTempFiles)
            {
                System.IO.FileInfo tempFile = new System.IO.FileInfo(file);

                //Check if this file can be skipped
                bool isSkipFile = false;
                // The match is by file name only and ignores case, so a launcher file in any
                // subfolder stays in temp and keeps that folder from being deleted.
                foreach (string skipFile in launcherFiles)
                {
                    if (String.Compare(skipFile, tempFile.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        isSkipFile = true;
                    }
                }

                //If this isn't a skip file, move it
                if (!isSkipFile)
                {
                    //Find the relative path of the temp file
                    string relativePath = tempFile.FullName.Substring(tempPath.Length + 1, tempFile.FullName.Length - tempPath.Length - 1);
                    //Combine the app path with the relative temp path, so we get where the actual destination of the temp file will be
                    string movePath = System.IO.Path.Combine(exePath, relativePath);
                    // Example: tempPath "C:\L\temp" and file "C:\L\temp\data\a.txt" give
                    // relativePath "data\a.txt" and movePath "C:\L\data\a.txt".
                    string moveDir = System.IO.Path.GetDirectoryName(movePath);
                    string tempDir = System.IO.Path.GetDirectoryName(tempFile.FullName);

                    //Attempt to move the file 3 times
                    //This is done because the program that triggers this code might still be writing to the file, freeing up the filelock can take some time
                    //Usually takes less than 0.1 seconds
                    int retries = 3;

                    // Each failure retries the whole sequence, including deleting the destination
                    // again, so one file takes at most 3 attempts and about 200 ms of waiting.
                    while (retries > 0)
                    {
                        try
                        {
                            //Create the directory if it doesn't exist
                            if (!System.IO.Directory.Exists(moveDir))
                            {
                                System.IO.Directory.CreateDirectory(moveDir);
                            }
                            //Delete the original file if it exists
                            System.IO.File.Delete(movePath);
                            //Copy the temp file to the specified destination
                            tempFile.CopyTo(movePath, true);
                            //Delete the temp file
                            System.IO.File.Delete(tempFile.FullName);
                      
                            //Add the new file to the local list of files
                            LocalFileListHandler.AddLocalFile(movePath);

                            //Check if there are any files left in the temp dir
                            //If not, delete the temp dir
                            if (System.IO.Directory.GetFiles(tempDir, "*", System.IO.SearchOption.AllDirectories).Length <= 0)
                            {
                                // For a file directly in temp, tempDir is tempPath itself, which
                                // is why the final cleanup checks that the folder still exists.
                                System.IO.Directory.Delete(tempDir, true);
                            }
                        }
                        catch
                        {
                            retries--;
                            //Wait 100 milliseconds between moves
                            if (retries != 0)
                            {
                                System.Threading.Thread.Sleep(100);
                            }
                            else
                            {
                                // A file that fails all attempts does not stop the loop, so the
                                // remaining files are still moved.
                                failed = true;
                            }
                            continue;
                        }
                        break;
                    }
                }
            }

            //If any moves failed, return false
            if (failed)
            {
                // The temp folder is kept so the files that failed can be moved on a later run.
                return false;
            }

            //If the temp folder is empty, delete it
            if (System.IO.Directory.Exists(tempPath) &&
                System.IO.Directory.GetFiles(tempPath, "*", System.IO.SearchOption.AllDirectories).Length <= 0)
            {
                System.IO.Directory.Delete(tempPath, true);
            }

            return true;
        }
    }
}
