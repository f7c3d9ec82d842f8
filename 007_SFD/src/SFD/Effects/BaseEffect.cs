using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SFD.Tiles;

namespace SFD.Effects
{
    /// <summary>
    /// A basic visual effect class
    /// </summary>
    public class BaseEffect
    {
        /// <summary>
        /// Subclasses set this from their own timers or animations to end the effect.
        /// </summary>
        public bool Finished; //Whether the effect have finished
        public bool DoDraw = true; //Whether the effect should be drawn
        public Vector2 WorldPosition = Vector2.Zero; //The position of the effect
        /// <summary>
        /// Every effect starts on layer 19 unless a subclass overwrites it.
        /// </summary>
        public int CategoryLayer = 19; //Determines at which point an effect should be drawn

        /// <summary>
        /// Updates this effect
        /// </summary>
        /// <param name="elapsedSeconds">The seconds passed since the last frame</param>
        public virtual void Update(float elapsedSeconds)
        {
        }

        /// <summary>
        /// Draws this effect
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to use</param>
        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Disposes any resources specific to this effect
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
