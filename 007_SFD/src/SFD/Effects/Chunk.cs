using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SFD.Tiles;

namespace SFD.Effects
{
    /// <summary>
    /// Contains a chunk/brick effect used when things are destroyed
    /// </summary>
    public class Chunk : VisualEffect
    {
        /// <summary>
        /// Creates a new chunk
        /// </summary>
        /// <param name="position">The position of the chunk</param>
        /// <param name="color">The sprite color</param>
        /// <param name="scale">The scale</param>
        public Chunk(Vector2 position, Color color, float scale)
            : base(new Sprite(Constants.WhitePixel), position)
        {
            this.color = color;
            // The start scale is random between 1 and 1.75. At shrinkSpeed 0.1 per second,
            // shrinking alone would take 10 to 17.5 s to end the chunk, so the alpha fade normally
            // ends it first.
            this.scale = Constants.RANDOM.NextFloat(1f, 1.75f);
            this.alpha = 1f;

            position.Y -= 24;

            this.xDir = Constants.RANDOM.Next() == 1 ? -1 : 1;
            this.xSpeed = Constants.RANDOM.NextFloat(-32, 32);
            this.ySpeed = Constants.RANDOM.NextFloat(64, 128);
            this.xDeacceleration = 0.5f;
            this.life = 1;

            m_sprite.Animation.GoToRandomFrame();
        }

        /// <summary>
        /// Updates this chunk
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            base.Update(elapsedSeconds);

            // Both speeds are per second and scaled by elapsed time. ySpeed starts at 64 to 128
            // and loses 200 per second, so it changes sign after 0.32 to 0.64 s.
            this.xSpeed -= xDeacceleration * elapsedSeconds;
            this.ySpeed -= gravity * elapsedSeconds;

            //Calculate the direction vector
            Vector2 dir = new Vector2(this.xSpeed * this.xDir, this.ySpeed);

            position += (dir) * elapsedSeconds;

            // Alpha holds at 1 for the first second. After that it drops by 6 per second, so a
            // chunk lasts about 1.17 s.
            if (this.fadeTimer > 0)
            {
                this.fadeTimer -= elapsedSeconds;
            }
            else
            {
                this.alpha -= this.fadeSpeed * elapsedSeconds;
            }

            this.life -= elapsedSeconds;
            this.scale -= this.shrinkSpeed * elapsedSeconds;

            // Whichever of alpha or scale reaches zero first ends the chunk. Base Update can also
            // end it when the sprite finishes.
            if (this.alpha <= 0 || this.scale <= 0)
            {
                this.Finished = true;
            }
        }

        //Time in seconds until this chunk starts fading
        private float fadeTimer = 1;
        //Handles the chunk's alpha decrease over time
        private float fadeSpeed = 6;
        //The movement on the x-axis used each frame
        private int xDir;
        //The speed of the x-motion which decreases over time
        private float xSpeed;
        //The x deacceleration
        private float xDeacceleration;
        //The y speed used each frame
        private float ySpeed;
        //The chunks gravity in pixels per second
        private float gravity = 200;

        private float shrinkSpeed = 0.1f;
    }
}
