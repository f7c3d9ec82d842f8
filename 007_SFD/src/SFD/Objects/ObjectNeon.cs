/*
 * Neon sign that draws only its decals, with a grey tint pulsing on a sine wave, instead of the
 * electric base drawing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SFD.Objects
{
    /// <summary>
    /// Neon light that draws its decals with a slowly pulsing brightness
    /// </summary>
    public class ObjectNeon : ObjectElectric
    {
        float m_pulseSpeed = 0.0025f;
        float m_angle = 0;

        public ObjectNeon(ObjectDataStartParams startParams) :
            base(startParams)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // At 0.0025 radians per ms a full pulse takes about 2513 ms, and the modulo keeps the
            // angle within one turn.
            m_angle = (m_angle + ms * m_pulseSpeed) % MathHelper.TwoPi;
            // Brightness swings between 0.5 and 0.6.
            float i = 0.55f + ((float)Math.Sin(m_angle)) * 0.05f;
            Vector2 bodyPos;
            foreach (ObjectDecal decal in m_objectDecals)
            {
                bodyPos = (decal.HaveOffset ? this.Body.GetWorldPoint(decal.LocalOffset) : this.Body.Position);
                Camera.ConvertBox2DToScreen(ref bodyPos, out bodyPos);

                spriteBatch.Draw(decal.Texture, bodyPos, null,
                    new Color(i, i, i), -this.Body.GetAngle(), decal.TextureOrigin, Camera.Zoom, m_faceDirectionSpriteEffect, 0.0f);
            }
        }
    }
}
