/*
 * Keeps the game's settings as an in-memory list of upper-cased key/value string pairs and moves
 * them to and from a config.ini file of KEY=VALUE lines. LoadConfig has to run first. It seeds the
 * list from built-in defaults, then overlays whatever the file holds, so file values win and
 * unknown keys are kept. The GetValue* readers find a key, parse it to the wanted type, and on a
 * miss append the fallback to the list. SaveConfig copies live settings back into the list for one
 * group, then merges the list into the existing file so that comments and line order survive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using SFD.Parser;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SFD
{
    /// <summary>
    /// Handles and stores the configuration of SFD
    /// </summary>
    public static class SFDConfig
    {
        /// <summary>
        /// Keys are stored upper-cased and values as raw text. The list is rebuilt by LoadConfig,
        /// and every other method assumes it is non-null, so LoadConfig must be called before
        /// anything else. Entries are mutated in place through the loop variables below, which
        /// works because assigning ItemB inside a foreach compiles only for a reference type.
        /// </summary>
        private static List<Pair<string, string>> Values;
        /// <summary>
        /// Default settings written in the same KEY=VALUE syntax as the file, so they pass through
        /// the same line parser.
        /// </summary>
        private static List<string> DefaultConfig;

        /// <summary>
        /// Works in two phases. First it writes live values into the matching Values entries for
        /// the requested group (All covers every group, and None skips them all). Then it rewrites
        /// config.ini from that list.
        /// </summary>
        public static void SaveConfig(SFDConfigSaveMode mode)
        {
            // Boolean settings are stored as "1" or "0" so that GetValueInt can read them back.
            if (mode == SFDConfigSaveMode.BrowserServerFilters || mode == SFDConfigSaveMode.All)
            {
                // Only entries already present in Values are updated, so a setting with no entry
                // is not added by these switch blocks.
                for (int i = 0; i < Values.Count; i++)
                {
                    var item = Values[i];
                    switch (item.ItemA)
                    {
                        case "FILTER_HAS_PLAYERS":
                            item.ItemB = Constants.FILTER_HAS_PLAYERS ? "1" : "0";
                            break;

                        case "FILTER_NOT_FULL":                            
                            item.ItemB = Constants.FILTER_NOT_FULL ? "1" : "0";
                            break;

                        case "FILTER_NO_PASSWORD":                            
                            item.ItemB = Constants.FILTER_NO_PASSWORD ? "1" : "0";
                            break;

                        case "FILTER_MAX_PING":
                            item.ItemB = Constants.FILTER_MAX_PING.ToString();                            
                            break;

                        case "FILTER_COLUMN_SORT_INDEX":
                            item.ItemB = Constants.FILTER_COLUMN_SORT_INDEX.ToString();
                            break;

                        case "FILTER_COLUMN_SORT_ASCENDING":                           
                            item.ItemB = Constants.FILTER_COLUMN_SORT_ASCENDING ? "1" : "0";
                            break;
                    }
                }
            }
                        
            if (mode == SFDConfigSaveMode.HostGameOptions || mode == SFDConfigSaveMode.All)
            {
                for (int i = 0; i < Values.Count; i++)
                {
                    var item = Values[i];
                    switch (item.ItemA)
                    {
                        case "HOST_GAME_MAP_GUID":
                            item.ItemB = Constants.HOST_GAME_MAP_GUID;
                            break;

                        case "HOST_GAME_MAP_NAME":
                            item.ItemB = Constants.HOST_GAME_MAP_NAME;
                            break;

                        case "HOST_GAME_NAME":
                            item.ItemB = Constants.HOST_GAME_NAME;
                            break;

                        case "HOST_GAME_MAP_ROTATION_ACTIVE":
                            item.ItemB = Constants.HOST_GAME_MAP_ROTATION_ACTIVE ? "1" : "0";
                            break;

                        case "HOST_GAME_MAP_ROTATION_INTERVAL":
                            item.ItemB =Constants.HOST_GAME_MAP_ROTATION_INTERVAL.ToString();
                            break;

                        case "HOST_GAME_MAP_ROTATION_MAPS_TYPE":
                            item.ItemB = Constants.HOST_GAME_MAP_ROTATION_MAPS_TYPE.ToString();
                            break;

                        case "HOST_GAME_SHUFFLE_TEAMS_ACTIVE":
                            item.ItemB = Constants.HOST_GAME_SHUFFLE_TEAMS_ACTIVE ? "1" : "0";
                            break;

                        case "HOST_GAME_SHUFFLE_TEAMS_INTERVAL":
                            item.ItemB = Constants.HOST_GAME_SHUFFLE_TEAMS_INTERVAL.ToString();
                            break;

                        case "HOST_GAME_TIME_LIMIT_ENABLED":
                            item.ItemB = Constants.HOST_GAME_TIME_LIMIT_ENABLED ? "1" : "0";
                            break;

                        case "HOST_GAME_TIME_LIMIT_SECONDS":
                            item.ItemB = Constants.HOST_GAME_TIME_LIMIT_SECONDS.ToString();
                            break;

                        case "HOST_GAME_TIME_SUDDEN_DEATH":
                            item.ItemB = Constants.HOST_GAME_TIME_SUDDEN_DEATH ? "1" : "0";
                            break;

                        case "HOST_GAME_OPEN_SLOTS":
                            item.ItemB = Constants.HOST_GAME_OPEN_SLOTS.ToString();
                            break;

                        case "HOST_GAME_PUBLIC_GAME":
                            item.ItemB = Constants.HOST_GAME_PUBLIC_GAME ? "1" : "0";
                            break;

                        case "HOST_GAME_ALLOW_DROPIN":
                            item.ItemB = Constants.HOST_GAME_ALLOW_DROPIN ? "1" : "0";
                            break;

                        case "HOST_GAME_EVEN_TEAMS":
                            item.ItemB = Constants.HOST_GAME_EVEN_TEAMS ? "1" : "0";
                            break;

                        case "HOST_GAME_KICK_AFK_ENABLED":
                            item.ItemB = Constants.HOST_GAME_KICK_AFK_ENABLED ? "1" : "0";
                            break;

                        case "HOST_GAME_KICK_AFK_TIME_VALUE":
                            item.ItemB = Constants.HOST_GAME_KICK_AFK_TIME_VALUE.ToString();
                            break;

                        case "HOST_GAME_KICK_MAX_PING_ENABLED":
                            item.ItemB = Constants.HOST_GAME_KICK_MAX_PING_ENABLED ? "1" : "0";
                            break;

                        case "HOST_GAME_KICK_MAX_PING_VALUE":
                            item.ItemB = Constants.HOST_GAME_KICK_MAX_PING_VALUE.ToString();
                            break;
                    }
                }
            }

            if (mode == SFDConfigSaveMode.LastConnectToIP || mode == SFDConfigSaveMode.All)
            {
                for (int i = 0; i < Values.Count; i++)
                {
                    var item = Values[i];
                    switch (item.ItemA)
                    {
                        case "LAST_CONNECT_TO_IP":
                            item.ItemB = Constants.LAST_CONNECT_TO_IP;
                            break;
                    }
                }
            }

            // Display, audio, network and language settings are copied here.
            if (mode == SFDConfigSaveMode.Settings || mode == SFDConfigSaveMode.All)
            {
                for (int i = 0; i < Values.Count; i++)
                {
                    var item = Values[i];
                    switch (item.ItemA)
                    {
                        case "WIDTH":
                            item.ItemB = GameSFD.WIDTH.ToString();
                            break;

                        case "HEIGHT":
                            item.ItemB = GameSFD.HEIGHT.ToString();
                            break;

                        case "FULLSCREEN_MODE":
                            // The fullscreen mode is written as its integer value, not its enum
                            // name.
                            item.ItemB = ((int)GameSFD.FULLSCREEN).ToString();
                            break;

                        case "SOUND_VOLUME":
                            item.ItemB = Constants.SOUND_VOLUME_I.ToString();
                            break;

                        case "MUSIC_VOLUME":
                            item.ItemB = Constants.MUSIC_VOLUME_I.ToString();
                            break;

                        case "AMBIENT_VOLUME":
                            item.ItemB = Constants.AMBIENT_VOLUME_I.ToString();
                            break;

                        case "PORT":
                            item.ItemB = Constants.NET.HOST_PORT.ToString();
                            break;

                        case "VSYNC":
                            // Writes "1" only when VSYNC is exactly 1; any other number is saved
                            // as "0".
                            item.ItemB = (Constants.VSYNC == 1) ? "1" : "0";
                            break;

                        case "ENABLE_WEATHER":
                            item.ItemB = (Constants.ENABLE_WEATHER) ? "1" : "0";
                            break;

                        case "ENABLE_FARBG":
                            item.ItemB = (Constants.ENABLE_FARBG) ? "1" : "0";
                            break;

                        case "EFFECT_LEVEL":
                            item.ItemB = Constants.EFFECT_LEVEL.ToString();
                            break;

                        case "AUTOMATIC_PORT_FORWARDING":
                            item.ItemB = (Constants.NET.USE_UPNP) ? "1" : "0";
                            break;

                        case "SELECTED_LANGUAGE":
                            item.ItemB = LanguageHelper.SELECTED_LANGUAGE;
                            break;
                    }
                }
            }

            // Editor colors are serialized with ColorToString, so TryParseColor can read them
            // back.
            if (mode == SFDConfigSaveMode.EditorSettings || mode == SFDConfigSaveMode.All)
            {
                for (int i = 0; i < Values.Count; i++)
                {
                    var item = Values[i];
                    switch (item.ItemA)
                    {
                        case "EDITOR_WORKSPACE_COLOR":
                            item.ItemB = ColorToString(Constants.EDITOR.WORKSPACE_COLOR);
                            break;

                        case "EDITOR_GRID_COLOR":
                            item.ItemB = ColorToString(Constants.EDITOR.GRID_COLOR);
                            break;

                        case "EDITOR_WORLD_CENTER_H_COLOR":
                            item.ItemB = ColorToString(Constants.EDITOR.WORLD_CENTER_H_COLOR);
                            break;

                        case "EDITOR_WORLD_CENTER_V_COLOR":
                            item.ItemB = ColorToString(Constants.EDITOR.WORLD_CENTER_V_COLOR);
                            break;

                        case "EDITOR_WORLD_CAMERA_COLOR":
                            item.ItemB = ColorToString(Constants.EDITOR.WORLD_CAMERA_COLOR);
                            break;

                        case "EDITOR_WORLD_BOUNDS_COLOR":
                            item.ItemB = ColorToString(Constants.EDITOR.WORLD_BOUNDS_COLOR);
                            break;

                        case "EDITOR_AUTO_SHOW_HELP_WHEN_VISIBLE":
                            item.ItemB = (Constants.EDITOR.AUTO_SHOW_HELP_WHEN_VISIBLE) ? "1" : "0";
                            break;

                        case "EDITOR_OPEN_LAST_SAVED_FILE":
                            item.ItemB = (Constants.EDITOR.STARTUP.OPEN_LAST_SAVED_FILE) ? "1" : "0";
                            break;

                        case "EDITOR_LAST_SAVED_FILE":
                            item.ItemB = Constants.EDITOR.STARTUP.LAST_SAVED_FILE;
                            break;
                    }
                }
            }

            // Each Values entry is matched against every bound virtual key by KeyCodeName, and the
            // key's physical code is stored.
            if (mode == SFDConfigSaveMode.Controls || mode == SFDConfigSaveMode.All)
            {
                for (int i = 0; i < Values.Count; i++)
                {
                    var item = Values[i];

                    for (int i2 = 0; i2 < VirtualKeyboard.BindedKeys.Length; i2++)
                    {
                        for (int i3 = 0; i3 < VirtualKeyboard.BindedKeys[i2].Count; i3++)
                        {
                            // BindedKeys is an array of lists, so the same action can appear in
                            // several lists. Only the first match found is used.
                            VirtualKey k = VirtualKeyboard.BindedKeys[i2][i3];
                            if (k.KeyCodeName == item.ItemA)
                            {
                                // Stores the Keys enum name, for example "LeftShift", which
                                // GetValueKey later resolves by name.
                                item.ItemB = ((Keys)k.PhysicalKeyValue).ToString();
                                // Pushing i2 past the end makes the break below leave both inner
                                // loops, not just the innermost one.
                                i2 = VirtualKeyboard.BindedKeys.Length;
                                break;
                            }
                        }
                    }
                }
            }


            //Save the values to a list
            List<Pair<string, string>> valuesLeftOver = new List<Pair<string, string>>();
            // A separate copy lets matched entries be removed during the merge without changing
            // Values itself.
            valuesLeftOver.AddRange(Values);

            //Fix the file
            string path = Constants.Paths.GetPath(Constants.Paths.SFDUserDataPath, "config.ini");
            // A missing file is created empty so the read step below has something to open. If
            // creation fails, the save is abandoned, but the updated values stay in memory.
            if (!System.IO.File.Exists(path))
            {
                //Create the empty file
                try
                {
                    using (System.IO.FileStream stream = System.IO.File.Create(path)) { stream.Close(); }
                    System.Threading.Thread.Sleep(50);
                }
                catch (System.UnauthorizedAccessException)
                {
                    MessageStack.Show("Error creating config.ini - Access denied", MessageStackType.Error);
                    return;
                }
                catch (System.Exception)
                {
                    MessageStack.Show("Error creating config.ini", MessageStackType.Error);
                    return;
                }
            }
            List<string> lines = new List<string>();

            //Read all lines in the file
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        string currentLine;
                        // Reads until ReadLine returns null, so blank lines and comments are kept
                        // and written back unchanged.
                        while ((currentLine = sr.ReadLine()) != null) { lines.Add(currentLine); }

                        sr.Close();

                    }
                    fs.Close();
                }
            }
            catch (System.Exception){ MessageStack.Show("Error reading from config.ini before save", MessageStackType.Error); return; }

            //Update the lines that contain a variable.
            for (int i = 0; i < lines.Count; i++)
            {
                //Remove whitespace
                var line = lines[i];
                // The squeezed, upper-cased copy is used only for matching. An unmatched line is
                // written back exactly as it was read.
                string lo = line.Replace(" ", "");

                //Check if the line is not a comment
                if (!lo.StartsWith("//"))
                {
                    //upper case the line
                    lo = lo.ToUpper();

                    //Add the equals if missing
                    if (!lo.Contains("=")) { lo += "="; }

                    //Split on variable and parameter
                    var split = lo.Split('=');
                    // String.Split always returns at least one element. A line with no '='
                    // therefore uses the whole squeezed line as its key, so a bare "port" line is
                    // rewritten to "PORT=<value>".
                    if (split.Length > 0)
                    {
                        //Find the variable in out collection
                        for (int i2 = 0; i2 < valuesLeftOver.Count; i2++)
                        {
                            // Matching ignores spaces and case. For example, " port = 5000"
                            // squeezes to "PORT=5000", its key "PORT" matches, and the line is
                            // replaced with "PORT=" followed by the stored value.
                            if (split[0] == valuesLeftOver[i2].ItemA)
                            {
                                //Update the line
                                lines[i] = string.Format("{0}={1}", valuesLeftOver[i2].ItemA, valuesLeftOver[i2].ItemB);
                                // Removing the entry means each value rewrites at most one line. A
                                // second line for the same key is left as it was, and on the next
                                // load it overrides the first one, because the last value read
                                // wins.
                                valuesLeftOver.RemoveAt(i2);
                                break;

                            }
                        }

                    }
                }
            }

            //Add the remaining variables
            for (int i = 0; i < valuesLeftOver.Count; i++)
            {
                // Entries with no line in the file are appended at the end in list order. These
                // include defaults never written before and fallbacks added by the GetValue*
                // calls.
                if (valuesLeftOver[i].ItemA.StartsWith("K_")) { lines.Add(string.Format("{0}={1}", valuesLeftOver[i].ItemA, valuesLeftOver[i].ItemB.ToString())); }
                else { lines.Add(string.Format("{0}={1}", valuesLeftOver[i].ItemA, valuesLeftOver[i].ItemB)); }
            }

            //Save the file
            try
            {
                // StreamWriter with a path overwrites the whole file. A failure here is only
                // reported, so the file may stay as it was or be partly written.
                using (StreamWriter sw = new StreamWriter(path))
                {
                    foreach (var line in lines)
                    {
                        sw.WriteLine(line);
                    }
                    sw.Close();
                }
            }
            catch (System.UnauthorizedAccessException) { MessageStack.Show("Error saving config.ini - Access denied", MessageStackType.Error); }
            catch (System.Exception){ MessageStack.Show("Error saving config.ini", MessageStackType.Error); }

        }

        /// <summary>
        /// Builds Values from the defaults, then overlays the first config.ini found. If no file
        /// exists, it writes the defaults out instead.
        /// </summary>
        public static void LoadConfig()
        {
            CreateDefaultConfig();

            // Defaults are parsed first, so any key missing from the file still has a value.
            Values = new List<Pair<string, string>>();
            //Process the default config
            foreach (string item in DefaultConfig)
            {
                ProcessConfigLine(item);
            }

            // The user data folder is checked before the executable's folder.
            string path = System.IO.Path.Combine(Constants.Paths.SFDUserDataPath, "config.ini");
            if (!System.IO.File.Exists(path))
            {
                path = System.IO.Path.Combine(Constants.Paths.ExecutablePath, "config.ini");
            }
            if (!System.IO.File.Exists(path))
            {
                // Mode None skips every copy block, so the default list is written straight into a
                // newly created config.ini. The early return also skips the "Config read" message.
                SaveConfig(SFDConfigSaveMode.None);
                return;
            }

            //Read the config
            List<string> lines = new List<string>();
            // Read errors are not caught here and propagate to the caller, unlike in SaveConfig.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (StreamReader sr = new StreamReader(fs))
                {
                    while (!sr.EndOfStream)
                    {
                        lines.Add(sr.ReadLine());
                    }
                    sr.Close();
                }
                fs.Close();
            }

            // File lines are applied after the defaults, so a key present in both takes the file's
            // value, and keys not in the defaults are added.
            foreach (string item in lines)
            {
                ProcessConfigLine(item);
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Config read");
        }

        /// <summary>
        /// Parses one KEY=VALUE line into Values, adding the key or overwriting an existing one.
        /// Comment lines and malformed lines are ignored without any message.
        /// </summary>
        private static void ProcessConfigLine(string line)
        {
            //Check if the line is a comment
            string lo = line.Replace(" ", "");
            // The comment check uses a copy with spaces removed, so an indented "   // note"
            // counts as a comment.
            if (!lo.StartsWith("//"))
            {
                //Split the string on the equals sign
                string[] split = line.Split('=');

                //0 values are whitespace lines and are ignored.
                //Split sign in comments are ignored for the same reason.
                if (split.Length == 2)
                {
                    // Only lines with exactly one '=' reach here. A blank line (one part) or a
                    // value containing '=' such as "A=b=c" (three parts) is dropped. Both key and
                    // value are trimmed.
                    split[0] = split[0].Trim();
                    split[1] = split[1].Trim();

                    //Check if a key has been defined
                    if (split[0] != "")
                    {
                        //Check if the config already contains the key
                        foreach (var item in Values)
                        {
                            // Keys are compared and stored upper-cased, while the value keeps its
                            // case. For example, " port = 5000 " becomes key "PORT" with value
                            // "5000".
                            if (item.ItemA == split[0].ToUpper())
                            {
                                // An existing key is overwritten, so when a key appears more than
                                // once, the last line read wins.
                                item.ItemB = split[1];
                                return;
                            }
                        }

                        // An empty value is kept as an empty string, as with "SELECTED_LANGUAGE=".
                        Values.Add(new Pair<string, string>(split[0].ToUpper(), split[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the default list on every call. Its comment and blank entries are skipped by
        /// ProcessConfigLine.
        /// </summary>
        private static void CreateDefaultConfig()
        {
            DefaultConfig = new List<string>();
            DefaultConfig.Add("// SFD Config");
            DefaultConfig.Add("");
            DefaultConfig.Add("// dynamic, private or ephemeral ports: 49152–65535");
            DefaultConfig.Add("PORT=52233");
            DefaultConfig.Add("AUTOMATIC_PORT_FORWARDING=1");
            // The online services address comes from SFDServices at the time of the call, not from
            // a fixed string.
            DefaultConfig.Add("ONLINE_SERVICES_URL=" + SFDOnlineServices.SFDServices.ServiceUrl);
            DefaultConfig.Add("SELECTED_LANGUAGE=");
            DefaultConfig.Add("WIDTH=1024");
            DefaultConfig.Add("HEIGHT=768");
            DefaultConfig.Add("FULLSCREEN=0");
            DefaultConfig.Add("VSYNC=0");
            DefaultConfig.Add("WAIT_FOR_DEVICE=1");
            DefaultConfig.Add("ENABLESCREENSHOTS=1");
            DefaultConfig.Add("SCREENSHOTTIMESTAMPFORMAT=yyyyMMddTHHmmss fff");
            DefaultConfig.Add("SOUND_VOLUME=80");
            DefaultConfig.Add("MUSIC_VOLUME=80");
            DefaultConfig.Add("AMBIENT_VOLUME=80");
            DefaultConfig.Add("ENABLE_WEATHER=1");
            DefaultConfig.Add("ENABLE_FARBG=1");
            DefaultConfig.Add("EFFECT_LEVEL=" + 3.ToString());
            DefaultConfig.Add("ENABLE_MAP_SCRIPTS=1");
            DefaultConfig.Add("");
            // Default colors go through ColorToString, so they use the same "R,G,B,A" form as
            // saved colors.
            DefaultConfig.Add("EDITOR_WORKSPACE_COLOR=" + ColorToString(Color.Black));
            // The three-argument Color constructor sets alpha to 255, so this default is
            // "30,30,30,255".
            DefaultConfig.Add("EDITOR_GRID_COLOR=" + ColorToString(new Color(30, 30, 30)));
            DefaultConfig.Add("EDITOR_WORLD_CENTER_H_COLOR=" + ColorToString(Color.Red));
            DefaultConfig.Add("EDITOR_WORLD_CENTER_V_COLOR=" + ColorToString(Color.Blue));
            DefaultConfig.Add("EDITOR_WORLD_CAMERA_COLOR=" + ColorToString(Color.Green));
            DefaultConfig.Add("EDITOR_WORLD_BOUNDS_COLOR=" + ColorToString(Color.Yellow));
            DefaultConfig.Add("EDITOR_AUTO_SHOW_HELP_WHEN_VISIBLE=1");
            DefaultConfig.Add("EDITOR_OPEN_LAST_SAVED_FILE=0");
            DefaultConfig.Add("EDITOR_LAST_SAVED_FILE=");
            DefaultConfig.Add("LAST_CONNECT_TO_IP=127.0.0.1");
            DefaultConfig.Add("FILTER_HAS_PLAYERS=0");
            DefaultConfig.Add("FILTER_NOT_FULL=0");
            DefaultConfig.Add("FILTER_NO_PASSWORD=0");
            DefaultConfig.Add("FILTER_MAX_PING=0");
            DefaultConfig.Add("FILTER_COLUMN_SORT_INDEX=0");
            DefaultConfig.Add("FILTER_COLUMN_SORT_ASCENDING=1");
            DefaultConfig.Add("HOST_GAME_MAP_GUID=");
            DefaultConfig.Add("HOST_GAME_MAP_NAME=");
            DefaultConfig.Add("HOST_GAME_MAP_ROTATION_ACTIVE=1");
            DefaultConfig.Add("HOST_GAME_MAP_ROTATION_INTERVAL=3");
            DefaultConfig.Add("HOST_GAME_MAP_ROTATION_MAPS_TYPE=0");
            DefaultConfig.Add("HOST_GAME_SHUFFLE_TEAMS_ACTIVE=1");
            DefaultConfig.Add("HOST_GAME_SHUFFLE_TEAMS_INTERVAL=1");
            DefaultConfig.Add("HOST_GAME_TIME_LIMIT_ENABLED=1");
            DefaultConfig.Add("HOST_GAME_TIME_LIMIT_SECONDS=180");
            DefaultConfig.Add("HOST_GAME_TIME_SUDDEN_DEATH=1");
            DefaultConfig.Add("HOST_GAME_OPEN_SLOTS=7");
            DefaultConfig.Add("HOST_GAME_PUBLIC_GAME=1");
            DefaultConfig.Add("HOST_GAME_ALLOW_DROPIN=1");
            DefaultConfig.Add("HOST_GAME_EVEN_TEAMS=1");
            DefaultConfig.Add("HOST_GAME_KICK_MAX_PING_ENABLED=0");
            DefaultConfig.Add("HOST_GAME_KICK_MAX_PING_VALUE=200");
            DefaultConfig.Add("HOST_GAME_KICK_AFK_ENABLED=0");
            DefaultConfig.Add("HOST_GAME_KICK_AFK_TIME_VALUE=60");
            DefaultConfig.Add("// player 1");
            // Key bindings use Keys enum names, which GetValueKey resolves without regard to case.
            // One physical key may serve two actions, as Up does here.
            DefaultConfig.Add("K_AIM_CLIMB_UP=Up");
            DefaultConfig.Add("K_JUMP=Up");
            DefaultConfig.Add("K_AIM_CLIMB_DOWN=Down");
            DefaultConfig.Add("K_CROUCH_ROLL_DIVE=Down");
            DefaultConfig.Add("K_AIM_RUN_LEFT=Left");
            DefaultConfig.Add("K_AIM_RUN_RIGHT=Right");
            DefaultConfig.Add("K_DRAW_MELEE=D1");
            DefaultConfig.Add("K_DRAW_HANDGUN=D2");
            DefaultConfig.Add("K_DRAW_RIFLE=D3");
            DefaultConfig.Add("K_DRAW_GRENADE=D4");
            DefaultConfig.Add("K_DRAW_SPECIAL=D5");
            DefaultConfig.Add("K_ATTACK=A");
            DefaultConfig.Add("K_KICK=S");
            DefaultConfig.Add("K_BLOCK_AIM=D");
            DefaultConfig.Add("K_ACTIVATE=F");
            DefaultConfig.Add("K_DROP=G");
            DefaultConfig.Add("K_SHEATHE=Q");
            DefaultConfig.Add("K_RELOAD=R");
            DefaultConfig.Add("K_SPRINT=LeftShift");
            DefaultConfig.Add("K_WALK=LeftAlt");

            DefaultConfig.Add("// other");
            DefaultConfig.Add("K_SHOW_CHAT=Z");
            DefaultConfig.Add("K_USE_CHAT=Enter");
            DefaultConfig.Add("K_TOGGLE_CAMERA=OemPipe");
            DefaultConfig.Add("K_TOGGLE_FULLSCREEN=F12");
            DefaultConfig.Add("K_TOGGLE_GUI=F9");
            DefaultConfig.Add("K_PRINTSCREEN=PrintScreen");
            DefaultConfig.Add("K_TOGGLE_CONSOLE=F11");
            DefaultConfig.Add("K_SHOW_SCOREBOARD=Tab");
            DefaultConfig.Add("K_QUICK_RESOLUTION=F10");
            DefaultConfig.Add("K_VOTE_NEXT_ROUND=Space");
            DefaultConfig.Add("K_VOTE_1=F1");
            DefaultConfig.Add("K_VOTE_2=F2");
            DefaultConfig.Add("K_VOTE_3=F3");
            DefaultConfig.Add("K_VOTE_4=F4");
            DefaultConfig.Add("K_VOTE_5=F5");
            DefaultConfig.Add("K_VOTE_6=F6");
            DefaultConfig.Add("K_VOTE_7=F7");
            DefaultConfig.Add("K_VOTE_8=F8");
        }

        /// <summary>
        /// Formats a color as four comma-separated bytes in R,G,B,A order. For example, Color.Red
        /// gives "255,0,0,255".
        /// </summary>
        public static string ColorToString(Color c)
        {
            return string.Format("{0},{1},{2},{3}", c.R, c.G, c.B, c.A);
        }

        /// <summary>
        /// Reverses ColorToString. On any failure it returns false and sets the output to Magenta.
        /// </summary>
        public static bool TryParseColor(string color, out Color resultColor)
        {
            // Null or empty text fails before Split is reached.
            if (string.IsNullOrEmpty(color)) { resultColor = Color.Magenta; return false; }
            string[] split = color.Split(',');
            // Exactly four parts are required, so "255,0,0" without alpha is rejected.
            if (split.Length != 4) { resultColor = Color.Magenta; return false; }
            byte[] colorValues = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                byte result = 0;
                // byte.TryParse accepts surrounding whitespace but rejects anything outside 0–255.
                // So "255, 0, 0, 255" parses, while "256,0,0,255" fails.
                if (byte.TryParse(split[i], out result)) { colorValues[i] = result; continue; }
                resultColor = Color.Magenta;
                return false;
            }

            resultColor = new Color(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
            return true;
        }

        /// <summary>
        /// Returns the first stored color for the key that parses. Otherwise it records the
        /// fallback in Values, so the fallback is saved to the file later.
        /// </summary>
        public static bool GetValueColor(string key, Color backupValue, out Color outValue)
        {
            // Keys are upper-cased to match how ProcessConfigLine stores them, so a null key
            // throws here.
            key = key.ToUpper();
            Color Test;
            foreach (var item in Values)
            {
                // An entry with the right key but an unparsable value is skipped, and the search
                // continues.
                if (item.ItemA == key && TryParseColor(item.ItemB, out Test))
                {
                    outValue = Test;
                    return true;
                }
            }

            // The fallback is appended even when an entry with this key already exists but failed
            // to parse. Later lookups still find the earlier entry first.
            Values.Add(new Pair<string, string>(key, ColorToString(backupValue))); outValue = backupValue;
            return false;
        }

        /// <summary>
        /// Looks up an integer, and "1"/"0" booleans, by key. If no matching entry parses, it
        /// appends the fallback and returns false.
        /// </summary>
        public static bool GetValueInt(string key, int backupValue, out int outValue)
        {
            key = key.ToUpper();
            int Test;
            foreach (var item in Values)
            {
                if (item.ItemA == key)
                {
                    Test = 0;
                    // int.TryParse rejects decimals and out-of-range numbers, so "3.5" falls
                    // through to the fallback.
                    if (int.TryParse(item.ItemB, out Test))
                    {
                        outValue = Test;
                        return true;
                    }
                }
            }

            Values.Add(new Pair<string, string>(key, backupValue.ToString())); outValue = backupValue;
            return false;
        }

        /// <summary>
        /// Tries SFDXParser.ParseFloat first, ignoring any exception it throws, and then
        /// float.TryParse under the current culture.
        /// </summary>
        public static bool GetValueFloat(string key, float backupValue, out float outValue)
        {
            key = key.ToUpper();
            float Test;
            foreach (var item in Values)
            {
                if (item.ItemA == key)
                {
                    Test = 0;
                    try
                    {
                        Test = SFDXParser.ParseFloat(item.ItemB);
                        outValue = Test;
                        return true;
                    }
                    catch { }

                    if (float.TryParse(item.ItemB, out Test))
                    {
                        outValue = Test;
                        return true;
                    }
                }
            }

            // The fallback is stored with ToString in the current culture, so its decimal
            // separator follows the system setting.
            Values.Add(new Pair<string, string>(key, backupValue.ToString())); outValue = backupValue;
            return false;
        }

        /// <summary>
        /// Returns the stored text as is, including an empty string, with no parsing. A key that is
        /// present therefore always wins, even when its value is empty.
        /// </summary>
        public static bool GetValueString(string key, string backupValue, out string outValue)
        {
            key = key.ToUpper();
            foreach (var item in Values)
            {
                if (item.ItemA == key)
                {
                    outValue = item.ItemB;
                    return true;
                }
            }

            // Calling ToString on backupValue requires it to be non-null, or this line throws.
            Values.Add(new Pair<string, string>(key, backupValue.ToString())); outValue = backupValue;
            return false;
        }

        /// <summary>
        /// Resolves a key binding to a Keys integer. It accepts either a number or a Keys enum
        /// name, compared without regard to case.
        /// </summary>
        public static bool GetValueKey(string key, int backupValue, out int outValue)
        {
            key = key.ToUpper();
            foreach (var item in Values)
            {
                if (item.ItemA == key)
                {
                    int test = 0;
                    //Integer key value
                    if (int.TryParse(item.ItemB, out test))
                    {
                        // A numeric value is returned as it stands and is not checked against the
                        // Keys enum.
                        outValue = test;
                        return true;
                    }
                    else
                    {
                        // Enum names are compared upper-cased, so "leftshift" matches
                        // Keys.LeftShift and returns its integer value.
                        string upper = item.ItemB.ToUpper();
                        var keys = System.Enum.GetNames(typeof(Keys));
                        for (int i = 0; i < keys.Length; i++)
                        {
                            if (keys[i].ToUpper() == upper)
                            {
                                var key2 = (Keys)System.Enum.Parse(typeof(Keys), keys[i]);
                                outValue = (int)key2;
                                return true;
                            }
                        }
                    }
                }
            }

            // An unknown name falls back here. The fallback integer is stored as a number, which
            // the numeric branch above accepts on the next read.
            Values.Add(new Pair<string, string>(key, backupValue.ToString())); outValue = backupValue;
            return false;
        }
    }
}
