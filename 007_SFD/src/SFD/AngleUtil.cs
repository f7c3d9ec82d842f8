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
            // Always unit length, and angles outside the range work too; e.g. Pi/2 gives (0, 1) up
            // to float rounding.
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Gets the signed angle (between -Pi and Pi) from one vector to another.
        /// </summary>
        public static float Angle(this Vector2 from, Vector2 to)
        {
            // Atan2 of cross and dot, so the lengths need not be 1; e.g. from (1,0) to (0,1) gives
            // Pi/2, and the reverse gives -Pi/2. A zero vector gives 0.
            return (float)Math.Atan2(from.X * to.Y - from.Y * to.X, from.X * to.X + from.Y * to.Y);
        }
    }
}
