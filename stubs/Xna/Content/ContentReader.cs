// Stand-in for XNA 4.0 ContentReader: plain replacement written for this project.
// Reads the body of an .xnb file: the type-reader list, the shared-resource count, the object, then the shared resources.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    public sealed class ContentReader : BinaryReader
    {
        private ContentManager m_contentManager;
        private string m_assetName;
        private ContentTypeReader[] m_typeReaders;

        internal ContentReader(ContentManager contentManager, Stream input, string assetName)
            : base(input)
        {
            m_contentManager = contentManager;
            m_assetName = assetName;
        }

        public ContentManager ContentManager
        {
            get { return m_contentManager; }
        }

        public string AssetName
        {
            get { return m_assetName; }
        }

        internal object ReadAsset()
        {
            int readerCount = Read7BitEncodedInt();
            m_typeReaders = new ContentTypeReader[readerCount];
            for (int i = 0; i < readerCount; i++)
            {
                string readerName = ReadString();
                ReadInt32();
                m_typeReaders[i] = ContentTypeReaderManager.GetTypeReader(readerName);
            }
            int sharedResourceCount = Read7BitEncodedInt();
            object asset = ReadObject<object>();
            // Shared resources are read and then dropped; XNA's ContentReader passes each one to
            // the fixups registered through ReadSharedResource.
            for (int i = 0; i < sharedResourceCount; i++)
            {
                ReadObject<object>();
            }
            return asset;
        }

        public T ReadObject<T>()
        {
            int index = Read7BitEncodedInt();
            if (index == 0)
            {
                return default(T);
            }
            if (index > m_typeReaders.Length)
            {
                throw new ContentLoadException(string.Format("Bad xnb file {0}: type reader index {1} out of range.", m_assetName, index));
            }
            object result = m_typeReaders[index - 1].ReadObject(this, null);
            if (result != null && !(result is T))
            {
                throw new ContentLoadException(string.Format("Bad xnb file {0}: {1} is not a {2}.", m_assetName, result.GetType(), typeof(T)));
            }
            return (T)result;
        }

        public Color ReadColor()
        {
            Color color = new Color();
            color.PackedValue = ReadUInt32();
            return color;
        }
    }
}
