/*
 * Draws a background searchlight whose beam sways slowly back and forth around the angle of its
 * physics body. Each instance starts at a random phase and sway speed, and Draw advances that
 * phase by the elapsed milliseconds before drawing every decal.
 */
namespace SFD.Objects
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SFD;
    using System;

    public class ObjectFarBgSearchlight : ObjectData
    {
        /// <summary>
        /// Sway phase in radians, kept in [0, 2π).
        /// </summary>
        private float m_angle;
        /// <summary>
        /// Phase advance per millisecond, between 0.0005 and 0.001 rad/ms, so one full sway cycle
        /// takes roughly 6.3 to 12.6 seconds.
        /// </summary>
        private float m_speed;

        public ObjectFarBgSearchlight(ObjectDataStartParams startParams) : base(startParams)
        {
            // A random starting phase keeps several searchlights in one map from moving in step.
            this.m_angle = Constants.RANDOM.NextFloat(0f, 6.2831855f);
            this.m_speed = Constants.RANDOM.NextFloat(0.0005f, 0.001f);
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // At speed 0.001 and 16 ms per frame the phase moves 0.016 rad per frame, and the
            // modulo wraps it back into one turn.
            this.m_angle = (this.m_angle + (ms * this.m_speed)) % 6.2831855f;
            // The cosine keeps the sway within ±0.25 rad of the negated body angle.
            float rotation = -base.Body.GetAngle() + (((float) Math.Cos((double) this.m_angle)) * 0.25f);
            foreach (ObjectDecal decal in this.GetDecals())
            {
                Vector2 decalPosition = decal.HaveOffset ? base.Body.GetWorldPoint(decal.LocalOffset) : base.Body.Position;
                Camera.ConvertBox2DToScreen(ref decalPosition, out decalPosition);
                // The origin is the bottom centre of the texture, so the beam pivots at its base;
                // the draw position is then shifted by half the texture height, scaled by zoom.
                Vector2 origin = new Vector2(((float) decal.Texture.Width) * 0.5f, (float) decal.Texture.Height);
                spriteBatch.Draw(decal.Texture, decalPosition + (new Vector2(0f, (float) (decal.Texture.Height / 2)) * Camera.Zoom), null, new Color(0xe0, 0xe0, 0xe0), rotation, origin, Camera.Zoom, base.m_faceDirectionSpriteEffect, 0f);
            }
        }
    }
}
