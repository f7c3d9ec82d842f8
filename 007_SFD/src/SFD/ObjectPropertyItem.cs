using System;
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// Definition of an object property. Its runtime values live in ObjectPropertyInstance objects
    /// made by CreateInstance.
    /// </summary>
    public class ObjectPropertyItem
    {
        internal int Index { get; set; }
        /// <summary>
        /// Name of this object property
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// PropertyID of this object property
        /// </summary>
        public int PropertyID { get; private set; }
        /// <summary>
        /// Type of this object property
        /// </summary>
        public Type ValueType { get; private set; }
        /// <summary>
        /// Filter used to determine if this property should be visible in the editor (for ObjectPropertyAppearance.VisibleWithFilter)
        /// </summary>
        public string Filter { get; set; }
        /// <summary>
        /// Appearance type of this property
        /// </summary>
        public ObjectPropertyAppearance AppearanceType { get; set; }
        /// <summary>
        /// The sync type of this property
        /// </summary>
        public ObjectPropertySyncType SyncType { get; set; }
        /// <summary>
        /// Description to show in the editor for this property.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Special property class with extra functionality when deciding value
        /// </summary>
        public ObjectPropertyClass PropertyClass
        {
            get { return m_propertyClass; }
            set
            {
                m_propertyClass = value;
                // The check reads ValueType, so ValueType must already be set. The constructor
                // sets it first.
                switch (m_propertyClass)
                {
                    case ObjectPropertyClass.None:
                        break;

                    case ObjectPropertyClass.TargetObjectData:
                        if (this.ValueType != typeof(int))
                        {
                            throw new ArgumentException(string.Format("PropertyClass '{0}' must be used together with ValueType integer", this.m_propertyClass.ToString()));
                        }
                        break;

                    case ObjectPropertyClass.TargetObjectDataMultiple:
                        if (this.ValueType != typeof(string))
                        {
                            throw new ArgumentException(string.Format("PropertyClass '{0}' must be used together with ValueType string", this.m_propertyClass.ToString()));
                        }
                        break;

                }
            }
        }

        public List<ObjectPropertyValue> AllowedValues { get; set; }

        /// <summary>
        /// Max allowed value when the value is of comparable type (see ValueType)
        /// </summary>
        public object MaxValue { get; set; }
        /// <summary>
        /// Min allowed value when the value is of comparable type (see ValueType)
        /// </summary>
        public object MinValue { get; set; }

        /// <summary>
        /// Determine if the value is allowed to go over the maximum value
        /// </summary>
        public bool LimitToMaxValue { get; set; }

        /// <summary>
        /// Determine if the value is allowed to go under the minimum value
        /// </summary>
        public bool LimitToMinValue { get; set; }


        /// <summary>
        /// Gets or sets the current value of the property
        /// </summary>
        public object Value { get { return m_value; } set { m_value = value; } }

        private ObjectPropertyClass m_propertyClass = ObjectPropertyClass.None;
        private object m_value;

        /// <summary>
        /// Constructs a new instance of this object
        /// </summary>
        /// <param name="propertyId">The ID of this property within this type of object</param>
        /// <param name="propertyName">The name of this property</param>
        /// <param name="startValueAndType">The start value of this property (also uses to auto set the value type)</param>
        public ObjectPropertyItem(int propertyId, string propertyName, object startValueAndType)
        {
            // Limits are off by default. MinValue and MaxValue only take effect when boxed as the
            // same type as the start value.
            LimitToMinValue = false;
            LimitToMaxValue = false;
            MinValue = null;
            MaxValue = null;
            Filter = "";

            this.PropertyID = propertyId;
            this.Name = propertyName;
            // startValueAndType must not be null. Its runtime type fixes ValueType, e.g. 0 gives
            // int and 0f gives float.
            this.ValueType = startValueAndType.GetType();
            this.PropertyClass = ObjectPropertyClass.None;
            this.Value = startValueAndType;
            this.AppearanceType = ObjectPropertyAppearance.Visible;
            this.SyncType = ObjectPropertySyncType.Unsynced;
            this.AllowedValues = null;
            // Bool properties get True and False as their allowed values automatically.
            if (this.ValueType == typeof(bool))
            {
                var allowedValues = new List<ObjectPropertyValue>();
                allowedValues.Add(new ObjectPropertyValue("True", true));
                allowedValues.Add(new ObjectPropertyValue("False", false));
                this.AllowedValues = allowedValues;
            }
        }

        public ObjectPropertyInstance CreateInstance() { return new ObjectPropertyInstance(this); }
        /// <summary>
        /// An index of -1 keeps the current Value. Any other index must be within values.
        /// </summary>
        public void SetAllowedValues(List<ObjectPropertyValue> values, int defaultSelectedValueIndex)
        {
            this.AllowedValues = values;
            if(defaultSelectedValueIndex != -1)
            {
                this.Value = this.AllowedValues[defaultSelectedValueIndex].Value;
            }
        }

        /// <summary>
        /// Called when the object has fully been removed from the world and should be disposed.
        /// </summary>
        public void Dispose()
        {
            AllowedValues = null;
            Name = null;
        }

        public override string ToString()
        {
            // Value must not be null here.
            return string.Format("Id:{0} Name:{1} Type:{2} Value:{3}", this.PropertyID, Name, ValueType.ToString(), Value.ToString());
        }
    }
}
