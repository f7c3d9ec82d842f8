/*
 * Keeps each object in one layer of its draw category and draws it with the physics body's
 * position and rotation. The same render-layer lookup also backs the editor's layer locking. Layer
 * membership is the object's place in a layer's Items list, and that list order is the draw order.
 * GetRenderLayer resolves LocalDrawCategory and LocalRenderLayer on each call, so all the layer
 * methods see the current pair. DrawBase uses the colored texture when there is one, draws either
 * the animation frame or the plain texture, and then draws the decals. The editor helpers test
 * hits and selection rectangles against the body's fixtures and world bounds.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    public partial class ObjectData
    {
        #region Render layers
        /// <summary>
        /// Set to -1 by RemoveFromRenderLayer; any negative value makes GetRenderLayer return null,
        /// so the object counts as being in no layer.
        /// </summary>
        public int LocalRenderLayer { get; private set; }
        public int LocalDrawCategory { get; private set; }

        /// <summary>
        /// Returns null when there is no world or tile, when the object is not in a layer, or when
        /// the layer index is at or past the category's TotalLayers.
        /// </summary>
        private Layer<ObjectData> GetRenderLayer()
        {
            if (this.GameWorld == null || this.Tile == null || this.LocalRenderLayer < 0)
            {
                return null;
            }
            var category = this.GameWorld.RenderCategories.Categories[this.LocalDrawCategory];
            if (this.LocalRenderLayer >= category.TotalLayers)
            {
                return null;
            }
            return category.GetLayer(this.LocalRenderLayer);
        }

        public void AddToRenderLayer(int layer)
        {
            this.AddToRenderLayer(this.Tile.DrawCategory, layer);
        }

        /// <summary>
        /// Puts the object on top of a layer of a draw category.
        /// </summary>
        public void AddToRenderLayer(int category, int layer)
        {
            // Leaves the old layer first so the object is never listed in two layers. This must
            // run before the fields change, because the old layer is looked up from them.
            this.RemoveFromRenderLayer();
            this.LocalDrawCategory = category;
            this.LocalRenderLayer = layer;
            // An index past the category's layers stores the numbers, but the object joins no list
            // and is not drawn through any layer.
            Layer<ObjectData> renderLayer = this.GetRenderLayer();
            if (renderLayer != null)
            {
                renderLayer.Items.Add(this);
            }
        }

        public void RemoveFromRenderLayer()
        {
            // The lookup has to happen before LocalRenderLayer is reset, or the old list could no
            // longer be found.
            Layer<ObjectData> renderLayer = this.GetRenderLayer();
            if (renderLayer != null)
            {
                renderLayer.Items.Remove(this);
            }
            this.LocalRenderLayer = -1;
        }

        public void SetRenderLayer(int layer)
        {
            if (layer != this.LocalRenderLayer)
            {
                // Keeps the current category while it is non-negative and falls back to the tile's
                // category otherwise. Asking for the layer the object is already on does nothing,
                // so its z-order is kept.
                this.AddToRenderLayer(this.LocalDrawCategory >= 0 ? this.LocalDrawCategory : this.Tile.DrawCategory, layer);
            }
        }

        /// <summary>
        /// Place in the draw order of the object's layer (0 is drawn first).
        /// </summary>
        public int GetZOrder()
        {
            Layer<ObjectData> renderLayer = this.GetRenderLayer();
            return renderLayer == null ? -1 : renderLayer.Items.IndexOf(this);
        }

        public void SetZOrder(int zOrder)
        {
            Layer<ObjectData> renderLayer = this.GetRenderLayer();
            // The object must actually be in the list. The removal also makes the clamp below
            // count the list without it.
            if (renderLayer == null || !renderLayer.Items.Remove(this))
            {
                return;
            }
            // After the removal there are n-1 items, so valid slots are 0..n-1. Example: 5 items,
            // the object is removed and 4 remain, then SetZOrder(10) clamps to 4 and the object
            // goes last.
            zOrder = Math.Max(0, Math.Min(renderLayer.Items.Count, zOrder));
            renderLayer.Items.Insert(zOrder, this);
        }

        public void BringToFront()
        {
            Layer<ObjectData> renderLayer = this.GetRenderLayer();
            if (renderLayer != null)
            {
                // Count is taken while the object is still in the list. SetZOrder clamps it after
                // the removal, so the object ends up last and is drawn over the others.
                this.SetZOrder(renderLayer.Items.Count);
            }
        }
        #endregion

        #region Drawing
        public bool DoDraw { get; set; }
        public bool DrawFlag { get; set; }
        public bool EditorOnly { get; set; }
        public DrawOutsideEnum DrawOutsideCameraArea { get; set; }
        public bool TextureSolidColor { get; set; }
        internal Vector2 m_solidColorOrigin = Vector2.Zero;
        internal float m_solidColorScale = 1f;
        internal Texture2D ColoredTexture { get; set; }

        /// <summary>
        /// An object is drawn when it may be drawn (DoDraw) and is not an editor-only object outside the editor.
        /// </summary>
        public void CheckDrawFlag()
        {
            // Editor-only objects are drawn only while the world is in edit mode. A disposed
            // object is never drawn.
            this.DrawFlag = this.DoDraw && !this.IsDisposed && (!this.EditorOnly || (this.GameWorld != null && this.GameWorld.EditMode));
        }

        public virtual void Draw(SpriteBatch spriteBatch, float ms)
        {
            this.DrawBase(spriteBatch, ms, Color.Gray);
        }

        public void Draw(SpriteBatch spriteBatch, float ms, Color color)
        {
            this.DrawBase(spriteBatch, ms, color);
        }

        /// <summary>
        /// Draws the tile's texture (or current animation frame) at the body's place and angle, then the decals.
        /// </summary>
        public void DrawBase(SpriteBatch spriteBatch, float ms, Color color)
        {
            if (this.Body == null || this.Tile == null)
            {
                return;
            }
            // A texture recolored by UpdateColors takes the place of the tile texture.
            Texture2D texture = this.ColoredTexture ?? this.Texture;
            if (texture == null)
            {
                return;
            }
            Vector2 screenPosition = Camera.ConvertBox2DToScreen(this.Body.GetPosition());
            // Drawing uses the negated body angle for the sprite and for every decal.
            float angle = -this.Body.GetAngle();
            if (this.CurrentAnimation != null)
            {
                this.CurrentAnimation.Draw(spriteBatch, texture, screenPosition, angle, m_faceDirectionSpriteEffect);
            }
            else
            {
                // Rotates and scales around the texture center, moved by the tile's TextureOffset.
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f) - this.Tile.TextureOffset;
                spriteBatch.Draw(texture, screenPosition, null, color, angle, origin, Camera.Zoom, m_faceDirectionSpriteEffect, 0f);
            }
            foreach (ObjectDecal decal in m_objectDecals)
            {
                // The first entry of the decal list is not drawn in this loop.
                if (decal.Texture != null && decal != m_objectDecals[0])
                {
                    // The decal's offset is turned into Box2D units and through the body's
                    // transform, so the decal moves and turns with the body.
                    Vector2 decalPosition = Camera.ConvertBox2DToScreen(this.Body.GetWorldPoint(Converter.WorldToBox2D(decal.LocalOffset)));
                    spriteBatch.Draw(decal.Texture, decalPosition, null, color, angle, decal.TextureOrigin, Camera.Zoom, m_faceDirectionSpriteEffect, 0f);
                }
            }
        }

        public void DrawActivateHightlight(SpriteBatch spriteBatch)
        {
            if (this.Activateable && this.ActivateableHighlightning)
            {
                this.DrawBase(spriteBatch, 0f, Color.White);
            }
        }

        internal virtual void EditDrawExtraData(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Corners of the object's bounds in world units, for the editor's selection highlight.
        /// </summary>
        public FixedArray4<Vector2> DrawEditHighlight(World world)
        {
            // The corners come in order: lower-left, lower-right, upper-right, upper-left of the
            // world bounds.
            AABB aabb = this.GetWorldAABB();
            FixedArray4<Vector2> corners = new FixedArray4<Vector2>();
            corners[0] = new Vector2(aabb.lowerBound.X, aabb.lowerBound.Y);
            corners[1] = new Vector2(aabb.upperBound.X, aabb.lowerBound.Y);
            corners[2] = new Vector2(aabb.upperBound.X, aabb.upperBound.Y);
            corners[3] = new Vector2(aabb.lowerBound.X, aabb.upperBound.Y);
            return corners;
        }

        /// <summary>
        /// True when the world point is on one of the object's fixtures.
        /// </summary>
        public bool EditCheckTouch(Vector2 worldPosition)
        {
            Vector2 box2DPosition = Converter.WorldToBox2D(worldPosition);
            // Tests every fixture of the object and stops at the first one that contains the
            // point.
            foreach (Fixture fixture in this.Owners)
            {
                if (fixture.TestPoint(box2DPosition))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the object's bounds overlap the editor's selection rectangle.
        /// </summary>
        public bool EditCheckTouch(GameWorld.SelectionArea area)
        {
            AABB aabb = this.GetWorldAABB();
            Vector2 bottomLeft = area.GetBottomLeft();
            Vector2 topRight = area.GetTopRight();
            // Axis-aligned overlap in which touching edges count. Example: bounds X 2..4 and an
            // area from X 4 to 6 match, because 2<=6 and 4>=4.
            return aabb.lowerBound.X <= topRight.X && aabb.upperBound.X >= bottomLeft.X && aabb.lowerBound.Y <= topRight.Y && aabb.upperBound.Y >= bottomLeft.Y;
        }

        public bool EditLayerSelectable()
        {
            Layer<ObjectData> renderLayer = this.GetRenderLayer();
            // An object outside any layer can always be selected. One inside a layer needs that
            // layer visible and unlocked.
            return renderLayer == null || (renderLayer.IsVisible && !renderLayer.IsLocked);
        }
        #endregion

        #region Decals
        public void AddDecal(ObjectDecal decal)
        {
            m_objectDecals.Add(decal);
        }

        public void ClearDecals()
        {
            // Disposes each decal before the list is emptied. Decals cleared here are not usable
            // afterwards.
            foreach (ObjectDecal decal in m_objectDecals)
            {
                decal.Dispose();
            }
            m_objectDecals.Clear();
        }

        public List<ObjectDecal> GetDecals()
        {
            // Returns the live list, so whatever a caller adds or removes changes what DrawBase
            // draws.
            return m_objectDecals;
        }
        #endregion
    }
}
