/*
 * Moves exactly like ShredEffect but swaps in the "paper" animation after the base constructor has
 * already randomized the shred sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class PaperEffect : ShredEffect
    {
        public PaperEffect( Vector2 position )
            : base( position )
        {
            m_sprite = new Sprite( EffectAnimations.GetBasicAnimation( "paper" ) );
        }
    }
}
