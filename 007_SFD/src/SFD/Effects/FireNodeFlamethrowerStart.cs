using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.Effects
{
    /// <summary>
    /// Contains the start smoke of a flamethrower effect
    /// </summary>
    public class FireNodeFlamethrowerStart : BaseEffect
    {
        /// <summary>
        /// The maximum time that a trail will stay
        /// </summary>
        private const float MAX_LIFETIME_SECONDS = 0.4f;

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
        public FireNodeFlamethrowerStart(Vector2 worldPosition, Vector2 direction)
        {
            this.WorldPosition = worldPosition;
            // The texture and origin are loaded once and shared by all instances. The origin is
            // the texture centre, so the cloud draws centred on WorldPosition.
            if (m_texture == null)
            {
                m_texture = Textures.GetTexture("FireCloudA");
                m_origin = new Vector2(m_texture.Width * 0.5f, m_texture.Height * 0.5f);
            }
            // This is transparent black. The Update(0f) call at the end of the constructor
            // replaces it with the start colour without moving the effect, so an early draw is not
            // blank.
            m_color = new Color();
            m_direction = direction;

            //Kickstart visual values
            this.Update(0f);
        }

        /// <summary>
        /// Updates this flamethrower smoke
        /// </summary>
        /// <param name="elapsedSeconds"></param>
        public override void Update(float elapsedSeconds)
        {
            // The effect moves 50 world units per second per unit of direction length.
            WorldPosition += m_direction * elapsedSeconds * 50.0f;
            m_lifetimeSeconds += elapsedSeconds;

            // t runs from 0 to 1 over 0.4 s. At 0.2 s the colour is halfway between the start and
            // air colours.
            float t = m_lifetimeSeconds / MAX_LIFETIME_SECONDS;
            Vector4 col0 = Constants.COLORS.FIRE_NODE_FLAME_START.ToVector4();
            // The alphas are forced to 0.6 fading to 0.1, whatever the alpha of the colour
            // constants is.
            col0.W = 0.6f;
            Vector4 col1 = Constants.COLORS.FIRE_NODE_AIR.ToVector4();
            col1.W = 0.1f;
            Color color = SFDMath.ColorInterpolate(col0, col1, t);
            m_color = ColorCorrection.CreateCustom(color);

            // This needs strictly more than 0.4 s, so the last update can use t slightly above 1.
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
