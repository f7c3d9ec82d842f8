/*
 * Serializable two-float vector that scripts pass to the game, with value equality: == compares
 * both components exactly, Equals defers to it, and the hash mixes both components so equal
 * vectors hash alike.
 */
using System;

namespace SFDGameScriptInterface
{
    [Serializable]
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero
        {
            get
            {
                return new Vector2(0f, 0f);
            }
        }

        public static bool operator ==(Vector2 value1, Vector2 value2)
        {
            // An exact float comparison, so values that differ only by rounding count as unequal.
            return value1.X == value2.X && value1.Y == value2.Y;
        }

        public static bool operator !=(Vector2 value1, Vector2 value2)
        {
            return !(value1 == value2);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 && this == (Vector2)obj;
        }

        public override int GetHashCode()
        {
            // Multiplying Y's hash by 397 keeps (1,2) and (2,1) from usually hashing alike, as a
            // plain xor of the two would.
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, so (1,2) prints as {X:1 Y:2}.
            return string.Format("{{X:{0} Y:{1}}}", X, Y);
        }
    }
}
