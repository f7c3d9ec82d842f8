/*
 * Keeps a plain-text list of banned IPv4 addresses in banlist.txt. The list is read from the
 * user-data folder or, when no copy exists there, from the executable folder. Each entry is one
 * line of the form "ip // comment". GetBannedIPs parses the lines into BanItem objects, IsBanned
 * scans the file directly on every call and accepts whole-octet "*" wildcards, BanIP appends a
 * line, and Remove rewrites the file from the parsed list. File errors are reported to the console
 * and swallowed, so callers then get an empty list, false, or a file left as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SFD
{
    public static class BanList
    {
        /// <summary>
        /// One parsed ban entry: IP has its spaces removed, and Comment is the trimmed text after
        /// the first slash, or empty when the line has none.
        /// </summary>
        public class BanItem
        {
            public string IP;
            public string Comment;

            public BanItem(string ip, string comment)
            {
                this.IP = ip;
                this.Comment = comment;
            }
        }

        /// <summary>
        /// Removes an entry by rebuilding the whole file from GetBannedIPs, so lines that parsing
        /// skips (blank lines, or lines without exactly three dots) are also dropped from the
        /// rewritten file. Only the first entry whose IP equals ip exactly is removed, and the file
        /// is rewritten even when nothing matched.
        /// </summary>
        public static void Remove(string ip)
        {
            List<BanItem> items = GetBannedIPs();
            BanItem item = items.FirstOrDefault(x => x.IP == ip);
            if (item != null) 
            {
                items.Remove(item);
            }

            // Called before writing; the rewrite itself always targets the user-data path built on
            // the next line, even when the list was read from the executable folder.
            Constants.Paths.TryMoveOrDeleteFile(Constants.Paths.ExecutablePath, Constants.Paths.SFDUserDataPath, "banlist.txt");
        
            string realPath = Constants.Paths.GetPath(Constants.Paths.SFDUserDataPath, "banlist.txt");

            try
            {
                // FileMode.Create truncates any existing file, so afterwards the file holds
                // exactly the remaining items, each written again as "ip // comment".
                using (FileStream fs = new FileStream(realPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    foreach (BanItem banItem in items) 
                    {
                        string message = string.Format("{0} // {1}", banItem.IP, banItem.Comment);
                        writer.WriteLine(message);
                    }

                    writer.Close();
                    fs.Close();
                }
            }
            catch (Exception exception)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "BanList.RemoveIP failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Parses the ban file into entries and returns an empty list when neither location has the
        /// file or when reading fails.
        /// </summary>
        public static List<BanItem> GetBannedIPs()
        {
            List<BanItem> items = new List<BanItem>();

            string realPath = Constants.Paths.GetPath(Constants.Paths.SFDUserDataPath, "banlist.txt");
            if (!File.Exists(realPath))
            {
                realPath = Constants.Paths.GetPath(Constants.Paths.ExecutablePath, "banlist.txt");
            }

            try
            {
                if (File.Exists(realPath))
                {
                    using (FileStream fs = new FileStream(realPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            string comment = "";
                            if (!string.IsNullOrEmpty(line))
                            {
                                int commentIndex = line.IndexOf("/");
                                if (commentIndex != -1) 
                                {
                                    comment = line.Substring(commentIndex);
                                    comment = comment.TrimStart(new char[] { '/' });

                                    line = line.Substring(0, commentIndex);
                                }

                                // This is only a shape check: a line is kept when it has exactly
                                // three dots, so wildcard entries such as "10.0.*.*" pass, and
                                // octet values are not checked.
                                string[] ipIndex = line.Split(new char[] { '.' });
                                if (ipIndex.Length == 4)
                                {
                                    items.Add(new BanItem(
                                        line.Replace(" ", ""),
                                        comment.Trim()));
                                }
                            }
                        }

                        reader.Close();
                        fs.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "BanList.GetBannedIPs failed: " + exception.Message);
            }

            return items;
        }

        /// <summary>
        /// Returns true if the given ip is banned (wildcards supported)
        /// </summary>
        public static bool IsBanned(string ip)
        {
            // Empty input and the loopback address are never reported as banned, even when the
            // file lists them.
            if (string.IsNullOrEmpty(ip) || ip == "127.0.0.1")
            {
                return false;
            }

            // Split once up front for the wildcard comparison; ip itself is compared exactly as
            // given, without removing spaces.
            string[] ipSplit = ip.Split(new char[] { '.' });

            string realPath = Constants.Paths.GetPath(Constants.Paths.SFDUserDataPath, "banlist.txt");
            if (!File.Exists(realPath))
            {
                realPath = Constants.Paths.GetPath(Constants.Paths.ExecutablePath, "banlist.txt");
            }
            bool result = false;

            try
            {
                if (File.Exists(realPath))
                {
                    using (FileStream fs = new FileStream(realPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                line = line.Replace(" ", "").Trim();

                                int commentIndex = line.IndexOf("/");
                                if(commentIndex!=-1)
                                {
                                    line = line.Substring(0, commentIndex);
                                }

                                if (line == ip)
                                {
                                    result = true;
                                    break;
                                }
                                else if (line.Contains("*"))
                                {
                                    string[] banSplit = line.Split(new char[] { '.' });
                                    if (banSplit.Length == 4 && ipSplit.Length == 4)
                                    {
                                        bool match = true;
                                        for (int i = 0; i < 4; i++)
                                        {
                                            if (banSplit[i] != ipSplit[i] && banSplit[i] != "*")
                                            {
                                                match = false;
                                                break;
                                            }
                                        }

                                        if (match)
                                        {
                                            result = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        reader.Close();
                        fs.Close();
                    }
                }
            }
            catch (Exception exception)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "BanList.IsBanned failed: " + exception.Message);
            }

            return result;
        }

        /// <summary>
        /// Appends a new line without checking for duplicates or validating ip; FileMode.Append
        /// creates the file if it is missing. An entry whose ip lacks exactly three dots is later
        /// ignored by GetBannedIPs.
        /// </summary>
        public static void BanIP(string ip, string comment)
        {
            Constants.Paths.TryMoveOrDeleteFile(Constants.Paths.ExecutablePath, Constants.Paths.SFDUserDataPath, "banlist.txt");
            
            string realPath = Constants.Paths.GetPath(Constants.Paths.SFDUserDataPath, "banlist.txt");

            try
            {
                using (FileStream fs = new FileStream(realPath, FileMode.Append, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(fs))
                {
                    string message = string.Format("{0} // {1}", ip, comment);
                    writer.WriteLine(message);
                    writer.Close();
                    fs.Close();
                }
            }
            catch (Exception exception)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "BanList.BanIP failed: " + exception.Message);
            }
        }
    }
}
