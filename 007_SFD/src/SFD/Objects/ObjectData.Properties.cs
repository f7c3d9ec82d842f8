/*
 * Lets code, the editor and map files read and change an object's properties, colors and saved
 * form. Properties that target other objects hold their ids either as one int or as a
 * comma-separated string. GetIDs turns both forms into an id array, and Converter.IntArrayToString
 * writes the list back. Lookups resolve ids through the GameWorld, while ObjectIDCompression
 * renumbers them through a table and can record the old values for ObjectIDUnCompression to
 * restore. SetColors and SetColor feed UpdateColors, which fetches the recolored texture used in
 * drawing. Save and Load must read and write the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SFD.Tiles;

namespace SFD
{
    public partial class ObjectData
    {
        #region Properties
        public ObjectProperties GetProperties()
        {
            return this.Properties;
        }

        public virtual void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
        }

        public virtual string HandleCustomProperty(ObjectPropertyInstance opi)
        {
            return opi.Value.ToString();
        }

        /// <summary>
        /// Called by a property instance when its value changed: keeps the base values in step, then lets the object react.
        /// </summary>
        public void BasePropertyValueChanged(ObjectPropertyInstance propertyChanged, bool networkSilent)
        {
            // Changes that arrive after disposal are ignored, and the subclass hook is not called
            // either.
            if (this.IsDisposed)
            {
                return;
            }
            switch ((ObjectPropertyID)propertyChanged.Base.PropertyID)
            {
                case ObjectPropertyID.Object_CustomID:
                    this.InitializeCustomID();
                    break;
                case ObjectPropertyID.Size_X:
                case ObjectPropertyID.Size_Y:
                    // A resize is applied only when both size properties exist. Their values are
                    // cast to int, so the X and Y values must hold ints.
                    if (this.Properties.Exists(ObjectPropertyID.Size_X) && this.Properties.Exists(ObjectPropertyID.Size_Y))
                    {
                        this.SetObjectSizeMultiplier((int)this.Properties.Get(ObjectPropertyID.Size_X).Value, (int)this.Properties.Get(ObjectPropertyID.Size_Y).Value);
                    }
                    break;
            }
            // The hook runs last, so a subclass sees the custom id and size already updated.
            this.PropertyValueChanged(propertyChanged);
        }

        private static bool IsObjectIDProperty(ObjectPropertyInstance property)
        {
            return property.Base.PropertyClass == ObjectPropertyClass.TargetObjectData || property.Base.PropertyClass == ObjectPropertyClass.TargetObjectDataMultiple;
        }

        /// <summary>
        /// The objects whose ids a property holds ("1,5,7" or a single id); ids of objects not in the world are skipped.
        /// </summary>
        public List<ObjectData> GetObjectsFromProperty(ObjectPropertyID propertyID)
        {
            List<ObjectData> objects = new List<ObjectData>();
            if (!this.Properties.Exists(propertyID) || this.GameWorld == null)
            {
                return objects;
            }
            // Skips ids with no live object and duplicate ids. Example: "5,5,9" with no object 9
            // gives just object 5.
            foreach (int id in GetIDs(this.Properties.Get(propertyID).Value))
            {
                ObjectData od = this.GameWorld.GetObjectDataByID(id);
                if (od != null && !od.IsDisposed && !objects.Contains(od))
                {
                    objects.Add(od);
                }
            }
            return objects;
        }

        public List<ObjectData> GetTargetNodes(ObjectPropertyID propertyID)
        {
            List<ObjectData> objects = this.GetObjectsFromProperty(propertyID);
            // Also drops objects that are already being removed, which GetObjectsFromProperty
            // still returns.
            objects.RemoveAll(x => x.TerminationInitiated);
            return objects;
        }

        public ObjectData GetObjectFromProperty(ObjectPropertyID propertyID)
        {
            List<ObjectData> objects = this.GetObjectsFromProperty(propertyID);
            // Returns the first listed id that resolves, or null when none do.
            return objects.Count > 0 ? objects[0] : null;
        }

        public void SetObjectToProperty(ObjectData objectData, ObjectPropertyID propertyID)
        {
            ObjectPropertyInstance property = this.Properties.Get(propertyID);
            // Id 0 stands for no object. Int-typed properties store it directly, and string
            // properties store an empty string instead.
            int id = objectData == null ? 0 : objectData.ObjectID;
            if (property.Base.ValueType == typeof(int))
            {
                property.Value = id;
            }
            else
            {
                property.Value = id == 0 ? "" : id.ToString();
            }
        }

        public void SetObjectsToProperty(IEnumerable<ObjectData> objects, ObjectPropertyID propertyID)
        {
            List<int> ids = new List<int>();
            foreach (ObjectData od in objects)
            {
                // Null entries and repeated ids are skipped. The whole property value is replaced
                // with the list as text.
                if (od != null && !ids.Contains(od.ObjectID))
                {
                    ids.Add(od.ObjectID);
                }
            }
            this.Properties.Get(propertyID).Value = Converter.IntArrayToString(ids.ToArray());
        }

        public void AddObjectToProperty(ObjectData objectData, ObjectPropertyID propertyID)
        {
            List<int> ids = new List<int>(GetIDs(this.Properties.Get(propertyID).Value));
            // The property is assigned only when the id is new, so adding an object that is
            // already listed changes nothing.
            if (objectData != null && !ids.Contains(objectData.ObjectID))
            {
                ids.Add(objectData.ObjectID);
                this.Properties.Get(propertyID).Value = Converter.IntArrayToString(ids.ToArray());
            }
        }

        public void RemoveObjectFromProperty(ObjectData objectData, ObjectPropertyID propertyID)
        {
            List<int> ids = new List<int>(GetIDs(this.Properties.Get(propertyID).Value));
            // List.Remove drops only the first match, and nothing is assigned when the id was not
            // listed.
            if (objectData != null && ids.Remove(objectData.ObjectID))
            {
                this.Properties.Get(propertyID).Value = Converter.IntArrayToString(ids.ToArray());
            }
        }

        private static int[] GetIDs(object value)
        {
            if (value is int)
            {
                // A value of 0 means no target, so it gives an empty array rather than an array
                // holding id 0.
                return (int)value == 0 ? new int[0] : new int[] { (int)value };
            }
            string text = value as string;
            // A null or empty string, or a value that is neither an int nor a string, gives no
            // ids.
            if (string.IsNullOrEmpty(text))
            {
                return new int[0];
            }
            return Converter.StringToIntArray(text);
        }

        /// <summary>
        /// Rewrites the object ids held in target properties with the ids of the table (old id, new id); ids not in the table are dropped.
        /// With originalValues, the values before are kept there so ObjectIDUnCompression can put them back.
        /// </summary>
        public void ObjectIDCompression(Dictionary<int, int> table, bool saving = false, Dictionary<ObjectPropertyInstance, object> originalValues = null)
        {
            foreach (ObjectPropertyInstance property in this.Properties.Items)
            {
                if (!IsObjectIDProperty(property))
                {
                    continue;
                }
                if (originalValues != null)
                {
                    // The value is recorded before it is rewritten, so an uncompression can
                    // restore it.
                    originalValues[property] = property.Value;
                }
                List<int> ids = new List<int>();
                foreach (int id in GetIDs(property.Value))
                {
                    int newID;
                    // Ids missing from the table are dropped. Example: "3,8" with the table {3→1}
                    // becomes "1".
                    if (table.TryGetValue(id, out newID))
                    {
                        ids.Add(newID);
                    }
                }
                object newValue;
                if (property.Base.ValueType == typeof(int))
                {
                    // A single-id property keeps only the first mapped id, and 0 when none mapped.
                    newValue = ids.Count > 0 ? ids[0] : 0;
                }
                else
                {
                    newValue = Converter.IntArrayToString(ids.ToArray());
                }
                if (saving)
                {
                    // The saving path writes the value through BaseSetValue, while the other path
                    // uses SetValue(newValue, true).
                    property.BaseSetValue(newValue);
                }
                else
                {
                    property.SetValue(newValue, true);
                }
            }
        }

        public void ObjectIDUnCompression(Dictionary<ObjectPropertyInstance, object> originalValues)
        {
            foreach (ObjectPropertyInstance property in this.Properties.Items)
            {
                object value;
                // Only properties recorded by ObjectIDCompression are touched; all others keep
                // their current values.
                if (originalValues.TryGetValue(property, out value))
                {
                    property.BaseSetValue(value);
                }
            }
        }
        #endregion

        #region Colors
        private string[] m_colors = new string[0];

        /// <summary>
        /// Returns the live array. Callers that need to change it should take ColorsCopy or use
        /// SetColors.
        /// </summary>
        public string[] Colors { get { return m_colors; } }

        public string[] ColorsCopy { get { return (string[])m_colors.Clone(); } }

        public void SetColors(string[] colors)
        {
            // The input is cloned, so later changes to the caller's array do not reach the object.
            // Null is stored as an empty array.
            m_colors = colors == null ? new string[0] : (string[])colors.Clone();
            this.UpdateColors();
        }

        /// <summary>
        /// A color can be set on a field the tile's palette offers.
        /// </summary>
        public bool CanSetColor(int index, string color)
        {
            if (this.Tile == null || this.Tile.ColorPalette == null || index < 0)
            {
                return false;
            }
            bool[,] usable = this.Tile.UsableColorFields;
            // A tile without UsableColorFields accepts any non-negative index. Otherwise the index
            // must be below its first dimension.
            return usable == null || index < usable.GetLength(0);
        }

        public void SetColor(int index, string color)
        {
            if (!this.CanSetColor(index, color))
            {
                return;
            }
            if (index >= m_colors.Length)
            {
                // Growing the array leaves new slots null, and the loop turns them into empty
                // strings. Example: length 1 and index 2 grow the array to 3, slots 1 and 2 become
                // "", and slot 2 is then set.
                Array.Resize(ref m_colors, index + 1);
                for (int i = 0; i < m_colors.Length; i++)
                {
                    if (m_colors[i] == null)
                    {
                        m_colors[i] = "";
                    }
                }
            }
            m_colors[index] = color;
            this.UpdateColors();
        }

        public void UpdateColors()
        {
            // With no colors or no tile texture nothing is fetched, and ColoredTexture keeps
            // whatever value it had before.
            if (this.Tile == null || m_colors.Length == 0 || this.Tile.Texture == null)
            {
                return;
            }
            // The texture is looked up by the tile's texture name together with the colors.
            // DrawBase then draws it in place of the tile texture.
            this.ColoredTexture = Textures.GetTexture(this.Tile.TextureName, m_colors);
        }
        #endregion

        #region Saving
        /// <summary>
        /// Writes the object as a map holds it: tile key, id, place, layer, group, colors and properties.
        /// </summary>
        public static void Save(ObjectData objectData, MyBinaryWriter writer)
        {
            Vector2 position = objectData.GetWorldPosition();
            // The field order here is the order Load reads. Changing one side breaks every map
            // written by the other.
            writer.Write(objectData.MapObjectID);
            writer.Write(objectData.ObjectID);
            writer.Write(position.X);
            writer.Write(position.Y);
            writer.Write(objectData.GetAngle());
            writer.Write(objectData.FaceDirection);
            writer.Write(objectData.LocalRenderLayer);
            writer.Write(objectData.GroupID);
            writer.Write(objectData.Colors.Length);
            foreach (string color in objectData.Colors)
            {
                // Null colors are written as empty strings, so Load never sees a null.
                writer.Write(color ?? "");
            }
            ObjectProperties.Save(objectData.Properties, writer);
        }

        /// <summary>
        /// Reads an object written by Save and creates it in the world.
        /// </summary>
        public static ObjectData Load(GameWorld gameWorld, MyBinaryReader reader)
        {
            string mapObjectID = reader.ReadString();
            // The saved object id is read only to move past it; it is not passed to the spawn
            // information.
            reader.ReadInt32();
            Vector2 position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            float angle = reader.ReadSingle();
            // Load reads FaceDirection as a 16-bit signed value and GroupID as an unsigned 16-bit
            // value. Save must write them with matching widths.
            short faceDirection = reader.ReadInt16();
            int layer = reader.ReadInt32();
            ushort groupID = reader.ReadUInt16();
            string[] colors = new string[reader.ReadInt32()];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = reader.ReadString();
            }
            var propertyValues = ObjectProperties.Load(reader, true);

            SpawnObjectInformation spawnObject = new SpawnObjectInformation(gameWorld.CreateObjectData(mapObjectID), position, angle, faceDirection, Vector2.Zero, 0f);
            // A layer saved as -1 (an object in no layer) loads into layer 0.
            spawnObject.Layer = Math.Max(0, layer);
            spawnObject.GroupID = groupID;
            spawnObject.Colors = colors;
            spawnObject.PropertyValues = propertyValues;
            // The object is created here. The ObjectData returned is the one created for the spawn
            // information.
            gameWorld.CreateTile(spawnObject);
            return spawnObject.ObjectData;
        }
        #endregion
    }
}
