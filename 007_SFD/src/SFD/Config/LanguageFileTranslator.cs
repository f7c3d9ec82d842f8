/*
 * Builds two lookup maps from language names to XML file paths by scanning the built-in language
 * folder and then the custom language folder. A file goes into the text map if it contains an
 * element named "texts" and into the editor help map if it contains one named "editorhelp",
 * whichever is met first. Load must run before any lookup, because the maps are only created
 * there. Each reload starts over from empty maps. Callers can test for a name, fetch a path
 * directly, or ask for a requested name with fallback to a default name.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace SFD
{
    public static class LanguageFileTranslator
    {
        public static void Load()
        {
            // New dictionaries on every call, so a second Load discards all earlier entries rather
            // than adding to them.
            m_languageFileMappings = new Dictionary<string, string>();
            m_languageEditorHelpFileMappings = new Dictionary<string, string>();

            // The built-in folder is scanned first, so its files claim the plain names; a custom
            // file with a clashing name gets a numbered suffix such as "English(1)".
            LoadFolder(Constants.Paths.GetPath(Constants.Paths.ContentPath, @"Data\Misc\Language\"));
            LoadFolder(Constants.Paths.ContentCustomLanguagePath);
        }

        /// <summary>
        /// Sorts with the default string comparison and then moves "Default" to the front if it
        /// exists; keys {"Svenska","Default","English"} give ["Default","English","Svenska"].
        /// </summary>
        public static List<string> ListLanguageNames()
        {
            List<string> langNames = new List<string>();
            langNames.AddRange(m_languageFileMappings.Keys);
            langNames.Sort();
            if (langNames.Contains("Default"))
            {
                langNames.Remove("Default");
                langNames.Insert(0, "Default");
            }

            return langNames;
        }

        public static bool ExistLanguageFileFromName(string languageName)
        {
            return m_languageFileMappings.ContainsKey(languageName);
        }

        public static string GetLanguageFileFromName(string languageName)
        {
            // Indexes the map directly, so an unknown name throws KeyNotFoundException; check with
            // ExistLanguageFileFromName first.
            return m_languageFileMappings[languageName];
        }

        public static bool ExistEditorHelpFileFromName(string languageName)
        {
            return m_languageEditorHelpFileMappings.ContainsKey(languageName);
        }

        public static string GetEditorHelpFileFromName(string languageName)
        {
            return m_languageEditorHelpFileMappings[languageName];
        }

        /// <summary>
        /// Tries the requested name, then the default name, and otherwise returns an empty path and
        /// an empty loaded name. Callers detect that neither name was found by the empty result.
        /// </summary>
        public static string GetCustomOrDefaultLanguageFile(string languageName, string defaultLanguageName, out string loadedLanguageName)
        {
            if (m_languageFileMappings.ContainsKey(languageName))
            {
                loadedLanguageName = languageName;
                return m_languageFileMappings[languageName];
            }
            else if (m_languageFileMappings.ContainsKey(defaultLanguageName))
            {
                loadedLanguageName = defaultLanguageName;
                return m_languageFileMappings[defaultLanguageName];
            }
            else
            {
                loadedLanguageName = "";
                return "";
            }
        }

        /// <summary>
        /// Same lookup order and empty-string result as GetCustomOrDefaultLanguageFile, but over
        /// the editor help map.
        /// </summary>
        public static string GetCustomOrDefaultLanguageEditorHelpFile(string languageName, string defaultLanguageName, out string loadedLanguageName)
        {
            if (m_languageEditorHelpFileMappings.ContainsKey(languageName))
            {
                loadedLanguageName = languageName;
                return m_languageEditorHelpFileMappings[languageName];
            }
            else if (m_languageEditorHelpFileMappings.ContainsKey(defaultLanguageName))
            {
                loadedLanguageName = defaultLanguageName;
                return m_languageEditorHelpFileMappings[defaultLanguageName];
            }
            else
            {
                loadedLanguageName = "";
                return "";
            }
        }

        private static void LoadFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                // Searches subfolders too. Each file is read inside its own try block, so one
                // unreadable file does not stop the others from loading.
                String[] xmlFiles = Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories);
                foreach (string xmlFileName in xmlFiles)
                {
                    try
                    {
                        using (FileStream fsXmlStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (XmlTextReader xmlTextReader = new XmlTextReader(fsXmlStream))
                        {
                            // With no resolver set, external resources referenced by the XML are
                            // not fetched while reading.
                            xmlTextReader.XmlResolver = null;
                            while (xmlTextReader.Read())
                            {
                                if (xmlTextReader.NodeType == XmlNodeType.Element)
                                {
                                    bool isSFDLanguageFile = false;
                                    Dictionary<string, string> dataStore = null;

                                    // Element names are matched ignoring case, so "Texts" and
                                    // "TEXTS" count as well.
                                    if (xmlTextReader.LocalName.Equals("texts", StringComparison.OrdinalIgnoreCase))
                                    {
                                        isSFDLanguageFile = true;
                                        dataStore = m_languageFileMappings;
                                    }
                                    else if (xmlTextReader.LocalName.Equals("editorhelp", StringComparison.OrdinalIgnoreCase))
                                    {
                                        isSFDLanguageFile = true;
                                        dataStore = m_languageEditorHelpFileMappings;
                                    }
                                    
                                    if (isSFDLanguageFile)
                                    {
                                        // The element's name attribute takes priority; if it is
                                        // missing or empty, the file name without extension is
                                        // used instead.
                                        string name = xmlTextReader.GetAttribute("name");
                                        if (String.IsNullOrEmpty(name))
                                        {
                                            name = Path.GetFileNameWithoutExtension(xmlFileName);
                                        }

                                        string tempName = name;
                                        int counter = 1;
                                        // The suffix is always built from the original name, so
                                        // with "English" and "English(1)" taken the result is
                                        // "English(2)", not "English(1)(1)".
                                        while (dataStore.ContainsKey(name))
                                        {
                                            name = String.Format("{0}({1})", tempName, counter);
                                            counter++;
                                        }
                                        dataStore.Add(name, xmlFileName);
                                        // Stops reading at the first matching element, so each
                                        // file registers under at most one name and in one map.
                                        break;
                                    }
                                }
                            }
                            xmlTextReader.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        // A bad file is only reported on the console and left out of both maps.
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("Could not read language file '{0}'. {1}", xmlFileName, e.Message));
                    }
                }
            }
        }

        //Map containing mappings between internal language names and source files...
        private static Dictionary<string, string> m_languageFileMappings;
        /// <summary>
        /// Editor help files, with the same naming and collision rules as the language text map
        /// above.
        /// </summary>
        private static Dictionary<string, string> m_languageEditorHelpFileMappings;
    }
}
