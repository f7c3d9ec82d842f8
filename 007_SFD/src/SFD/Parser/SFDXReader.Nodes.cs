using System;
using System.Collections.Generic;
using System.IO;

namespace SFD.Parser
{
    public static partial class SFDXReader
    {
        public static List<DataNode> ReadDataNodesFromSFDXFile(string filePath)
        {
            return ReadDataNodes(File.ReadAllText(filePath));
        }

        public static List<DataNode> ReadDataNodes(string text)
        {
            int position = 0;
            // The top level is read with insideBraces false, so a '}' there is an error and the
            // end of the text ends the list.
            List<DataNode> nodes = ReadBlock(text, ref position, false);
            return nodes;
        }

        private static List<DataNode> ReadBlock(string text, ref int position, bool insideBraces)
        {
            List<DataNode> nodes = new List<DataNode>();
            while (true)
            {
                SkipWhiteSpaceAndComments(text, ref position);
                if (position >= text.Length)
                {
                    // Reaching the end of the text inside a block means a '}' is missing.
                    if (insideBraces)
                    {
                        throw new Exception("Error: SFDX block is missing its closing '}'");
                    }
                    return nodes;
                }
                if (text[position] == '}')
                {
                    if (!insideBraces)
                    {
                        throw new Exception(String.Format("Error: SFDX unexpected '}}' at line {0}", LineOf(text, position)));
                    }
                    position++;
                    return nodes;
                }
                if (text[position] == ';')
                {
                    position++;
                    continue;
                }

                int start = position;
                // The name runs up to the first of = ( { } ;, so "Name = x;" gives "Name", and
                // "Group { }" gives a name with an empty value.
                while (position < text.Length && "=({};".IndexOf(text[position]) < 0)
                {
                    position++;
                }
                string property = text.Substring(start, position - start).Trim();
                // A name must be followed by one of those delimiters; text that ends right after a
                // name is an error.
                if (property.Length == 0 || position >= text.Length)
                {
                    throw new Exception(String.Format("Error: SFDX expected a property at line {0}", LineOf(text, start)));
                }

                string value = "";
                if (text[position] == '=')
                {
                    position++;
                    start = position;
                    // An "=" value stops at ; { or }, so it cannot contain those characters even
                    // inside quotes.
                    while (position < text.Length && text[position] != ';' && text[position] != '{' && text[position] != '}')
                    {
                        position++;
                    }
                    value = text.Substring(start, position - start).Trim();
                }
                else if (text[position] == '(')
                {
                    // Parentheses are counted from the opening '(' so that nested ones stay in the
                    // value. For example, "Pos((1,2))" gives "(1,2)", because the loop stops just
                    // past the last ')' and the substring leaves it out.
                    int depth = 0;
                    start = position + 1;
                    do
                    {
                        if (text[position] == '(') { depth++; }
                        else if (text[position] == ')') { depth--; }
                        position++;
                    }
                    while (depth > 0 && position < text.Length);
                    if (depth > 0)
                    {
                        throw new Exception(String.Format("Error: SFDX missing ')' at line {0}", LineOf(text, start)));
                    }
                    value = text.Substring(start, position - 1 - start).Trim();
                }
                // Only one pair of surrounding quotes is removed, and only after trimming.
                value = Unquote(value);

                DataNode node = new DataNode(property, value);
                nodes.Add(node);

                // A child block may follow either value form or a bare name, as in "Group { A = 1;
                // }"; the nested ReadBlock consumes the closing '}'.
                SkipWhiteSpaceAndComments(text, ref position);
                if (position < text.Length && text[position] == '{')
                {
                    position++;
                    node.ChildNodes.AddRange(ReadBlock(text, ref position, true));
                }
                else if (position < text.Length && text[position] == ';')
                {
                    position++;
                }
            }
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
            {
                return value.Substring(1, value.Length - 2);
            }
            return value;
        }

        private static void SkipWhiteSpaceAndComments(string text, ref int position)
        {
            while (position < text.Length)
            {
                if (Char.IsWhiteSpace(text[position]))
                {
                    position++;
                }
                else if (text[position] == '/' && position + 1 < text.Length && text[position + 1] == '/')
                {
                    while (position < text.Length && text[position] != '\n')
                    {
                        position++;
                    }
                }
                else if (text[position] == '/' && position + 1 < text.Length && text[position + 1] == '*')
                {
                    int end = text.IndexOf("*/", position + 2, StringComparison.Ordinal);
                    position = end < 0 ? text.Length : end + 2;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns a 1-based line number by counting the newlines before position.
        /// </summary>
        private static int LineOf(string text, int position)
        {
            int line = 1;
            for (int i = 0; i < position && i < text.Length; i++)
            {
                if (text[i] == '\n') { line++; }
            }
            return line;
        }
    }
}
