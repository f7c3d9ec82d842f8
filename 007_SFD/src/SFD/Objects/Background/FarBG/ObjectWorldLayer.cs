/*
 * Represents a world layer as an editable object that holds a layer and its category type. For the
 * FBG type it exposes layer-level properties and writes their values into the layer's tag, which
 * sets the far-background border and movement factor. The object can be neither drawn nor updated,
 * and Dispose drops the layer reference.
 */
using System;
using System.Collections.Generic;

namespace SFD.Objects
{
    public class ObjectWorldLayer : ObjectData
    {
        private Layer<ObjectData> m_layer;
        private Category.TYPE m_layerType;

        public ObjectWorldLayer(ObjectDataStartParams startParams)
            : base()
        {
            // Args must hold exactly two items, the layer and its Category.TYPE. Anything else
            // throws, and items of the wrong type fail the casts below.
            if (startParams.args == null || startParams.args.Length != 2)
            {
                throw new Exception("startParams for ObjectWorldLayer required");
            }

            this.m_layer = (Layer<ObjectData>)startParams.args[0];
            this.m_layerType = (Category.TYPE)startParams.args[1];
            // Base construction runs only after both fields are set, so SetProperties and
            // PropertyValueChanged can read m_layerType and m_layer if they are reached during it.
            this.constructBase(startParams);
        }

        public override void SetProperties()
        {
            // The generic custom-ID and body-type properties are taken away, so a layer object
            // does not offer them.
            this.Properties.Remove(ObjectPropertyID.Object_CustomID);
            this.Properties.Remove(ObjectPropertyID.Object_BodyType);

            switch (this.m_layerType)
            {
                case Category.TYPE.FBG:
                    this.Properties.Add(ObjectPropertyID.WorldBackgroundLayer_Distance, ObjectPropertyID.NONE);
                    this.Properties.Add(ObjectPropertyID.WorldBackgroundLayer_BorderEnabled, ObjectPropertyID.NONE);
                    this.Properties.Add(ObjectPropertyID.WorldBackgroundLayer_BorderPosition, ObjectPropertyID.NONE);

                    break;
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            switch (this.m_layerType)
            {
                case Category.TYPE.FBG:
                        // The layer's tag is cast to SFDLayerFarBGTag, and a tag of any other type
                        // throws here.
                        GameWorld.SFDLayerFarBGTag tag = (GameWorld.SFDLayerFarBGTag)this.m_layer.Tag;
                        if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.WorldBackgroundLayer_BorderEnabled)
                        {
                            tag.FarBackgroundBorderEnabled = (bool)propertyChanged.Value;
                        }
                        else if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.WorldBackgroundLayer_BorderPosition)
                        {
                            tag.FarBackgroundBorderPosition = (int)propertyChanged.Value;
                        }
                        else if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.WorldBackgroundLayer_Distance)
                        {
                            int value = (int)propertyChanged.Value;
                            // A distance outside 0..1000 is written back clamped, and the method
                            // returns without touching the tag in this call.
                            if (value < 0)
                            {
                                propertyChanged.Value = 0;
                                return;
                            }
                            else if (value > 1000)
                            {
                                propertyChanged.Value = 1000;
                                return;
                            }

                            // The distance maps to a movement factor: 0 gives 1, 250 gives 0.75
                            // and 1000 gives 0.
                            tag.FarBackgroundMovementFactor = 1f - value / 1000f;
                        }
                    break;
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, float ms)
        {
            throw new Exception("Error: ObjectWorldLayer can't be drawn");
        }

        public override void UpdateObject(float ms)
        {
            throw new Exception("Error: ObjectWorldLayer can't be updated");
        }

        public override void Dispose()
        {
            this.m_layer = null;
            base.Dispose();
        }
    }
}
