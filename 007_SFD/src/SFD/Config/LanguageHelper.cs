/*
 * Holds texts by id, read from two XML language files: the default language's file and the file of
 * the language chosen in the config. Load reads the chosen name from SFDConfig and fills the
 * default dictionary first. It fills the selected dictionary only when the chosen language
 * resolves to a different file. GetText tries the selected texts, then the defaults, then returns
 * the id itself. The overload with arguments adds String.Format on top of that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SFD
{
    /// <summary>
    /// Texts by id from the language file picked by LanguageFileTranslator. A text missing or empty in the selected
    /// language comes from the default language; a text missing in both is shown as its id.
    /// </summary>
    public static class LanguageHelper
    {
        public const string DEFAULT_LANGUAGE = "Default";
        /// <summary>
        /// Overwritten by Load with the config's SELECTED_LANGUAGE value; the current value is
        /// passed as the fallback.
        /// </summary>
        public static string SELECTED_LANGUAGE = DEFAULT_LANGUAGE;

        private static Dictionary<string, string> m_texts = new Dictionary<string, string>();
        private static Dictionary<string, string> m_defaultTexts = new Dictionary<string, string>();

        public static void Load()
        {
            string loadedLanguageName;
            // New dictionaries rather than Clear, so a reload keeps none of the texts of a
            // language selected before.
            m_defaultTexts = new Dictionary<string, string>();
            m_texts = new Dictionary<string, string>();
            SFDConfig.GetValueString("SELECTED_LANGUAGE", SELECTED_LANGUAGE, out SELECTED_LANGUAGE);

            // loadedLanguageName is overwritten by the second lookup, so the message at the end
            // reports the selected language's result.
            string defaultFile = LanguageFileTranslator.GetCustomOrDefaultLanguageFile(DEFAULT_LANGUAGE, DEFAULT_LANGUAGE, out loadedLanguageName);
            LoadFile(defaultFile, m_defaultTexts);

            string languageFile = LanguageFileTranslator.GetCustomOrDefaultLanguageFile(SELECTED_LANGUAGE, DEFAULT_LANGUAGE, out loadedLanguageName);
            // When the selected language resolves to the default file, its texts are not loaded
            // twice. m_texts then stays empty and every lookup falls through to the defaults.
            if (languageFile != defaultFile)
            {
                LoadFile(languageFile, m_texts);
            }
            ConsoleOutput.ShowMessage(ConsoleOutputType.Loading, String.Format("Language '{0}' loaded", String.IsNullOrEmpty(loadedLanguageName) ? "-" : loadedLanguageName));
        }

        /// <summary>
        /// Reads the &lt;Text id="..."&gt;text&lt;/Text&gt; entries of a language file
        /// </summary>
        public static void LoadFile(string filePath, Dictionary<string, string> texts)
        {
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return;
            }
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    // Turns off resolving of outside resources and ignores any DTD while the file
                    // is read.
                    reader.XmlResolver = null;
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Text")
                        {
                            string id = reader.GetAttribute("id");
                            // An empty element such as one closed with "/>" stores an empty text.
                            string text = reader.IsEmptyElement ? "" : reader.ReadElementContentAsString();
                            // Entries without an id are dropped. A repeated id keeps the last text
                            // in the file.
                            if (!String.IsNullOrEmpty(id))
                            {
                                texts[id] = text;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A read or parse failure is only reported. Texts read before the failure stay in
                // the dictionary.
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("Could not read language file '{0}'. {1}", filePath, e.Message));
            }
        }

        public static bool Exists(string id)
        {
            return m_texts.ContainsKey(id) || m_defaultTexts.ContainsKey(id);
        }

        public static string GetText(string id)
        {
            string text;
            // An empty text in the selected language counts as missing, so the default text is
            // used instead.
            if (m_texts.TryGetValue(id, out text) && text.Length > 0)
            {
                return text;
            }
            // A default text is returned even when it is empty.
            if (m_defaultTexts.TryGetValue(id, out text))
            {
                return text;
            }
            // With neither, the id itself is shown; for example, an unknown id "menu.x" returns
            // "menu.x".
            return id;
        }

        public static string GetText(string id, params object[] args)
        {
            string text = GetText(id);
            // Without arguments the text is returned unformatted, so braces in it are never read
            // as placeholders.
            if (args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                // A text whose placeholders don't fit the arguments, such as "{2}" with two
                // arguments, throws FormatException and is returned unformatted.
                return String.Format(text, args);
            }
            catch (FormatException)
            {
                return text;
            }
        }
    }
}
