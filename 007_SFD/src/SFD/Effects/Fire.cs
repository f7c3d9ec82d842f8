using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    /// <summary>
    /// Contains an animated fire effect
    /// </summary>
    public class Fire: AnimatedEffect
    {
        /// <summary>
        /// The green component
        /// </summary>
        float g = 1;
        /// <summary>
        /// The blue component
        /// </summary>
        float b = 1;

        /// <summary>
        /// Creates a new animated fire
        /// </summary>
        /// <param name="position">The position of the fire</param>
        /// <param name="scale">The scale of the fire</param>
        public Fire(Vector2 position, float scale): base(EffectHandler.GetRandomId("Fire", 1, 3), position, Color.LightYellow, scale, 0)
        {
            
        }

        /// <summary>
        /// Updates this animated fire
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            // Finished still comes from the animation. The code below only recolours the flame.
            base.Update(elapsedSeconds);

            //Change color of effect
            if (b > 0)
            {
                // Blue drains at 4 per second, from 1 to 0 in 0.25 s. Green jumps to 0.8 as soon
                // as blue drops to 0.95 or below.
                b = MathHelper.Clamp(b - elapsedSeconds * 4, 0f, 1f);

                if (b <= 0.95f)
                {
                    g = 0.8f;
                }
            }
            if (g > 0 && b <= 0)
            {
                // Green fades only once blue is gone, taking about 0.53 s to go from 0.8 to 0.
                g = MathHelper.Clamp(g - elapsedSeconds * 1.5f, 0f, 1f);
            }

            // Components above 0.9 snap to 1, and green never drops below blue. Alpha follows
            // green, so the flame fades out as it turns red.
            color = new Color(1f, g > 0.9f ? 1f : MathHelper.Clamp(g, b, 1f), b > 0.9f ? 1f : b);
            color.A = color.G;
        }
    }
}
