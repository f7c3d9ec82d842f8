/*
 * Holds a texture drawn on an object, with its origin and an optional local offset. The origin is
 * the texture centre; a 32×16 texture gives (16, 8). When built from an ObjectData, the origin is
 * also shifted by the tile's TextureOffset. The offset starts at zero and unused, and Dispose only
 * drops the texture reference.
 */
namespace SFD
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class ObjectDecal
    {
        public Texture2D Texture { get; set; }

        public Vector2 TextureOrigin { get; set; }

        public Vector2 LocalOffset { get; set; }

        public bool HaveOffset { get; set; }

        public ObjectDecal(Texture2D texture)
        {
            Texture = texture;
            TextureOrigin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            LocalOffset = Vector2.Zero;
            HaveOffset = false;
        }

        public ObjectDecal(ObjectData od)
        {
            Texture = od.Texture;
            TextureOrigin = new Vector2(Texture.Width / 2f, Texture.Height / 2f);
            TextureOrigin += od.Tile.TextureOffset;
            LocalOffset = Vector2.Zero;
            HaveOffset = false;
        }

        public void Dispose()
        {
            Texture = null;
        }
    }
}
