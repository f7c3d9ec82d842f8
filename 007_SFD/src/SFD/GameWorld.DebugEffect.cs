using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    public partial class GameWorld
    {
        private BasicEffect m_simpleColorEffect;

        /// <summary>
        /// Gets the effect the Box2D debug shapes are drawn with (created on first use).
        /// </summary>
        internal BasicEffect b2_simpleColorEffect
        {
            get
            {
                if (m_simpleColorEffect == null)
                {
                    m_simpleColorEffect = new BasicEffect(m_graphicsDevice);
                    m_simpleColorEffect.VertexColorEnabled = true;
                }
                return m_simpleColorEffect;
            }
        }
    }
}
