// Stand-in for Box2D.XNA (settings, math helpers, small containers): plain replacement written for this project from the game's calls, not Box2D.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic,
    }

    /// <summary>Which of the connected bodies a search keeps besides its body type (Default: all).</summary>
    public enum BodyFilter
    {
        Default,
    }

    public enum ShapeType
    {
        Unknown = -1,
        Circle = 0,
        Polygon = 1,
    }

    public enum JointType
    {
        Unknown,
        Revolute,
        Prismatic,
        Distance,
        Pulley,
        Mouse,
        Weld,
        MaxDistance,
        RevoluteJoint = Revolute,
        PrismaticJoint = Prismatic,
        DistanceJoint = Distance,
        PulleyJoint = Pulley,
        MouseJoint = Mouse,
        WeldJoint = Weld,
        MaxDistanceJoint = MaxDistance,
    }

    public enum ManifoldType
    {
        Circles,
        FaceA,
        FaceB,
    }

    public enum PointState
    {
        Null,
        Add,
        Persist,
        Remove,
    }

    [Flags]
    public enum DebugDrawFlags
    {
        Shape = 1,
        Joint = 2,
        AABB = 4,
        Pair = 8,
        CenterOfMass = 16,
    }

    /// <summary>Tuning values of the physics replacement, and the game's collision rules.</summary>
    public static class Settings
    {
        public const float b2_linearSlop = 0.005f;
        public const float b2_polygonRadius = 2f * b2_linearSlop;
        public const float b2_maxTranslation = 2f;
        public const float b2_maxRotation = 0.5f * (float)Math.PI;
        public const float b2_baumgarte = 0.2f;
        public const float b2_maxLinearCorrection = 0.2f;
        public const float b2_velocityThreshold = 1f;
        public const float b2_timeToSleep = 0.5f;
        public const float b2_angularSleepTolerance = 2f / 180f * (float)Math.PI;
        public const int b2_maxPolygonVertices = 16;
        public static float b2_linearSleepTolerance = 0.01f;

        /// <summary>Category/mask/group test between two filters.</summary>
        public static bool b2ShouldCollide(Filter filterA, Filter filterB)
        {
            if (filterA.groupIndex == filterB.groupIndex && filterA.groupIndex != 0)
            {
                return filterA.groupIndex > 0;
            }
            // Box2D's own filter rule has no zero-category case: it applies the two-way mask test
            // below to every pair, so there a fixture whose category is 0 collides with nothing.
            if (filterA.categoryBits == 0 || filterB.categoryBits == 0)
            {
                // a fixture of no category (a conveyor belt's wheel) meets whatever its mask names
                return (filterA.maskBits & filterB.categoryBits) != 0 || (filterB.maskBits & filterA.categoryBits) != 0;
            }
            return (filterA.maskBits & filterB.categoryBits) != 0 && (filterA.categoryBits & filterB.maskBits) != 0;
        }

        /// <summary>
        /// Above bits: a fixture whose aboveBits match the other's category only meets that other fixture from above
        /// (the other lies on the side its world "up" points to). Returns true when the touching contact breaks that rule.
        /// </summary>
        public static bool b2AboveBitsCheckContactTouching(ref Contact contact, ref Filter filterA, ref Filter filterB, ref WorldManifold worldManifold)
        {
            // the world normal points from A to B
            if ((filterA.aboveBits & filterB.categoryBits) != 0 && worldManifold._normal.Y <= 0f)
            {
                return true;
            }
            if ((filterB.aboveBits & filterA.categoryBits) != 0 && worldManifold._normal.Y >= 0f)
            {
                return true;
            }
            return false;
        }

        /// <summary>As b2AboveBitsCheckContactTouching, for a contact whose shapes do not touch yet (compares body positions).</summary>
        public static bool b2AboveBitsCheckContactNotTouching(ref Contact contact, ref Filter filterA, ref Filter filterB)
        {
            Body bodyA = contact.GetFixtureA().GetBody();
            Body bodyB = contact.GetFixtureB().GetBody();
            float dy = bodyB.GetPosition().Y - bodyA.GetPosition().Y;
            if ((filterA.aboveBits & filterB.categoryBits) != 0 && dy <= 0f)
            {
                return true;
            }
            if ((filterB.aboveBits & filterA.categoryBits) != 0 && dy >= 0f)
            {
                return true;
            }
            return false;
        }
    }

    public static class MathUtils
    {
        public static bool IsValid(float x)
        {
            return !float.IsNaN(x) && !float.IsInfinity(x);
        }

        public static bool IsValid(this Vector2 x)
        {
            return IsValid(x.X) && IsValid(x.Y);
        }

        /// <summary>World point to the transform's local frame.</summary>
        public static Vector2 MultiplyT(ref Transform T, Vector2 v)
        {
            return T.ToLocal(v);
        }

        /// <summary>Local point to world.</summary>
        public static Vector2 Multiply(ref Transform T, Vector2 v)
        {
            return T.ToWorld(v);
        }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        internal static Vector2 Cross(Vector2 a, float s)
        {
            return new Vector2(s * a.Y, -s * a.X);
        }

        internal static Vector2 Cross(float s, Vector2 a)
        {
            return new Vector2(-s * a.Y, s * a.X);
        }

        internal static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }

        internal static Vector2 Rotate(Vector2 v, float c, float s)
        {
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        internal static Vector2 RotateBack(Vector2 v, float c, float s)
        {
            return new Vector2(c * v.X + s * v.Y, -s * v.X + c * v.Y);
        }

        internal static Vector2 SafeNormalize(Vector2 v, Vector2 fallback)
        {
            float len = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y);
            if (len < 1e-9f)
            {
                return fallback;
            }
            return new Vector2(v.X / len, v.Y / len);
        }

        internal static Vector2 Min(Vector2 a, Vector2 b)
        {
            return new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        }

        internal static Vector2 Max(Vector2 a, Vector2 b)
        {
            return new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        internal static float Clamp(float v, float lo, float hi)
        {
            return v < lo ? lo : (v > hi ? hi : v);
        }
    }

    /// <summary>Position and rotation of a body.</summary>
    public struct Transform
    {
        public Vector2 Position;
        public float Angle;
        public float Cos;
        public float Sin;

        public Transform(Vector2 position, float angle)
        {
            Position = position;
            Angle = angle;
            Cos = (float)Math.Cos(angle);
            Sin = (float)Math.Sin(angle);
        }

        public void Set(Vector2 position, float angle)
        {
            Position = position;
            Angle = angle;
            Cos = (float)Math.Cos(angle);
            Sin = (float)Math.Sin(angle);
        }

        public void SetIdentity()
        {
            Set(Vector2.Zero, 0f);
        }

        public float GetAngle()
        {
            // Returns the angle as it was stored, with any number of whole turns. Box2D.XNA's
            // Transform keeps a rotation matrix instead, and its GetAngle returns the atan2 of
            // that matrix, which always lies between -pi and pi.
            return Angle;
        }

        public Vector2 ToWorld(Vector2 local)
        {
            return new Vector2(Position.X + Cos * local.X - Sin * local.Y, Position.Y + Sin * local.X + Cos * local.Y);
        }

        public Vector2 ToLocal(Vector2 world)
        {
            float dx = world.X - Position.X;
            float dy = world.Y - Position.Y;
            return new Vector2(Cos * dx + Sin * dy, -Sin * dx + Cos * dy);
        }

        public Vector2 RotateToWorld(Vector2 v)
        {
            return MathUtils.Rotate(v, Cos, Sin);
        }

        public Vector2 RotateToLocal(Vector2 v)
        {
            return MathUtils.RotateBack(v, Cos, Sin);
        }
    }

    public struct FixedArray2<T>
    {
        public T Item0;
        public T Item1;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Item0;
                    case 1: return Item1;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item0 = value; break;
                    case 1: Item1 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
    }

    public struct FixedArray4<T>
    {
        public T Item0;
        public T Item1;
        public T Item2;
        public T Item3;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return Item0;
                    case 1: return Item1;
                    case 2: return Item2;
                    case 3: return Item3;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: Item0 = value; break;
                    case 1: Item1 = value; break;
                    case 2: Item2 = value; break;
                    case 3: Item3 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }
    }

    /// <summary>A list of points (polygon outline).</summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(IEnumerable<Vector2> points)
            : base(points)
        {
        }
    }
}
