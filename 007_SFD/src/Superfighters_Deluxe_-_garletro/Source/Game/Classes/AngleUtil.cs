using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Class that contains angle helpers
    /// </summary>
    public static class AngleUtil
    {
        /// <summary>
        /// Creates a Vector2 (normal) from an angle (value between [0, 2*Pi]) value.
        /// </summary>
        public static Vector2 Vector2FromAnlge(float angle)
        {
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
