/*
 * A particle that starts 16 to 32 units higher on Y than its spawn point, on a random animation
 * frame, and moves toward lower Y at m_fallSpeed units per second, with a life drawn between 5 and
 * 7 seconds and counted down each update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class LightParticle : VisualEffect
    {
        /// <summary>
        /// Units per second. Update applies it as a negative Y velocity.
        /// </summary>
        float m_fallSpeed = 7f;

        public LightParticle( Vector2 position, Color color )
            : base( new Sprite( EffectAnimations.GetBasicAnimation( "cloth_particle" ) ), position, color )
        {
            maxLife = Constants.RANDOM.NextFloat(5f, 7f);
            life = maxLife;
            float newY = this.position.Y + Constants.RANDOM.NextFloat(16f,32f);
            this.position = new Vector2(this.position.X,newY);
            Constants.RANDOM.NextFloat();
            this.m_sprite.Animation.GoToRandomFrame();
        }

        public override void Update( float elapsedSeconds )
        {
            Vector2 gravity = new Vector2(0f, -m_fallSpeed);
            position += gravity * elapsedSeconds;
            life -= elapsedSeconds;
            base.Update( elapsedSeconds );
        }
    }
}
