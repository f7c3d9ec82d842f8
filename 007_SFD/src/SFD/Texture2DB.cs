using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    /// <summary>
    /// A texture stored with a colour table, read by Texture2DBContentTypeReader.
    /// </summary>
    public class Texture2DB
    {
        public Texture2D Texture { get; set; }
    }
}
