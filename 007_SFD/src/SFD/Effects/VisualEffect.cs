using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SFD.Tiles;

namespace SFD.Effects
{
    /// <summary>
    /// An effect with a picture used in the game
    /// </summary>
    public class VisualEffect : BaseEffect
    {
        protected Sprite m_sprite;
        protected Vector2 position;
        protected float rotation;
        /// <summary>
        /// maxLife stays 0 with the first two constructors, which means no time limit. Only the
        /// sprite finishing ends such an effect.
        /// </summary>
        protected float maxLife;
        protected float life;
        
        /// <summary>
        /// The scale of the picture
        /// </summary>
        protected float scale = 1;
        /// <summary>
        /// The alpha value of the picture [0f, 1f]
        /// </summary>
        protected float alpha = 1f;
        /// <summary>
        /// The color of the picture
        /// </summary>
        protected Color color = Color.White;
        protected Color m_spriteColor;

        /// <summary>
        /// Creates an new VisualEffect using an existing sprite
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="position"></param>
        public VisualEffect(Sprite sprite, Vector2 position)
        {
            m_sprite = sprite;
            this.position = position;
        }

        /// <summary>
        /// Creates an new VisualEffect using an existing sprite
        /// </summary>
        /// <param name="sprite"></param>
        /// <param name="position"></param>
        public VisualEffect(Sprite sprite, Vector2 position, Color color)
        {
            m_sprite = sprite;
            this.position = position;
            this.color = color;
        }

        /// <summary>
        /// Creates a new VisualEffect with given parameters
        /// </summary>
        /// <param name="sprite">The sprite used in this effect</param>
        /// <param name="position">The position of the effect</param>
        /// <param name="rotation">The rotation of the effect</param>
        /// <param name="scale">The scale of the effect</param>
        /// <param name="alpha">The alpha of the effect</param>
        /// <param name="color">The color of the effect</param>
        /// <param name="life">The lifetime of the effect</param>
        public VisualEffect(Sprite sprite, Vector2 position, float rotation,
            float scale, float alpha, Color color, float life)
        {
            m_sprite = sprite;
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            this.alpha = alpha;
            this.color = color;
            this.maxLife = life;
            this.life = maxLife;
        }

        /// <summary>
        /// Updates this visual effect by updating the main sprite
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            // The sprite updates first, and a finished sprite ends the effect even with life left.
            m_sprite.Update(elapsedSeconds);

            if (m_sprite.Finished)
            {
                this.Finished = true;
            }

            // Finished is set on the update after life reaches 0 or below. An effect therefore
            // lasts one update past its life.
            if (maxLife > 0)
            {
                if (life > 0)
                {
                    life -= elapsedSeconds;
                }
                else
                {
                    this.Finished = true;
                }
            }
        }

        /// <summary>
        /// Draws the sprite using the camera with scale and alpha applied
        /// </summary>
        /// <param name="spriteBatch"></param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // The colour's own alpha is replaced by alpha × 255, truncated, so 0.5 gives 127. The
            // RGB channels pass through unchanged.
            m_sprite.Draw(spriteBatch, position, new Color((int)color.R, (int)color.G, (int)color.B, (int)((byte)(255f * this.alpha))), rotation, scale);
        }
    }
}
