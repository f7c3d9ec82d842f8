/*
 * Holds the values of one world change in typed lists, one per kind, and records in WriteOrder
 * which kind each write used. Writers append through the Write overloads; readers take each kind
 * with its own cursor, so values of one kind must be read in the order they were written, while
 * ReadParams replays WriteOrder to rebuild the mixed sequence. The spawn and profile writers have
 * matching readers that must stay in step field by field. ObjectDataSizeBytes estimates the
 * encoded size, which NewObjectCollection uses to split packages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// One world change for clients: its kind and its values, kept in one list per value type plus the order they were written in.
    /// Values are read back in the order written.
    /// </summary>
    public class NewObjectData
    {
        public enum ParamType
        {
            Float = 0,
            Int = 1,
            String = 2,
            Bool = 3
        }

        public NewObjectType Type { get; set; }
        /// <summary>
        /// Position of this change in the full sequence, set by NewObjectCollection.AddNewObject.
        /// </summary>
        public int SyncIndex { get; set; }
        public object Tag { get; set; }
        public ObjectData OriginalObjectData { get; set; }
        public List<float> FParams { get; set; }
        public List<int> IParams { get; set; }
        public List<string> SParams { get; set; }
        public List<bool> BParams { get; set; }
        public List<ParamType> WriteOrder { get; set; }

        /// <summary>
        /// Next index to read in each list; they advance independently and nothing here resets
        /// them, so an instance can be read through only once.
        /// </summary>
        private int m_readF;
        private int m_readI;
        private int m_readS;
        private int m_readB;

        public NewObjectData()
        {
        }

        public NewObjectData(NewObjectType type)
        {
            this.Type = type;
        }

        /// <summary>
        /// Each argument is converted to a stored kind: short and ushort become ints, a Vector2
        /// becomes two floats (X then Y), and any other type, or null, throws ArgumentException.
        /// Example: {1.5f, (short)3, true} writes a float, an int and a bool. A null args array
        /// writes nothing.
        /// </summary>
        public NewObjectData(NewObjectType type, object[] args)
            : this(type)
        {
            if (args == null)
            {
                return;
            }
            foreach (object arg in args)
            {
                if (arg is float) { this.Write((float)arg); }
                else if (arg is int) { this.Write((int)arg); }
                else if (arg is short) { this.Write((int)(short)arg); }
                else if (arg is ushort) { this.Write((ushort)arg); }
                else if (arg is bool) { this.Write((bool)arg); }
                else if (arg is string) { this.Write((string)arg); }
                else if (arg is Vector2) { this.Write(((Vector2)arg).X); this.Write(((Vector2)arg).Y); }
                else
                {
                    throw new ArgumentException("NewObjectData can't hold a value of type " + (arg == null ? "null" : arg.GetType().ToString()));
                }
            }
        }

        #region Write
        /// <summary>
        /// Lists are created lazily, so a kind that was never written keeps a null list, which
        /// ObjectDataSizeBytes and ReadParams check for.
        /// </summary>
        private void AddOrder(ParamType type)
        {
            if (this.WriteOrder == null)
            {
                this.WriteOrder = new List<ParamType>();
            }
            this.WriteOrder.Add(type);
        }

        public void Write(float value)
        {
            if (this.FParams == null) { this.FParams = new List<float>(); }
            this.FParams.Add(value);
            this.AddOrder(ParamType.Float);
        }

        public void Write(int value)
        {
            if (this.IParams == null) { this.IParams = new List<int>(); }
            this.IParams.Add(value);
            this.AddOrder(ParamType.Int);
        }

        public void Write(ushort value)
        {
            // Stored in the int list, so it reads back through ReadUShort, or as an int from
            // ReadParams.
            this.Write((int)value);
        }

        public void Write(string value)
        {
            if (this.SParams == null) { this.SParams = new List<string>(); }
            // Null is stored as an empty string, so a string never reads back as null.
            this.SParams.Add(value ?? "");
            this.AddOrder(ParamType.String);
        }

        public void Write(bool value)
        {
            if (this.BParams == null) { this.BParams = new List<bool>(); }
            this.BParams.Add(value);
            this.AddOrder(ParamType.Bool);
        }

        /// <summary>
        /// Writes what a client needs to create the same object: its tile key, ids, place, motion, layer, colors, fire and property values.
        /// </summary>
        public void Write(SpawnObjectInformation spawnObject)
        {
            // The order here must match ReadSpawnObjectInformation exactly, since each list is
            // read back by position.
            ObjectData od = spawnObject.ObjectData;
            this.Write(od.MapObjectID);
            this.Write(od.ObjectID);
            this.Write(od.CustomID);
            this.Write(spawnObject.GroupID);
            this.Write(spawnObject.WorldPosition.X);
            this.Write(spawnObject.WorldPosition.Y);
            this.Write(spawnObject.Rotation);
            this.Write((int)spawnObject.FaceDirection);
            this.Write(spawnObject.InitialLinearVelocity.X);
            this.Write(spawnObject.InitialLinearVelocity.Y);
            this.Write(spawnObject.InitialAngularVelocity);
            this.Write(spawnObject.Layer);
            this.Write(spawnObject.IgnoreBodyID);
            this.Write(spawnObject.PreserveJointsFromObjectID);
            this.Write(spawnObject.FireBurning);
            this.Write(spawnObject.FireSmoking);
            // A null color array is written as count 0 and reads back as an empty array.
            string[] colors = spawnObject.Colors ?? new string[0];
            this.Write(colors.Length);
            foreach (string color in colors)
            {
                this.Write(color);
            }
            var values = spawnObject.PropertyValues;
            // Count first, then for each property its ID, its type and its value.
            this.Write(values == null ? 0 : values.Count);
            if (values != null)
            {
                foreach (var value in values)
                {
                    this.Write(value.PropertyID);
                    this.Write(value.ValueType);
                    // Only the four known value types write a value; any other type writes just ID
                    // and type, and the reader likewise reads no value for it.
                    switch (value.ValueType)
                    {
                        case (int)ObjectPropertyValueType.String: this.Write((string)value.Value); break;
                        case (int)ObjectPropertyValueType.Float: this.Write((float)value.Value); break;
                        case (int)ObjectPropertyValueType.Int: this.Write((int)value.Value); break;
                        case (int)ObjectPropertyValueType.Bool: this.Write((bool)value.Value); break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a player's profile (empty when there is none).
        /// </summary>
        public void Write(Profile profile)
        {
            // A missing profile is written as an empty string, which ReadProfile turns back into
            // null.
            this.Write(profile == null ? "" : Profile.ToBase64(profile));
        }
        #endregion

        #region Read
        /// <summary>
        /// Each reader takes the next value of its kind; reading past the end throws from the list
        /// indexer, and reading a kind never written fails on the null list.
        /// </summary>
        public float ReadFloat() { return this.FParams[m_readF++]; }
        public int ReadInt() { return this.IParams[m_readI++]; }
        /// <summary>
        /// The stored int is cast back to ushort, so values outside 0..65535 wrap.
        /// </summary>
        public ushort ReadUShort() { return (ushort)this.IParams[m_readI++]; }
        public string ReadString() { return this.SParams[m_readS++]; }
        public bool ReadBoolean() { return this.BParams[m_readB++]; }

        /// <summary>
        /// Reads the values back in the order they were written (the parameters a generic object, e.g. an effect, was sent with).
        /// </summary>
        public object[] ReadParams()
        {
            // Nothing written gives an empty array.
            if (this.WriteOrder == null)
            {
                return new object[0];
            }
            object[] values = new object[this.WriteOrder.Count];
            for (int i = 0; i < values.Length; i++)
            {
                // Ushort and short values come back as int and a Vector2 as two floats, since that
                // is how they were stored.
                switch (this.WriteOrder[i])
                {
                    case ParamType.Float: values[i] = this.ReadFloat(); break;
                    case ParamType.Int: values[i] = this.ReadInt(); break;
                    case ParamType.String: values[i] = this.ReadString(); break;
                    case ParamType.Bool: values[i] = this.ReadBoolean(); break;
                }
            }
            return values;
        }

        /// <summary>
        /// Reads what Write(Profile) wrote.
        /// </summary>
        public Profile ReadProfile()
        {
            string data = this.ReadString();
            return string.IsNullOrEmpty(data) ? null : Profile.FromBase64(data);
        }

        /// <summary>
        /// Reads what Write(SpawnObjectInformation) wrote and creates the object data for it.
        /// </summary>
        public SpawnObjectInformation ReadSpawnObjectInformation(GameOwnerEnum gameOwner)
        {
            string mapObjectID = this.ReadString();
            int objectID = this.ReadInt();
            int customID = this.ReadInt();
            ushort groupID = this.ReadUShort();
            // X is read before Y because C# evaluates arguments left to right, matching the write
            // order.
            Vector2 position = new Vector2(this.ReadFloat(), this.ReadFloat());
            float rotation = this.ReadFloat();
            short faceDirection = (short)this.ReadInt();
            Vector2 linearVelocity = new Vector2(this.ReadFloat(), this.ReadFloat());
            float angularVelocity = this.ReadFloat();

            // The object data is created from the IDs and gameOwner read so far; the remaining
            // reads only fill in the spawn information.
            ObjectData od = ObjectData.CreateNew(new ObjectDataStartParams(objectID, customID, groupID, mapObjectID, gameOwner));
            SpawnObjectInformation spawnObject = new SpawnObjectInformation(od, position, rotation, faceDirection, linearVelocity, angularVelocity);
            spawnObject.GroupID = groupID;
            spawnObject.Layer = this.ReadInt();
            spawnObject.IgnoreBodyID = this.ReadInt();
            spawnObject.PreserveJointsFromObjectID = this.ReadInt();
            spawnObject.FireBurning = this.ReadBoolean();
            spawnObject.FireSmoking = this.ReadBoolean();
            string[] colors = new string[this.ReadInt()];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = this.ReadString();
            }
            spawnObject.Colors = colors;
            int count = this.ReadInt();
            var values = new List<ObjectProperties.ObjectPropertyValueInstance>(count);
            for (int i = 0; i < count; i++)
            {
                var value = new ObjectProperties.ObjectPropertyValueInstance();
                value.PropertyID = this.ReadInt();
                value.ValueType = this.ReadInt();
                value.NetworkSilent = true;
                switch (value.ValueType)
                {
                    case (int)ObjectPropertyValueType.String: value.Value = this.ReadString(); break;
                    case (int)ObjectPropertyValueType.Float: value.Value = this.ReadFloat(); break;
                    case (int)ObjectPropertyValueType.Int: value.Value = this.ReadInt(); break;
                    case (int)ObjectPropertyValueType.Bool: value.Value = this.ReadBoolean(); break;
                }
                values.Add(value);
            }
            spawnObject.PropertyValues = values;
            return spawnObject;
        }
        #endregion

        /// <summary>
        /// Bytes the values take in a message (for splitting messages).
        /// </summary>
        public int ObjectDataSizeBytes
        {
            get
            {
                // Estimate: 2 bytes base; each kind whose list exists adds 1 byte, plus 4 per
                // float or int, bools packed eight per byte, write order two entries per byte, and
                // per string 2 bytes plus its UTF-8 length. Example: 3 floats and 1 int give 2 +
                // 13 + 5 + 3 = 23.
                int size = 2;
                size += this.FParams == null ? 0 : 1 + 4 * this.FParams.Count;
                size += this.IParams == null ? 0 : 1 + 4 * this.IParams.Count;
                size += this.BParams == null ? 0 : 1 + (this.BParams.Count + 7) / 8;
                size += this.WriteOrder == null ? 0 : 1 + (this.WriteOrder.Count + 1) / 2;
                if (this.SParams != null)
                {
                    size += 1;
                    foreach (string s in this.SParams)
                    {
                        size += 2 + Encoding.UTF8.GetByteCount(s);
                    }
                }
                return size;
            }
        }
    }
}
