/*
 * Holds the map-wide settings as the properties of one special object and pushes them into the
 * GameWorld. Flags, weather and the list of camera-focus objects are applied in
 * PropertyValueChanged. Camera, border and world bounds are applied by value-changed handlers
 * subscribed in SetProperties and unsubscribed in Dispose. Those handlers parse a
 * "top,left,bottom,right" string and put the old value back when the string is rejected. This
 * object cannot be drawn or updated: both calls throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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
    public class ObjectWorld : ObjectData
    {
        public ObjectWorld(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void SetProperties()
        {
            // The world object has no custom ID or body type, so the base properties for those are
            // removed before the world properties are added.
            this.Properties.Remove(ObjectPropertyID.Object_CustomID);
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);

            this.Properties.Add(ObjectPropertyID.World_Name, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_MapType, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_Author, ObjectPropertyID.NONE);
            // Camera and border areas share one handler, which picks the bounds to change by
            // property ID. World_Bottom has its own handler, which also accepts a plain number.
            this.Properties.Add(ObjectPropertyID.World_CameraArea, ObjectPropertyID.NONE).ObjectPropertyInstanceValueChangedEvent += new ObjectPropertyInstanceValueChangedEvent(this.ObjectWorld_BoundsCameraValueChangedEvent);
            this.Properties.Add(ObjectPropertyID.World_BordersArea, ObjectPropertyID.NONE).ObjectPropertyInstanceValueChangedEvent += new ObjectPropertyInstanceValueChangedEvent(this.ObjectWorld_BoundsCameraValueChangedEvent);
            this.Properties.Add(ObjectPropertyID.World_Bottom, ObjectPropertyID.NONE).ObjectPropertyInstanceValueChangedEvent += new ObjectPropertyInstanceValueChangedEvent(this.ObjectWorld_BoundsWorldValueChangedEvent);
            this.Properties.Add(ObjectPropertyID.World_Weather, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_WeaponSpawnChances, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_StartCommands, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_StartupSequenceEnabled, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_DeathSequenceEnabled, ObjectPropertyID.NONE);
            this.Properties.Add(ObjectPropertyID.World_CameraFocusObjects, ObjectPropertyID.NONE);
        }

        public override string HandleCustomProperty(ObjectPropertyInstance opi)
        {
            if (opi.Base.PropertyID == (int)ObjectPropertyID.World_WeaponSpawnChances)
            {
                // Returns an editor key for weapon spawn chances instead of the base handling.
                return "WorldWeaponSpawnChances";
            }

            return base.HandleCustomProperty(opi);
        }

        /// <summary>
        /// Syncs camera focus objects to Property instance
        /// </summary>
        public void SyncCameraFocusObjects()
        {
            // Writes the IDs of focus objects that are not disposed into the property string. That
            // string is what PropertyValueChanged parses back into GameWorld.CameraFocusObjects.
            List<int> ids = new List<int>();
            for (int i = 0; i < this.GameWorld.CameraFocusObjects.Count; i++)
            {
                ObjectData data = this.GameWorld.CameraFocusObjects[i];

                if (!data.IsDisposed)
                {
                    ids.Add(data.ObjectID);
                }
            }
            this.Properties.Get(ObjectPropertyID.World_CameraFocusObjects).Value = Converter.IntArrayToString(ids.ToArray());
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.World_StartupSequenceEnabled)
            {
                this.GameWorld.StartupSequenceEnabled = (bool)propertyChanged.Value;
            }

            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.World_DeathSequenceEnabled)
            {
                this.GameWorld.DeathSequenceEnabled = (bool)propertyChanged.Value;
            }

            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.World_CameraFocusObjects)
            {
                // Rebuilds the focus list from the property string. IDs that no longer resolve to
                // an object are dropped without error.
                this.GameWorld.CameraFocusObjects.Clear();
                int[] ids = Converter.StringToIntArray((string)this.Properties.Get(ObjectPropertyID.World_CameraFocusObjects).Value);
                for (int i = 0; i < ids.Length; i++)
                {
                    ObjectData data = this.GameWorld.GetObjectDataByID(ids[i]);
                    if (data != null)
                    {
                        this.GameWorld.CameraFocusObjects.Add(data);
                    }
                }
            }

            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.World_Weather)
            {
                // Weather is visual only, so the server skips it.
                if (this.GameWorld.GameOwner != GameOwnerEnum.Server)
                {
                    this.GameWorld.WeatherEnabledUpdated();
                }
            }
        }

        private void ObjectWorld_BoundsWorldValueChangedEvent(ObjectPropertyInstance item, object oldValue)
        {
            // A four-part string sets every world bound. The property is then rewritten to the
            // bottom value alone. For example "500,-300,-100,300" sets BoundsWorld and leaves the
            // property as "-100". If that string is rejected, the property still ends up as the
            // current bottom. Any other string is parsed as a single float bottom, and an
            // unparsable one is ignored.
            string[] boundsString = ((string)item.Value).Split(new char[] { ',' });

            if (boundsString.Length == 4)
            {
                this.ObjectWorld_BoundsCameraValueChangedEvent(item, oldValue);
                item.Value = this.GameWorld.BoundsWorld.Bottom.ToString();
            }
            else
            {
                float bottom = 0f;
                if (float.TryParse((string)item.Value, out bottom))
                {
                    this.GameWorld.BoundsWorld.Bottom = bottom;
                }
            }
        }

        /// <summary>
        /// The parts are read in the order top, left, bottom, right, as integers. The old value is
        /// put back if there are not exactly four parts, if a part fails to parse, or if right
        /// &lt;= left or top &lt;= bottom. For example "100,0,100,50" is rejected because top
        /// equals bottom.
        /// </summary>
        private void ObjectWorld_BoundsCameraValueChangedEvent(ObjectPropertyInstance item, object oldValue)
        {
            string[] boundsString = ((string)item.Value).Split(new char[] { ',' });

            if (boundsString.Length != 4)
            {
                item.Value = oldValue;
                return;
            }

            try
            {
                int top = int.Parse(boundsString[0]);
                int left = int.Parse(boundsString[1]);
                int bottom = int.Parse(boundsString[2]);
                int right = int.Parse(boundsString[3]);

                if (right <= left || top <= bottom)
                {
                    item.Value = oldValue;
                    return;
                }

                // The World_Bottom case is reached only through
                // ObjectWorld_BoundsWorldValueChangedEvent passing its item here.
                if (item.Base.PropertyID == (int)ObjectPropertyID.World_Bottom)
                {
                    this.GameWorld.BoundsWorld.Top = top;
                    this.GameWorld.BoundsWorld.Left = left;
                    this.GameWorld.BoundsWorld.Bottom = bottom;
                    this.GameWorld.BoundsWorld.Right = right;
                }
                else if (item.Base.PropertyID == (int)ObjectPropertyID.World_CameraArea)
                {
                    this.GameWorld.BoundsCamera.Top = top;
                    this.GameWorld.BoundsCamera.Left = left;
                    this.GameWorld.BoundsCamera.Bottom = bottom;
                    this.GameWorld.BoundsCamera.Right = right;
                }
                else if(item.Base.PropertyID == (int)ObjectPropertyID.World_BordersArea)
                {
                    this.GameWorld.BoundsBorders.Top = top;
                    this.GameWorld.BoundsBorders.Left = left;
                    this.GameWorld.BoundsBorders.Bottom = bottom;
                    this.GameWorld.BoundsBorders.Right = right;
                }
            }
            catch
            {
                item.Value = oldValue;
            }
        }

        public override void Dispose()
        {
            // Unsubscribes the handlers added in SetProperties. A new delegate for the same
            // instance method compares equal, so -= removes the original. The IsDisposed check
            // keeps a second Dispose from looking these up again.
            if (!this.IsDisposed)
            {
                this.Properties.Get(ObjectPropertyID.World_CameraArea).ObjectPropertyInstanceValueChangedEvent -= new ObjectPropertyInstanceValueChangedEvent(this.ObjectWorld_BoundsCameraValueChangedEvent);
                this.Properties.Get(ObjectPropertyID.World_BordersArea).ObjectPropertyInstanceValueChangedEvent -= new ObjectPropertyInstanceValueChangedEvent(this.ObjectWorld_BoundsCameraValueChangedEvent);
                this.Properties.Get(ObjectPropertyID.World_Bottom).ObjectPropertyInstanceValueChangedEvent -= new ObjectPropertyInstanceValueChangedEvent(this.ObjectWorld_BoundsWorldValueChangedEvent);
            }
            base.Dispose();
        }

        /// <summary>
        /// The world object is never meant to reach the draw or update paths, so both overrides
        /// fail loudly.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            throw new Exception("Error: ObjectWorld can't be drawn");
        }

        public override void UpdateObject(float ms)
        {
            throw new Exception("Error: ObjectWorld can't be updated");
        }
    }
}
