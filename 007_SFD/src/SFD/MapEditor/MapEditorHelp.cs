/*
 * Loads map editor help from an XML file once into a shared static instance and answers lookups
 * against it. LoadMapEditorHelp resolves the help file path from the selected and default
 * languages and streams the XML. Each Entry element becomes a MapEditorEntry, and the Text and
 * Picture elements after it become that entry's ordered items. ExistsHelpEntry matches on an
 * entry's short name and GetEditorEntry on its full category; before loading has run, neither
 * finds anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace SFD.MapEditor
{
    public class MapEditorHelp
    {
        /// <summary>
        /// One help topic, holding a dotted category, the text attribute, and the items read after
        /// its Entry element, in file order.
        /// </summary>
        public class MapEditorEntry
        {
            private string m_name = "";
            public string Name { get { return m_name; } }
            
            private string m_category = "";
            public string Text { get; set; }
            public string Category 
            {
                get { return m_category; }
                // Setting the category also recomputes Name as the last dot-separated segment,
                // e.g. "Objects.Weapons.Pistol" gives "Pistol" and "" gives "". A null value would
                // throw in Split, and the loader passes "" when the attribute is missing.
                set
                {
                    m_category = value;
                    string[] itemNameSplit = m_category.Split('.');
                    if (itemNameSplit.Length > 0)
                    {
                        m_name = itemNameSplit[itemNameSplit.Length - 1];
                    }
                    else
                    {
                        m_name = "";
                    }
                }
            }
            public List<MapEditorEntryItem> Items { get; set; }

            public void AddEntryItem(MapEditorEntryItem.EntryType type, string value)
            {
                MapEditorEntryItem item = new MapEditorEntryItem();
                item.Type = type;
                item.Value = value;
                Items.Add(item);
            }

            public MapEditorEntry()
            {
                Items = new List<MapEditorEntryItem>();
            }

            /// <summary>
            /// Lists only the item types, e.g. two text items then a picture give
            /// "Text:Text:Picture:"; values are left out.
            /// </summary>
            public override string ToString()
            {
                string text = "";
                foreach (MapEditorEntryItem item in Items)
                {
                    text += item.Type.ToString() + ":";
                }
                return text;
            }
        }

        public class MapEditorEntryItem
        {
            public enum EntryType { Picture = 0, Text };

            public EntryType Type { get; set; }
            public String Value { get; set; }

            public MapEditorEntryItem()
            {
                this.Type = EntryType.Text;
                this.Value = "";
            }

            public override string ToString()
            {
                return Value;
            }
        }

        public List<MapEditorEntry> Entries { get; set; }
        /// <summary>
        /// Shared instance set by LoadMapEditorHelp; it stays null until the first load call and is
        /// never reset here.
        /// </summary>
        public static MapEditorHelp EditorHelp = null;

        public MapEditorHelp()
        {
            Entries = new List<MapEditorEntry>();
        }

        /// <summary>
        /// Compares against Name, the last category segment, so entries "A.Wall" and "B.Wall" both
        /// match "Wall". Returns false if help was never loaded.
        /// </summary>
        public static bool ExistsHelpEntry(string entryName)
        {
            if (EditorHelp == null)
            {
                return false;
            }

            foreach (MapEditorEntry entry in EditorHelp.Entries)
            {
                if (entry.Name == entryName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs the full category string. When categories repeat, the first entry in file order
        /// wins. Returns null when nothing matches or nothing is loaded.
        /// </summary>
        public static MapEditorEntry GetEditorEntry(string category)
        {
            if (EditorHelp == null)
            {
                return null;
            }

            foreach (MapEditorEntry entry in EditorHelp.Entries)
            {
                if (entry.Category == category)
                {
                    return entry;
                }
            }

            return null;
        }

        public static void LoadMapEditorHelp()
        {
            // Runs at most once. The instance is assigned below before any file work, so later
            // calls do not retry a failed or partial load.
            if (EditorHelp != null)
            {
                return;
            }

            EditorHelp = new MapEditorHelp();
            MapEditorEntry editorEntry = null;

            //Get selected language file path
            string language = "";
            SFDConfig.GetValueString("SELECTED_LANGUAGE", LanguageHelper.SELECTED_LANGUAGE, out language);
            string languageVersion = "";
            string filePath = LanguageFileTranslator.GetCustomOrDefaultLanguageEditorHelpFile(LanguageHelper.SELECTED_LANGUAGE, LanguageHelper.DEFAULT_LANGUAGE, out languageVersion);
            // An empty path means no help file was resolved; the empty instance is kept.
            if (string.IsNullOrEmpty(filePath))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "EditorHelp file not found.");
                return;
            }

            if (!File.Exists(filePath))
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("EditorHelp file {0} doesn't exist anymore.", filePath));
                return;
            }

            try
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading MapEditorInfo " + Path.GetFileName(filePath));

                //Open editor help file to read contents
                using (FileStream mapEditorInfoStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

                    using (XmlTextReader reader = new XmlTextReader(mapEditorInfoStream))
                    {
                        // Disables resolution of external DTDs and entities while parsing.
                        reader.XmlResolver = null;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "Entry":
                                        {
                                            // Each Entry element becomes the current entry, and
                                            // the Text and Picture elements that follow attach to
                                            // it until the next Entry.
                                            editorEntry = new MapEditorEntry();
                                            string category = reader.GetAttribute("category");
                                            string text = reader.GetAttribute("text");
                                            editorEntry.Category = !string.IsNullOrEmpty(category) ? category : "";
                                            editorEntry.Text = !string.IsNullOrEmpty(text) ? text : "";
                                            EditorHelp.Entries.Add(editorEntry);
                                            break;
                                        }
                                    case "Text":
                                        {
                                            // Steps onto the element's content node and stores its
                                            // Value, so <Text>Hello</Text> yields "Hello". A Text
                                            // or Picture element before any Entry finds
                                            // editorEntry null, and the exception ends the load in
                                            // the catch below.
                                            reader.Read();
                                            editorEntry.AddEntryItem(MapEditorEntryItem.EntryType.Text, reader.Value);
                                            break;
                                        }
                                    case "Picture":
                                        {
                                            reader.Read();
                                            editorEntry.AddEntryItem(MapEditorEntryItem.EntryType.Picture, reader.Value);
                                            break;
                                        }
                                }
                            }
                        }

                        reader.Close();
                    }

                    mapEditorInfoStream.Close();
                }

                ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, "Loading MapEditorInfo completed");
            }
            catch
            {
                // Any read or parse failure lands here, and entries added before the failure stay
                // in EditorHelp.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to load MapEditorInfo. File may be unavailable or invalid XML format.");
            }
        }
    }
}
