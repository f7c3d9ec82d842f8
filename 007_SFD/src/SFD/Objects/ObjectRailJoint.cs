/*
 * Defines one end of a rail, which runs from this object's position to the ObjectTargetObjectJoint
 * named in its TargetObjectJoint property. GetRailLine gives rail attachments that segment
 * together with the JointEnableLimit flag. Whenever its properties change or are finalized, it
 * makes every RAILATTACHMENTJOINT object in the world re-run FinalizeProperties. It then welds
 * itself to the body the target joint names in JointBodyA, or becomes static when there is none.
 * In edit mode it draws the rail either as the segment between the ends or, without limits, as a
 * line through both ends out to the screen edges.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SFD.Tiles;
using SFDScript;
using SFDGameScriptInterface;
using BodyType = Box2D.XNA.BodyType;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
	public class ObjectRailJoint : ObjectTransparent
	{
		/// <summary>
		/// Weld joint tying this end to the target joint's attached body; null while the rail end
		/// is static.
		/// </summary>
		private WeldJoint m_helperJoint;

		public ObjectRailJoint(ObjectDataStartParams startParams) : base(startParams, 0.5f)
		{
            ScriptBridge = new ObjectRailJointScriptBridge(this, ScriptBridge as ObjectDataScriptBridge);
			Use2XTexture();
		}

		public override void Initialize()
		{
			// The rail end's body is taken off the sync list, and it is drawn only while editing.
			GameWorld.RemoveBodyToSync(BodyData);
			DoDraw = GameWorld.EditMode;
		}

		public override void SetProperties()
		{
            // Body type is not an editable property of a rail end.
            Properties.Remove(ObjectPropertyID.Object_BodyType);

            Properties.Add(ObjectPropertyID.TargetObjectJoint, ObjectPropertyID.NONE);
            Properties.Add(ObjectPropertyID.JointEnableLimit, ObjectPropertyID.NONE);
		}

        /// <summary>
        /// Returns true if the rail is limited to the segment between the joints
        /// </summary>
        public bool GetLimitEnabled()
        {
            return (bool)Properties.Get(ObjectPropertyID.JointEnableLimit).Value;
        }

        /// <summary>
        /// Sets whether the rail is limited to the segment between the joints
        /// </summary>
        public void SetLimitEnabled(bool value)
        {
            Properties.Get(ObjectPropertyID.JointEnableLimit).Value = value;
        }

		public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
		{
            UpdateConnectedAttachments();
		}

        //Since the attachments have to be remade (recreated joints, re-decal) there is no reason to remake joints several times.
        //Simply have connected attachments run the FinalizeProperties()
        private void UpdateConnectedAttachments()
        {
            // Attachments are refreshed before the helper weld is rebuilt.
            FinilizeRailAttachmentProperties();
            AttachHelperToBodies();
        }

        private void FinilizeRailAttachmentProperties()
        {
            // Every rail attachment in the world is refreshed, not only those whose RailJoint
            // names this rail; each one re-reads its own rail when finalized.
            IEnumerable<ObjectData> connectedObjects = GameWorld.GetObjectDataByMapObjectID("RAILATTACHMENTJOINT");
            foreach (ObjectData od in connectedObjects)
            {
                od.FinalizeProperties();
            }
        }



        private void AttachHelperToBodies()
        {
            DestroyHelperJoint();

            ObjectData jNext = GetConnectedJoint();
            // The body comes from the target joint's JointBodyA property, so both rail ends follow
            // the same object. A missing target, or an ID of 0, leaves the rail static.
            int ID = jNext != null ? (int)jNext.Properties.Get(ObjectPropertyID.JointBodyA).Value : 0;
            ObjectData o = ID != 0 ? GameWorld.GetObjectDataByID(ID) : null;
            Body connectedBody = o != null ? o.Body : null;

            if (connectedBody == null)
            {
                Body.SetType(BodyType.Static);
                return;
            }

            Body.SetType(BodyType.Dynamic);
            WeldJointDef weldJointDef = new WeldJointDef();
            // Welded at its current position so the rail keeps its offset from the connected body.
            weldJointDef.Initialize(Body, connectedBody, Body.GetPosition());
            m_helperJoint = Body.GetWorld().CreateJoint(weldJointDef) as WeldJoint;
        }

        private void DestroyHelperJoint()
        {
            if (m_helperJoint != null)
            {
                if (!m_helperJoint.IsRemoved)
                {
                    Body.GetWorld().DestroyJoint(m_helperJoint);
                }
                m_helperJoint = null;
            }
        }

		public override void OnRemoveObject()
		{
			DestroyHelperJoint();
		}

        public override void FinalizeProperties()
        {
            UpdateConnectedAttachments();
        }

        public ObjectTargetObjectJoint GetConnectedJoint()
        {
            int connectedID = (int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;
            if (connectedID != 0)
            { 
                ObjectData connectedObject = GameWorld.GetObjectDataByID(connectedID);
                // Only an ObjectTargetObjectJoint counts as the far end; other object types give
                // null.
                if(connectedObject != null && connectedObject is ObjectTargetObjectJoint)
                {
                    return connectedObject as ObjectTargetObjectJoint;
                }
            }
            return null;
        }

        internal Tuple<Vector2, Vector2, bool> GetRailLine()
        {
            ObjectData connectedObject = GetConnectedJoint();
            if (connectedObject != null)
            {
                // Returns the world positions of this end and the target end, plus the limit flag.
                // It returns null when there is no target, and attachments then build no joint.
                return new Tuple<Vector2, Vector2, bool>(GetWorldPosition(), connectedObject.GetWorldPosition(), (bool)Properties.Get(ObjectPropertyID.JointEnableLimit).Value);
            }
            return null;
        }


        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            ObjectData connectedObject = GetConnectedJoint();
            if (connectedObject != null)
            {
                if ((bool)Properties.Get(ObjectPropertyID.JointEnableLimit).Value == true)
                {
                    GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), connectedObject.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
                }
                else
                {
                    // The direction points from the target end toward this end. If the ends
                    // coincide it cannot be normalized, and the X axis is used instead.
                    Vector2 dir = Body.GetPosition() - connectedObject.Body.GetPosition();
                    if (MathUtils.IsValid(dir))
                    {
                        dir.Normalize();
                    }
                    else
                    {
                        dir = Vector2.UnitX;
                    }
                    Area area = Camera.GetScreenWorldBounds();

                    // Each half of the line runs from this end to the visible screen edge, one
                    // along dir and one against it, so an unlimited rail spans the whole view.
                    float distance = area.GetDistanceToEdge(GetWorldCenterPosition(), dir);
                    GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), GetWorldCenterPosition() + dir * distance, Color.LightBlue, 1.5f);
                    distance = area.GetDistanceToEdge(GetWorldCenterPosition(), -dir);
                    GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), GetWorldCenterPosition() - dir * distance, Color.LightBlue, 1.5f);
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }
    }
}
