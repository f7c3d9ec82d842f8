/*
 * Converts the bodies of the objects listed in this object's JointBodies property to static or
 * dynamic physics, choosing the type from this object's own Object_BodyType value.
 * FinalizeProperties and PropertyValueChanged both run UpdateAttachedObject. That method walks the
 * parsed ID list, switches each body it finds, and adds it to or removes it from the world's sync
 * list to match. The marker itself appears only in edit mode, where EditDrawExtraData draws orange
 * lines to every target and highlights it.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SFD.Tiles;
using SFDGameScriptInterface;
using BodyType = Box2D.XNA.BodyType;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
	public class ObjectConvertTileType : ObjectTransparent
	{
		/// <summary>
		/// Released by DestroyHelperJoint when the object is removed; null means there is no joint
		/// to destroy.
		/// </summary>
		private WeldJoint m_helperToBodiesWeldJoint;
        /// <summary>
        /// Together with m_lastJointTargets, caches the JointBodies string and its parsed IDs so
        /// EditDrawExtraData re-parses only when the string changes.
        /// </summary>
        private string m_lastJointBodiesValue = "";
        private int[] m_lastJointTargets = null;

		public ObjectConvertTileType(ObjectDataStartParams startParams)
            : base(startParams, 0.5f)
		{
			Use2XTexture();
		}

		public override void Initialize()
		{
			// The marker's own body is taken off the sync list, and it is drawn only while
			// editing.
			GameWorld.RemoveBodyToSync(BodyData);
			DoDraw = GameWorld.EditMode;
		}

		public override void SetProperties()
		{
            // Holds the target object IDs as a string, which Converter.StringToIntArray parses.
            Properties.Add(ObjectPropertyID.JointBodies, ObjectPropertyID.NONE);
		}



		public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
		{
            UpdateAttachedObject();
		}



        private void UpdateAttachedObject()
        {
            // The body type read here belongs to this object and is applied to every target. 0
            // means static and 1 dynamic; any other value logs a warning and falls back to static.
            int bodyType = (int)Properties.Get(ObjectPropertyID.Object_BodyType).Value;
            int[] targetIDs = Converter.StringToIntArray((string)Properties.Get(ObjectPropertyID.JointBodies).Value);

            foreach (int connectedID in targetIDs)
            {
                // IDs that resolve to no object are skipped silently.
                ObjectData connectedObjectData = GameWorld.GetObjectDataByID(connectedID);
                if (connectedObjectData != null)
                {
                    switch (bodyType)
                    {
                        case 0: //Static
                            // Each branch acts only when the type differs, so repeated calls leave
                            // bodies that were already converted untouched.
                            if (connectedObjectData.Body.GetType() != BodyType.Static)
                            {
                                connectedObjectData.Body.SetType(BodyType.Static);
                                // A body made static leaves the sync list, and SyncTransform runs
                                // once on it straight after.
                                connectedObjectData.GameWorld.RemoveBodyToSync(connectedObjectData.BodyData);
                                connectedObjectData.SyncTransform();
                            }
                            break;
                        case 1: //Dynamic
                            if (connectedObjectData.Body.GetType() != BodyType.Dynamic)
                            {
                                connectedObjectData.Body.SetType(BodyType.Dynamic);
                                // A body made dynamic joins the sync list.
                                connectedObjectData.GameWorld.AddBodyToSync(connectedObjectData.BodyData);
                            }
                            break;
                        default:
                            ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Unhandled BodyType in ObjectConvertTileType.UpdateAttachedObject() type: " + bodyType.ToString());
                            if (connectedObjectData.Body.GetType() != BodyType.Static)
                            {
                                connectedObjectData.Body.SetType(BodyType.Static);
                                connectedObjectData.GameWorld.RemoveBodyToSync(connectedObjectData.BodyData);
                                connectedObjectData.SyncTransform();
                            }
                            break;
                    }
                }
            }

            AttachHelperToBodies();
        }

        private void AttachHelperToBodies()
        {

        }

        private void DestroyHelperJoint()
        {
            if (m_helperToBodiesWeldJoint != null)
            {
                if (!m_helperToBodiesWeldJoint.IsRemoved)
                {
                    // The joint is destroyed in the world only if it is still live; the field is
                    // cleared either way.
                    Body.GetWorld().DestroyJoint(m_helperToBodiesWeldJoint);
                }
                m_helperToBodiesWeldJoint = null;
            }
        }

        public override void OnRemoveObject()
        {
            DestroyHelperJoint();
        }

        public override void FinalizeProperties()
        {
            UpdateAttachedObject();
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // Compares against the cached string so the ID list is parsed once per change rather
            // than on every drawn frame.
            if (m_lastJointBodiesValue != (string)Properties.Get(ObjectPropertyID.JointBodies).Value)
            {
                m_lastJointBodiesValue = (string)Properties.Get(ObjectPropertyID.JointBodies).Value;
                m_lastJointTargets = Converter.StringToIntArray(m_lastJointBodiesValue);
            }

            Vector2 startPosition = GetWorldPosition();
            if (m_lastJointTargets != null)
            {
                foreach (int ID in m_lastJointTargets)
                {
                    // An ID of 0 names no object and is not looked up.
                    ObjectData od = ID != 0 ? GameWorld.GetObjectDataByID(ID) : null;
                    if (od != null)
                    {
                        GameWorld.DrawLine(spriteBatch, startPosition, od.GetWorldCenterPosition(), Color.Orange, 1.5f);
                        GameWorld.EditHighlightObjectsOnce.Add(od);
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // Outside edit mode nothing is drawn.
            if (GameWorld.EditMode)
            {
                base.Draw(spriteBatch, ms);
            }
        }
    }
}
