using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.Effects
{
    /// <summary>
    /// Contain an animated effect from a sprite sheet
    /// </summary>
    public class AnimatedEffect : BaseEffect
    {
        /// <summary>
        /// Basic effect animation
        /// </summary>
        BasicAnimation animation;

        /// <summary>
        /// The effect scale
        /// </summary>
        protected float scale;
        /// <summary>
        /// The effect rotation
        /// </summary>
        protected float rotation;
        /// <summary>
        /// The effect color
        /// </summary>
        protected Color color;

        /// <summary>
        /// Creates a new animated sprite
        /// </summary>
        /// <param name="animationId">The sprite set id of the animation to use</param>
        /// <param name="worldPosition">The body position of this sprite</param>
        /// <param name="color">The color of this sprite</param>
        /// <param name="scale">The scale of this sprite</param>
        /// <param name="rotation">The rotation of this sprite</param>
        public AnimatedEffect(string animationId, Vector2 worldPosition, Color color, float scale, float rotation = 0)
        {
            // The animation is looked up by id once here. Update and Draw forward to it, so its
            // clock and its Finished state drive this effect.
            animation = EffectAnimations.GetBasicAnimation(animationId);

            this.WorldPosition = worldPosition;
            this.color = color;
            this.scale = scale;
            this.rotation = rotation;
        }

        /// <summary>
        /// Updates this animated sprite
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            animation.Update(elapsedSeconds);
            // Finished is copied from the animation on every update rather than latched, so the
            // effect ends exactly when the animation reports finished.
            this.Finished = animation.Finished;
        }

        /// <summary>
        /// Updates this animated sprite
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        /// <param name="position">The world position of the sprite</param>
        public void Update(float elapsedSeconds, Vector2 position)
        {
            // The position is set before stepping, so callers can keep the effect attached to a
            // moving point.
            this.WorldPosition = position;
            this.Update(elapsedSeconds);
        }

        /// <summary>
        /// Draws the animated sprite
        /// </summary>
        /// <param name="spriteBatch">The sprite batch to draw with</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Scale is multiplied by the camera zoom, so scale 2 at zoom 1.5 draws at 3 times
            // texture size.
            animation.Draw(spriteBatch, this.WorldPosition, this.color, this.rotation, this.scale * SFD.Camera.Zoom);
        }
    }
}
