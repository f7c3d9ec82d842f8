using System.Collections.Generic;

namespace SFDGameScriptInterface
{
    /// <summary>
    /// Tile that alters collision only for its listed target objects.
    /// </summary>
    public abstract class IObjectAlterCollisionTile : IObject
    {
        public abstract IObject[] GetTargetObjects();
        /// <summary>
        /// Set takes a whole sequence, Add and Remove take one object each, and Get hands back an
        /// array.
        /// </summary>
        public abstract void SetTargetObjects(IEnumerable<IObject> targetObjects);
        public abstract void AddTargetObject(IObject targetObject);
        public abstract void RemoveTargetObject(IObject targetObject);

        /// <returns>true if the tile will not have collisions with the target objects, otherwise false</returns>
        public abstract bool GetDisableCollisionTargetObjects();

        /// <param name="value">true if the tile will not have collisions with the target objects, otherwise false</param>
        public abstract void SetDisableCollisionTargetObjects(bool value);

        /// <returns>true if the player melee attack does not hit the tile, otherwise false</returns>
        public abstract bool GetDisablePlayerMelee();

        /// <param name="value">true if the player melee attack does not hit the tile, otherwise false</param>
        public abstract void SetDisablePlayerMelee(bool value);

        /// <returns>true if projectiles do not hit the tile, otherwise false</returns>
        public abstract bool GetDisableProjectileHit();

        /// <param name="value">true if projectiles do not hit the tile, otherwise false</param>
        public abstract void SetDisableProjectileHit(bool value);

        /// <returns>the category bits that may be disabled if the target objects do not have any of the categories selected in the category mask bits and above collision is enabled</returns>
        public abstract ushort GetDisabledCategoryBits();

        /// <param name="value">the category bits that may be disabled if the target objects do not have any of the categories selected in the category mask bits and above collision is enabled</param>
        public abstract void SetDisabledCategoryBits(ushort value);

        /// <returns>the category mask bits that must contain at least one category in the target objects for the category bits to be disabled if above collision is enabled</returns>
        public abstract ushort GetDisabledMaskBits();

        /// <param name="value">the category mask bits that must contain at least one category in the target objects for the category bits to be disabled if above collision is enabled</param>
        public abstract void SetDisabledMaskBits(ushort value);

        /// <summary>
        /// Same 16-bit ushort width as the category and mask bits beside it.
        /// </summary>
        public abstract ushort GetDisabledAboveBits();

        public abstract void SetDisabledAboveBits(ushort value);
    }
}
