/*
 * Two decorative objects with custom drawing. The search light draws each of its decals tinted
 * gray and overlays a light shaft texture on each. Both swing back and forth by the cosine of a
 * phase that advances with elapsed time at a random rate for each instance. The gradient draws
 * through the base drawing with a fixed light gray tint.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Materials;
using SFD.Objects;
using SFD.Weapons;
using SFD.Projectiles;
using SFDGameScriptInterface;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
    public class ObjectSearchLight : ObjectData
    {
        /// <summary>
        /// Phase in radians, with a random start so lights do not swing in step. m_speed is the
        /// phase gained per unit of ms passed to Draw.
        /// </summary>
        float m_angle = 0;
        float m_speed = 0;
        Texture2D m_lightShaftTexture;

        //Object functions
        public ObjectSearchLight(ObjectDataStartParams startParams) : base(startParams)
        {
            m_angle = Constants.RANDOM.NextFloat(0, (float)(2 * Math.PI));
            m_speed = Constants.RANDOM.NextFloat(0.0005f, 0.001f);
            m_lightShaftTexture = SFD.Tiles.Textures.GetTexture("LightShaftSearchLight");
        }

        //ObjectData functions
        public override void Initialize()
        {
            // The light is drawn even when outside the camera area.
            DrawOutsideCameraArea = DrawOutsideEnum.Always;
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The phase wraps at 2π. At the highest speed, 0.001, one full swing takes about 6283
            // ms.
            m_angle = (m_angle + ms * m_speed) % (float)(2 * Math.PI);
            // The rotation stays within 0.25 radians either side of the negated body angle.
            float shaftRotation = -Body.GetAngle() + (float)Math.Cos(m_angle) * 0.25f;
            foreach (ObjectDecal decal in this.GetDecals())
            {
                Vector2 decalPosition;
                // Decals with an offset are placed at their local offset transformed by the body;
                // the others sit at the body origin.
                if (decal.HaveOffset)
                {
                    //Translate local to world
                    decalPosition = Body.GetWorldPoint(decal.LocalOffset);
                }
                else
                {
                    decalPosition = Body.Position;
                }
                Camera.ConvertBox2DToScreen(ref decalPosition, out decalPosition);
                Vector2 decalOrigin = new Vector2(decal.Texture.Width * 0.5f, decal.Texture.Height * 0.5f);

                //Object
                spriteBatch.Draw(decal.Texture, decalPosition, null, Color.Gray, shaftRotation, decalOrigin, Camera.Zoom, m_faceDirectionSpriteEffect, 0.0f);

                //Light shaft
                spriteBatch.Draw(m_lightShaftTexture, decalPosition, null, new Color(244, 244, 244), shaftRotation, new Vector2(12, 522), Camera.Zoom, m_faceDirectionSpriteEffect, 0.0f);
            }
        }
    }

    public class ObjectGradient : ObjectData
    {
        public ObjectGradient(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            base.Draw(spriteBatch, ms, new Color(224, 224, 224));
        }
    }
}
