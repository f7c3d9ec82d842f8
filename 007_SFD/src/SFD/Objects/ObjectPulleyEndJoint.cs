/*
 * Marks the end point of pulley joints. Each object with map ID PULLEYJOINT names its end joint in
 * its PulleyEndJoint property, and GetConnectedJoints finds the ones naming this object by
 * scanning them all. Any property change or finalization here re-runs FinalizeProperties on those
 * pulley joints so they rebuild against this end. In edit mode it draws light blue lines to the
 * pulley joints that reference it, and an orange line to the object in its TargetObjectJoint
 * property.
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
using Color = Microsoft.Xna.Framework.Color;

namespace SFD.Objects
{
	public class ObjectPulleyEndJoint : ObjectTransparent
	{
        /// <summary>
        /// Result of the last scan and the time it was taken; only edit-mode drawing may reuse it,
        /// for up to one second.
        /// </summary>
        private List<ObjectData> m_lastConnectedObjectJoint;
        private DateTime m_lastConnectedObjectJointTime = DateTime.MinValue;

		public ObjectPulleyEndJoint(ObjectDataStartParams startParams) : base(startParams, 0.5f)
		{
            ScriptBridge = new ObjectPulleyEndJointScriptBridge(this, ScriptBridge as ObjectDataScriptBridge);
			Use2XTexture();
		}

		public override void Initialize()
		{
			GameWorld.RemoveBodyToSync(BodyData);
			DoDraw = GameWorld.EditMode;
		}

		public override void SetProperties()
		{
            // Body type is not an editable property of this marker.
            Properties.Remove(ObjectPropertyID.Object_BodyType);

			Properties.Add(ObjectPropertyID.TargetObjectJoint, ObjectPropertyID.NONE); //The target
		}

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            //Refresh all connected joints
            foreach (ObjectData od in GetConnectedJoints(false))
            {
                // The cache is bypassed here so joints added since the last scan are refreshed
                // too.
                od.FinalizeProperties();
            }
        }

        public override void FinalizeProperties()
        {
            //Refresh all connected joints
            foreach (ObjectData od in GetConnectedJoints(false))
            {
                od.FinalizeProperties();
            }
        }

        private List<ObjectData> GetConnectedJoints(bool allowCache)
        {
            //Cache condition
            if (GameWorld.EditMode)
            {
                if (allowCache)
                {
                    // Reuse needs edit mode, allowCache true, a scan under one second old and no
                    // disposed object in it. For a scan taken at time t, a call at t+0.5s returns
                    // it as is. A call at t+1.2s, or one made after a listed joint is disposed,
                    // scans again.
                    if (DateTime.Now.Subtract(m_lastConnectedObjectJointTime).TotalSeconds < 1.0 && m_lastConnectedObjectJoint != null)
                    {
                        bool cacheAllowed = true;
                        foreach(ObjectData od in m_lastConnectedObjectJoint)
                        {
                            if(od.IsDisposed)
                            {
                                cacheAllowed = false;
                                break;
                            }
                        }
                        if (cacheAllowed)
                        {
                            return m_lastConnectedObjectJoint;
                        }
                    }
                }
            }

            List<ObjectData> returnList = new List<ObjectData>();
            // Every pulley joint is checked, and it is kept when its PulleyEndJoint ID equals this
            // object's ID.
            IEnumerable<ObjectData> allJoints = GameWorld.GetObjectDataByMapObjectID("PULLEYJOINT");
            foreach (ObjectData od in allJoints)
            {
                int connectedToID = (int)od.Properties.Get(ObjectPropertyID.PulleyEndJoint).Value;
                if(ObjectID == connectedToID)
                {
                    returnList.Add(od);
                }
            }
            // Each full scan refreshes the cache and its timestamp, even when caching was not
            // requested.
            m_lastConnectedObjectJoint = returnList;
            m_lastConnectedObjectJointTime = DateTime.Now;

            return returnList;
        }

        private ObjectData GetConnectedObjectJoint()
        {
            int endJointID = (int)Properties.Get(ObjectPropertyID.TargetObjectJoint).Value;

            // An ID of 0 means no target is set.
            if (endJointID != 0)
            {
                return GameWorld.GetObjectDataByID(endJointID);
            }

            return null;
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            // Uses the cache because this runs on every drawn frame.
            foreach (ObjectData od in GetConnectedJoints(true))
            {
                GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), od.GetWorldCenterPosition(), Color.LightBlue, 1.5f);
            }
            
            ObjectData jointB = GetConnectedObjectJoint();
            if (jointB != null)
            {
                GameWorld.DrawLine(spriteBatch, GetWorldCenterPosition(), jointB.GetWorldCenterPosition(), Color.Orange, 1.5f);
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
