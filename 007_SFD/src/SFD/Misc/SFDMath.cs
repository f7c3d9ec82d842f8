using System;
using Microsoft.Xna.Framework;

namespace SFD
{
    public static class SFDMath
    {
        public static float DegToRad(float degrees)
        {
            return degrees * (float)Math.PI / 180f;
        }

        /// <summary>Rounds a value to the nearest multiple of gridSize</summary>
        public static float Round(int value, int gridSize)
        {
            if (gridSize <= 1)
            {
                return value;
            }
            return (float)(Math.Round(value / (double)gridSize, MidpointRounding.AwayFromZero) * gridSize);
        }

        /// <summary>Length of the vector, 0 for a vector holding NaN or infinity</summary>
        public static float CalcSafeLength(Vector2 vector)
        {
            float length = vector.Length();
            if (float.IsNaN(length) || float.IsInfinity(length))
            {
                return 0f;
            }
            return length;
        }

        /// <summary>Rotates the position counter-clockwise around the origin by angle radians</summary>
        public static void RotatePosition(ref Vector2 position, float angle, out Vector2 result)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            float x = position.X * cos - position.Y * sin;
            float y = position.X * sin + position.Y * cos;
            result = new Vector2(x, y);
        }

        /// <summary>Turns the vector a quarter counterclockwise as seen on the screen (y down): the right of the gravity line's up</summary>
        public static void RotateVector90CCW(ref Vector2 vector, out Vector2 result)
        {
            result = new Vector2(vector.Y, -vector.X);
        }

        /// <summary>Turns the vector a quarter clockwise as seen on the screen (y down)</summary>
        public static void RotateVector90CW(ref Vector2 vector, out Vector2 result)
        {
            result = new Vector2(-vector.Y, vector.X);
        }

        /// <summary>The projection of u on v</summary>
        public static void ProjectUonV(ref Vector2 u, ref Vector2 v, out Vector2 result)
        {
            float vv = Vector2.Dot(v, v);
            if (vv == 0f)
            {
                result = Vector2.Zero;
                return;
            }
            result = v * (Vector2.Dot(u, v) / vv);
        }

        public static Vector2 GetClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point)
        {
            return GetClosestPointOnLineSegment(a, b, point, false);
        }

        /// <summary>Closest point to point on the segment a-b, or on the whole line through a and b when infiniteLine</summary>
        public static Vector2 GetClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point, bool infiniteLine)
        {
            Vector2 ab = b - a;
            float abab = Vector2.Dot(ab, ab);
            if (abab == 0f)
            {
                return a;
            }
            float t = Vector2.Dot(point - a, ab) / abab;
            if (!infiniteLine)
            {
                t = MathHelper.Clamp(t, 0f, 1f);
            }
            return a + ab * t;
        }

        public static float GetClosestDistanceToLineFromPoint(Vector2 a, Vector2 b, Vector2 point, bool infiniteLine)
        {
            return Vector2.Distance(GetClosestPointOnLineSegment(a, b, point, infiniteLine), point);
        }

        /// <summary>Intersection of the line through a1 and a2 with the line through b1 and b2 (a1 for parallel lines)</summary>
        public static Vector2 LineLineIntersection(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            Vector2 r = a2 - a1;
            Vector2 s = b2 - b1;
            float denominator = r.X * s.Y - r.Y * s.X;
            if (denominator == 0f)
            {
                return a1;
            }
            Vector2 ab = b1 - a1;
            float t = (ab.X * s.Y - ab.Y * s.X) / denominator;
            return a1 + r * t;
        }

        public static Color ColorInterpolate(Vector4 from, Vector4 to, float amount)
        {
            return new Color(from + (to - from) * amount);
        }

        public static Color ColorInterpolate(Color from, Color to, float amount)
        {
            return ColorInterpolate(from.ToVector4(), to.ToVector4(), amount);
        }

        /// <summary>Moves value towards zero by amount without passing zero</summary>
        public static float DampenTowardsZero(float value, float amount)
        {
            if (value > 0f)
            {
                return Math.Max(0f, value - amount);
            }
            return Math.Min(0f, value + amount);
        }
    }
}
