// Stand-in for XNA 4.0 ContentTypeReaderManager: plain replacement written for this project.
// A reader named in an .xnb file is found by its type name among the loaded assemblies (the game's own readers and this stand-in's).
using System;
using System.Reflection;

namespace Microsoft.Xna.Framework.Content
{
    internal static class ContentTypeReaderManager
    {
        internal static ContentTypeReader GetTypeReader(string readerName)
        {
            string typeName = GetTypeName(readerName);
            Type type = Type.GetType(readerName, false);
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null || !typeof(ContentTypeReader).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ContentLoadException("Could not find ContentTypeReader Type: " + readerName);
            }
            return (ContentTypeReader)Activator.CreateInstance(type, true);
        }

        private static string GetTypeName(string readerName)
        {
            int depth = 0;
            for (int i = 0; i < readerName.Length; i++)
            {
                char c = readerName[i];
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    return readerName.Substring(0, i).Trim();
                }
            }
            return readerName.Trim();
        }
    }
}
