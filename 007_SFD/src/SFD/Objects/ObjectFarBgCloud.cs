using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace SFD.Objects
{
    /// <summary>
    /// An object data class of the "far background cloud" tile.
    /// </summary>
    public class ObjectFarBgCloud : ObjectData
    {
        private float m_speed;
        private float m_offsetX;

        /// <summary>
        /// Creates an instance of an object data the "far background cloud" tile.
        /// </summary>
        /// <param name="startParams">The start parameter for the object data.</param>
        /// <param name="speed">The speed of the cloud. Default value is 0.05f.</param>
        public ObjectFarBgCloud(ObjectDataStartParams startParams, float speed = 0.05f) : base(startParams)
        {
            m_speed = speed;
        }

        public override void Initialize()
        {
            // Decals are shifted away from the body by up to one texture width, so culling by the
            // body's area would hide visible cloud.
            this.DrawOutsideCameraArea = DrawOutsideEnum.Always;
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // Clouds stay still in the editor.
            if (!GameWorld.EditMode)
            {
                float bodyPos = Converter.ConvertBox2DToWorld(Body.Position.X);
                // Speed is per millisecond; the default 0.05 scrolls 50 units per second.
                m_offsetX += m_speed * ms;
                // Wrapping by the texture width keeps the offset below one tile, so the scroll
                // repeats seamlessly. With width 256, an offset of 260 becomes 4.
                m_offsetX = m_offsetX % ((float)Texture.Width);

                Vector2 offset = new Vector2(m_offsetX, 0);
                for (int i = 0; i < m_objectDecals.Count; i++)
                {
                    m_objectDecals[i].LocalOffset = Converter.ConvertWorldToBox2D(offset);
                    m_objectDecals[i].HaveOffset = true;
                }
            }

            base.Draw(spriteBatch, ms);
        }
    }
}
