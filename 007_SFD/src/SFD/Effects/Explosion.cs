/*
 * Plays one explosion made of seven animated blasts: six on a ring around the given point and one
 * at its centre. Each blast waits for its own random delay before it starts. Update counts each
 * delay down and advances a blast only once its delay has reached zero. Draw shows only blasts
 * that have started and are not yet finished.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;
using Microsoft.Xna.Framework;

namespace SFD.Effects
{
    public class Explosion : BaseEffect
    {
        private AnimatedEffect[] blasts;
        private float[] delays;
        private int blastCount = 7;
        private float blastDistance = 15;

        public Explosion(Vector2 worldPosition)
        {
            blasts = new AnimatedEffect[blastCount];
            delays = new float[blastCount];

            // The last slot is kept for the middle burst, so the ring holds blastCount - 1 = 6
            // blasts spaced 60 degrees apart; for example i = 2 gives an angle of 2π/3, offset 15
            // units from the centre before the 4-unit jitter.
            for (int i = 0; i < blastCount - 1; i++)
            {
                delays[i] = Constants.RANDOM.NextFloat(0.15f);
                double angle = ((Math.PI * 2) / (blastCount - 1)) * i;
                Vector2 pos = worldPosition + (new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * blastDistance);
                pos = EffectHandler.GetRandomPosition(pos, 4);
                blasts[i] = new AnimatedEffect(EffectHandler.GetRandomId("Explo", 1, 3), pos, Color.White, 1f);
            }

            //Middle burst
            delays[blastCount - 1] = (float)(Constants.RANDOM.NextDouble() * 0.15);
            blasts[blastCount - 1] = new AnimatedEffect(EffectHandler.GetRandomId("Explo", 1, 3), EffectHandler.GetRandomPosition(worldPosition, 4), Color.White, 1f);
        }

        public override void Update(float elapsedSeconds)
        {
            for (int i = 0; i < blastCount; i++)
            {
                delays[i] -= elapsedSeconds;

                if(delays[i] <= 0)
                {
                    blasts[i].Update(elapsedSeconds);
                }
            }

            // Returns while any blast is still running, so Finished is set only after all seven
            // blasts are done.
            for (int i = 0; i < blastCount; i++)
            {
                if (!blasts[i].Finished)
                    return;
            }

            Finished = true;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < blastCount; i++)
            {
                if (delays[i] <= 0 && !blasts[i].Finished)
                {
                    blasts[i].Draw(spriteBatch);
                }
            }
        }
    }
}
