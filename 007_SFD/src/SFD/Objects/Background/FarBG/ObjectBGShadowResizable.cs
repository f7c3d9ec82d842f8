/*
 * Draws a grey shadow decal whose size is set in steps of 8 units through width and height
 * properties. Each property change multiplies the step count by 8, and UpdateDrawingValues then
 * recomputes the origin and scale that Draw passes to SpriteBatch. Draw places the texture at the
 * body's world position and negated angle.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace SFD.Objects
{
    public class ObjectBGShadowResizable : ObjectData
    {
        private int m_Width = 8;
        private int m_Height = 8;

        private Vector2 m_scale = Vector2.One;
        private Vector2 m_origin = Vector2.Zero;

        public ObjectBGShadowResizable(ObjectDataStartParams startParams)
            : base(startParams)
        {
            this.UpdateDrawingValues();
        }

        private void UpdateDrawingValues()
        {
            //4 = 8 /2
            this.m_origin = new Vector2(4f);

            //Calculate the correct offset depending on size of object
            this.m_origin.X = (4f / this.m_Width) * 8f;
            // The origin shrinks as the size grows: height property 2 gives m_Height 16, so
            // origin.Y = 4 / 16 * 8 = 2, while scale.Y becomes 2.0002.
            this.m_origin.Y = (4f / this.m_Height) * 8f;

            //Have to adjust scale a little because there seems to be some rounudp error in drawing batch
            //resulting in small offsets between shadows
            this.m_scale = new Vector2(((float)this.m_Width / 8f) * 1.0001f, ((float)this.m_Height / 8f) * 1.0001f);
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.BGShadow_Width)
            {
                // The property value is a step count, so value 3 gives m_Width 24, origin.X of
                // about 1.33 and scale.X of about 3.0003.
                this.m_Width = (int)propertyChanged.Value * 8;
            }
            else if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.BGShadow_Height)
            {
                this.m_Height = (int)propertyChanged.Value * 8;
            }
            this.UpdateDrawingValues();
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            ObjectDecal od = this.m_objectDecals[0];
            // Only the first decal is drawn, at its offset turned into a world point through the
            // body, or else at the body position.
            Vector2 position = od.HaveOffset ? this.Body.GetWorldPoint(od.LocalOffset) : this.Body.Position;
            Camera.ConvertBox2DToScreen(ref position, out position);
            float angle = -this.Body.GetAngle();
            spriteBatch.Draw(od.Texture, position, null, Color.Gray, angle, this.m_origin, Camera.Zoom * this.m_scale, this.m_faceDirectionSpriteEffect, 0);
        }
    }
}
