/*
 * Draws every decal of a far-background object centered on its texture, in grey, at the body's
 * world position and negated angle, scaled by the camera zoom.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using SFD.Tiles;

namespace SFD.Objects
{
    public class ObjectFarBgBlimp : ObjectData
    {
        private float m_y;

        public ObjectFarBgBlimp(ObjectDataStartParams startParams)
            : base(startParams)
        {
            // The starting phase is random in 0 to 2π, so separate instances begin at different
            // points of the cycle.
            this.m_y = Constants.RANDOM.NextFloat(0,(2.0f * MathHelper.Pi));
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The phase advances 1 radian per second of ms and wraps at 2π, so 6.2 plus 0.1
            // becomes about 0.017.
            this.m_y += (ms * 0.001f);
            this.m_y = this.m_y % MathHelper.TwoPi;

            float angle = this.Body.GetAngle();
            double sin = Math.Cos(this.m_y);

            foreach (ObjectDecal od in this.GetDecals())
            {
                Vector2 position = od.HaveOffset ? this.Body.GetWorldPoint(od.LocalOffset) : this.Body.Position;
                Camera.ConvertBox2DToScreen(ref position, out position);

                Vector2 origin = new Vector2(od.Texture.Width * 0.5f, od.Texture.Height * 0.5f);
                spriteBatch.Draw(od.Texture, position, null, Color.Gray, -this.Body.GetAngle(), origin, Camera.Zoom, this.m_faceDirectionSpriteEffect, 0);
            }
        }
    }
}
