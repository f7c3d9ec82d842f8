/*
 * Holds one map's header data and derives its file name and folder flags from the path it was read
 * from. ReadMapHeader fills the remaining fields, and MapHandler filters its list on the folder,
 * template and official flags.
 */
using System;
using System.IO;

namespace SFD
{
    /// <summary>
    /// Map information class
    /// </summary>
    public class MapInfo
    {
        public Guid Guid { get; set; }
        public string Version { get; set; }
        public bool IsTemplate { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public bool IsOfficial { get; set; }
        public string Description { get; set; }
        public DateTime SaveDate { get; set; }
        public string RelativePathToFile { get; set; }
        public string FullPathToFile { get; set; }
        public string FileName { get; set; }
        public bool InCustomFolder { get; set; }
        public bool InDownloadedFolder { get; set; }

        /// <summary>
        /// Creates a new instance of the MapInformation class
        /// </summary>
        public MapInfo(Guid guid, string version, string pathToFile)
        {
            Guid = guid;
            Version = version;

            // With no path, as for the placeholder in ReadMapHeader, the path fields and folder
            // flags keep their defaults.
            if (!string.IsNullOrEmpty(pathToFile))
            {
                RelativePathToFile = pathToFile;
                FullPathToFile = Path.GetFullPath(pathToFile);
                FileName = Path.GetFileName(FullPathToFile);
                // The folder is matched on the lower-cased end of the directory path, so any
                // casing counts and only the end of the last folder name matters; for example
                // .../Maps/Downloaded/arena.sfdm sets InDownloadedFolder.
                string directoryName = Path.GetDirectoryName(FullPathToFile).ToLowerInvariant();

                SaveDate = DateTime.MinValue;

                // A file in an official folder gets the same flags as one in any other folder;
                // whether a map counts as official comes from the header check, not from this.
                if (directoryName.EndsWith("official"))
                {
                    InCustomFolder = false;
                    InDownloadedFolder = false;
                }
                else if (directoryName.EndsWith("custom"))
                {
                    InCustomFolder = true;
                    InDownloadedFolder = false;
                }
                else if (directoryName.EndsWith("downloaded"))
                {
                    InCustomFolder = false;
                    InDownloadedFolder = true;
                }
                else
                {
                    InCustomFolder = false;
                    InDownloadedFolder = false;
                }
            }
        }
    }
}
