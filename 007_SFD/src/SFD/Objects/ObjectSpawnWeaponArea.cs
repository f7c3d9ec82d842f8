/*
 * This marks a strip of the map where weapons may spawn and is drawn only in edit mode. When not
 * running as a client, it registers itself with the weapon spawn manager on Initialize and
 * unregisters on removal. Its single property, a spawn frequency modifier, is kept at zero or
 * above. GetSpawnAreaData turns the object's current body position and width into a world-space
 * line segment together with that modifier.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;

namespace SFD.Objects
{
    public class ObjectSpawnWeaponArea : ObjectTransparent
    {
        public ObjectSpawnWeaponArea(ObjectDataStartParams startParams) : base(startParams, 0.4f)
        {
            ScriptBridge = new ObjectSpawnWeaponAreaScriptBridge(this, (ObjectDataScriptBridge)ScriptBridge);
        }

        public override void Initialize()
        {
            DoDraw = GameWorld.EditMode;
            // Only a non-client owner registers the area, and OnRemoveObject undoes this under the
            // same condition.
            if (GameOwner != GameOwnerEnum.Client)
            {
                GameWorld.WeaponSpawnManager.AddSpawnArea(this);
            }
        }

        public override void SetProperties()
        {
            ObjectPropertyCustom property = Properties.Add(ObjectPropertyID.SpawnWeaponArea_SpawnFrequencyModifier, ObjectPropertyID.NONE);
            property.ObjectPropertyInstanceValueChangingEvent += new ObjectPropertyInstanceValueChangingEvent(ObjectSpawnWeaponArea_ObjectPropertyInstanceValueChangingEvent);
        }

        /// <summary>
        /// Negative values are replaced with 0 before they are stored, so a value of -0.5 is saved
        /// as 0.
        /// </summary>
        private void ObjectSpawnWeaponArea_ObjectPropertyInstanceValueChangingEvent(ObjectPropertyInstanceValueChangingEventArgs args)
        {
            if(args.Item.Base.PropertyID == (int)ObjectPropertyID.SpawnWeaponArea_SpawnFrequencyModifier && (float)args.NewValue < 0)
            {
                args.NewValue = 0.0f;
            }
        }

        public float GetSpawnWeaponFrequencyModifier()
        {
            return (float)Properties.Get(ObjectPropertyID.SpawnWeaponArea_SpawnFrequencyModifier).Value;
        }

        public void SetSpawnWeaponFrequencyModifier(float value)
        {
            // The setter clamps the same way as the property-change handler, so both paths keep
            // the modifier at zero or above.
            if (value < 0.0f) { value = 0.0f; }
            Properties.Get(ObjectPropertyID.SpawnWeaponArea_SpawnFrequencyModifier).Value = value;
        }

        public override void OnRemoveObject()
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                GameWorld.WeaponSpawnManager.RemoveSpawnArea(this);
            }
        }

        public SpawnAreaData GetSpawnAreaData()
        {
            FixedArray2<int> textureSize = GetTextureSize();
            float worldSize = Converter.ConvertWorldToBox2D(textureSize[0]);
            // The segment runs along the body's local x axis at y = 0, from minus half the texture
            // width to the multiplier times the width minus half. With a multiplier of 3 it spans
            // -0.5w to 2.5w, a length of 3w. Body.GetWorldPoint applies the body's position and
            // rotation before the points are converted back to world units.
            Vector2 worldStart = Converter.Box2DToWorld(Body.GetWorldPoint(new Vector2(-worldSize * 0.5f, 0.0f)));
            Vector2 worldEnd = Converter.Box2DToWorld(Body.GetWorldPoint(new Vector2(FixtureSizeXMultiplier * worldSize - worldSize * 0.5f, 0.0f)));
            return new SpawnAreaData(worldStart, worldEnd, (float)Properties.Get(ObjectPropertyID.SpawnWeaponArea_SpawnFrequencyModifier).Value);
        }

        public override void Dispose()
        {
            // The handler is unhooked only on the first Dispose. A new delegate still removes the
            // earlier subscription, because delegates built from the same target and method
            // compare equal.
            if (!IsDisposed)
            {
                ObjectPropertyInstance property = Properties.Get(ObjectPropertyID.SpawnWeaponArea_SpawnFrequencyModifier);
                property.ObjectPropertyInstanceValueChangingEvent -= new ObjectPropertyInstanceValueChangingEvent(ObjectSpawnWeaponArea_ObjectPropertyInstanceValueChangingEvent);
            }
            base.Dispose();
        }

        public class SpawnAreaData
        {
            public int WorldLength { private set; get; }
            public Vector2 WorldStart { private set; get; }
            public Vector2 WorldEnd { private set; get; }
            public float Modifier { private set; get; }

            public SpawnAreaData(Vector2 worldStart, Vector2 worldEnd, float modifier)
            {
                WorldStart = worldStart;
                WorldEnd = worldEnd;
                // Adding 0.5 before the int cast rounds the non-negative length to the nearest
                // integer, so a length of 12.6 becomes 13 and 12.4 becomes 12.
                WorldLength = (int)((worldEnd - worldStart).Length() + 0.5f);
                Modifier = modifier;
            }

            public Vector2 GetPosition(float fraction)
            {
                // A fraction of 0 gives WorldStart, 1 gives WorldEnd and 0.5 gives the midpoint.
                return WorldStart + (WorldEnd - WorldStart) * fraction;
            }

            public Vector2 GetRandomPosition()
            {
                return GetPosition(Constants.RANDOM.NextFloat());
            }
        }
    }
}
