/*
 * Holds one object's live value for a property described by an ObjectPropertyItem, and clamps
 * incoming values into the item's min/max range. SetValue is the full path: clamp the value, let
 * Changing handlers cancel or replace it, store it, then, when it counts as changed, raise the
 * Changed event and notify the owning ObjectData. BaseSetValue and SetInitialValue only clamp and
 * store, and raise nothing. TrySetValueFromString parses text into the property's value type and
 * assigns through Value, so it takes the full path.
 */
using System;
using System.Linq;

namespace SFD
{
    public delegate void ObjectPropertyInstanceValueChangedEvent(ObjectPropertyInstance e, object oldValue);
    public delegate void ObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs e);

    /// <summary>
    /// Handlers may set Cancel to stop the change or replace NewValue with a different value.
    /// </summary>
    public class ObjectPropertyInstanceValueChangingEventArgs
    {
        public ObjectPropertyInstance Item;
        public object CurrentValue;
        public object NewValue;
        public bool Cancel;

        public ObjectPropertyInstanceValueChangingEventArgs(ObjectPropertyInstance item, object cv, object nv)
        {
            Item = item;
            CurrentValue = cv;
            NewValue = nv;
            Cancel = false;
        }
    }

    public class ObjectPropertyInstance : NetMessageCount
    {
        /// <summary>
        /// Must be set before SetValue reports a change, because BasePropertyValueChanged is called
        /// on it.
        /// </summary>
        internal ObjectData ObjectOwner { get; set; }
        public event ObjectPropertyInstanceValueChangedEvent ObjectPropertyInstanceValueChangedEvent;
        public event ObjectPropertyInstanceValueChangingEvent ObjectPropertyInstanceValueChangingEvent;

        /// <summary>
        /// Gets the base object property
        /// </summary>
        public ObjectPropertyItem Base { get; set; }
        /// <summary>
        /// Gets or sets the current value of the property
        /// </summary>
        public object Value { get { return m_value; } set { SetValue(value, false); } }
        /// <summary>
        /// A null value is ignored; no events fire, the owner is not notified, and the network flag
        /// is left as it is.
        /// </summary>
        internal void BaseSetValue(object value)
        {
            if (value == null)
            {
                return;
            }
            if(CheckValueOutOfMinRange(value))
            {
                value = Base.MinValue;
            }
            if(CheckValueOutOfMaxRange(value))
            {
                value = Base.MaxValue;
            }
            m_value = value;
        }

        internal void SetInitialValue(object value)
        {
            if (value == null)
            {
                return;
            }
            if (CheckValueOutOfMinRange(value))
            {
                value = Base.MinValue;
            }
            if (CheckValueOutOfMaxRange(value))
            {
                value = Base.MaxValue;
            }
            m_value = value;
        }

        public void SetValue(object value, bool networkSilent)
        {
            if (value == null)
            {
                return;
            }
            // Example: for an int property with limits on, MinValue 0 and MaxValue 10,
            // SetValue(-3) stores 0 and SetValue(12) stores 10.
            if(CheckValueOutOfMinRange(value))
            {
                value = Base.MinValue;
            }
            if(CheckValueOutOfMaxRange(value))
            {
                value = Base.MaxValue;
            }

            // Handlers see the already-clamped value; a replacement they put in NewValue is not
            // clamped again.
            if(ObjectPropertyInstanceValueChangingEvent != null)
            {
                var args = new ObjectPropertyInstanceValueChangingEventArgs(this, m_value, value);
                ObjectPropertyInstanceValueChangingEvent(args);
                if(args.Cancel == true)
                {
                    return;
                }

                value = args.NewValue;

                // A handler that sets NewValue to null also aborts the set.
                if(value == null)
                {
                    return;
                }
            }

            object oldValue = m_value;
            // Requires a non-null current value. Equals compares boxed values, so an int 5
            // replacing a float 5 counts as changed.
            bool valueChanged = !m_value.Equals(value);
            // A non-silent set right after a silent one always counts as a change. Trace: a silent
            // set to 3 clears the flag; a non-silent set to 3 then gives Equals false but !false
            // && !false true, so the change is reported; a further non-silent 3 reports nothing.
            valueChanged |= !m_valueSetWithNetwork && !networkSilent;
            m_valueSetWithNetwork = !networkSilent;

            m_value = value;

            if (valueChanged)
            {
                // The flag is lowered while handlers run. If a handler sets this property again,
                // the nested call stores its value but neither re-raises the event nor notifies
                // the owner; the outer call then notifies the owner once.
                if (ObjectPropertyInstanceValueChangedEvent != null && m_doRunPropertyValueChangedEvent)
                {
                    m_doRunPropertyValueChangedEvent = false;
                    this.ObjectPropertyInstanceValueChangedEvent(this, oldValue);
                    m_doRunPropertyValueChangedEvent = true;
                }

                if (m_doRunPropertyValueChangedEvent == true)
                {
                    ObjectOwner.BasePropertyValueChanged(this, networkSilent);
                }
            }
        }

        public bool CheckValueOutOfMinRange(object value)
        {
            // Applies only when LimitToMinValue is set and MinValue's runtime type equals
            // ValueType. Only float and int are compared, while bool and string are never out of
            // range. The value is unboxed to the property's type, so an int passed to a float
            // property throws InvalidCastException.
            if(Base.LimitToMinValue && Base.MinValue != null && Base.MinValue.GetType() == Base.ValueType)
            {
                bool isValueTooLow = false;
                bool isProperType = false;
                if(Base.ValueType == typeof(string)) { }
                else if(Base.ValueType == typeof(float)) 
                {
                    isProperType = true;
                    isValueTooLow = (float)value < (float)Base.MinValue;
                }
                else if(Base.ValueType == typeof(int)) 
                {
                    isProperType = true;
                    isValueTooLow = (int)value < (int)Base.MinValue;
                }
                else if(Base.ValueType == typeof(bool)) { isProperType = true; }

                if(isProperType)
                {
                    return isValueTooLow;
                }
            }
            return false;
        }

        public bool CheckValueOutOfMaxRange(object value)
        {
            // Same rules as the minimum check, compared against MaxValue.
            if(Base.LimitToMaxValue && Base.MaxValue != null && Base.MaxValue.GetType() == Base.ValueType)
            {
                bool isValueTooHigh = false;
                bool isProperType = false;
                if(Base.ValueType == typeof(string)) { }
                else if(Base.ValueType == typeof(float)) 
                {
                    isProperType = true;
                    isValueTooHigh = (float)value > (float)Base.MaxValue;
                }
                else if(Base.ValueType == typeof(int)) 
                {
                    isProperType = true;
                    isValueTooHigh = (int)value > (int)Base.MaxValue;
                }
                else if(Base.ValueType == typeof(bool)) { isProperType = true; }


                if(isProperType)
                {
                    return isValueTooHigh;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only when parsing or assigning throws, and the stored value is then
        /// unchanged. Strings are assigned as given, and value types other than the four listed
        /// return true without setting anything.
        /// </summary>
        public bool TrySetValueFromString(string value)
        {
            if(Base.ValueType == typeof(string))
            {
                Value = value;
            }
            else if(Base.ValueType == typeof(float))
            {
                try
                {
                    float val = SFD.Parser.SFDXParser.ParseFloat(value);
                    Value = val;
                }
                catch
                {
                    return false;
                }
            }
            else if(Base.ValueType == typeof(int))
            {
                try
                {
                    // int.Parse rejects text such as "1.5", so that input returns false.
                    int val = int.Parse(value);
                    Value = val;
                }
                catch
                {
                    return false;
                }
            }
            else if(Base.ValueType == typeof(bool))
            {
                try
                {
                    // bool.Parse accepts "true" or "False" in any casing; anything else returns
                    // false.
                    bool val = bool.Parse(value);
                    Value = val;
                }
                catch
                {
                    return false;
                }
            }
            return true;
        }

        private bool m_doRunPropertyValueChangedEvent = true;
        private object m_value;
        /// <summary>
        /// Starts true, so the instance behaves as if its last set was non-silent.
        /// </summary>
        private bool m_valueSetWithNetwork = true;

        /// <summary>
        /// Constructs a new instance of this object
        /// </summary>
        /// <param name="baseProperty">The base property it is an instance of</param>
        public ObjectPropertyInstance(ObjectPropertyItem baseProperty)
        {
            Base = baseProperty;
            // The starting value is taken from Base.Value without clamping.
            m_value = Base.Value;
        }

        /// <summary>
        /// Called when the object has fully been removed from the world and should be disposed.
        /// </summary>
        public void Dispose()
        {
            // After this, any call that reads Base or ObjectOwner throws NullReferenceException.
            ObjectOwner = null;
            Base = null;
        }
    }
}
