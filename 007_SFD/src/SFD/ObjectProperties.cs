/*
 * Keeps the ordered list of property instances attached to one object, plus one static catalogue
 * of property definitions shared by every object. The static Load fills that catalogue through
 * AddProperty. Instance Add looks a definition up there by ID and creates an instance from it, so
 * the catalogue must be built before any object adds properties. Values leave and return either as
 * positional object arrays or as typed ObjectPropertyValueInstance records. The binary Save writes
 * the same count, ID, type code and value layout that Load(MyBinaryReader, bool) reads back, and
 * Load(List) applies those records to instances by ID.
 */
using System;
using System.Collections.Generic;
using SFDGameScriptInterface;

namespace SFD
{
    using LineVisual = SFD.Objects.LineVisual;
    /// <summary>
    /// Holds one object's property instances in the order they were appended or inserted. The
    /// positional array methods depend on that order staying fixed between exporting an array and
    /// importing it again.
    /// </summary>
    public class ObjectProperties
    {
        /// <summary>
        /// Instances in list order. Every lookup by ID scans this list linearly and stops at the
        /// first match, so if the same ID is added twice only the first copy is returned by Get or
        /// removed by Remove. Dispose sets it to null.
        /// </summary>
        private List<ObjectPropertyInstance> m_properties = null;
        private bool m_locked = false;
        /// <summary>
        /// Owning object, which may be null. When it is null, CallChangedEvents makes no calls.
        /// Each instance created by Add receives this value as its ObjectOwner.
        /// </summary>
        private ObjectData m_owner = null;
        internal ObjectData ObjectOwner { get { return m_owner; } }

        /// <summary>
        /// Returns the live list, not a copy. Callers that add, remove or reorder entries through
        /// it shift the positions that ToObjectArray, FromObjectArray and SetValues rely on.
        /// </summary>
        public List<ObjectPropertyInstance> Items { get { return m_properties; } }

        /// <summary>
        /// Starts with an empty list. Properties are added later through Add, which needs the
        /// static catalogue filled by Load first.
        /// </summary>
        public ObjectProperties(ObjectData owner)
        {
            m_owner = owner;
            m_properties = new List<ObjectPropertyInstance>();
        }

        /// <summary>
        /// Copies each instance's Value into an array slot with the same index, so slot i always
        /// belongs to Items[i] at the moment of the call. An empty list gives a zero-length array.
        /// The slots hold the same value objects as the instances, not clones.
        /// </summary>
        public object[] ToObjectArray()
        {
            object[] values = new object[this.Items.Count];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = this.Items[i].Value;
            }
            return values;
        }

        /// <summary>
        /// Writes values back by position through BaseSetValue rather than SetValue, and passes no
        /// network-silent flag. A null array does nothing. Otherwise the array needs at least
        /// Items.Count entries, or the indexer throws IndexOutOfRangeException after the earlier
        /// entries were already set. Extra trailing entries are ignored. An array from
        /// ToObjectArray lines up only while the list keeps the same order and length.
        /// </summary>
        public void FromObjectArray(object[] values)
        {
            if (values != null)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    this.Items[i].BaseSetValue(values[i]);
                }
            }
        }

        /// <summary>
        /// Reports every instance to the owner's BasePropertyValueChanged in list order, passing
        /// true as the second argument each time. Without an owner no call is made and nothing
        /// happens.
        /// </summary>
        public void CallChangedEvents()
        {
            if (this.ObjectOwner != null)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    this.ObjectOwner.BasePropertyValueChanged(this.Items[i], true);
                }
            }
        }

        /// <summary>
        /// Defaults networkSilent to true, so assignments made through this overload are network
        /// silent. Use the two-argument overload to pass false.
        /// </summary>
        public void SetValues(object[] values)
        {
            this.SetValues(values, true);
        }

        /// <summary>
        /// Assigns values by position through each instance's SetValue and forwards networkSilent
        /// to every call. A null array is ignored. An array shorter than Items throws
        /// IndexOutOfRangeException partway through, leaving the earlier entries already set.
        /// </summary>
        public void SetValues(object[] values, bool networkSilent)
        {
            if (values != null)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    this.Items[i].SetValue(values[i], networkSilent);
                }
            }
        }

        /// <summary>
        /// Creates the instance through the insertion overload with NONE as the insert-after ID. It
        /// then sets startValue network silently on the last list entry. That entry is the new
        /// instance whenever no existing instance carries the ID that NONE converts to, because in
        /// that case the new instance is appended rather than inserted.
        /// </summary>
        public void Add(ObjectPropertyID propertyID, object startValue)
        {
            this.Add(propertyID, ObjectPropertyID.NONE);
            m_properties[m_properties.Count - 1].SetValue(startValue, true);
        }

        /// <summary>
        /// Removes only the first instance with the given ID. An absent ID leaves the list
        /// unchanged. The removed instance is not disposed here, unlike the instances handled by
        /// Dispose.
        /// </summary>
        public void Remove(ObjectPropertyID propertyID)
        {
            for (int i = 0; i < m_properties.Count; i++)
            {
                if (m_properties[i].Base.PropertyID == (int)propertyID)
                {
                    m_properties.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Converts both enum IDs to int and forwards them. The default NONE becomes the
        /// insert-after value that the int overload compares with -1 and with the existing IDs.
        /// </summary>
        public ObjectPropertyInstance Add(ObjectPropertyID propertyID, ObjectPropertyID insertAfterPropertyID = ObjectPropertyID.NONE)
        {
            return this.Add((int)propertyID, (int)insertAfterPropertyID);
        }

        /// <summary>
        /// Builds an instance from the static catalogue and places it in the list. When
        /// insertAfterPropertyID is not -1, the first instance with that ID is found and the new
        /// one goes right after it. For IDs [1, 2, 3] and insert-after 2, the match at i = 1 gives
        /// insertIndex 2, and the list becomes [1, 2, new, 3]. An insert-after ID that is -1 or not
        /// present appends instead. Nothing stops the same ID from being added twice.
        /// </summary>
        public ObjectPropertyInstance Add(int propertyID, int insertAfterPropertyID = -1)
        {
            int insertIndex = -1;
            if (insertAfterPropertyID != -1)
            {
                for (int i = 0; i < m_properties.Count; i++)
                {
                    if (m_properties[i].Base.PropertyID == insertAfterPropertyID)
                    {
                        insertIndex = i + 1;
                        break;
                    }
                }
            }


            // Scans the catalogue filled by AddProperty. If the catalogue was never filled,
            // m_allProperties is null and this foreach throws NullReferenceException, so the
            // static Load has to run before any instance Add. When the catalogue holds duplicate
            // IDs, the first registered definition is used.
            foreach (ObjectPropertyItem item in m_allProperties)
            {
                if (item.PropertyID == propertyID)
                {
                    // Every call creates a fresh instance from the shared definition and ties it
                    // to this set's owner, which may be null, before placing it in the list.
                    ObjectPropertyInstance property = item.CreateInstance();
                    property.ObjectOwner = m_owner;
                    if (insertIndex == -1)
                    {
                        m_properties.Add(property);
                    }
                    else
                    {
                        m_properties.Insert(insertIndex, property);
                    }
                    return property;
                }
            }
            // Reached when no catalogue definition has the ID. The list has not been changed at
            // this point, so a failed Add leaves the set as it was.
            throw new Exception(string.Format("Error: Property {0} not found", propertyID));
        }

        /// <summary>
        /// Linear check by ID that returns on the first match. It lets callers avoid the exception
        /// Get throws for a missing ID.
        /// </summary>
        public bool Exists(ObjectPropertyID propertyID)
        {
            for (int i = 0; i < m_properties.Count; i++)
            {
                if (m_properties[i].Base.PropertyID == (int)propertyID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first instance with the ID and throws a plain Exception when none exists.
        /// Call Exists first for properties an object may not have.
        /// </summary>
        public ObjectPropertyInstance Get(int propertyID)
        {
            for (int i = 0; i < m_properties.Count; i++)
            {
                if (m_properties[i].Base.PropertyID == propertyID)
                {
                    return m_properties[i];
                }
            }
            throw new Exception(string.Format("Error: Property {0} not found", propertyID));
        }
        /// <summary>
        /// Casts the enum to int and uses the same first-match search, including the same exception
        /// for a missing ID.
        /// </summary>
        public ObjectPropertyInstance Get(ObjectPropertyID propertyID) { return this.Get((int)propertyID); }

        public void FinishProperties()
        {
            m_locked = true;
        }

        /// <summary>
        /// Disposes every instance, empties the list, then drops both the list and the owner
        /// references. Afterwards Items returns null. Add, Get, Exists, Remove, Save, ToObjectArray
        /// and a second Dispose all throw NullReferenceException, so the set must not be used
        /// again.
        /// </summary>
        public void Dispose()
        {
            foreach (ObjectPropertyInstance instance in m_properties)
            {
                instance.Dispose();
            }
            m_properties.Clear();
            m_properties = null;
            m_owner = null;
        }

        /// <summary>
        /// Writes the count as an int, then for each instance its int ID, an int type code and the
        /// value: 0 for string, 1 for float, 2 for int and 3 for bool. An int property with ID 82
        /// and value 1000 is written as 82, 2, 1000. Load(MyBinaryReader, bool) reads this layout
        /// in the same order, so codes and field order must change together on both sides. Each
        /// Value is cast to its declared type, so a boxed value of another type throws
        /// InvalidCastException.
        /// </summary>
        internal static void Save(ObjectProperties objectProperties, MyBinaryWriter writer)
        {
            writer.Write(objectProperties.m_properties.Count);
            foreach (ObjectPropertyInstance property in objectProperties.m_properties)
            {
                writer.Write(property.Base.PropertyID);
                // The four checks are separate ifs on ValueType, and their codes must match the
                // switch in Load(MyBinaryReader, bool) and Load(List).
                if (property.Base.ValueType == typeof(string))
                {
                    writer.Write(0);
                    writer.Write((string)property.Value);
                }
                if (property.Base.ValueType == typeof(float))
                {
                    writer.Write(1);
                    writer.Write((float)property.Value);
                }
                if (property.Base.ValueType == typeof(int))
                {
                    writer.Write(2);
                    writer.Write((int)property.Value);
                }
                if (property.Base.ValueType == typeof(bool))
                {
                    writer.Write(3);
                    writer.Write((bool)property.Value);
                }
            }
        }

        /// <summary>
        /// Detached record of one property value. It holds the property ID, a type code (0 string,
        /// 1 float, 2 int, 3 bool), the value and the network-silent flag that Load(List) passes to
        /// SetValue when it writes the value back into an instance.
        /// </summary>
        internal class ObjectPropertyValueInstance
        {
            public int PropertyID { get; set; }
            public int ValueType { get; set; }
            public object Value { get; set; }
            public bool NetworkSilent { get; set; }

            /// <summary>
            /// Copies the four fields into a new record. Value is the same object reference, so a
            /// mutable object would be shared between both records. Boxed numbers and strings
            /// cannot be changed in place, so those are unaffected.
            /// </summary>
            public ObjectPropertyValueInstance Copy()
            {
                return new ObjectPropertyValueInstance()
                {
                    PropertyID = this.PropertyID,
                    ValueType = this.ValueType,
                    Value = this.Value,
                    NetworkSilent = this.NetworkSilent
                };
            }
        }


        /// <summary>
        /// Applies records to this set's instances by ID. A record is used only when its type code
        /// agrees with the instance's ValueType. A mismatched code, an unknown code or an ID that
        /// no instance has is skipped without error. Example: a record with ID 82, code 2 and a
        /// boxed int 1500 sets int property 82 to 1500, while the same record with code 1 is
        /// ignored for that property.
        /// </summary>
        internal void Load(List<ObjectPropertyValueInstance> values)
        {
            // A null list means there is nothing to apply, so the method returns before touching
            // any instance.
            if (values == null)
            {
                return;
            }

            foreach (ObjectPropertyValueInstance value in values)
            {
                // For each record, the instances are searched in list order. Only the first
                // instance with a matching ID can receive the value.
                foreach (ObjectPropertyInstance property in m_properties)
                {
                    if (property.Base.PropertyID == value.PropertyID)
                    {
                        // The casts unbox Value. A record whose object does not have the exact
                        // type named by its code, such as a boxed double under code 1, throws
                        // InvalidCastException here. The empty catch drops that record and
                        // continues with the next one, and any exception from SetValue is dropped
                        // the same way.
                        try
                        {
                            switch (value.ValueType)
                            {
                                case 0:
                                    if (typeof(string) == property.Base.ValueType)
                                    {
                                        property.SetValue((string)value.Value, value.NetworkSilent);
                                    }
                                    break;
                                case 1:
                                    if (typeof(float) == property.Base.ValueType)
                                    {
                                        property.SetValue((float)value.Value, value.NetworkSilent);
                                    }
                                    break;
                                case 2:
                                    if (typeof(int) == property.Base.ValueType)
                                    {
                                        property.SetValue((int)value.Value, value.NetworkSilent);
                                    }
                                    break;
                                case 3:
                                    if (typeof(bool) == property.Base.ValueType)
                                    {
                                        property.SetValue((bool)value.Value, value.NetworkSilent);
                                    }
                                    break;
                            }
                        }
                        catch
                        {
                        }
                        // Stops searching after the first matching instance, whether or not its
                        // value was applied.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Snapshots every instance into a record, stamps each with the given networkSilent flag
        /// and keeps the list order. Unlike Save, a ValueType outside string, float, int and bool
        /// throws NotImplementedException, and no list is returned. Passing the result to another
        /// set's Load(List) copies values across by ID rather than by position.
        /// </summary>
        internal static List<ObjectPropertyValueInstance> Load(ObjectProperties properties, bool networkSilent)
        {
            List<ObjectPropertyValueInstance> values = new List<ObjectPropertyValueInstance>();
            foreach (ObjectPropertyInstance property in properties.Items)
            {
                ObjectPropertyValueInstance value = new ObjectPropertyValueInstance();
                value.PropertyID = property.Base.PropertyID;
                value.NetworkSilent = networkSilent;
                if (property.Base.ValueType == typeof(string))
                {
                    value.ValueType = 0;
                }
                else if (property.Base.ValueType == typeof(float))
                {
                    value.ValueType = 1;
                }
                else if (property.Base.ValueType == typeof(int))
                {
                    value.ValueType = 2;
                }
                else if (property.Base.ValueType == typeof(bool))
                {
                    value.ValueType = 3;
                }
                else
                {
                    // Thrown for the first unsupported type met; records built for earlier
                    // instances are discarded with the partial list.
                    throw new NotImplementedException("ObjectProperties.Load() can't handle ValueType " + property.Base.ValueType.ToString());

                }

                // The record holds the same Value object as the instance, not a copy of it.
                value.Value = property.Value;

                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Reads what Save writes: an int count, then for each entry the ID, the type code and a
        /// value read according to that code. Nothing is matched against instances here; the
        /// records go to Load(List) for that. A count of zero or less gives an empty list. Each
        /// record is stamped with the networkSilent argument, not with anything read from the
        /// stream.
        /// </summary>
        internal static List<ObjectPropertyValueInstance> Load(MyBinaryReader reader, bool networkSilent)
        {
            List<ObjectPropertyValueInstance> values = new List<ObjectPropertyValueInstance>();
            int count = reader.ReadInt32(); ;
            for (int j = 0; j < count; j++)
            {
                int propertyID = reader.ReadInt32();
                int valueType = reader.ReadInt32();

                ObjectPropertyValueInstance value = new ObjectPropertyValueInstance();
                value.PropertyID = propertyID;
                value.NetworkSilent = networkSilent;
                value.ValueType = valueType;

                // The type code chooses the reader call, so the value's byte length depends on it.
                // An unknown code throws NotImplementedException with the reader left inside that
                // entry, and records read earlier are lost with the partial list.
                switch (valueType)
                {
                    case 0: value.Value = reader.ReadString(); break;
                    case 1: value.Value = reader.ReadSingle(); break;
                    case 2: value.Value = reader.ReadInt32(); break;
                    case 3: value.Value = reader.ReadBoolean(); break;
                    default: throw new NotImplementedException("Error: Reading value type " + valueType.ToString() + " failed. Unsupported type. This should never happen");
                }
                values.Add(value);
            }
            return values;
        }


        /// <summary>
        /// Catalogue of every property definition, shared by all ObjectProperties objects. It is
        /// null until the first AddProperty and is searched by Add and GetProperty in registration
        /// order.
        /// </summary>
        private static List<ObjectPropertyItem> m_allProperties = null;
        private static bool m_staticLocked = false;
        /// <summary>
        /// Next Index handed out by AddProperty, counting up from 0 in registration order.
        /// </summary>
        private static int m_staticPropertiesCounter = 0;
        /// <summary>
        /// Returns the first catalogue definition with the ID. It returns null when the catalogue
        /// was never filled or lacks the ID, and unlike Get it never throws.
        /// </summary>
        internal static ObjectPropertyItem GetProperty(int propertyID)
        {
            if (m_allProperties == null)
            {
                return null;
            }

            foreach (ObjectPropertyItem item in m_allProperties)
            {
                if (item.PropertyID == propertyID)
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Appends a definition and numbers it: the first one registered gets Index 0, the next 1,
        /// and so on. IDs are not checked, so a repeated ID adds a second definition that Add and
        /// GetProperty never reach.
        /// </summary>
        public static void AddProperty(ObjectPropertyItem propertyItem)
        {
            if (m_allProperties == null)
            {
                m_allProperties = new List<ObjectPropertyItem>();
            }
            propertyItem.Index = m_staticPropertiesCounter;
            System.Threading.Interlocked.Increment(ref m_staticPropertiesCounter);
            m_allProperties.Add(propertyItem);
        }

        /// <summary>
        /// Maps an enum value to the string stored in line visual properties. None becomes
        /// "MagentaPixel", and every other value becomes its enum name, so DJRope gives "DJRope".
        /// </summary>
        public static string GetLineVisual(LineVisual lineVisual)
        {
            switch (lineVisual)
            {
                case LineVisual.None: return "MagentaPixel";
            }
            return lineVisual.ToString();
        }

        /// <summary>
        /// Reverse of the other overload. "NONE" and "MagentaPixel" give None. Any other string
        /// returns the first enum value whose name matches exactly, case sensitive. An unmatched
        /// string, null included, falls back to None, so a value stored through the other overload
        /// reads back under the same name.
        /// </summary>
        public static LineVisual GetLineVisual(string lineVisual)
        {
            switch (lineVisual)
            {
                case "NONE":
                case "MagentaPixel":
                    return LineVisual.None;
                default: break;
            }

            foreach (LineVisual value in EnumUtil.GetValues<LineVisual>())
            {
                if (value.ToString() == lineVisual)
                {
                    return value;
                }
            }
            return LineVisual.None;
        }

        /// <summary>
        /// Registers every property definition into the static catalogue and must run before any
        /// ObjectProperties.Add. Each block creates an ObjectPropertyItem from an ID, a display
        /// text and a starting value, sets optional fields, then calls AddProperty, so Index
        /// follows the order of this method. Calling it twice registers every ID again, and lookups
        /// keep returning the first set.
        /// </summary>
        public static void Load()
        {
            ObjectPropertyItem property;
            // Display texts are fetched from LanguageHelper at registration, so the catalogue
            // holds the text for the language active when Load runs.
            property = new ObjectPropertyItem(1, LanguageHelper.GetText("properties.id"), "");
            property.Description = LanguageHelper.GetText("properties.id.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            AddProperty(property);


            // Fields left unset here, such as SyncType and AppearanceType, keep whatever value
            // ObjectPropertyItem gives them.
            property = new ObjectPropertyItem(2, LanguageHelper.GetText("properties.mapName"), "Unnamed");
            property.Description = LanguageHelper.GetText("properties.mapName.description");
            AddProperty(property);

            property = new ObjectPropertyItem(3, LanguageHelper.GetText("properties.author"), "Anonymous");
            property.Description = LanguageHelper.GetText("properties.author.description");
            AddProperty(property);

            // Marked Unsynced and CustomHandling, with an empty string as its starting value.
            property = new ObjectPropertyItem(118, LanguageHelper.GetText("properties.weaponspawnchances"), "");
            property.Description = LanguageHelper.GetText("properties.weaponspawnchances.description");
            property.SyncType = ObjectPropertySyncType.Unsynced;
            property.PropertyClass = ObjectPropertyClass.CustomHandling;
            AddProperty(property);



            {
                // Choices are built from every GameWorld.MapType member. Each label key ends in
                // the member name lowercased with ToLowerInvariant, and each stored value is the
                // member's int. The first member's value becomes the default.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                foreach (GameWorld.MapType item in EnumUtil.GetValues<GameWorld.MapType>())
                {
                    values.Add(new ObjectPropertyValue(LanguageHelper.GetText(string.Format("properties.mapType.{0}", item.ToString().ToLowerInvariant())), (int)item));
                }

                property = new ObjectPropertyItem(103, LanguageHelper.GetText("properties.mapType"), values[0].Value);
                property.SetAllowedValues(values, 0);
                property.Description = LanguageHelper.GetText("properties.mapType.description");
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }

            {
                // Weather choices store the member name as a string rather than its number. The
                // label is the name itself, with no LanguageHelper lookup, and the default is the
                // name of None.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                foreach (SFD.Weather.WeatherTypeEnum item in EnumUtil.GetValues<SFD.Weather.WeatherTypeEnum>())
                {
                    values.Add(new ObjectPropertyValue(item.ToString(), item.ToString()));
                }

                property = new ObjectPropertyItem(12, LanguageHelper.GetText("properties.weather"), SFD.Weather.WeatherTypeEnum.None.ToString());
                property.Description = LanguageHelper.GetText("properties.weather.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }

            {
                // Two fixed choices stored as 0 and 1, with 0 as the starting value.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.platformCollision.unified"), 0));
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.platformCollision.perObject"), 1));

                property = new ObjectPropertyItem(66, LanguageHelper.GetText("properties.platformCollision"), 0);
                property.Description = LanguageHelper.GetText("properties.platformCollision.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }

            // Camera and border areas are each kept as a single comma-separated string of four
            // numbers, not as four numeric properties.
            property = new ObjectPropertyItem(8, LanguageHelper.GetText("properties.cameraArea"), "240,-320,-240,320");
            property.Description = LanguageHelper.GetText("properties.cameraArea.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(114, LanguageHelper.GetText("properties.borderArea"), "280,-432,-280,432");
            property.Description = LanguageHelper.GetText("properties.borderArea.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            // World bottom is stored as text, not as an int or float property.
            property = new ObjectPropertyItem(9, LanguageHelper.GetText("properties.worldBottom"), "-320");
            property.Description = LanguageHelper.GetText("properties.worldBottom.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            // Start commands use the MultilineText class, as do the general text and popup message
            // properties below.
            property = new ObjectPropertyItem(61, LanguageHelper.GetText("properties.startCommands"), "");
            property.Description = LanguageHelper.GetText("properties.startCommands.description");
            property.PropertyClass = ObjectPropertyClass.MultilineText;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(209, LanguageHelper.GetText("properties.startupSequenceEnabled"), true);
            property.Description = LanguageHelper.GetText("properties.startupSequenceEnabled.description");
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(208, LanguageHelper.GetText("properties.deathSequenceEnabled"), true);
            property.Description = LanguageHelper.GetText("properties.deathSequenceEnabled.description");
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(110, LanguageHelper.GetText("general.scale"), 1f);
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            // Hidden, with a literal English name instead of a LanguageHelper key, and it takes
            // several target objects.
            property = new ObjectPropertyItem(93, "Camera Focus Objects", "");
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
            AddProperty(property);

            property = new ObjectPropertyItem(64, LanguageHelper.GetText("general.text"), "");
            property.Description = "";
            property.PropertyClass = ObjectPropertyClass.MultilineText;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            // Color is text made of semicolon-separated parts, "255;255;255" by default.
            property = new ObjectPropertyItem(108, LanguageHelper.GetText("general.color"), "255;255;255");
            property.Description = "";
            property.PropertyClass = ObjectPropertyClass.CustomHandling;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            {
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                foreach (TextAlignment value in EnumUtil.GetValues<TextAlignment>())
                {
                    values.Add(new ObjectPropertyValue(LanguageHelper.GetText(string.Format("properties.textAlign.{0}", value.ToString())), (int)value));
                }

                // The default is the value of the first TextAlignment member. The choices are
                // assigned through AllowedValues directly instead of through SetAllowedValues.
                property = new ObjectPropertyItem(109, LanguageHelper.GetText("properties.textAlign"), values[0].Value);
                property.Description = LanguageHelper.GetText("properties.textAlign.description");
                property.AllowedValues = values;
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }

            property = new ObjectPropertyItem(97, LanguageHelper.GetText("properties.profileCustomizationInfo"), "");
            property.Description = LanguageHelper.GetText("properties.profileCustomizationInfo.description");
            property.SyncType = ObjectPropertySyncType.Unsynced;
            property.PropertyClass = ObjectPropertyClass.CustomHandling;
            AddProperty(property);

            // Portal destination holds a single target. Its filter, pipe-separated key=value
            // settings, excludes the portal itself and admits only PortalD and PortalU objects. It
            // starts at 0.
            property = new ObjectPropertyItem(5, LanguageHelper.GetText("properties.portal.destination"), 0);
            property.Description = LanguageHelper.GetText("properties.portal.destination.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            property.PropertyClass = ObjectPropertyClass.TargetObjectData;
            property.Filter = "targetSelf=false|targets=PortalD,PortalU";
            AddProperty(property);

            {
                // Right is stored as 1 and left as -1. The same list object is passed to both
                // enter direction and exit direction, so the two properties share it.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("general.right"), 1));
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("general.left"), -1));

                property = new ObjectPropertyItem(6, LanguageHelper.GetText("properties.portal.enterDirection"), 1);
                property.Description = LanguageHelper.GetText("properties.portal.enterDirection.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);

                property = new ObjectPropertyItem(7, LanguageHelper.GetText("properties.portal.exitDirection"), 1);
                property.Description = LanguageHelper.GetText("properties.portal.exitDirection.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);

            }

            {
                // Static is 0 and dynamic is 1, with 0 as the starting value.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.bodyType.static"), 0));
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.bodyType.dynamic"), 1));

                property = new ObjectPropertyItem(51, LanguageHelper.GetText("properties.bodyType"), 0);
                property.Description = LanguageHelper.GetText("properties.bodyType.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }

            {
                // Same two body type choices as ID 51, built as a separate list for property 111.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.bodyType.static"), 0));
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.bodyType.dynamic"), 1));

                property = new ObjectPropertyItem(111, LanguageHelper.GetText("properties.script.changeBodyTypeTrigger.targets.bodyType"), 0);
                property.Description = LanguageHelper.GetText("properties.script.changeBodyTypeTrigger.targets.bodyType.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }



            property = new ObjectPropertyItem(119, LanguageHelper.GetText("properties.spawnWeaponArea.frequencyModifier"), 1f);
            property.Description = LanguageHelper.GetText("properties.spawnWeaponArea.frequencyModifier.description");
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);


            // Hidden state flags like these have literal names and are hidden from the editor, but
            // still sync over TCP.
            property = new ObjectPropertyItem(10, "Barrel Explosive State", false);
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(54, LanguageHelper.GetText("properties.force"), 10f);
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);
            property = new ObjectPropertyItem(56, LanguageHelper.GetText("properties.forcePerDistance"), 0f);
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(57, LanguageHelper.GetText("properties.time"), 0);
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);
            property = new ObjectPropertyItem(62, LanguageHelper.GetText("properties.delay"), 0);
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);
            property = new ObjectPropertyItem(63, LanguageHelper.GetText("properties.elevator.accelerationDistance"), 8);
            property.Description = LanguageHelper.GetText("properties.elevator.accelerationDistance.description");
            property.AppearanceType = ObjectPropertyAppearance.Visible;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            {
                // Delayed is 0 and interval is 1, with 1 as the starting value.
                List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.spawnTarget.delayed"), 0));
                values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.spawnTarget.interval"), 1));
                property = new ObjectPropertyItem(58, LanguageHelper.GetText("properties.spawnTarget"), 1);
                property.Description = LanguageHelper.GetText("properties.spawnTarget.description");
                property.SetAllowedValues(values, 0);
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);
            }


            property = new ObjectPropertyItem(11, "[HIDDED] Grenade Explosive State", true);
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);
            property = new ObjectPropertyItem(212, "[HIDDED] Mine Status", 0);
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            // Generic hidden slots, one each of bool, int and string, each with a literal name.
            property = new ObjectPropertyItem(13, "[HIDDED] Common bool 1", false);
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);
            property = new ObjectPropertyItem(14, "[HIDDED] Common int 1", 0);
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);
            property = new ObjectPropertyItem(15, "[HIDDED] Common string 1", "");
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);


            property = new ObjectPropertyItem(16, LanguageHelper.GetText("properties.bgLayer.horizonEnabled"), false);
            property.Description = LanguageHelper.GetText("properties.bgLayer.horizonEnabled.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(17, LanguageHelper.GetText("properties.bgLayer.horizonPosition"), 0);
            property.Description = LanguageHelper.GetText("properties.bgLayer.horizonPosition.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            property = new ObjectPropertyItem(18, LanguageHelper.GetText("properties.bgLayer.distance"), 0);
            property.Description = LanguageHelper.GetText("properties.bgLayer.distance.description");
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            AddProperty(property);

            // Width and height are hidden ints that start at 1 and carry literal descriptions.
            property = new ObjectPropertyItem(19, "[HIDDEN] Width", 1);
            property.Description = "Width";
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            AddProperty(property);

            property = new ObjectPropertyItem(20, "[HIDDEN] Height", 1);
            property.Description = "Height";
            property.SyncType = ObjectPropertySyncType.SyncedTCP;
            property.AppearanceType = ObjectPropertyAppearance.Hidden;
            AddProperty(property);



            {
                // Twelve object spawn IDs, each registered below as its own Unsynced int property.
                ObjectPropertyID[] itemSpawns = new ObjectPropertyID[]
                {
                    ObjectPropertyID.UnknownSpawn_Barrel00,
                    ObjectPropertyID.UnknownSpawn_BarrelExplosive,
                    ObjectPropertyID.UnknownSpawn_ComfyChair,
                    ObjectPropertyID.UnknownSpawn_Crate00,
                    ObjectPropertyID.UnknownSpawn_Desk00,
                    ObjectPropertyID.UnknownSpawn_FileCab00,
                    ObjectPropertyID.UnknownSpawn_MetalTable00,
                    ObjectPropertyID.UnknownSpawn_PropaneTank,
                    ObjectPropertyID.UnknownSpawn_GasCan00,
                    ObjectPropertyID.UnknownSpawn_Table00,
                    ObjectPropertyID.UnknownSpawn_MetalDesk00,
                    ObjectPropertyID.UnknownSpawn_Nothing
                };
                // Every ID is first added at 50, and then each one is overwritten below, so none
                // keeps 50. dic.Add would throw ArgumentException if the array listed an ID twice.
                Dictionary<ObjectPropertyID, int> dic = new Dictionary<ObjectPropertyID, int>();
                foreach (ObjectPropertyID id in itemSpawns) { dic.Add(id, 50); }
                // The nonzero chances end up as Crate00 25, Barrel00 20, BarrelExplosive 10,
                // PropaneTank 5, GasCan00 5 and Nothing 40. The other six entries are 0.
                dic[ObjectPropertyID.UnknownSpawn_Crate00] = 25;
                dic[ObjectPropertyID.UnknownSpawn_Barrel00] = 20;
                dic[ObjectPropertyID.UnknownSpawn_BarrelExplosive] = 10;
                dic[ObjectPropertyID.UnknownSpawn_PropaneTank] = 5;
                dic[ObjectPropertyID.UnknownSpawn_GasCan00] = 5;
                dic[ObjectPropertyID.UnknownSpawn_FileCab00] = 0;
                dic[ObjectPropertyID.UnknownSpawn_Table00] = 0;
                dic[ObjectPropertyID.UnknownSpawn_MetalTable00] = 0;
                dic[ObjectPropertyID.UnknownSpawn_Desk00] = 0;
                dic[ObjectPropertyID.UnknownSpawn_ComfyChair] = 0;
                dic[ObjectPropertyID.UnknownSpawn_MetalDesk00] = 0;
                dic[ObjectPropertyID.UnknownSpawn_Nothing] = 40;


                foreach (ObjectPropertyID id in itemSpawns)
                {
                    // The display name is the enum name without its "UnknownSpawn_" prefix, so
                    // UnknownSpawn_Crate00 becomes Crate00 with starting value 25. Each shares the
                    // spawnChance description.
                    property = new ObjectPropertyItem((int)id, id.ToString().Substring("UnknownSpawn_".Length), dic[id]);
                    property.Description = LanguageHelper.GetText("properties.spawnChance");
                    property.SyncType = ObjectPropertySyncType.Unsynced;
                    AddProperty(property);
                }


                // The target list excludes the object itself and editor tiles, and also admits
                // GroupMarker objects.
                property = new ObjectPropertyItem(52, LanguageHelper.GetText("properties.targetObjects"), "");
                property.Description = LanguageHelper.GetText("properties.objects");
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                property.Filter = "targetSelf=false|excludeEditorTiles=true|additionalTargets=GroupMarker";
                AddProperty(property);

                // Destroy targets and trigger destroy targets only exclude the object itself. The
                // destroy count next to them is an int starting at 0.
                property = new ObjectPropertyItem(67, LanguageHelper.GetText("properties.destroyTargets"), "");
                property.Description = LanguageHelper.GetText("properties.destroyTargets.description");
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                property.Filter = "targetSelf=false";
                AddProperty(property);

                property = new ObjectPropertyItem(68, LanguageHelper.GetText("properties.triggerDestroyTargets"), "");
                property.Description = LanguageHelper.GetText("properties.triggerDestroyTargets.description");
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                property.Filter = "targetSelf=false";
                AddProperty(property);

                property = new ObjectPropertyItem(69, LanguageHelper.GetText("properties.triggerDestroyCount"), 0);
                property.Description = LanguageHelper.GetText("properties.triggerDestroyCount.description");
                property.SyncType = ObjectPropertySyncType.SyncedTCP;
                AddProperty(property);


                {
                    // Shared filter suffix listing the object types that count as triggers. Each
                    // trigger-target property below prefixes it with "targetSelf=false|", giving
                    // "targetSelf=false|targets=StartupTrigger,...". Editing this list changes
                    // what every such property can target.
                    string triggerTargets = "targets=StartupTrigger,TimerTrigger,ScriptTrigger,ButtonTrigger,AreaTrigger,DestroyTrigger,OnDestroyedTrigger,EnableTrigger,DisableTrigger,PopupMessageTrigger,PlayerSpawnTrigger,OnPlayerDeathTrigger,OnUpdateTrigger,SetFrameTrigger,SpawnItemTrigger,SpawnObjectTrigger,ChangeBodyTypeTrigger,SpawnFireNodeTrigger,SpawnFireCircleTrigger,ExplosionTrigger,SetStickyFeetTrigger,GroupMarker,RandomTrigger,Lever00,Button00,ActivateTrigger";
                    // Activate on startup and activate after startup are bools starting false,
                    // shown in the editor and synced over TCP.
                    property = new ObjectPropertyItem(210, LanguageHelper.GetText("properties.script.activateOnStartup"), false);
                    property.Description = LanguageHelper.GetText("properties.script.activateOnStartup.description");
                    property.AppearanceType = ObjectPropertyAppearance.Visible;
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(213, LanguageHelper.GetText("properties.script.activateAfterStartup"), false);
                    property.Description = LanguageHelper.GetText("properties.script.activateAfterStartup.description");
                    property.AppearanceType = ObjectPropertyAppearance.Visible;
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);



                    property = new ObjectPropertyItem(81, LanguageHelper.GetText("properties.script.triggersToActivate"), "");
                    property.Description = LanguageHelper.GetText("properties.script.triggersToActivate.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(88, LanguageHelper.GetText("properties.script.areaTrigger.triggersToActivate.onEnter"), "");
                    property.Description = LanguageHelper.GetText("properties.script.areaTrigger.triggersToActivate.onEnter.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(89, LanguageHelper.GetText("properties.script.areaTrigger.triggersToActivate.onLeave"), "");
                    property.Description = LanguageHelper.GetText("properties.script.areaTrigger.triggersToActivate.onLeave.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    // Timer interval and repeat count are ints limited to a minimum of 0, starting
                    // at 1000 and 1.
                    property = new ObjectPropertyItem(82, LanguageHelper.GetText("properties.script.timerInterval"), 1000);
                    property.Description = LanguageHelper.GetText("properties.script.timerInterval.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.LimitToMinValue = true;
                    property.MinValue = 0;
                    AddProperty(property);
                    property = new ObjectPropertyItem(83, LanguageHelper.GetText("properties.script.timerRepeatCount"), 1);
                    property.Description = LanguageHelper.GetText("properties.script.timerRepeatCount.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.LimitToMinValue = true;
                    property.MinValue = 0;
                    AddProperty(property);

                    // Script names are plain strings with no target filter, one for the general
                    // trigger and one each for area enter and leave.
                    property = new ObjectPropertyItem(84, LanguageHelper.GetText("properties.script.scriptToRun"), "");
                    property.Description = LanguageHelper.GetText("properties.script.scriptToRun.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(90, LanguageHelper.GetText("properties.script.areaTrigger.scriptToRun.OnEnter"), "");
                    property.Description = LanguageHelper.GetText("properties.script.areaTrigger.scriptToRun.OnEnter.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(91, LanguageHelper.GetText("properties.script.areaTrigger.scriptToRun.OnLeave"), "");
                    property.Description = LanguageHelper.GetText("properties.script.areaTrigger.scriptToRun.OnLeave.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    {
                        // Stored numbers are 0 for none, 3 for all, 1 for players and 2 for
                        // objects, listed in that order. The default 3 is the entry at list
                        // position 1, which is also the index passed to SetAllowedValues.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.script.areaTrigger.enabledObjects.none"), 0));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.script.areaTrigger.enabledObjects.all"), 3));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.script.areaTrigger.enabledObjects.players"), 1));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.script.areaTrigger.enabledObjects.objects"), 2));
                        property = new ObjectPropertyItem(92, LanguageHelper.GetText("properties.script.areaTrigger.enabledObjects"), 3);
                        property.Description = LanguageHelper.GetText("properties.script.areaTrigger.enabledObjects.description");
                        property.SetAllowedValues(values, 1);
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }


                    // Elevator attachment and elevator path triggers use the same trigger filter
                    // and a plain script name string.
                    property = new ObjectPropertyItem(112, LanguageHelper.GetText("properties.script.elevatorAttachment.triggersToActivate.onEnter"), "");
                    property.Description = LanguageHelper.GetText("properties.script.elevatorAttachment.triggersToActivate.onEnter.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(113, LanguageHelper.GetText("properties.script.elevatorAttachment.scriptToRun.OnEnter"), "");
                    property.Description = LanguageHelper.GetText("properties.script.elevatorAttachment.scriptToRun.OnEnter.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(115, LanguageHelper.GetText("properties.script.elevatorPath.triggersToActivate.onEnter"), "");
                    property.Description = LanguageHelper.GetText("properties.script.elevatorPath.triggersToActivate.onEnter.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(116, LanguageHelper.GetText("properties.script.elevatorPath.scriptToRun.OnEnter"), "");
                    property.Description = LanguageHelper.GetText("properties.script.elevatorPath.scriptToRun.OnEnter.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);


                    // A single target that excludes the object itself and editor tiles.
                    property = new ObjectPropertyItem(86, LanguageHelper.GetText("properties.script.button.highlightObject"), 0);
                    property.Description = LanguageHelper.GetText("properties.script.button.highlightObject.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|excludeEditorTiles=true";
                    AddProperty(property);

                    property = new ObjectPropertyItem(87, LanguageHelper.GetText("properties.script.triggerEnabled"), true);
                    property.Description = LanguageHelper.GetText("properties.script.triggerEnabled.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    // Enable, disable and random triggers each hold several trigger targets
                    // through the shared filter.
                    property = new ObjectPropertyItem(94, LanguageHelper.GetText("properties.script.enableTrigger.triggerTargets"), "");
                    property.Description = LanguageHelper.GetText("properties.script.enableTrigger.triggerTargets.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(95, LanguageHelper.GetText("properties.script.disableTrigger.triggerTargets"), "");
                    property.Description = LanguageHelper.GetText("properties.script.disableTrigger.triggerTargets.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(211, LanguageHelper.GetText("properties.script.randomTrigger.randomTargets"), "");
                    property.Description = LanguageHelper.GetText("properties.script.randomTrigger.randomTargets.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false|" + triggerTargets;
                    AddProperty(property);

                    property = new ObjectPropertyItem(96, LanguageHelper.GetText("properties.script.popupMessage"), "");
                    property.Description = LanguageHelper.GetText("properties.script.popupMessage.description");
                    property.PropertyClass = ObjectPropertyClass.MultilineText;
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    // Holds one target, limited by its filter to PlayerProfileInfo objects.
                    property = new ObjectPropertyItem(98, LanguageHelper.GetText("properties.script.playerSpawnTrigger.profileInfo"), 0);
                    property.Description = LanguageHelper.GetText("properties.script.playerSpawnTrigger.profileInfo.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|targets=PlayerProfileInfo";
                    AddProperty(property);


                    property = new ObjectPropertyItem(107, LanguageHelper.GetText("properties.script.spawnObjectTrigger.objectID"), "");
                    property.Description = LanguageHelper.GetText("properties.script.spawnObjectTrigger.objectID.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    {
                        // Rifle choices start with a none entry holding -1, followed by each rifle
                        // returned by WeaponDatabase with its WeaponID as an int. The default,
                        // values[0].Value, is that -1.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("general.none"), -1));
                        foreach (SFD.Weapons.WeaponItem item in SFD.Weapons.WeaponDatabase.GetWeaponItemOfType(SFD.Weapons.WeaponItemType.Rifle))
                        {
                            values.Add(new ObjectPropertyValue(item.BaseProperties.VisualText, (int)item.BaseProperties.WeaponID));
                        }

                        property = new ObjectPropertyItem(99, LanguageHelper.GetText("properties.script.playerSpawnTrigger.rifle"), values[0].Value);
                        property.SetAllowedValues(values, 0);
                        property.Description = LanguageHelper.GetText("properties.script.playerSpawnTrigger.rifle.description");
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }

                    {
                        // Same pattern for handguns: a none entry with -1 first, then each
                        // handgun's WeaponID, with -1 as the default.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("general.none"), -1));

                        foreach (SFD.Weapons.WeaponItem item in SFD.Weapons.WeaponDatabase.GetWeaponItemOfType(SFD.Weapons.WeaponItemType.Handgun))
                        {
                            values.Add(new ObjectPropertyValue(item.BaseProperties.VisualText, (int)item.BaseProperties.WeaponID));
                        }

                        property = new ObjectPropertyItem(100, LanguageHelper.GetText("properties.script.playerSpawnTrigger.handgund"), values[0].Value);
                        property.SetAllowedValues(values, 0);
                        property.Description = LanguageHelper.GetText("properties.script.playerSpawnTrigger.handgund.description");
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }

                    {
                        // Same pattern for melee weapons, again with -1 first and as the default.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("general.none"), -1));
                        foreach (SFD.Weapons.WeaponItem item in SFD.Weapons.WeaponDatabase.GetWeaponItemOfType(SFD.Weapons.WeaponItemType.Melee))
                        {
                            values.Add(new ObjectPropertyValue(item.BaseProperties.VisualText, (int)item.BaseProperties.WeaponID));
                        }

                        property = new ObjectPropertyItem(101, LanguageHelper.GetText("properties.script.playerSpawnTrigger.melee"), values[0].Value);
                        property.SetAllowedValues(values, 0);
                        property.Description = LanguageHelper.GetText("properties.script.playerSpawnTrigger.melee.description");
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }


                    property = new ObjectPropertyItem(104, LanguageHelper.GetText("properties.script.setFrameTragets"), "");
                    property.Description = LanguageHelper.GetText("properties.script.setFrameTragets.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false";
                    AddProperty(property);

                    property = new ObjectPropertyItem(105, LanguageHelper.GetText("properties.script.setFrameIndex"), 0);
                    property.Description = LanguageHelper.GetText("properties.script.setFrameIndex.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    {
                        // Choices come from the PausePlayAction members. The label key uses the
                        // member name as it is, without the lowercasing applied to map types, and
                        // the default is the first member's value.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        foreach (SFD.Objects.ObjectSetFrameTrigger.PausePlayAction value in EnumUtil.GetValues<SFD.Objects.ObjectSetFrameTrigger.PausePlayAction>())
                        {
                            values.Add(new ObjectPropertyValue(LanguageHelper.GetText(string.Format("properties.script.setFramePlayPause.{0}", value.ToString())), (int)value));
                        }

                        property = new ObjectPropertyItem(106, LanguageHelper.GetText("properties.script.setFramePlayPause"), values[0].Value);
                        property.SetAllowedValues(values, 0);
                        property.Description = LanguageHelper.GetText("properties.script.setFramePlayPause.description");
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }

                    // Sticky feet targets exclude only the object itself. The value applied is a
                    // bool starting true.
                    property = new ObjectPropertyItem(206, LanguageHelper.GetText("properties.script.setStickyFeetTargets"), "");
                    property.Description = LanguageHelper.GetText("properties.script.setStickyFeetTargets.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false";
                    AddProperty(property);

                    property = new ObjectPropertyItem(207, LanguageHelper.GetText("properties.script.setStickyFeetValue"), true);
                    property.Description = LanguageHelper.GetText("properties.script.setStickyFeetValue.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);


                    {
                        // Default is 0 and flamethrower is 2. The starting value is
                        // values[1].Value, which is 2, and 1 is passed to SetAllowedValues.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.script.spawnFire.type.default"), 0));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.script.spawnFire.type.flamethrower"), 2));
                        property = new ObjectPropertyItem(200, LanguageHelper.GetText("properties.script.spawnFire.type"), values[1].Value);
                        property.SetAllowedValues(values, 1);
                        property.Description = LanguageHelper.GetText("properties.script.spawnFire.type.description");
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }

                    // Fire speed, random speed and ignite radius use float minimums of 0f, while
                    // the node count uses an int minimum of 0, matching each starting value's
                    // type.
                    property = new ObjectPropertyItem(201, LanguageHelper.GetText("properties.script.spawnFire.speed"), 3f);
                    property.Description = LanguageHelper.GetText("properties.script.spawnFire.speed.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.MinValue = 0f;
                    property.LimitToMinValue = true;
                    AddProperty(property);

                    property = new ObjectPropertyItem(205, LanguageHelper.GetText("properties.script.spawnFire.randomSpeed"), 0.5f);
                    property.Description = LanguageHelper.GetText("properties.script.spawnFire.randomSpeed.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.MinValue = 0f;
                    property.LimitToMinValue = true;
                    AddProperty(property);

                    property = new ObjectPropertyItem(203, LanguageHelper.GetText("properties.script.spawnFire.nodesToSpawn"), 22);
                    property.Description = LanguageHelper.GetText("properties.script.spawnFire.nodesToSpawn.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.MinValue = 0;
                    property.LimitToMinValue = true;
                    AddProperty(property);

                    property = new ObjectPropertyItem(202, LanguageHelper.GetText("properties.script.spawnFire.igniteRadius"), 10f);
                    property.Description = LanguageHelper.GetText("properties.script.spawnFire.igniteRadius.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.MinValue = 0f;
                    property.LimitToMinValue = true;
                    AddProperty(property);

                    // Main targets take several objects. Targets A and B below each take one
                    // object other than the object itself.
                    property = new ObjectPropertyItem(65, LanguageHelper.GetText("properties.mainTargetObjects"), "");
                    property.Description = LanguageHelper.GetText("properties.mainTargetObjects.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectDataMultiple;
                    property.Filter = "targetSelf=false";
                    AddProperty(property);

                    property = new ObjectPropertyItem(36, LanguageHelper.GetText("properties.targetObjectA"), 0);
                    property.Description = LanguageHelper.GetText("properties.targetObjectA.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false";
                    AddProperty(property);
                    property = new ObjectPropertyItem(37, LanguageHelper.GetText("properties.targetObjectB"), 0);
                    property.Description = LanguageHelper.GetText("properties.targetObjectB.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false";
                    AddProperty(property);

                    // Joint references are single targets, each limited by its filter to one joint
                    // type.
                    property = new ObjectPropertyItem(55, LanguageHelper.GetText("properties.railJoint"), 0);
                    property.Description = LanguageHelper.GetText("properties.railJoint.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|targets=RailJoint";
                    AddProperty(property);

                    // Hidden free-form text with a literal name, starting empty.
                    property = new ObjectPropertyItem(38, "[HIDDEN] Extra Data", "");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.AppearanceType = ObjectPropertyAppearance.Hidden;
                    AddProperty(property);

                    property = new ObjectPropertyItem(39, LanguageHelper.GetText("properties.targetObjectJoint"), 0);
                    property.Description = LanguageHelper.GetText("properties.targetObjectJoint.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|targets=TargetObjectJoint";
                    AddProperty(property);

                    property = new ObjectPropertyItem(59, LanguageHelper.GetText("properties.elevator.nextPath"), 0);
                    property.Description = LanguageHelper.GetText("properties.elevator.nextPath.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|targets=ElevatorPathJoint";
                    AddProperty(property);
                    property = new ObjectPropertyItem(60, LanguageHelper.GetText("properties.elevator.targetElevatorPathJoint"), 0);
                    property.Description = LanguageHelper.GetText("properties.elevator.targetElevatorPathJoint.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|targets=ElevatorPathJoint";
                    AddProperty(property);

                    property = new ObjectPropertyItem(49, LanguageHelper.GetText("properties.pulleyEndJoint"), 0);
                    property.Description = LanguageHelper.GetText("properties.pulleyEndJoint.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|targets=PulleyEndJoint";
                    AddProperty(property);

                    // Collision bit fields are kept as four-character text starting at "0000".
                    // Registration order here is 70, 72, 71, so Index order differs from ID order.
                    property = new ObjectPropertyItem(70, LanguageHelper.GetText("properties.alterCollision.maskBits"), "0000");
                    property.Description = LanguageHelper.GetText("properties.alterCollision.maskBits.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(72, LanguageHelper.GetText("properties.alterCollision.aboveBits"), "0000");
                    property.Description = LanguageHelper.GetText("properties.alterCollision.aboveBits.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(71, LanguageHelper.GetText("properties.alterCollision.categoryBits"), "0000");
                    property.Description = LanguageHelper.GetText("properties.alterCollision.categoryBits.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    // Three bool switches, all starting false.
                    property = new ObjectPropertyItem(73, LanguageHelper.GetText("properties.alterCollision.disableCollision"), false);
                    property.Description = LanguageHelper.GetText("properties.alterCollision.disableCollision.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(74, LanguageHelper.GetText("properties.alterCollision.disableProjectiles"), false);
                    property.Description = LanguageHelper.GetText("properties.alterCollision.disableProjectiles.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(75, LanguageHelper.GetText("properties.alterCollision.disableMelee"), false);
                    property.Description = LanguageHelper.GetText("properties.alterCollision.disableMelee.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    // Joint limits use a bool switch plus lower and upper floats starting at 0f.
                    property = new ObjectPropertyItem(40, LanguageHelper.GetText("properties.joint.limits.enable"), false);
                    property.Description = LanguageHelper.GetText("properties.joint.limits.enable.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(41, LanguageHelper.GetText("properties.joint.limits.lower"), 0f);
                    property.Description = LanguageHelper.GetText("properties.joint.limits.lower.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(42, LanguageHelper.GetText("properties.joint.limits.upper"), 0f);
                    property.Description = LanguageHelper.GetText("properties.joint.limits.upper.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    // Joint motor uses a bool switch, speed 3f and torque 500f.
                    property = new ObjectPropertyItem(43, LanguageHelper.GetText("properties.joint.motor.enable"), false);
                    property.Description = LanguageHelper.GetText("properties.joint.motor.enable.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(44, LanguageHelper.GetText("properties.joint.motor.speed"), 3f);
                    property.Description = LanguageHelper.GetText("properties.joint.motor.speed.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);
                    property = new ObjectPropertyItem(45, LanguageHelper.GetText("properties.joint.motor.torque"), 500f);
                    property.Description = LanguageHelper.GetText("properties.joint.motor.torque.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(50, LanguageHelper.GetText("properties.pulleyRatio"), 1f);
                    property.Description = LanguageHelper.GetText("properties.pulleyRatio.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    {
                        // Length type choices store member names as strings, with label keys
                        // lowercased. The default is the name of Fixed.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        foreach (SFD.Objects.ObjectDistanceJoint.DistanceJointLengthType value in EnumUtil.GetValues<SFD.Objects.ObjectDistanceJoint.DistanceJointLengthType>())
                        {
                            values.Add(new ObjectPropertyValue(LanguageHelper.GetText(string.Format("properties.joint.lengthType.{0}", value.ToString().ToLowerInvariant())), value.ToString()));
                        }

                        property = new ObjectPropertyItem(46, LanguageHelper.GetText("properties.joint.lengthType"), SFD.Objects.ObjectDistanceJoint.DistanceJointLengthType.Fixed.ToString());
                        property.Description = LanguageHelper.GetText("properties.joint.lengthType.description");
                        property.SetAllowedValues(values, 0);
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }

                    {
                        // Stored values come from GetLineVisual(LineVisual), so the none entry
                        // stores "MagentaPixel" and the others their enum names.
                        // GetLineVisual(string) turns those strings back into enum values.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.none"), GetLineVisual(LineVisual.None)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.rope"), GetLineVisual(LineVisual.DJRope)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.carnivalLights"), GetLineVisual(LineVisual.DJCarnivalLights)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.elevatorWire"), GetLineVisual(LineVisual.DJElevatorWire)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.wire"), GetLineVisual(LineVisual.DJWire)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.steelWire"), GetLineVisual(LineVisual.DJSteelWire)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.chain"), GetLineVisual(LineVisual.DJChain)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.vine"), GetLineVisual(LineVisual.DJVine)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.rail"), GetLineVisual(LineVisual.DJRail)));
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("properties.joint.lineType.wireBlack"), GetLineVisual(LineVisual.DJWireBlack)));

                        // Literal display name rather than a LanguageHelper key. The default is
                        // the first entry's "MagentaPixel".
                        property = new ObjectPropertyItem(47, "Line Visual", values[0].Value);
                        property.Description = LanguageHelper.GetText("properties.joint.lineType.description");
                        property.SetAllowedValues(values, 0);
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        AddProperty(property);
                    }

                    // One int property for each weapon in the default spawn chance table. The key
                    // is cast to short for the GetWeapon lookup. The stored value starts at -1,
                    // while the table's chance is written into the description text through
                    // LanguageHelper.
                    foreach (var defaultWeapon in SFD.Weapons.WeaponItem.ID.DefaultWeaponSpawnChance())
                    {
                        var weapon = SFD.Weapons.WeaponDatabase.GetWeapon((short)defaultWeapon.Key);
                        var baseProperties = weapon.BaseProperties;

                        // Each ID is 10000 plus the weapon's WeaponID, so WeaponID 5 gives 10005.
                        // That keeps these IDs apart from the literal IDs in this method, which
                        // are all below 300.
                        const int idModifier = 10000;
                        int propertyID = idModifier + baseProperties.WeaponID;
                        property = new ObjectPropertyItem(propertyID, baseProperties.VisualText, -1);
                        property.Description = LanguageHelper.GetText("properties.spawnChance.description", new string[] { defaultWeapon.Value.ToString() });
                        property.SyncType = ObjectPropertySyncType.Unsynced;
                        AddProperty(property);
                    }

                    // Sound area fade-in distance and time are ints, starting at 0 and 1000.
                    // Intensity is a float starting at 50f.
                    property = new ObjectPropertyItem(78, LanguageHelper.GetText("properties.soundArea.fadeInDistance"), 0);
                    property.Description = LanguageHelper.GetText("properties.soundArea.fadeInDistance.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(79, LanguageHelper.GetText("properties.soundArea.fadeInTime"), 1000);
                    property.Description = LanguageHelper.GetText("properties.soundArea.fadeInTime.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    property = new ObjectPropertyItem(77, LanguageHelper.GetText("properties.soundArea.intensity"), 50f);
                    property.Description = LanguageHelper.GetText("properties.soundArea.intensity.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    AddProperty(property);

                    // Follow object takes one target, excluding the object itself and editor
                    // tiles.
                    property = new ObjectPropertyItem(80, LanguageHelper.GetText("properties.soundArea.followObject"), 0);
                    property.Description = LanguageHelper.GetText("properties.soundArea.followObject.description");
                    property.SyncType = ObjectPropertySyncType.SyncedTCP;
                    property.PropertyClass = ObjectPropertyClass.TargetObjectData;
                    property.Filter = "targetSelf=false|excludeEditorTiles=true";
                    AddProperty(property);

                    {
                        // The first choice is none with an empty string, which is also the
                        // default. ObjectSoundArea.LoadAmbientSounds receives this list after that
                        // entry has been added.
                        List<ObjectPropertyValue> values = new List<ObjectPropertyValue>();
                        values.Add(new ObjectPropertyValue(LanguageHelper.GetText("general.none"), ""));
                        SFD.Objects.ObjectSoundArea.LoadAmbientSounds(values);

                        property = new ObjectPropertyItem(76, LanguageHelper.GetText("properties.soundArea.ambientSound"), values[0].Value);
                        property.Description = LanguageHelper.GetText("properties.soundArea.ambientSound.description");
                        property.SyncType = ObjectPropertySyncType.SyncedTCP;
                        property.SetAllowedValues(values, 0);
                        AddProperty(property);
                    }
                }
            }
        }
    }
}
