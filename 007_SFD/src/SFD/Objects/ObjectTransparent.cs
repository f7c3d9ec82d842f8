/*
 * Draws an object semi-transparently and serves as the base for editor-visible objects such as
 * triggers. Draw uses either the object's decals or, when one is found, an alternative texture. It
 * applies a tint whose alpha is DrawAlpha and scales by camera zoom times DrawFactor, the inverse
 * of DrawScale.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.Objects
{
    public class ObjectTransparent : ObjectData
    {
        public Texture2D AlternativeTexture { get; private set; }
        public Vector2 AlternativeTextureOrigin { get; private set; }

        public float DrawAlpha { get; private set; }
        public float DrawScale { get; private set; }
        public float DrawFactor { get; private set; }

        /// <summary>
        /// Alpha defaults to 0.5; scale and factor start at 1, so textures draw at their own size.
        /// </summary>
        public ObjectTransparent(ObjectDataStartParams startParams, float alpha = 0.5f)
            : base(startParams)
        {
            this.DrawAlpha = alpha;
            this.DrawScale = 1.0f;
            this.DrawFactor = 1.0f;
        }

        /// <summary>
        /// Loads the texture named by MapObjectID plus "2X" and halves its drawn size: scale 2
        /// gives factor 0.5, so a double-resolution texture covers the same screen area.
        /// </summary>
        protected void Use2XTexture()
        {
            this.SetDrawScale(2.0f);
            this.SetAlternativeTexture(this.MapObjectID + "2X");
        }

        protected void SetDrawScale(float scale)
        {
            this.DrawScale = scale;
            this.DrawFactor = 1.0f / scale;
        }

        /// <summary>
        /// A null or empty name, or a name with no loaded texture, clears the alternative so Draw
        /// falls back to the decals. The origin is the texture's centre; for example, 64 by 32
        /// pixels gives (32, 16).
        /// </summary>
        protected void SetAlternativeTexture(string texture)
        {
            if(String.IsNullOrEmpty(texture))
            {
                this.AlternativeTexture = null;
                return;
            }

            if (Textures.TextureExist(texture))
            {
                this.AlternativeTexture = Textures.GetTexture(texture);
                this.AlternativeTextureOrigin = new Vector2((float)this.AlternativeTexture.Width, (float)this.AlternativeTexture.Height) * 0.5f;
            }
            else
            {
                this.AlternativeTexture = null;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            Vector2 worldPosition;
            // Solid-colour objects without an alternative texture draw only their first decal,
            // with the solid-colour origin and scale; this path needs at least one decal.
            if (this.TextureSolidColor && this.AlternativeTexture == null)
            {
                ObjectDecal decal = this.m_objectDecals[0];
                    worldPosition = decal.HaveOffset ? this.Body.GetWorldPoint(decal.LocalOffset) : this.Body.Position;
                    Camera.ConvertBox2DToScreen(ref worldPosition, out worldPosition);

                    Texture2D texture = decal.Texture;

                    spriteBatch.Draw(
                        texture,
                        worldPosition,
                        null,
                        new Color(0.5f, 0.5f, 0.5f, this.DrawAlpha),
                        -this.Body.GetAngle(),
                        m_solidColorOrigin,
                        Camera.Zoom * m_solidColorScale * this.DrawFactor, //Scale
                        base.m_faceDirectionSpriteEffect,
                        0.0f);
            }
            else
            {
                Color tint = new Color(0.5f, 0.5f, 0.5f, this.DrawAlpha);

                for (int i = 0; i < this.m_objectDecals.Count; i++)
                {
                    ObjectDecal decal = this.m_objectDecals[i];
                    worldPosition = decal.HaveOffset ? this.Body.GetWorldPoint(decal.LocalOffset) : this.Body.Position;
                    Camera.ConvertBox2DToScreen(ref worldPosition, out worldPosition);

                    Texture2D texture = decal.Texture;
                    Vector2 origin = decal.TextureOrigin;

                    // An alternative texture replaces every decal's texture and origin, while each
                    // decal keeps its own position.
                    if (this.AlternativeTexture != null)
                    {
                        texture = this.AlternativeTexture;
                        origin = this.AlternativeTextureOrigin;
                    }

                    spriteBatch.Draw(
                        texture,
                        worldPosition,
                        null,
                        tint,
                        -this.Body.GetAngle(),
                        origin,
                        Camera.Zoom * this.DrawFactor, //Scale
                        base.m_faceDirectionSpriteEffect,
                        0.0f);
                }
            }
        }
    }
}
