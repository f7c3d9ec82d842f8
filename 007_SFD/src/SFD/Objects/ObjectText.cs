/*
 * A world object that draws a text label, together with the script bridge that lets scripts read
 * and change it. Text, alignment, colour and scale live in the object's property set. The bridge
 * reads and writes those properties, while ObjectText copies them into cached fields in
 * FinilizeText whenever a property changes or the properties are finalized. Draw uses only the
 * cached fields: it shows the sprite only in edit mode but draws the text in any mode. Colour is
 * kept as a string that Constants.ParseColorString turns into a Color, and the bridge writes it
 * back as "R;G;B". The bridge wraps the general object bridge that the base constructor creates
 * and forwards every non-text member to it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;
using System.Xml;

using SFD.Objects;

namespace SFD.Objects
{
    /// <summary>
    /// The text accessors check IsRemoved first: getters then return defaults ("", white, 1, Left)
    /// and setters do nothing. Every other member forwards to m_base.
    /// </summary>
    public class ObjectTextScriptBridge : SFDGameScriptInterface.IObjectText
    {
        private ObjectText m_objectText;
        private ObjectDataScriptBridge m_base;

        public ObjectTextScriptBridge(ObjectText objectData, ObjectDataScriptBridge baseScriptBridge)
        {
            m_objectText = objectData;
            m_base = baseScriptBridge;
        }

        ~ObjectTextScriptBridge()
        {
        }

        /// <summary>
        /// Releases references only once the object is removed, and leaves m_base null so IsRemoved
        /// stays true.
        /// </summary>
        public override void Dispose()
        {
            if (IsRemoved == true)
            {
                m_objectText = null;
                if (m_base != null)
                {
                    m_base.Dispose();
                }
                m_base = null;
            }
        }

        /// <summary>
        /// Returns the stored Text property, before tag replacement and font validation, which can
        /// differ from what is drawn.
        /// </summary>
        public override string GetText()
        {
            if (IsRemoved)
            {
                return "";
            }
            return (string)m_objectText.Properties.Get(ObjectPropertyID.Text).Value;
        }

        public override void SetText(string text)
        {
            if (IsRemoved)
            {
                return;
            }

            // Null is stored as an empty string, so the property never holds null for the casts in
            // ObjectText.
            if (String.IsNullOrEmpty(text))
            {
                text = "";
            }

            // The cached draw text is refreshed only when FinilizeText runs.
            m_objectText.Properties.Get(ObjectPropertyID.Text).Value = text;
        }

        public override SFDGameScriptInterface.Color GetTextColor()
        {
            if (IsRemoved)
            {
                return SFDGameScriptInterface.Color.White;
            }
            // Only red, green and blue are carried over to the script colour.
            Color textColor = Constants.ParseColorString((string)m_objectText.Properties.Get(ObjectPropertyID.Color).Value);
            return new SFDGameScriptInterface.Color(textColor.R, textColor.G, textColor.B);
        }

        public override void SetTextColor(SFDGameScriptInterface.Color textColor)
        {
            if (IsRemoved)
            {
                return;
            }
            // For example, (255, 128, 0) is stored as "255;128;0"; no alpha is stored.
            m_objectText.Properties.Get(ObjectPropertyID.Color).Value = String.Format("{0};{1};{2}", textColor.R, textColor.G, textColor.B);
        }

        public override float GetTextScale()
        {
            if (IsRemoved)
            {
                return 1;
            }

            // The property is unboxed as float, and SetTextScale stores a float value.
            return (float)m_objectText.Properties.Get(ObjectPropertyID.Scale).Value;
        }

        public override void SetTextScale(float value)
        {
            if (IsRemoved)
            {
                return;
            }

            m_objectText.Properties.Get(ObjectPropertyID.Scale).Value = value;
        }

        public override SFDGameScriptInterface.TextAlignment GetTextAlignment()
        {
            if (IsRemoved)
            {
                return SFDGameScriptInterface.TextAlignment.Left;
            }

            // Maps the engine alignment to the script enum. Any other value logs an error and
            // falls through to Left.
            switch ((SFD.TextAlignment)m_objectText.Properties.Get(ObjectPropertyID.TextAlign).Value)
            {
                case SFD.TextAlignment.Left: return SFDGameScriptInterface.TextAlignment.Left;
                case SFD.TextAlignment.Middle: return SFDGameScriptInterface.TextAlignment.Middle;
                case SFD.TextAlignment.Right: return SFDGameScriptInterface.TextAlignment.Right;
                default:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "ObjectText.ScriptBridge.GetTextAlignment() doesn't implement all SFD.TextAlignment enum values");
                    break;
            }
            return SFDGameScriptInterface.TextAlignment.Left;
        }

        public override void SetTextAlignment(SFDGameScriptInterface.TextAlignment value)
        {
            if (IsRemoved)
            {
                return;
            }

            // A value outside the three handled cases leaves the property unchanged.
            switch (value)
            {
                case SFDGameScriptInterface.TextAlignment.Left: m_objectText.Properties.Get(ObjectPropertyID.TextAlign).Value = SFD.TextAlignment.Left; break;
                case SFDGameScriptInterface.TextAlignment.Middle: m_objectText.Properties.Get(ObjectPropertyID.TextAlign).Value = SFD.TextAlignment.Middle; break;
                case SFDGameScriptInterface.TextAlignment.Right: m_objectText.Properties.Get(ObjectPropertyID.TextAlign).Value = SFD.TextAlignment.Right; break;
            }
        }

        /// <summary>
        /// From here on, every member forwards unchanged to the base bridge.
        /// </summary>
        public override void SetMaxFire()
        {
            m_base.SetMaxFire();
        }

        public override void ClearFire()
        {
            m_base.ClearFire();
        }

        public override bool CanBurn { get { return m_base.CanBurn; } }

        public override bool IsBurning { get { return m_base.IsBurning; } }

        public override int GetTotalAnimationFrames()
        {
            return m_base.GetTotalAnimationFrames();
        }

        public override int GetAnimationFrame()
        {
            return m_base.GetAnimationFrame();
        }

        public override void SetAnimationFrame(int frame)
        {
            m_base.SetAnimationFrame(frame);
        }

        public override void SetAnimationFrame(int frame, bool paused)
        {
            m_base.SetAnimationFrame(frame, paused);
        }

        public override void PauseAnimation()
        {
            m_base.PauseAnimation();
        }

        public override void PlayAnimation()
        {
            m_base.PlayAnimation();
        }

        public override bool IsAnimationPaused()
        {
            return m_base.IsAnimationPaused();
        }

        public override void TrackAsMissile(bool value) { m_base.TrackAsMissile(value); }

        public override bool IsMissile { get { return m_base.IsMissile; } }

        public override bool GetStickyFeet() { return m_base.GetStickyFeet(); }

        public override void SetStickyFeet(bool value) { m_base.SetStickyFeet(value); }

        public override SFDGameScriptInterface.Vector2 GetWorldPosition()
        {
            return m_base.GetWorldPosition();
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition)
        {
            m_base.SetWorldPosition(worldPosition);
        }

        public override void SetWorldPosition(SFDGameScriptInterface.Vector2 worldPosition, bool updateConnectedObjects)
        {
            m_base.SetWorldPosition(worldPosition, updateConnectedObjects);
        }

        public override float GetAngle()
        {
            return m_base.GetAngle();
        }

        public override void SetAngle(float value)
        {
            m_base.SetAngle(value);
        }

        public override void SetAngle(float value, bool updateConnectedObjects)
        {
            m_base.SetAngle(value, updateConnectedObjects);
        }

        public override SFDGameScriptInterface.Area GetAABB()
        {
            return m_base.GetAABB();
        }

        public override float GetHealth()
        {
            return m_base.GetHealth();
        }

        public override void SetHealth(float value)
        {
            m_base.SetHealth(value);
        }

        /// <summary>
        /// A null m_base counts as removed, which is what the text accessors above check.
        /// </summary>
        public override bool IsRemoved { get { return m_base == null || m_base.IsRemoved; } }

        public override bool RemovalInitiated { get { return m_base.RemovalInitiated; } }

        public override bool DestructionInitiated { get { return m_base.DestructionInitiated; } }

        public override void Remove()
        {
            m_base.Remove();
        }

        public override void Destroy()
        {
            m_base.Destroy();
        }

        public override string Name { get { return m_base.Name; } }

        /// <summary>
        /// Both spellings map to the base CustomID, and the UniqueId pair below does the same.
        /// </summary>
        public override string CustomId { get { return m_base.CustomID; } set { m_base.CustomID = value; } }

        public override string CustomID { get { return m_base.CustomID; } set { m_base.CustomID = value; } }

        public override int UniqueId { get { return m_base.UniqueID; } }

        public override int UniqueID { get { return m_base.UniqueID; } }

        public override SFDGameScriptInterface.Vector2 GetLinearVelocity()
        {
            return m_base.GetLinearVelocity();
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value)
        {
            m_base.SetLinearVelocity(value);
        }

        public override void SetLinearVelocity(SFDGameScriptInterface.Vector2 value, bool updateConnectedObjects)
        {
            m_base.SetLinearVelocity(value, updateConnectedObjects);
        }

        public override float GetAngularVelocity()
        {
            return m_base.GetAngularVelocity();
        }

        public override void SetAngularVelocity(float value)
        {
            m_base.SetAngularVelocity(value);
        }

        public override void SetAngularVelocity(float value, bool updateConnectedObjects)
        {
            m_base.SetAngularVelocity(value, updateConnectedObjects);
        }

        public override float GetMass()
        {
            return m_base.GetMass();
        }

        public override void SetMass(float mass)
        {
            m_base.SetMass(mass);
        }

        public override SFDGameScriptInterface.BodyType GetBodyType()
        {
            return m_base.GetBodyType();
        }

        public override void SetBodyType(SFDGameScriptInterface.BodyType type)
        {
            m_base.SetBodyType(type);
        }

        public override SFDGameScriptInterface.SizeableType Sizeable
        {
            get { return m_base.Sizeable; }
        }

        public override SFDGameScriptInterface.Point GetSizeFactor()
        {
            return m_base.GetSizeFactor();
        }

        public override void SetSizeFactor(SFDGameScriptInterface.Point size)
        {
            m_base.SetSizeFactor(size);
        }
    }

    /// <summary>
    /// Draw works from cached fields only, which FinalizeProperties and PropertyValueChanged fill
    /// through FinilizeText.
    /// </summary>
    public class ObjectText : ObjectTransparent
    {
        /// <summary>
        /// These hold their defaults until the first FinilizeText call: empty text, zero size and
        /// origin, white, scale 1.
        /// </summary>
        private TextAlignment m_textAlignment;
        private string m_text = "";
        private Vector2 m_textSize = Vector2.Zero;
        private Vector2 m_textOrigin = Vector2.Zero;
        private Color m_textColor = Color.White;
        /// <summary>
        /// The scale set on the object; Draw skips drawing when its absolute value is 0.01 or less.
        /// </summary>
        private float m_textScale = 1.0f;

        /// <summary>
        /// The base constructor sets ScriptBridge first, and the cast to ObjectDataScriptBridge
        /// throws if it is any other type.
        /// </summary>
        public ObjectText(ObjectDataStartParams startParams) : base(startParams, 0.5f)
        {
            // SCRIPT BRIDGE
            this.ScriptBridge = new ObjectTextScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);

            //To maintain text quality at 1X
            Use2XTexture();
        }

        public override void SetProperties()
        {
            // Adds the four properties that FinilizeText and the script bridge read.
            Properties.Remove(ObjectPropertyID.Object_BodyType);
            Properties.Add(ObjectPropertyID.Text, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.TextAlign, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.Color, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.Scale, ObjectPropertyID.NONE);
        }

        public override string HandleCustomProperty(ObjectPropertyInstance opi)
        {
            // The Color property is edited with a colour dialog, and every other property returns
            // "".
            if ((ObjectPropertyID)opi.Base.PropertyID == ObjectPropertyID.Color)
            {
                return "ColorDialog";
            }

            return "";
        }

        public override void Initialize()
        {
            // The label is unaffected by impacts, explosions, fire and destruction in every mode.
            DoImpactHit = false;
            DoExplosionHit = false;
            DoFireHit = false;
            DoDestroyObject = false;
        }

        /// <summary>
        /// Any property change recomputes all cached fields, not only the one that changed.
        /// </summary>
        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            FinilizeText();
        }

        public override void FinalizeProperties()
        {
            FinilizeText();
        }

        public void FinilizeText()
        {
            // Order matters: tags are replaced, then the text is checked against the font, then
            // measured, so the size and origin match the string that Draw renders.
            m_textAlignment = (TextAlignment)Properties.Get(ObjectPropertyID.TextAlign).Value;
            m_text = (string)Properties.Get(ObjectPropertyID.Text).Value;
            m_text = Constants.ReplaceTextTags(m_text);
            // Without the font, the cached text is cleared, so Draw skips drawing. Size and origin
            // keep their previous values.
            if (Constants.Font1NoShadow != null)
            {
                m_text = Constants.ValidateTextForFont(Constants.Font1NoShadow, m_text);
                m_textSize = Constants.MeasureString(Constants.Font1NoShadow, m_text);

                switch (m_textAlignment)
                {
                    // The origin sets which point of the text sits on the object's centre, always
                    // at half height. For a 120×20 measurement, Left gives (0, 10), Middle (60,
                    // 10) and Right (120, 10), so Right ends the text at the centre.
                    case TextAlignment.Left:
                        {
                            m_textOrigin = new Vector2(0, m_textSize.Y * 0.5f);
                        }
                        break;
                    case TextAlignment.Middle:
                        {
                            m_textOrigin = new Vector2(m_textSize.X * 0.5f, m_textSize.Y * 0.5f);
                        }
                        break;
                    case TextAlignment.Right:
                        {
                            m_textOrigin = new Vector2(m_textSize.X, m_textSize.Y * 0.5f);
                        }
                        break;
                    // An unknown alignment logs an error and keeps the previous origin.
                    default: ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Unhandled TextAlignment in ObjectText"); break;
                }
            }
            else
            {
                m_text = "";
            }

            // Colour and scale are refreshed even when the font is missing.
            m_textColor = Constants.ParseColorString((string)Properties.Get(ObjectPropertyID.Color).Value);
            m_textScale = (float)Properties.Get(ObjectPropertyID.Scale).Value;
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The sprite appears only in the editor, but the text is drawn in both edit and play
            // mode.
            if (GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }

            // Drawing is skipped for empty text, a missing font, or a scale whose absolute value
            // is 0.01 or less. A negative scale above that bound still draws.
            if (m_text != "" && Constants.Font1NoShadow != null && Math.Abs(m_textScale) > 0.01f)
            {
                // The object's angle is negated before being passed as the sprite rotation.
                float rotation = -GetAngle();
                Vector2 textPosition = GetWorldCenterPosition();

                textPosition = Camera.ConvertWorldToScreen(textPosition);
                // The final scale is zoom × text scale ÷ 2. For example, zoom 2 and scale 1 draw
                // at 1.0, and zoom 1 with scale 3 draws at 1.5.
                Constants.DrawString(spriteBatch, Constants.Font1NoShadow, m_text, textPosition, ColorCorrection.CreateCustom(m_textColor),
                    rotation, m_textOrigin, Camera.Zoom * m_textScale / 2, SpriteEffects.None, 0.0f);
            }
        }
    }
}
