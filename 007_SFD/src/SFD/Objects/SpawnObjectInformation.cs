/*
 * Carries what the game world needs to spawn one object: its ObjectData, position, rotation,
 * facing, layer, group, start velocities, colors, fire state and saved property values. Every
 * constructor chains into the six-argument one, which sets the defaults and writes the facing onto
 * the ObjectData itself. CreateTemplate builds an instance from a live object, giving a new tile
 * the same place and motion. CopyPropertyValues hands out a new list of copied values.
 * ObjectIDCompression remaps object ids stored in target properties through an old-to-new table.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Everything the world needs to create an object: the object, where and how it starts, and its saved values.
    /// </summary>
    public class SpawnObjectInformation
    {
        /// <summary>
        /// Spawn mode; the constructors set Default, and nothing here changes it.
        /// </summary>
        public enum SpawnTypeValue
        {
            Default,
            Static,
            Dynamic
        }

        public ObjectData ObjectData { get; set; }
        public Vector2 WorldPosition { get; set; }
        public float Rotation { get; set; }
        /// <summary>
        /// The shorter constructors pass 1 for the facing.
        /// </summary>
        public short FaceDirection { get; set; }
        /// <summary>
        /// Set only by the five-argument constructor and by CreateTemplate; otherwise it stays 0.
        /// </summary>
        public int Layer { get; set; }
        public ushort GroupID { get; set; }
        public Vector2 InitialLinearVelocity { get; set; }
        public float InitialAngularVelocity { get; set; }
        public string[] Colors { get; set; }
        /// <summary>
        /// May be null; CopyPropertyValues and ObjectIDCompression both treat null as having no
        /// values.
        /// </summary>
        internal List<ObjectProperties.ObjectPropertyValueInstance> PropertyValues { get; set; }
        public bool FireBurning { get; set; }
        public bool FireSmoking { get; set; }
        public int IgnoreBodyID { get; set; }
        public int PreserveJointsFromObjectID { get; set; }
        public SpawnTypeValue SpawnType { get; set; }
        public bool ObjectDataUsed { get; set; }

        /// <summary>
        /// Defaults: rotation 0, facing 1, no linear or angular velocity.
        /// </summary>
        public SpawnObjectInformation(ObjectData objectData, Vector2 worldPosition)
            : this(objectData, worldPosition, 0f, 1, Vector2.Zero, 0f)
        {
        }

        public SpawnObjectInformation(ObjectData objectData, Vector2 worldPosition, float rotation)
            : this(objectData, worldPosition, rotation, 1, Vector2.Zero, 0f)
        {
        }

        public SpawnObjectInformation(ObjectData objectData, Vector2 worldPosition, float rotation, short faceDirection)
            : this(objectData, worldPosition, rotation, faceDirection, Vector2.Zero, 0f)
        {
        }

        public SpawnObjectInformation(ObjectData objectData, Vector2 worldPosition, float rotation, short faceDirection, int layer)
            : this(objectData, worldPosition, rotation, faceDirection, Vector2.Zero, 0f)
        {
            // The six-argument constructor has no layer parameter, so the layer is set after
            // chaining.
            this.Layer = layer;
        }

        public SpawnObjectInformation(ObjectData objectData, Vector2 worldPosition, float rotation, short faceDirection, Vector2 initialLinearVelocity, float initialAngularVelocity)
        {
            this.ObjectData = objectData;
            this.WorldPosition = worldPosition;
            this.Rotation = rotation;
            this.FaceDirection = faceDirection;
            this.InitialLinearVelocity = initialLinearVelocity;
            this.InitialAngularVelocity = initialAngularVelocity;
            // Colors starts as an empty array rather than null.
            this.Colors = new string[0];
            this.SpawnType = SpawnTypeValue.Default;
            if (objectData != null)
            {
                // The facing is also written onto the ObjectData so both agree; a null ObjectData
                // is allowed and simply skipped.
                objectData.FaceDirection = faceDirection;
            }
        }

        /// <summary>
        /// Spawn information for a new object of another tile in the place, motion, layer and colors of an existing one.
        /// </summary>
        public static SpawnObjectInformation CreateTemplate(ObjectData source, string mapObjectID)
        {
            // The new ObjectData is created by the source's own GameWorld for the given id. A
            // source without a Body gets zero linear and angular velocity.
            SpawnObjectInformation info = new SpawnObjectInformation(source.GameWorld.CreateObjectData(mapObjectID), source.GetWorldPosition(), source.GetAngle(), source.FaceDirection,
                source.Body != null ? source.Body.GetLinearVelocity() : Vector2.Zero, source.Body != null ? source.Body.GetAngularVelocity() : 0f);
            // A negative render layer is clamped, so -1 gives layer 0.
            info.Layer = source.LocalRenderLayer < 0 ? 0 : source.LocalRenderLayer;
            info.Colors = source.ColorsCopy;
            info.FireBurning = source.Fire.IsBurning;
            // IsSmoking is also true while the source is burning, so a burning source yields both
            // flags.
            info.FireSmoking = source.Fire.IsSmoking;
            return info;
        }

        /// <summary>
        /// The property values written into the new object when it is created.
        /// </summary>
        internal List<ObjectProperties.ObjectPropertyValueInstance> CopyPropertyValues()
        {
            if (this.PropertyValues == null)
            {
                // Null stays null rather than becoming an empty list.
                return null;
            }
            List<ObjectProperties.ObjectPropertyValueInstance> values = new List<ObjectProperties.ObjectPropertyValueInstance>(this.PropertyValues.Count);
            foreach (ObjectProperties.ObjectPropertyValueInstance value in this.PropertyValues)
            {
                // Each entry is replaced by its Copy() result in a new list sized to the original
                // count.
                values.Add(value.Copy());
            }
            return values;
        }

        /// <summary>
        /// Rewrites object ids in target property values through the table (old id, new id), as when a group is spawned.
        /// </summary>
        public void ObjectIDCompression(Dictionary<int, int> table, bool dropMissing)
        {
            if (this.PropertyValues == null)
            {
                return;
            }
            foreach (ObjectProperties.ObjectPropertyValueInstance value in this.PropertyValues)
            {
                ObjectPropertyItem item = ObjectProperties.GetProperty(value.PropertyID);
                // Only properties registered as TargetObjectData or TargetObjectDataMultiple hold
                // object ids; unknown property ids and all other classes are skipped.
                if (item == null || (item.PropertyClass != ObjectPropertyClass.TargetObjectData && item.PropertyClass != ObjectPropertyClass.TargetObjectDataMultiple))
                {
                    continue;
                }
                // A single target is stored as an int. It is remapped when it is in the table; a
                // missing id is set to 0 when dropMissing is true and kept otherwise. With table
                // {5→12}, 5 becomes 12, and 7 becomes 0 or stays 7.
                if (value.Value is int)
                {
                    int newID;
                    if (table.TryGetValue((int)value.Value, out newID))
                    {
                        value.Value = newID;
                    }
                    else if (dropMissing)
                    {
                        value.Value = 0;
                    }
                }
                else if (value.Value is string)
                {
                    // Multiple targets are stored as a string of ids. Each id is remapped;
                    // unmapped ids are omitted when dropMissing is true and kept otherwise, and
                    // the result is written back as a string. With table {5→12} and ids 5,7 plus
                    // dropMissing, only 12 remains.
                    List<int> ids = new List<int>();
                    foreach (int id in Converter.StringToIntArray((string)value.Value))
                    {
                        int newID;
                        if (table.TryGetValue(id, out newID))
                        {
                            ids.Add(newID);
                        }
                        else if (!dropMissing)
                        {
                            ids.Add(id);
                        }
                    }
                    value.Value = Converter.IntArrayToString(ids.ToArray());
                }
            }
        }

        public override string ToString()
        {
            return string.Format("SpawnObjectInformation {0} at {1}", this.ObjectData == null ? "null" : this.ObjectData.MapObjectID, this.WorldPosition);
        }
    }
}
