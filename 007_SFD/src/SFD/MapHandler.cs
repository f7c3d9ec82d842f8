/*
 * Keeps a process-wide catalogue of map headers and turns map files or streams into game worlds.
 * LoadMapInformation starts a one-shot timer whose handler scans the map folders on a pool thread,
 * reads only each file's header through ReadMapHeader, and fills the shared MapList;
 * LoadMapInformationAtOnce runs the same scan on the calling thread. The loadingDone flag marks
 * the end of the scan, and GetDefaultMap and the GUID and name lookups wait on it before reading
 * MapList. The filter methods select entries by the header-derived official flag, the folder flags
 * and the template flag, while Load builds a full GameWorld and runs its load and clean passes.
 */
namespace SFD
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Handles all loaded maps through the entire game
    /// </summary>
    public static class MapHandler
    {
        /// <summary>
        /// Set to true only at the end of loadEvent and never reset, so the waiting lookups below
        /// block until the first folder scan ends and return at once afterwards.
        /// </summary>
        private static bool loadingDone = false;

        /// <summary>
        /// Starts as a placeholder so it is never null; loadEvent and ReadMapHeader overwrite it
        /// with the most recent read failure they swallow.
        /// </summary>
        public static Exception LastException = new Exception("EMPTY");

        /// <summary>
        /// Null until LoadMapInformation or LoadMapInformationAtOnce assigns a new list, so every
        /// lookup here needs one of those calls first. Entries keep the folder scan order, which
        /// GetDefaultMap relies on.
        /// </summary>
        public static List<MapInfo> MapList;

        /// <summary>
        /// One-shot timer that moves the folder scan off the caller's thread; loadEvent stops it,
        /// disposes it and sets it back to null when the scan ends.
        /// </summary>
        private static Timer loadTimer;
        private static GameSFD game;

        /// <summary>
        /// Builds the ten-character tag that IsOfficialMap accepts for a header string. Each index
        /// i adds header[i % 10] to slot i % 10 of the digits 0 to 9, so for headers longer than
        /// ten characters the first ten characters are added again; slot 0 is then forced to '1'.
        /// Example: header "AB" gives slot 0 = '0' + 'A' (48 + 65) and slot 1 = '1' + 'B' (49 + 66
        /// = 's'), and after the overwrite the result is "1s23456789"; an empty header gives
        /// "1123456789".
        /// </summary>
        internal static char[] CalcOfficialMap(string header)
        {
            char[] officialChars = "0123456789".ToCharArray();
            int charCount = officialChars.Length;

            for (int i = 0; i < header.Length; i++)
            {
                officialChars[i % charCount] = (char)(officialChars[i % charCount] + header[i % charCount]);
            }

            officialChars[0] = '1';
            return officialChars;
        }

        /// <summary>
        /// Recomputes the same tag as CalcOfficialMap and compares it with the stored characters,
        /// returning false at the first mismatch. chars needs at least ten entries; a shorter array
        /// throws, which ReadMapHeader catches like any other header failure.
        /// </summary>
        internal static bool IsOfficialMap(string header, char[] chars)
        {
            char[] expectedChars = "0123456789".ToCharArray();
            int charCount = expectedChars.Length;

            for (int i = 0; i < header.Length; i++)
            {
                expectedChars[i % charCount] = (char)(expectedChars[i % charCount] + header[i % charCount]);
            }

            expectedChars[0] = '1';

            for (int i = 0; i < charCount; i++)
            {
                if (expectedChars[i] != chars[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Linear scan used by loadEvent to drop a second file whose GUID is already listed; unlike
        /// GetMapInfo, it does not wait for loadingDone.
        /// </summary>
        public static bool ContainsMapWithGUID(Guid mapGUID)
        {
            foreach (MapInfo mapInfo in MapList)
            {
                if (mapInfo.Guid.Equals(mapGUID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Official here means the header passed IsOfficialMap, not the folder the file came from.
        /// Passing false drops template maps.
        /// </summary>
        public static List<MapInfo> GetOfficialMaps(bool includeTemplates)
        {
            List<MapInfo> officialMaps = new List<MapInfo>();

            for (int i = 0; i < MapList.Count; i++)
            {
                if (MapList[i].IsOfficial)
                {
                    if (includeTemplates || !MapList[i].IsTemplate)
                    {
                        officialMaps.Add(MapList[i]);
                    }
                }
            }

            return officialMaps;
        }

        /// <summary>
        /// Gets internal tutorial map
        /// </summary>
        public static MapInfo GetTutorialMap()
        {
            // The file name is compared in lower case, so any casing of the name matches, but the
            // map must also carry a valid official tag.
            for (int i = 0; i < MapList.Count; i++)
            {
                if (MapList[i].IsOfficial && MapList[i].FileName.ToLowerInvariant() == "trainingmission.sfdm")
                {
                    return MapList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a random map from the official maps
        /// </summary>
        /// <param name="includeTemplates">Define if templates should be included in random count</param>
        /// <returns>Random map</returns>
        public static MapInfo GetRandomOfficialMap(bool includeTemplates)
        {
            List<MapInfo> officialMaps = GetOfficialMaps(includeTemplates);

            MapInfo returnMap = null;
            if (officialMaps.Count > 0)
            {
                // Random.Next excludes its upper bound, so the index stays within 0 to Count - 1;
                // with no official maps the method returns null.
                returnMap = officialMaps[Constants.RANDOM.Next(0, officialMaps.Count)];
            }

            officialMaps.Clear();
            officialMaps = null;

            return returnMap;
        }

        /// <summary>
        /// Gets all custom and downloaded maps
        /// </summary>
        public static List<MapInfo> GetAllCustomMaps(bool includeTemplates)
        {
            // Takes every non-official map whatever its folder, including ones in neither the
            // custom nor the downloaded folder, which GetCustomAndDownloadedMaps leaves out.
            List<MapInfo> returnList = new List<MapInfo>();

            for (int i = 0; i < MapList.Count; i++)
            {
                if (MapList[i].IsOfficial == false)
                {
                    if (includeTemplates || !MapList[i].IsTemplate)
                    {
                        returnList.Add(MapList[i]);
                    }
                }
            }

            return returnList;
        }

        public static List<MapInfo> GetCustomMaps(bool includeTemplates)
        {
            List<MapInfo> returnList = new List<MapInfo>();

            for (int i = 0; i < MapList.Count; i++)
            {
                // A map in the custom folder whose header passes the official check is left out
                // here.
                if (MapList[i].InCustomFolder && MapList[i].IsOfficial == false)
                {
                    if (includeTemplates || !MapList[i].IsTemplate)
                    {
                        returnList.Add(MapList[i]);
                    }
                }
            }

            return returnList;
        }

        public static List<MapInfo> GetDownloadedMaps(bool includeTemplates)
        {
            List<MapInfo> returnList = new List<MapInfo>();

            for (int i = 0; i < MapList.Count; i++)
            {
                if (MapList[i].InDownloadedFolder && MapList[i].IsOfficial == false)
                {
                    if (includeTemplates || !MapList[i].IsTemplate)
                    {
                        returnList.Add(MapList[i]);
                    }
                }
            }

            return returnList;
        }

        public static List<MapInfo> GetDownloadedTemplateMaps()
        {
            List<MapInfo> returnList = new List<MapInfo>();

            for (int i = 0; i < MapList.Count; i++)
            {
                // Returns templates only; there is no switch to exclude them.
                if (MapList[i].InDownloadedFolder && MapList[i].IsOfficial == false && MapList[i].IsTemplate)
                {
                    returnList.Add(MapList[i]);
                }
            }

            return returnList;
        }

        public static List<MapInfo> GetCustomTemplateMaps()
        {
            List<MapInfo> returnList = new List<MapInfo>();

            for (int i = 0; i < MapList.Count; i++)
            {
                if (MapList[i].InCustomFolder && MapList[i].IsOfficial == false && MapList[i].IsTemplate)
                {
                    returnList.Add(MapList[i]);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Gets all custom and downloaded maps
        /// </summary>
        public static List<MapInfo> GetCustomAndDownloadedMaps(bool includeTemplates)
        {
            List<MapInfo> returnList = new List<MapInfo>();
            // Custom maps come first, then downloaded ones; a map appears at most once, because
            // MapInfo sets at most one folder flag.
            returnList.AddRange(GetCustomMaps(includeTemplates));
            returnList.AddRange(GetDownloadedMaps(includeTemplates));
            return returnList;
        }

        /// <summary>
        /// Loads the specified map
        /// </summary>
        public static GameWorld Load(MapInfo mapInfo, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            return Load(mapInfo, null, idCounter, gameOwner);
        }

        public static GameWorld Load(Stream stream, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            return Load(null, stream, idCounter, gameOwner);
        }

        /// <summary>
        /// The public overloads pass either a MapInfo or a stream; if both were given, the MapInfo
        /// path would be used.
        /// </summary>
        private static GameWorld Load(MapInfo mapInfo, Stream stream, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            if (mapInfo == null && stream == null)
            {
                throw new Exception("Can't load unknown map");
            }

            if (mapInfo != null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, gameOwner.ToString() + ": Loading map " + mapInfo.RelativePathToFile);
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, gameOwner.ToString() + ": Loading map from stream");
            }

            GameWorld world = null;
            try
            {
                if (mapInfo != null)
                {
                    world = GameWorld.LoadGameWorld(mapInfo.FullPathToFile, idCounter, gameOwner);
                }
                else
                {
                    world = GameWorld.LoadGameWorld(stream, idCounter, gameOwner);
                }
            }
            catch (Exception e)
            {
                // Rethrows as a plain Exception whose message holds the map name and the full text
                // of the original, including its stack trace; the original is not kept as
                // InnerException.
                throw new Exception(string.Format("Error: Loading world {0} failed\r\n{1}", mapInfo != null ? mapInfo.Name : "stream", e.ToString()));
            }

            // InLoading stays true while HandleObjectsOnLoad and HandleObjectCleanCycle run and is
            // cleared only after both.
            world.InLoading = true;

            //Get objects in a list where they are ordered
            List<ObjectData> dataList = new List<ObjectData>(world.StaticObjects.Count + world.DynamicObjects.Count);

            foreach (KeyValuePair<int, ObjectData> kvp in world.StaticObjects)
            {
                dataList.Add(kvp.Value);
            }

            foreach (KeyValuePair<int, ObjectData> kvp in world.DynamicObjects)
            {
                dataList.Add(kvp.Value);
            }

            world.HandleObjectsOnLoad();
            world.HandleObjectCleanCycle();
            world.InLoading = false;

            return world;
        }

        /// <summary>
        /// Loads the map information from the specified path
        /// </summary>
        public static MapInfo LoadMapInfo(string filePath)
        {
            MapInfo mapInfo = null;

            // Opens with FileShare.Read so other readers can keep the file open; only the header
            // is read, and nextData, the first body marker, is discarded.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (MyBinaryReader reader = new MyBinaryReader(fileStream))
                {
                    string nextData;
                    mapInfo = ReadMapHeader(reader, filePath, out nextData);
                    reader.Close();
                }
                fileStream.Close();
            }

            if (mapInfo != null)
            {
                // A Guid.Empty result means no h_gv record was read, either because the file lacks
                // one or because reading failed first, so the file is not listed.
                if (mapInfo.Guid == Guid.Empty)
                {
                    return null;
                }
            }

            return mapInfo;
        }

        /// <summary>
        /// Timer event for  the first map load
        /// </summary>
        private static void loadEvent(object sender, ElapsedEventArgs e)
        {
            // Applies Constants.SetThreadCultureInfo to the current thread, which is a pool thread
            // when loadTimer fires this handler.
            Constants.SetThreadCultureInfo(Thread.CurrentThread);

            // Scan order sets precedence: because duplicates are dropped by GUID, a map in an
            // earlier folder hides a later copy, and the first map found becomes GetDefaultMap's
            // result.
            string[] paths = new string[]
            {
                Constants.Paths.ContentOfficialMapsPath,
                Constants.Paths.CustomMapsPath,
                Constants.Paths.DownloadedMapsPath,
                Constants.Paths.ContentCustomMapsPath,
                Constants.Paths.ContentDownloadedMapsPath,
            };

            for (int i = 0; i < paths.Length; i++)
            {
                string mapPath = paths[i];
                if (Directory.Exists(mapPath))
                {
                    // Only top-level .sfdm files are read; subfolders are ignored.
                    string[] mapFiles = Directory.GetFiles(mapPath, "*.sfdm", SearchOption.TopDirectoryOnly);
                    MapInfo tmpMapInfo;
                    for (int j = 0; j < mapFiles.Length; j++)
                    {
                        try
                        {
                            tmpMapInfo = LoadMapInfo(mapFiles[j]);
                        }
                        catch (Exception ex)
                        {
                            LastException = ex;
                            tmpMapInfo = null;
                            // A file that cannot be opened or read is logged and skipped, so one
                            // bad file does not stop the scan.
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Ignoring to load map '" + mapFiles[j] + "', file could not be read");
                        }
                        if (tmpMapInfo != null)
                        {
                            // Maps whose header version compares older than Pre-Alpha v.1.3.0 are
                            // logged and skipped; Same and Newer are kept.
                            VersionDifference diff = Constants.VersionCheckDifference(tmpMapInfo.Version, "Pre-Alpha v.1.3.0");

                            if (diff == VersionDifference.Same || diff == VersionDifference.Newer)
                            {
                                //Don't add duplicates
                                if (!ContainsMapWithGUID(tmpMapInfo.Guid))
                                {
                                    MapList.Add(tmpMapInfo);
                                }

                                // The loaded message is printed for duplicates too, even though
                                // they are not added.
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loaded map: " + mapFiles[j]);
                            }
                            else
                            {
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Ignoring to load map '" + mapFiles[j] + "', map too old");
                            }
                        }
                    }
                }
            }

            // Set before the timer cleanup so waiting lookups can proceed; on the synchronous path
            // loadTimer is null here unless a timer was started earlier.
            loadingDone = true;
            if (loadTimer != null)
            {
                loadTimer.Stop();
                loadTimer.Dispose();
                loadTimer = null;
            }
        }

        /// <summary>
        /// Loads all map information
        /// </summary>
        public static void LoadMapInformation(GameSFD game)
        {
            MapHandler.game = game;
            // Replaces MapList with a fresh list before the timer starts, so maps from an earlier
            // scan are dropped rather than merged.
            MapList = new List<MapInfo>();
            loadTimer = new Timer();
            // AutoReset false with a 2 ms interval fires loadEvent once, almost at once, on a pool
            // thread, so this method returns before any map is read.
            loadTimer.AutoReset = false;
            loadTimer.Interval = 2;
            loadTimer.Elapsed += new ElapsedEventHandler(loadEvent);
            loadTimer.Start();
        }

        /// <summary>
        /// Loads all map information at once WITHOUT a timer. Use this if you need to load map in the main thread.
        /// </summary>
        public static void LoadMapInformationAtOnce()
        {
            MapList = new List<MapInfo>();
            // Runs the scan on the calling thread and returns only after loadingDone is set;
            // loadEvent does not read its sender or event arguments, so null is passed for both.
            loadEvent(null, null);
        }

        /// <summary>
        /// Removes all loaded maps. A reload is needed to load them again
        /// </summary>
        public static void ClearAllLoadedMaps()
        {
            // Empties the list but leaves loadingDone true, so lookups return null until a reload
            // refills it.
            MapList.Clear();
        }

        /// <summary>
        /// Gets the default map or null if none found
        /// </summary>
        public static MapInfo GetDefaultMap()
        {
            // Polls every 10 ms; called before either load method has started, this loop never
            // ends.
            while (!loadingDone)
            {
                Thread.Sleep(10);
            }

            //No maps loaded
            if (MapList.Count == 0)
            {
                return null;
            }

            //Return the first loaded map
            return MapList[0];
        }

        /// <summary>
        /// Gets the specified map information or null if non is found
        /// </summary>
        public static MapInfo GetMapInfo(Guid mapGuid)
        {
            while (!loadingDone)
            {
                Thread.Sleep(10);
            }

            for (int i = 0; i < MapList.Count; i++)
            {
                // CompareTo returning 0 means the GUIDs are equal; the first match in scan order
                // is returned.
                if (MapList[i].Guid.CompareTo(mapGuid) == 0)
                {
                    return MapList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the specified map information or null if none is found
        /// </summary>
        public static MapInfo GetMapInfo(string mapName, bool mustBeExactMatch, bool includeTemplate)
        {
            //Makes it possible for users to not specify correct case
            mapName = mapName.ToUpper();

            // mapName was upper-cased above, so a null name throws before this wait.
            while (!loadingDone)
            {
                Thread.Sleep(10);
            }

            // An exact name match anywhere in the list wins over any partial match. Example:
            // searching "bridge" with maps "Bridges" and "Bridge" in that order returns "Bridge"
            // here; with mustBeExactMatch false and no exact match, the second loop returns the
            // first name containing the text, such as "Bridges".
            for (int i = 0; i < MapList.Count; i++)
            {
                // Templates are considered only when includeTemplate is true.
                if (!MapList[i].IsTemplate || includeTemplate)
                {
                    if (MapList[i].Name.ToUpper() == mapName)
                    {
                        return MapList[i];
                    }
                }
            }

            if (!mustBeExactMatch)
            {
                for (int i = 0; i < MapList.Count; i++)
                {
                    if (!MapList[i].IsTemplate || includeTemplate)
                    {
                        if (MapList[i].Name.ToUpper().Contains(mapName))
                        {
                            return MapList[i];
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reads header records, each a marker string followed by its fields, until the first
        /// marker that does not start with "h". That marker is handed back in nextData so the
        /// caller can keep reading the body from there. On any failure it returns the MapInfo as
        /// built so far and sets nextData to "EOF"; LoadMapInfo treats a result without a GUID as
        /// unreadable.
        /// </summary>
        public static MapInfo ReadMapHeader(MyBinaryReader reader, string filePath, out string nextData)
        {
            // Placeholder with an empty GUID and no path, kept if no h_gv record is read.
            MapInfo mapInfo = new MapInfo(Guid.Empty, "", "");
            VersionDifference diff = VersionDifference.Unknown;
            Guid saveGUID;
            string saveVersion = "Unknown";

            try
            {
                string marker = reader.ReadString();
                while (marker.StartsWith("h"))
                {
                    switch (marker)
                    {
                        //Save version
                        case "h_gv":
                            // h_gv replaces mapInfo with a new instance, so fields set by records
                            // that come before it are lost.
                            saveGUID = reader.ReadGuid();
                            saveVersion = reader.ReadString();
                            mapInfo = new MapInfo(saveGUID, saveVersion, filePath);
                            diff = Constants.VersionCheckDifference(saveVersion);
                            break;

                        //World is a template
                        case "h_tmp":
                            mapInfo.IsTemplate = reader.ReadBoolean();
                            break;

                        //World name
                        case "h_wn":
                            mapInfo.Name = reader.ReadString();
                            break;

                        //World author name
                        case "h_wa":
                            mapInfo.Author = reader.ReadString();
                            break;

                        //World description
                        case "h_wd":
                            mapInfo.Description = reader.ReadString();
                            break;

                        //World time stamp
                        case "h_wdt":
                            int fSaveTimeStampYear = reader.ReadInt32();
                            int fSaveTimeStampMonth = reader.ReadInt32();
                            int fSaveTimeStampDay = reader.ReadInt32();
                            int fSaveTimeStampHour = reader.ReadInt32();
                            int fSaveTimeStampMinute = reader.ReadInt32();
                            // Seconds are not read from the file and are filled with a fixed
                            // value. Out-of-range parts make the DateTime constructor throw, which
                            // ends header reading through the catch below.
                            mapInfo.SaveDate = new DateTime(fSaveTimeStampYear, fSaveTimeStampMonth, fSaveTimeStampDay, fSaveTimeStampHour, fSaveTimeStampMinute, 42);
                            break;

                        //World official
                        case "h_mt":

                            char[] officialChars = reader.ReadChars(10);
                            // The official check combines Name, Author and Description as read so
                            // far, so it only verifies if this record follows the h_wn, h_wa and
                            // h_wd records; a field not yet read adds nothing to the string.
                            mapInfo.IsOfficial = MapHandler.IsOfficialMap(mapInfo.Name + mapInfo.Author + mapInfo.Description, officialChars);
                            break;

                        default:
                            // An unknown h-prefixed marker aborts reading through the catch below,
                            // leaving later header records unread.
                            throw new Exception("Error: Header information '" + marker + "' could not be loaded");
                    }
                    marker = reader.ReadString();
                }

                nextData = marker;
            }
            catch (Exception e)
            {
                LastException = e;
                nextData = "EOF";
                // A dialog is shown whenever the version comparison was not Same, including when
                // no h_gv record was read and diff is still Unknown; the game version in the
                // message is a literal.
                if (diff != VersionDifference.Same)
                {
                    MessageBox.Show(string.Format("Error: Loading map info from '{0}' failed.\nMap version: {1}\nGame version: {2}", filePath, saveVersion, "Pre-Alpha v.1.10.2b"), "Error loading newer map", MessageBoxButtons.OK);
                }
            }

            //Don't need to close the stream, its done in the using statement

            return mapInfo;
        }
    }
}
