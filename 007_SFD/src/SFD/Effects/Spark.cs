/*
 * A streak that moves in a straight line at 128 units per second times the direction passed in,
 * rotated to face that direction. It keeps alpha 0.9 for a randomized delay, then loses 10 alpha
 * per second, so it vanishes in about 0.09 s. All sparks share one texture, loaded on first use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class Spark : VisualEffect
    {
        protected Vector2 direction;

        protected float speed = 128f;
        protected float fadeSpeed = 10f;
        protected float fadeTimer = 0.3f;

        private static Texture2D m_sparkTexture;
        
        /// <summary>
        /// The texture is fetched on first use and cached in a static field shared by every Spark.
        /// </summary>
        private static Texture2D GetSparkSprite()
        {
            if ( m_sparkTexture == null )
            {
                m_sparkTexture = Tiles.Textures.GetTexture( "spark" );
            }
            return m_sparkTexture;
        }

        public Spark( Vector2 worldPosition, Vector2 direction, float life )
            : base( new Sprite( GetSparkSprite() ), worldPosition )
        {
            alpha = 0.9f;

            position = worldPosition;
            this.direction = direction;
            Vector2.Normalize( direction );

            // The given life is scaled by 0.75 to 1.25. With the default of 10, the delay lands
            // between 7.5 and 12.5 seconds.
            fadeTimer = life * Constants.RANDOM.NextFloat( 0.75f, 1.25f );
            // Y is negated so the sprite faces its direction on the screen's downward Y axis.
            rotation = (float)Math.Atan2( -direction.Y, direction.X );
        }

        public Spark( Vector2 worldPosition, Vector2 direction )
            : this( worldPosition, direction, 10f ) { }

        public override void Update( float elapsedSeconds )
        {
            base.Update( elapsedSeconds );

            // Movement uses the direction field exactly as passed in, so that vector's length
            // multiplies the 128 speed.
            position += ( direction * speed * elapsedSeconds );

            if ( fadeTimer > 0f )
            {
                fadeTimer -= elapsedSeconds;
            }
            else
            {
                alpha -= fadeSpeed * elapsedSeconds;
            }
            if ( alpha <= 0 ) Finished = true;
        }
    }
}
