/*
 * A scrap that first moves quickly along +Y to a random altitude and then drifts back slowly.
 * Meanwhile it sways on a sine curve around its spawn X, and the sway amplitude keeps shrinking.
 * After a delay it shrinks and fades until alpha or scale reaches zero. One random factor sets
 * both the altitude and the drift speed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class ShredEffect : VisualEffect
    {
        protected float centerX;
        protected float radius = 4.5f;
        protected float angle;
        private float speed = 8f;
        protected float fadeTimer;
        protected float fadeSpeed = 3.5f;
        protected float shrinkSpeed = 0.15f;
        protected float fallSpeed;
        private bool falling;
        private float altitude;

        public ShredEffect( Vector2 position )
            : this( position, Color.White ) { }

        public ShredEffect( Vector2 position, Color color )
            : base( new Sprite( EffectAnimations.GetBasicAnimation( "shred" ) ), position )
        {
            alpha = 1f;
            scale = 0.75f;
            centerX = position.X;
            this.color = color;

            float rand = Constants.RANDOM.NextFloat( 0.25f, 1.75f );

            // rand is between 0.25 and 1.75. For example, rand 1 gives a rise of 20 units and a
            // fallSpeed of 5.
            altitude = position.Y + (20f * rand);
            fallSpeed = 5f * rand;

            rand = Constants.RANDOM.NextFloat( 0.9f, 1.1f );
            speed = 8f * rand;
            // (altitude − Y) / fallSpeed is always 20r/5r = 4 seconds. The new rand plus 0.1
            // scales that, so fading starts after about 4.0 to 4.8 seconds.
            fadeTimer = ( altitude - position.Y ) / fallSpeed * ( rand + 0.1f );

            rand = Constants.RANDOM.NextFloat( 0f, 1f );
            // The same random time advances both the animation and the sway phase, so scraps
            // spawned together do not move in step.
            m_sprite.Update( rand );
            Oscillate( rand );
        }

        public override void Update( float elapsedSeconds )
        {
            if ( !falling )
            {
                // The rise runs 50 times faster than the drift. fallSpeed 5 gives 250 units per
                // second, so a 20-unit rise takes 0.08 s.
                position.Y += fallSpeed * 50f * elapsedSeconds;
                if ( position.Y >= altitude ) falling = true;
            }
            else
            {
                position.Y -= fallSpeed * elapsedSeconds;
            }

            Oscillate( elapsedSeconds );

            if ( fadeTimer <= 0 )
            {
                scale -= shrinkSpeed * elapsedSeconds;
                alpha -= fadeSpeed * elapsedSeconds;

                // The fade speed grows slightly every frame, so fading speeds up over time.
                fadeSpeed += elapsedSeconds * 0.002f;

                if ( alpha <= 0 || scale <= 0 ) Finished = true;
            }
            else
            {
                fadeTimer -= elapsedSeconds;
            }

            base.Update( elapsedSeconds );
        }

        private void Oscillate( float elapsedSeconds )
        {
            position.X = centerX + (float)Math.Sin( angle ) * radius;
            angle += speed * elapsedSeconds;
            // The sway amplitude starts at 4.5 and loses 0.5 for each second passed to Oscillate.
            radius -= 0.5f * elapsedSeconds;
        }
    }
}
