/*
 * Draws an analogue clock whose hour and minute hands follow the local system time, on top of the
 * normal body drawing. The constructor looks up the hand textures by adding _H and _M to the tile
 * key. Each hand pivots on its bottom-centre pixel at the body's screen position and turns along
 * with the body.
 */
using System;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Effects;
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
    public class ObjectClockFace : ObjectData
    {
        Texture2D m_handTextureHour;
        Texture2D m_handTextureMinute;
        Texture2D m_handTextureSecond;
        Vector2 m_originH;
        Vector2 m_originM;
        Vector2 m_originS;

        public ObjectClockFace(ObjectDataStartParams startParams) : base(startParams)
        {
            string handKeyH = Tile.Key + "_H";
            string handKeyM = Tile.Key + "_M";
            m_handTextureHour = Textures.GetTexture(handKeyH);
            m_handTextureMinute = Textures.GetTexture(handKeyM);

            // Putting the origin at bottom centre makes the hand rotate about its base; for a 4x20
            // texture the origin is (2, 19).
            m_originH = new Vector2(m_handTextureHour.Width / 2f, m_handTextureHour.Height - 1);
            m_originM = new Vector2(m_handTextureMinute.Width / 2f, m_handTextureMinute.Height - 1);
        }

        public override void Initialize()
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            base.Draw(spriteBatch, ms);

            Vector2 pos = Body.Position;
            Camera.ConvertBox2DToScreen(ref pos, out pos);
            pos -= new Vector2(1, 1);

            float rotation;
            float scale = 1.0f;

            // The body angle is negated, as for decals in the other objects here, so the hands
            // tilt with the clock.
            rotation = -Body.GetAngle();
            // Each hour is 30 degrees. Hour runs from 0 to 23, so 15 gives 450 degrees, which is
            // the same position as 3 o'clock.
            rotation += 30f / 360f * DateTime.Now.Hour * (float)(2.0f * Math.PI);
            // Each minute adds half a degree to the hour hand, so at 3:30 the hand points at 90 +
            // 15 = 105 degrees.
            rotation += 0.5f / 360f * DateTime.Now.Minute * (float)(2.0f * Math.PI);
            spriteBatch.Draw(m_handTextureHour, pos, null, Color.Gray, rotation, m_originH, Camera.Zoom * scale, this.m_faceDirectionSpriteEffect, 0);

            rotation = -Body.GetAngle();
            // Each minute is one sixtieth of a full turn, or 6 degrees; at 30 minutes the hand
            // points straight down.
            rotation += 1 / 60f * DateTime.Now.Minute * (float)(2.0f * Math.PI);
            spriteBatch.Draw(m_handTextureMinute, pos, null, Color.Gray, rotation, m_originM, Camera.Zoom * scale, this.m_faceDirectionSpriteEffect, 0);
        }
    }
}
