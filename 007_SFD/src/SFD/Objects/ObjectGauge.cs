/*
 * Draws a gauge needle that wobbles around a random resting angle. The constructor fixes the
 * needle texture, its screen-space offset, a random resting offset and a jitter amplitude. Draw
 * flips the sign of the jitter every 50 ms of drawing.
 */
using System;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using Microsoft.Xna.Framework;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace SFD.Objects
{
    public class ObjectGauge : ObjectData
    {
        Texture2D m_handTexture;
        Vector2 m_handPosition = Vector2.Zero;
        float m_handRotationOffset;
        float m_handRotation;
        float m_timer;

        public ObjectGauge(ObjectDataStartParams startParams, string gaugeID, Vector2 handPosition, float jitter) : base(startParams)
        {
            m_handPosition = handPosition;
            // The resting offset is drawn from ±π/4 radians, which is ±45 degrees.
            m_handRotationOffset = Constants.RANDOM.NextFloat(-1f / 8f * 2f * (float)Math.PI, 1f / 8f * 2f * (float)Math.PI);
            m_handTexture = Textures.GetTexture(gaugeID);
            // Jitter is a fraction of π; a jitter of 0.01 swings the needle between about +0.031
            // and -0.031 radians.
            m_handRotation = (float)Math.PI * jitter;
            // A random start spreads the flip times across gauges.
            m_timer = Constants.RANDOM.NextFloat(0, 100.0f);
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            base.Draw(spriteBatch, ms);

            if (m_timer <= 0.0f)
            {
                // Adding 50 instead of resetting keeps any overshoot: a timer at -5 becomes 45.
                m_timer += 50.0f;
                m_handRotation = -m_handRotation;
            }
            m_timer -= ms;


            Vector2 pos = Body.Position;
            Camera.ConvertBox2DToScreen(ref pos, out pos);
            // The hand offset is added after conversion to screen pixels, so it is neither scaled
            // by zoom nor rotated with the body.
            spriteBatch.Draw(m_handTexture, pos + m_handPosition, null, ColorCorrection.CreateCustom(Color.Gray), Body.Rotation + m_handRotationOffset + m_handRotation, new Vector2(m_handTexture.Width / 2, m_handTexture.Height / 2), Camera.Zoom, this.m_faceDirectionSpriteEffect, 0);
        }
    }
}
