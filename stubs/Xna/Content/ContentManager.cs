// Stand-in for XNA 4.0 ContentManager: plain replacement written for this project.
// Load reads <RootDirectory>/<asset>.xnb: "XNB", platform, version 5, flags (no compression), file size, then the ContentReader body.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Dispose only unloads here and sets no disposed state, so Load keeps working afterwards;
    /// XNA's Load throws ObjectDisposedException once its ContentManager is disposed.
    /// </summary>
    public class ContentManager : IDisposable
    {
        private const byte XNB_VERSION = 5;
        private const byte XNB_COMPRESSED = 0x80;

        private IServiceProvider m_serviceProvider;
        private string m_rootDirectory = string.Empty;
        private Dictionary<string, object> m_loadedAssets = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private object m_lock = new object();

        public ContentManager(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            m_serviceProvider = serviceProvider;
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : this(serviceProvider)
        {
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider
        {
            get { return m_serviceProvider; }
        }

        public string RootDirectory
        {
            get { return m_rootDirectory; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                m_rootDirectory = value;
            }
        }

        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                throw new ArgumentNullException("assetName");
            }
            lock (m_lock)
            {
                object asset;
                if (m_loadedAssets.TryGetValue(assetName, out asset))
                {
                    if (!(asset is T))
                    {
                        throw new ContentLoadException(string.Format("Error loading \"{0}\". Asset is {1}, not {2}.", assetName, asset.GetType(), typeof(T)));
                    }
                    return (T)asset;
                }
                asset = ReadAsset(assetName);
                if (!(asset is T))
                {
                    throw new ContentLoadException(string.Format("Error loading \"{0}\". File contains {1} but trying to load as {2}.", assetName, asset == null ? "null" : asset.GetType().ToString(), typeof(T)));
                }
                m_loadedAssets[assetName] = asset;
                return (T)asset;
            }
        }

        private object ReadAsset(string assetName)
        {
            string path = FindFile(assetName + ".xnb");
            if (path == null)
            {
                throw new ContentLoadException(string.Format("Error loading \"{0}\". File not found.", assetName), new FileNotFoundException("File not found.", assetName + ".xnb"));
            }
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryReader header = new BinaryReader(stream);
                if (stream.Length < 10 || header.ReadByte() != 'X' || header.ReadByte() != 'N' || header.ReadByte() != 'B')
                {
                    throw new ContentLoadException(string.Format("Error loading \"{0}\". Bad xnb file header.", assetName));
                }
                header.ReadByte();
                if (header.ReadByte() != XNB_VERSION)
                {
                    throw new ContentLoadException(string.Format("Error loading \"{0}\". Bad xnb format version.", assetName));
                }
                // A compressed file is turned away here, while XNA 4.0's ContentManager
                // decompresses compressed .xnb files and loads them.
                if ((header.ReadByte() & XNB_COMPRESSED) != 0)
                {
                    throw new ContentLoadException(string.Format("Error loading \"{0}\". Compressed xnb files are not supported.", assetName));
                }
                if (header.ReadUInt32() != stream.Length)
                {
                    throw new ContentLoadException(string.Format("Error loading \"{0}\". Bad xnb file size.", assetName));
                }
                using (ContentReader reader = new ContentReader(this, stream, assetName))
                {
                    try
                    {
                        return reader.ReadAsset();
                    }
                    catch (EndOfStreamException e)
                    {
                        throw new ContentLoadException(string.Format("Error loading \"{0}\". The file ends too soon.", assetName), e);
                    }
                }
            }
        }

        private string FindFile(string relativePath)
        {
            relativePath = relativePath.Replace('\\', '/');
            string root = m_rootDirectory.Replace('\\', '/');
            if (Path.IsPathRooted(root))
            {
                return FindFile(root, relativePath);
            }
            return FindFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root), relativePath)
                ?? FindFile(Path.Combine(Directory.GetCurrentDirectory(), root), relativePath);
        }

        private static string FindFile(string root, string relativePath)
        {
            string path = Path.Combine(root, relativePath);
            if (File.Exists(path))
            {
                return path;
            }
            // Asset names are matched without case, as on Windows.
            string current = root;
            string[] parts = relativePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(current))
                {
                    return null;
                }
                string next = null;
                string[] entries = i == parts.Length - 1 ? Directory.GetFiles(current) : Directory.GetDirectories(current);
                foreach (string entry in entries)
                {
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        next = entry;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        internal GraphicsDevice GetGraphicsDevice()
        {
            IGraphicsDeviceService service = (IGraphicsDeviceService)m_serviceProvider.GetService(typeof(IGraphicsDeviceService));
            if (service == null || service.GraphicsDevice == null)
            {
                throw new ContentLoadException("No Graphics Device Service");
            }
            return service.GraphicsDevice;
        }

        public virtual void Unload()
        {
            lock (m_lock)
            {
                foreach (object asset in m_loadedAssets.Values)
                {
                    IDisposable disposable = asset as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                m_loadedAssets.Clear();
            }
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
