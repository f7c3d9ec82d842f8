using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using Microsoft.Xna.Framework;

namespace SFD.Effects
{
    /// <summary>
    /// Contains a cloud effect
    /// </summary>
    public class Cloud : VisualEffect
    {
        /// <summary>
        /// The cloud texture
        /// </summary>
        private static Texture2D m_texture;

        /// <summary>
        /// Creates a new cloud with the basic cloud settings (no startAlpha or fadeDelay)
        /// </summary>
        /// <param name="position">The position of the cloud</param>
        /// <param name="direction">The direction of the cloud</param>
        /// <param name="color">The color of the cloud</param>
        /// <param name="scale">The scale of the cloud</param>
        public Cloud(Vector2 position, Vector2 direction, Color color, float scale)
            : this(position, direction, color, scale, 0.5f)
        {
        }

        /// <summary>
        /// Creates a new cloud with the basic cloud settings (no startAlpha or fadeDelay)
        /// </summary>
        /// <param name="position">The position of the cloud</param>
        /// <param name="direction">The direction of the cloud</param>
        /// <param name="color">The color of the cloud</param>
        /// <param name="scale">The scale of the cloud</param>
        /// <param name="fadeSpeed">The fade speed in percentage/sec</param>
        public Cloud(Vector2 position, Vector2 direction, Color color, float scale, float fadeSpeed)
            : this(position, direction, color, scale, 0.2f, 0f, fadeSpeed)
        {
        }

        /// <summary>
        /// Creates a new cloud with the given cloud settings
        /// </summary>
        /// <param name="position">The position of the cloud</param>
        /// <param name="direction">The direction of the cloud</param>
        /// <param name="color">The color of the cloud</param>
        /// <param name="scale">The scale of the cloud</param>
        /// <param name="startAlpha">The alpha value to start the cloud with</param>
        /// <param name="fadeDelay">The time in seconds until the cloud should start fading</param>
        /// <param name="fadeSpeed">The fade speed in percentage/sec</param>
        public Cloud(Vector2 position, Vector2 direction, Color color, float scale, float startAlpha, float fadeDelay, float fadeSpeed)
            : this(new Sprite(Cloud.GetTexture()), position, direction, color, scale, startAlpha, fadeDelay, fadeSpeed)
        {
        }

        /// <summary>
        /// Creates a new cloud with the given cloud settings
        /// </summary>
        /// <param name="sprite">The sprite to use with the cloud effect</param>
        /// <param name="position">The position of the cloud</param>
        /// <param name="direction">The direction of the cloud</param>
        /// <param name="color">The color of the cloud</param>
        /// <param name="scale">The scale of the cloud</param>
        /// <param name="startAlpha">The alpha value to start the cloud with</param>
        /// <param name="fadeDelay">The time in seconds until the cloud should start fading</param>
        /// <param name="fadeSpeed">The fade speed in percentage/sec</param>
        public Cloud(Sprite sprite, Vector2 position, Vector2 direction, Color color, float scale, float startAlpha, float fadeDelay, float fadeSpeed)
            : base(sprite, position)
        {
            this.color = color;
            // An offset from EffectHandler.GetRandomAngle is added so that clouds spawned with the
            // same direction spread apart.
            this.direction = direction + EffectHandler.GetRandomAngle(-1f, 1f);
            this.rotation = 0f;
            // Scale is jittered by ±10%, so a requested scale of 1 gives 0.9 to 1.1.
            this.scale = Constants.RANDOM.NextFloat(scale * 0.9f, scale * 1.1f);
            // The fade rate is multiplied by startAlpha, so the fade duration is independent of
            // startAlpha. With fadeSpeed 0.5 it is about 1 / (0.5 × 0.75..1.25), roughly 1.6 to
            // 2.7 s.
            this.fadeSpeed = fadeSpeed * startAlpha * Constants.RANDOM.NextFloat(0.75f, 1.25f);
            this.alpha = startAlpha;
            this.fadeTimer = fadeDelay;

            // The default speed of 8 becomes 6 to 10.
            this.speed *= Constants.RANDOM.NextFloat(0.75f, 1.25f);
        }

        /// <summary>
        /// Update the cloud movement and fading
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);

            // The cloud moves before its speed decays, so the first update uses the full speed.
            this.position += this.direction * this.speed * elapsedSeconds;

            // Speed drains by speedLoss, which itself eases off below. With speed 8 and speedLoss
            // 8, speed reaches zero after about 1 s.
            if (this.speed > 0)
            {
                this.speed -= this.speedLoss * elapsedSeconds;
            }
            else
            {
                this.speed = 0;
            }

            // speedLoss falls by 0.5 per second, from 8 to 0 in 16 s.
            if (this.speedLoss > 0)
            {
                this.speedLoss -= elapsedSeconds * 0.5f;
            }
            else
            {
                this.speedLoss = 0;
            }

            // ySpeed starts at 0 and only decreases, so Y grows at an increasing rate.
            // yAcceleration falls from 14 by 2.5 per second and reaches 0 after 5.6 s. That leaves
            // ySpeed at about -39.2.
            this.position.Y -= this.ySpeed * elapsedSeconds;
            this.ySpeed -= this.yAcceleration * elapsedSeconds;

            if (this.yAcceleration > 0)
            {
                this.yAcceleration -= elapsedSeconds * 2.5f;
            }
            else
            {
                this.yAcceleration = 0f;
            }

            // growSpeed is 0 unless a subclass sets it. The 0.1 floor keeps a negative growSpeed
            // from shrinking the cloud to nothing or flipping it.
            this.scale = Math.Max(0.1f, this.scale + this.growSpeed * elapsedSeconds);

            // Fading starts only once fadeTimer runs out. The fade rate then creeps up by 0.002
            // per second each second.
            if (this.fadeTimer <= 0)
            {
                this.alpha -= this.fadeSpeed * elapsedSeconds;
                fadeSpeed += elapsedSeconds * 0.002f;
            }
            else
            {
                this.fadeTimer -= elapsedSeconds;
            }

            // Only alpha ends the cloud here. Base Update may already have ended it when the
            // sprite finished.
            if (alpha <= 0)
            {
                this.Finished = true;
            }
        }

        /// <summary>
        /// Loads the cloud texture if not already loaded
        /// </summary>
        /// <returns>The cloud texture</returns>
        private static Texture2D GetTexture()
        {
            // The texture is loaded on first use and shared by all clouds.
            if (Cloud.m_texture == null)
            {
                Cloud.m_texture = Textures.GetTexture("cloud");
            }
            return Cloud.m_texture;
        }

        protected Vector2 direction;

        /// <summary>
        /// How long the cloud should fade after
        /// </summary>
        protected float fadeDelay;
        /// <summary>
        /// How long until the cloud should start fading
        /// </summary>
        protected float fadeTimer;
        /// <summary>
        /// Determines how fast the cloud should fade out
        /// </summary>
        protected float fadeSpeed;
        /// <summary>
        /// Determines how fast the cloud should travel
        /// </summary>
        protected float speed = 8;
        /// <summary>
        /// Determines how fast the travel speed should decrease
        /// </summary>
        protected float speedLoss = 8;
        /// <summary>
        /// Determines the y-depth
        /// </summary>
        protected float ySpeed;
        /// <summary>
        /// Determines how fast the cloud should decrease its depth
        /// </summary>
        protected float yAcceleration = 14;
        /// <summary>
        /// Determines how fast the cloud should increase its size over time
        /// </summary>
        protected float growSpeed;
    }
}
