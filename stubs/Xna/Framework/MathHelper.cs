// Stand-in for XNA 4.0 MathHelper: plain replacement written for this project.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Unlike XNA's MathHelper, there is no Min, Lerp or ToDegrees here.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * (Math.PI / 180.0));
        }

        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            value = value < min ? min : value;
            return value;
        }

        public static float Max(float value1, float value2)
        {
            return value1 > value2 ? value1 : value2;
        }
    }
}
