/*
 * Turns a map object into a portal that leads to another object, chosen by ID through the
 * Portal_Destination property, with enter and exit directions. UpdatePortalInfo keeps one
 * GameWorldPortal per object in step with those properties, and it registers or unregisters that
 * portal in GameWorld.Portals. Outside edit mode a property change rebuilds the portal at once. In
 * edit mode that work waits for FinalizeProperties. EditDrawExtraData draws the enter direction,
 * the exit direction and a link between them for the editor.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Code;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.States;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectPortal : ObjectData
    {
        GameWorldPortal m_gameWorldPortal;

        public ObjectPortal(ObjectDataStartParams startParams)
            : base(startParams)
        {
            // Wraps the bridge that the base constructor set up, so scripts get the
            // portal-specific bridge on top of the base one.
            this.ScriptBridge = new ObjectPortalScriptBridge(this, (ObjectDataScriptBridge)this.ScriptBridge);
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.Portal_Destination, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.Portal_EnterDirection, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.Portal_ExitDirection, ObjectPropertyID.NONE);
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.Portal_Destination || propertyChanged.Base.PropertyID == (int)ObjectPropertyID.Portal_EnterDirection || propertyChanged.Base.PropertyID == (int)ObjectPropertyID.Portal_ExitDirection)
            {
                // Outside edit mode the rebuild runs at once. In edit mode it waits for
                // FinalizeProperties, so it does not run once for each property the editor sets.
                if (!this.GameWorld.EditMode) //In Edit mode this is called by FinalizeProperties
                {
                    this.UpdatePortalInfo();
                }
            }
        }

        public override void FinalizeProperties()
        {
            this.UpdatePortalInfo();
        }

        public int GetEnterDirection()
        {
            return (int)this.Properties.Get(ObjectPropertyID.Portal_EnterDirection).Value;
        }

        public void SetEnterDirection(int value)
        {
            this.Properties.Get(ObjectPropertyID.Portal_EnterDirection).Value = value;
        }

        public int GetExitDirection()
        {
            return (int)this.Properties.Get(ObjectPropertyID.Portal_ExitDirection).Value;
        }

        public void SetExitDirection(int value)
        {
            this.Properties.Get(ObjectPropertyID.Portal_ExitDirection).Value = value;
        }

        /// <summary>
        /// Only the first fixture of this body and of the destination body is passed to the portal.
        /// A direction value of 1 maps to Right, and any other value maps to Left. The portal is
        /// created and added to GameWorld.Portals once, then updated in place, so repeated calls
        /// never add a second entry.
        /// </summary>
        internal void UpdatePortalInfo()
        {
            ObjectData destinationObject = this.GameWorld.GetObjectDataByID((int)this.Properties.Get(ObjectPropertyID.Portal_Destination).Value);

            if (destinationObject != null)
            {
                int enterDirection = (int)this.Properties.Get(ObjectPropertyID.Portal_EnterDirection).Value;
                int exitDirection = (int)this.Properties.Get(ObjectPropertyID.Portal_ExitDirection).Value;

                if (m_gameWorldPortal == null)
                {
                    m_gameWorldPortal = new GameWorldPortal(this.Body.GetFixtureList(), destinationObject.Body.GetFixtureList(), enterDirection == 1 ? PlayerMovement.Right : PlayerMovement.Left, exitDirection == 1 ? PlayerMovement.Right : PlayerMovement.Left);
                    this.GameWorld.Portals.Add(m_gameWorldPortal);
                }
                else
                {
                    m_gameWorldPortal.Destination = destinationObject.Body.GetFixtureList();
                    m_gameWorldPortal.EnterDirection = enterDirection == 1 ? PlayerMovement.Right : PlayerMovement.Left;
                    m_gameWorldPortal.ExitDirection = exitDirection == 1 ? PlayerMovement.Right : PlayerMovement.Left;
                }
            }
            else //No destination
            {
                // If the destination ID no longer resolves, the existing portal is taken out of
                // the world list and cleared, and the next call that finds a destination creates a
                // fresh one.
                if (m_gameWorldPortal != null)
                {
                    this.GameWorld.Portals.Remove(m_gameWorldPortal);
                    m_gameWorldPortal.Clear();
                    m_gameWorldPortal = null;
                }
            }
        }

        internal override void EditDrawExtraData(SpriteBatch spriteBatch)
        {
            Color lineColor = Color.LightBlue;

            int enterDirection = (int)this.Properties.Get(ObjectPropertyID.Portal_EnterDirection).Value;
            int exitDirection = (int)this.Properties.Get(ObjectPropertyID.Portal_ExitDirection).Value;

            // Draws a 10-unit stub along x, scaled by the direction value. A value of 1 points to
            // +10, -1 points to -10, and 0 draws nothing visible.
            Vector2 enterDirectionPoint = this.GetWorldPosition() + new Vector2(10f * (float)enterDirection, 0f);
            this.GameWorld.DrawLine(spriteBatch, this.GetWorldPosition(), enterDirectionPoint, lineColor, 2f);

            int destID = (int)this.Properties.Get(ObjectPropertyID.Portal_Destination).Value;
            // ID 0 is treated as "no destination", so the lookup is skipped.
            if (destID != 0)
            {
                ObjectData destinationObjectData = this.GameWorld.GetObjectDataByID(destID);

                if (destinationObjectData != null)
                {
                    // The exit stub points along -exitDirection. With exitDirection 1 it runs to
                    // -10 on x from the destination.
                    Vector2 exitDirectionPoint = destinationObjectData.GetWorldPosition() + new Vector2(10f * (float)-exitDirection, 0f);
                    this.GameWorld.DrawLine(spriteBatch, destinationObjectData.GetWorldPosition(), exitDirectionPoint, lineColor, 2f);

                    this.GameWorld.DrawLine(spriteBatch, enterDirectionPoint, exitDirectionPoint, lineColor, 2f);

                    // These two 4-unit strokes share the destination centre and fan out toward the
                    // -exitDirection side, forming a chevron. Its tip points along +exitDirection,
                    // so exitDirection 1 draws arms to (-4, ±4).
                    this.GameWorld.DrawLine(spriteBatch, destinationObjectData.GetWorldPosition(), destinationObjectData.GetWorldPosition() + new Vector2(4f * (float)-exitDirection, 4f), lineColor, 2f);
                    this.GameWorld.DrawLine(spriteBatch, destinationObjectData.GetWorldPosition(), destinationObjectData.GetWorldPosition() + new Vector2(4f * (float)-exitDirection, -4f), lineColor, 2f);
                }
            }
        }
    }
}
