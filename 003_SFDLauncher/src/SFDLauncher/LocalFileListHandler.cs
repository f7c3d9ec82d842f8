using System;
using System.Collections.Generic;
using System.IO;
using M5CalcFiles;

namespace SFDLauncher
{
    /// <summary>
    /// Keeps the MD5 hashes of the files in the game folder, saved in the game folder as SFD.filelist
    /// </summary>
    public static class LocalFileListHandler
    {
        //The file list, in FileHashCalc's format: [Filename]|[MD5 Hash] with a caret delimiting each file
        private const string FILE_LIST = "SFD.filelist";

        private static Dictionary<string, string> localFiles;


        /// <summary>
        /// Read SFD.filelist from the game folder (empty if there is none)
        /// </summary>
        public static void LoadLocalFileList()
        {
            // Keys compare ignoring case, so paths differing only in case share one entry.
            localFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (File.Exists(FILE_LIST))
            {
                // FILE_LIST is relative to the current directory. RemoveEmptyEntries skips a
                // trailing caret, and an empty file gives an empty list.
                foreach (string line in File.ReadAllText(FILE_LIST).Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = line.Split('|');
                    // Malformed entries are dropped without failing the load.
                    if (parts.Length == 2)
                    {
                        localFiles[parts[0]] = parts[1];
                    }
                }
            }
        }


        /// <summary>
        /// Get the MD5 hash of a file in the game folder, from the list or else from the file itself
        /// </summary>
        /// <param name="localFile">Path of the file relative to the game folder</param>
        /// <returns>The MD5 hash, or null if the file does not exist</returns>
        public static string GetLocalMD5(string localFile)
        {
            string fullPath = Path.GetFullPath(localFile);
            if (!File.Exists(fullPath))
            {
                return null;
            }

            string md5;
            // A hash already in the list is returned without re-reading the file. A file not yet
            // listed is hashed now and kept for the next save.
            if (!GetFiles().TryGetValue(GetKey(fullPath), out md5))
            {
                AddLocalFile(fullPath);
                md5 = localFiles[GetKey(fullPath)];
            }
            return md5;
        }


        /// <summary>
        /// Add a file of the game folder to the list with its current MD5 hash
        /// </summary>
        /// <param name="fullPath">Absolute path to the file</param>
        public static void AddLocalFile(string fullPath)
        {
            GetFiles()[GetKey(fullPath)] = FileHashCalc.MD5CalcFile(fullPath);
        }


        /// <summary>
        /// Write the list of the files that exist to SFD.filelist
        /// </summary>
        public static void SaveLocalFileList()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> file in GetFiles())
            {
                // Keys are relative paths, so this resolves against the current directory. Entries
                // for removed files are left out of the saved list.
                if (File.Exists(file.Key))
                {
                    lines.Add(file.Key + "|" + file.Value);
                }
            }
            // With no files this writes an empty file.
            File.WriteAllText(FILE_LIST, string.Join("^", lines.ToArray()));
        }


        private static Dictionary<string, string> GetFiles()
        {
            if (localFiles == null)
            {
                LoadLocalFileList();
            }
            return localFiles;
        }

        //The path relative to the game folder, with '/' between folders as in the server's list
        private static string GetKey(string fullPath)
        {
            string exePath = Path.GetFullPath(@".");
            // fullPath must lie inside the current directory, and +1 skips the separator after it.
            // E.g. C:\Game\data\a.xnb under C:\Game gives data/a.xnb.
            return fullPath.Substring(exePath.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
        }
    }
}
