using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.Effects
{
    /// <summary>
    /// Contains an effect of a cloud trail rising from the ground
    /// </summary>
    public class FireNodeTrailGround : BaseEffect
    {
        /// <summary>
        /// The maximum time that a trail will stay
        /// </summary>
        private const float MAX_LIFETIME_SECONDS = 1.0f;
        
        /// <summary>
        /// The cloud texture to use
        /// </summary>
        private static Texture2D m_texture = null;
        /// <summary>
        /// The texture origin to use
        /// </summary>
        private static Vector2 m_origin = Vector2.Zero;

        /// <summary>
        /// The direction to move in
        /// </summary>
        Vector2 m_direction;
        /// <summary>
        /// The current color
        /// </summary>
        Color m_color;
        /// <summary>
        /// The current lifetime
        /// </summary>
        float m_lifetimeSeconds;

        /// <summary>
        /// Creates a new flame trail
        /// </summary>
        /// <param name="worldPosition">The position where the trail should be spawned</param>
        /// <param name="direction">The direction it should move in</param>
        public FireNodeTrailGround(Vector2 worldPosition, Vector2 direction) 
        {
            this.WorldPosition = worldPosition;
            if (m_texture == null)
            {
                m_texture = Textures.GetTexture("FireCloudA");
                m_origin = new Vector2(m_texture.Width * 0.5f, m_texture.Height * 0.5f);
            }

            // The speed factor is random from 0 to 10 times the direction length. A factor near 0
            // leaves the trail almost still.
            float variation = Constants.RANDOM.NextFloat(0.0f, 10.0f);
            // m_direction now holds the full velocity. The Update(0f) call below sets m_color
            // before any draw.
            this.m_direction = direction * variation;

            //Kickstart visual values
            this.Update(0f);
        }

        /// <summary>
        /// Updates this ground trail
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            // Unlike the air trails, no extra speed factor is applied, because the velocity was
            // set in the constructor.
            WorldPosition += m_direction * elapsedSeconds;
            m_lifetimeSeconds += elapsedSeconds;
            // Every channel, alpha included, is scaled by the remaining life fraction. At 0.25 s
            // the colour is at 75%, reaching 0 at 1 s.
            m_color = ColorCorrection.CreateCustom(Constants.COLORS.FIRE_NODE_GROUND) * (1.0f - (m_lifetimeSeconds / MAX_LIFETIME_SECONDS));
            if (m_lifetimeSeconds > MAX_LIFETIME_SECONDS)
            {
                this.Finished = true;
            }
        }

        /// <summary>
        /// Draws the flame trail
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use for drawing</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(m_texture, Camera.ConvertWorldToScreen(this.WorldPosition), null, m_color, 0, m_origin, Camera.Zoom, SpriteEffects.None, 0);
        }
    }
}
