/*
 * Converts text values to floats, vectors, circle points and collision point arrays using the
 * invariant culture. The composite parsers share ParseFloats, which splits on commas, parentheses
 * and whitespace and parses each piece with ParseFloat. Each parser then checks the count of
 * numbers, and a wrong count throws FormatException quoting the input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace SFD.Parser
{
    /// <summary>
    /// Parses the values of .sfdx/.sfds entries. Numbers use '.' as decimal mark whatever the culture.
    /// </summary>
    public static class SFDXParser
    {
        public static float ParseFloat(string value)
        {
            string text = value.Trim();
            // A trailing f or F is allowed, as in C# literals, so "1.5f" parses as 1.5.
            if (text.EndsWith("f", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.Length - 1);
            }
            // The invariant culture reads "1.5" as one and a half on every machine; unparsable
            // text throws from float.Parse.
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>"x,y" or "(x,y)"</summary>
        public static Vector2 ParseVector2(string value)
        {
            float[] values = ParseFloats(value);
            if (values.Length != 2)
            {
                throw new FormatException("Error: A vector needs 2 values: '" + value + "'");
            }
            return new Vector2(values[0], values[1]);
        }

        /// <summary>"x,y,r"</summary>
        public static CirclePoint ParseCirclePoint(string value)
        {
            float[] values = ParseFloats(value);
            if (values.Length != 3)
            {
                throw new FormatException("Error: A circle needs 3 values (x,y,radius): '" + value + "'");
            }
            CirclePoint circlePoint = new CirclePoint();
            circlePoint.Set(values[0], values[1], values[2]);
            return circlePoint;
        }

        /// <summary>"(x,y),(x,y),..." - pairs of numbers</summary>
        public static CollisionPoint[] ParseCollisionPoints(string value)
        {
            float[] values = ParseFloats(value);
            // Empty or odd counts are rejected. For example, "(0,0),(1,2)" gives four numbers and
            // therefore two points.
            if (values.Length == 0 || values.Length % 2 != 0)
            {
                throw new FormatException("Error: Collision points need pairs of values: '" + value + "'");
            }
            CollisionPoint[] points = new CollisionPoint[values.Length / 2];
            for (int i = 0; i < points.Length; i++)
            {
                points[i].Set(values[i * 2], values[i * 2 + 1]);
            }
            return points;
        }

        private static float[] ParseFloats(string value)
        {
            // Parentheses act only as separators and their pairing is not checked, so "(1,2" and
            // "1 2" both give [1, 2].
            string[] parts = value.Split(new char[] { ',', '(', ')', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            float[] values = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                values[i] = ParseFloat(parts[i]);
            }
            return values;
        }
    }
}
