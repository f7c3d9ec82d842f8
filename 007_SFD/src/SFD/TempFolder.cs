/*
 * Resolves a ./temp folder against the current working directory and either deletes it or moves
 * its contents out, reporting the outcome as a StartStatus. ProcessTempFolder handles the two
 * delete actions itself and hands the move action to ProcessTempFolderMoveAll. That method moves
 * every file to the same relative path under the working directory and retries each file before
 * giving up.
 */
using System.IO;
using System.Threading;

namespace SFD
{
    public static class TempFolder
    {
        public static StartStatus ProcessTempFolder(TempFolderAction action)
        {
            string workingDir = Path.GetFullPath("./temp");

            // A missing temp folder means there is nothing to do, so the result is Completed.
            if(!Directory.Exists(workingDir))
            {
                return StartStatus.Completed;
            }

            StartStatus status = StartStatus.Completed;
            try
            {
                switch(action)
                {
                    case TempFolderAction.DeleteIfEmpty:
                        // Files are counted recursively, so a tree of only empty subfolders is
                        // still deleted.
                        if(Directory.GetFiles(workingDir, "*", SearchOption.AllDirectories).Length <= 0)
                        {
                            Directory.Delete(workingDir, true);
                        }
                        break;
                    case TempFolderAction.DeleteAll:
                        Directory.Delete(workingDir, true);
                        break;
                    case TempFolderAction.MoveAll:
                        // The move path returns its own status, but exceptions thrown outside its
                        // per-file retries, such as while listing files, reach the catch below and
                        // give Fail.
                        return ProcessTempFolderMoveAll(workingDir);
                }
            }
            catch
            {
                return StartStatus.Fail;
            }

            return status;
        }

        private static StartStatus ProcessTempFolderMoveAll(string tempPath)
        {
            string rootPath = Path.GetFullPath(".");
            string[] files = Directory.GetFiles(tempPath, "*", SearchOption.AllDirectories);

            bool shouldRestart = false;
            foreach(string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);
                // Strips the temp path and its separator. For example, tempPath C:\g\temp and file
                // C:\g\temp\data\a.txt give data\a.txt.
                string relativePath = fileInfo.FullName.Substring(tempPath.Length+1, fileInfo.FullName.Length - tempPath.Length - 1);
                string newFullName = Path.Combine(rootPath, relativePath);
                string newDirectory = Path.GetDirectoryName(newFullName);
                string deleteTemp = Path.GetDirectoryName(fileInfo.FullName);

                // Each file gets up to three attempts with 500 ms pauses between them. A third
                // failure marks the whole run as Fail, but the remaining files are still tried.
                int tryCount = 3;
                while(tryCount > 0)
                {
                    try
                    {
                        // FileInfo.MoveTo does not overwrite, so an existing destination is
                        // deleted first.
                        if(File.Exists(newFullName) && File.Exists(file))
                        {
                            File.Delete(newFullName);
                        }
                        if(!Directory.Exists(newDirectory))
                        {
                            Directory.CreateDirectory(newDirectory);
                        }

                        if(File.Exists(file))
                        {
                            fileInfo.MoveTo(newFullName);
                        }

                        // Removes the file's own temp subfolder once it holds no files.
                        if(Directory.GetFiles(deleteTemp, "*", SearchOption.AllDirectories).Length <= 0)
                        {
                            Directory.Delete(deleteTemp, true);
                        }
                    }
                    catch
                    {
                        tryCount--;
                        if(tryCount != 0)
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            shouldRestart = true;
                            break;
                        }
                    }
                    break;
                }
            }

            if(shouldRestart)
            {
                return StartStatus.Fail;
            }

            if(Directory.Exists(tempPath) && Directory.GetFiles(tempPath, "*", SearchOption.AllDirectories).Length <= 0)
            {
                Directory.Delete(tempPath, true);
            }

            // Finishing with one or more files moved gives RestartRequired, while an empty tree
            // gives Completed.
            if(files.Length > 0)
            {
                return StartStatus.RestartRequired;
            }

            return StartStatus.Completed;
        }
    }
}
