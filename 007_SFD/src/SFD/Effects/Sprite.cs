/*
 * Wraps one BasicAnimation, advancing it and copying its Finished flag. When drawing, it
 * multiplies the given scale by the camera zoom. The texture constructor wraps the whole texture
 * at 0 fps, with a frame size equal to the texture size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
	public class Sprite
	{
        public BasicAnimation Animation;

        public bool Finished;

		public Sprite( BasicAnimation animation )
		{
			Animation = animation;
		}

		public Sprite( Texture2D texture )
            : this( new BasicAnimation( texture, false, texture.Width, texture.Height, 0f, false ) )
		{
            
		}

		public void Update( float elapsedSeconds )
		{
            Animation.Update( elapsedSeconds );
			// Finished is copied only here, so it stays out of date until the next Update.
			Finished = Animation.Finished;
		}

        public void Draw(SpriteBatch spriteBatch,Vector2 worldPosition,Color color,float rotation,float scale)
		{
            // A scale of 1 at zoom 2 is drawn at 2, which keeps effects sized to the world.
            Animation.Draw( spriteBatch, worldPosition, color, rotation, scale * Camera.Zoom );
		}
	}
}
