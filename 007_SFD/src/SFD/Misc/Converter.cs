/*
 * Converts between world units and Box2D units by a factor of 25, converts masses between
 * kilograms and Box2D mass, and radians to degrees. It also turns number arrays into
 * comma-separated strings and back, using the invariant culture.
 */
using System;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Conversions between world units (pixels) and Box2D units, and of the value lists kept in object properties.
    /// 25 world units make one Box2D unit (Player.BODY_CIRCLE_RADIUS_WORLD 4 = BODY_CIRCLE_RADIUS_BOX2D 0.16).
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// 1/25, so 100 world units become 4 Box2D units. BOX2D_TO_WORLD is its inverse.
        /// </summary>
        public const float WORLD_TO_BOX2D = 0.04f;
        public const float BOX2D_TO_WORLD = 25f;
        public const float KG_TO_BOX2D_MASS = 0.01f;

        public static float WorldToBox2D(float value) { return value * WORLD_TO_BOX2D; }
        public static Vector2 WorldToBox2D(Vector2 value) { return value * WORLD_TO_BOX2D; }
        public static float Box2DToWorld(float value) { return value * BOX2D_TO_WORLD; }
        public static Vector2 Box2DToWorld(Vector2 value) { return value * BOX2D_TO_WORLD; }

        /// <summary>
        /// Same math as WorldToBox2D and Box2DToWorld under a second set of names.
        /// </summary>
        public static float ConvertWorldToBox2D(float value) { return value * WORLD_TO_BOX2D; }
        public static Vector2 ConvertWorldToBox2D(Vector2 value) { return value * WORLD_TO_BOX2D; }
        public static float ConvertBox2DToWorld(float value) { return value * BOX2D_TO_WORLD; }
        public static Vector2 ConvertBox2DToWorld(Vector2 value) { return value * BOX2D_TO_WORLD; }

        /// <summary>
        /// An 80 kg body becomes Box2D mass 0.8; ConvertMassBox2DToKG divides by the same factor to
        /// get back.
        /// </summary>
        public static float ConvertMassKGToBox2D(float kg) { return kg * KG_TO_BOX2D_MASS; }
        public static float ConvertMassBox2DToKG(float mass) { return mass / KG_TO_BOX2D_MASS; }

        /// <summary>
        /// π radians gives 180 degrees.
        /// </summary>
        public static float ToDegrees(float radians) { return radians * 180f / (float)Math.PI; }

        /// <summary>"1,2,3" to { 1, 2, 3 }; an empty string gives an empty array</summary>
        public static int[] StringToIntArray(string value)
        {
            // Null is treated like an empty string and gives an empty array.
            if (String.IsNullOrEmpty(value))
            {
                return new int[0];
            }
            // Empty parts are dropped, so "1,,2," gives {1, 2}.
            string[] parts = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int[] values = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // Each part is trimmed and parsed with the invariant culture; a part that is not
                // an integer throws FormatException.
                values[i] = int.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            }
            return values;
        }

        public static string IntArrayToString(int[] values)
        {
            // Inverse of StringToIntArray with no spaces; an empty array gives "".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0) { sb.Append(','); }
                sb.Append(values[i].ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        public static float[] StringToFloatArray(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return new float[0];
            }
            string[] parts = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            float[] values = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // Float style with the invariant culture accepts "." decimals and exponents, so
                // "1.5,2e3" gives {1.5, 2000}.
                values[i] = float.Parse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return values;
        }

        public static string FloatArrayToString(float[] values)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0) { sb.Append(','); }
                // The round-trip "R" format writes enough digits for StringToFloatArray to read
                // back the same float.
                sb.Append(values[i].ToString("R", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
    }
}
