/*
 * Holds one named set of Box2D filter values and copies them into a fixture Filter; the values are
 * fixed at construction and read through getters.
 */
using System;
using Box2D.XNA;

namespace SFD.CollisionGroups
{
    /// <summary>
    /// A named set of collision filter bits, read from Data/Tiles/CollisionGroups.
    /// </summary>
    public class CollisionGroup
    {
        public CollisionGroup(string name, ushort categoryBits, ushort aboveBits, ushort maskBits, short groupIndex)
        {
            this.Name = name;
            this.CategoryBits = categoryBits;
            this.AboveBits = aboveBits;
            this.MaskBits = maskBits;
            this.GroupIndex = groupIndex;
        }

        public string Name { get; private set; }
        public ushort CategoryBits { get; private set; }
        public ushort AboveBits { get; private set; }
        public ushort MaskBits { get; private set; }
        public short GroupIndex { get; private set; }

        /// <summary>
        /// Overwrites all four filter fields, so bits the filter had before are lost; ref lets the
        /// caller's filter be changed in place.
        /// </summary>
        public void ApplyToFilter(ref Filter filter)
        {
            filter.categoryBits = this.CategoryBits;
            filter.aboveBits = this.AboveBits;
            filter.maskBits = this.MaskBits;
            filter.groupIndex = this.GroupIndex;
        }
    }
}
