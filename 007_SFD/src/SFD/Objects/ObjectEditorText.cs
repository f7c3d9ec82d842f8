/*
 * An editor-only label: in edit mode it draws its sprite plus its Text property as white text with
 * a black outline next to the object. Outside edit mode it turns off drawing and all impact,
 * explosion, fire and destroy handling, so it has no effect on play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectEditorText : ObjectTransparent
    {
        public ObjectEditorText(ObjectDataStartParams startParams) : base(startParams, 0.5f)
        {
            Use2XTexture();
        }

        public override void SetProperties()
        {
            // The body-type property is dropped and a Text property added, which Draw later reads
            // and casts to string.
            Properties.Remove(ObjectPropertyID.Object_BodyType);
            Properties.Add(ObjectPropertyID.Text, ObjectPropertyID.NONE);
        }

        public override void Initialize()
        {
            EditorOnly = true;

            // The flags are cleared only when the world is not in edit mode, so the label stays
            // visible and editable in the editor.
            if (this.GameWorld.EditMode == false)
            {
                DoDraw = false;
                DoImpactHit = false;
                DoExplosionHit = false;
                DoFireHit = false;
                DoDestroyObject = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            base.Draw(spriteBatch, ms);

            if (Constants.FontSimple != null)
            {
                // The label is anchored 4.5 world units to the right of the object's world
                // position, then converted to screen space.
                Vector2 textPosition = Camera.ConvertWorldToScreen(GetWorldPosition() + new Vector2(4.5f, 0));
                string text = (string)Properties.Get(ObjectPropertyID.Text).Value;
                // Zoom is capped at 1, so zooming in never enlarges the text, while zooming out
                // shrinks it with the map.
                float scale = Math.Min(Camera.Zoom, 1.0f);
                // Four black copies are offset by one pixel along the diagonals to form an
                // outline, and the white copy is drawn last so it sits on top.
                Constants.DrawString(spriteBatch, Constants.FontSimple, text, textPosition + new Vector2(1.0f), Color.Black, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                Constants.DrawString(spriteBatch, Constants.FontSimple, text, textPosition - new Vector2(1.0f), Color.Black, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                Constants.DrawString(spriteBatch, Constants.FontSimple, text, textPosition + new Vector2(1.0f, -1.0f), Color.Black, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                Constants.DrawString(spriteBatch, Constants.FontSimple, text, textPosition + new Vector2(-1.0f, 1.0f), Color.Black, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                Constants.DrawString(spriteBatch, Constants.FontSimple, text, textPosition, Color.White, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
            }
        }
    }
}
