using System;

namespace SFD
{
    /// <summary>
    /// Class that contains enum helpers
    /// </summary>
    public static class EnumUtil
    {
        /// <summary>
        /// T must be an enum type, otherwise Enum.GetValues throws.
        /// </summary>
        public static T[] GetValues<T>()
        {
            return (T[])(Enum.GetValues(typeof(T)));
        }
    }
}
