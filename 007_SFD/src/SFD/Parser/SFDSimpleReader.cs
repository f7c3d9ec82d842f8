/*
 * Turns a simple text file into commands and a command into values. Read cuts "//" comments found
 * outside quotes, trims each line and drops lines left empty. Interpret splits one command on
 * commas and whitespace; double quotes group text that may contain either separator, and the
 * quotes themselves are removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SFD.Parser
{
    /// <summary>
    /// Reads simple line files such as the .sfds sound lists: one command per line, "//" starts a comment.
    /// A command holds values separated by spaces or commas; "quoted values" may hold both.
    /// </summary>
    public static class SFDSimpleReader
    {
        public static List<string> Read(string filePath)
        {
            List<string> commands = new List<string>();
            foreach (string fileLine in File.ReadAllLines(filePath))
            {
                string line = StripComment(fileLine).Trim();
                if (line.Length > 0)
                {
                    commands.Add(line);
                }
            }
            return commands;
        }

        public static List<string> Interpret(string command)
        {
            List<string> values = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            bool quoted = false;
            foreach (char c in command)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                    quoted = true;
                }
                else if (!inQuotes && (c == ',' || Char.IsWhiteSpace(c)))
                {
                    // Consecutive separators produce no empty values, but a quoted empty string
                    // still yields one. For example, a, "" b gives "a", "" and "b", because the
                    // quote set quoted.
                    if (current.Length > 0 || quoted)
                    {
                        values.Add(current.ToString());
                    }
                    current.Length = 0;
                    quoted = false;
                }
                else
                {
                    current.Append(c);
                }
            }
            if (current.Length > 0 || quoted)
            {
                values.Add(current.ToString());
            }
            return values;
        }

        private static string StripComment(string line)
        {
            bool inQuotes = false;
            // The loop stops one character short of the end because the test reads line[i + 1]. A
            // "//" inside quotes is kept, so play "a//b" // note becomes play "a//b".
            for (int i = 0; i < line.Length - 1; i++)
            {
                if (line[i] == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && line[i] == '/' && line[i + 1] == '/')
                {
                    return line.Substring(0, i);
                }
            }
            return line;
        }
    }
}
