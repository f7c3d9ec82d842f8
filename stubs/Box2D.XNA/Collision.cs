// Stand-in for Box2D.XNA collision data and queries (AABB, ray casts, filters, manifolds, distance): plain replacement written for this project from the game's calls, not Box2D.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public struct RayCastInput
    {
        public Vector2 p1;
        public Vector2 p2;
        public float maxFraction;

        public Vector2 GetHitPosition(float fraction)
        {
            return p1 + (p2 - p1) * fraction;
        }
    }

    public struct RayCastOutput
    {
        public Vector2 normal;
        public float fraction;
        public Vector2 point;
    }

    public struct AABB
    {
        public Vector2 lowerBound;
        public Vector2 upperBound;

        public AABB(Vector2 lower, Vector2 upper)
        {
            lowerBound = lower;
            upperBound = upper;
        }

        public bool IsValid()
        {
            return upperBound.X >= lowerBound.X && upperBound.Y >= lowerBound.Y && lowerBound.IsValid() && upperBound.IsValid();
        }

        public Vector2 GetCenter()
        {
            return 0.5f * (lowerBound + upperBound);
        }

        public Vector2 CenterBounds()
        {
            return GetCenter();
        }

        public Vector2 GetExtents()
        {
            return 0.5f * (upperBound - lowerBound);
        }

        /// <summary>This box becomes the union of a and b.</summary>
        public void Combine(ref AABB a, ref AABB b)
        {
            Vector2 lower = MathUtils.Min(a.lowerBound, b.lowerBound);
            Vector2 upper = MathUtils.Max(a.upperBound, b.upperBound);
            lowerBound = lower;
            upperBound = upper;
        }

        public bool Contains(ref AABB aabb)
        {
            return lowerBound.X <= aabb.lowerBound.X && lowerBound.Y <= aabb.lowerBound.Y && aabb.upperBound.X <= upperBound.X && aabb.upperBound.Y <= upperBound.Y;
        }

        public bool Contains(ref Vector2 point)
        {
            return point.X >= lowerBound.X && point.X <= upperBound.X && point.Y >= lowerBound.Y && point.Y <= upperBound.Y;
        }

        public bool Contains(ref Vector2 point, float margin)
        {
            return point.X >= lowerBound.X - margin && point.X <= upperBound.X + margin && point.Y >= lowerBound.Y - margin && point.Y <= upperBound.Y + margin;
        }

        public bool Overlap(ref AABB other)
        {
            return TestOverlap(ref this, ref other);
        }

        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            return !(b.lowerBound.X > a.upperBound.X || b.lowerBound.Y > a.upperBound.Y || a.lowerBound.X > b.upperBound.X || a.lowerBound.Y > b.upperBound.Y);
        }

        /// <summary>Widens the box by amount on every side (a negative amount shrinks it).</summary>
        public void Grow(float amount)
        {
            lowerBound = new Vector2(lowerBound.X - amount, lowerBound.Y - amount);
            upperBound = new Vector2(upperBound.X + amount, upperBound.Y + amount);
        }

        /// <summary>Extends the box on the side the displacement points to.</summary>
        public void Grow(ref Vector2 displacement)
        {
            if (displacement.X < 0f) lowerBound.X += displacement.X; else upperBound.X += displacement.X;
            if (displacement.Y < 0f) lowerBound.Y += displacement.Y; else upperBound.Y += displacement.Y;
        }

        /// <summary>The box around two points, widened by margin.</summary>
        public static void Create(ref AABB aabb, Vector2 p1, Vector2 p2, float margin)
        {
            aabb.lowerBound = new Vector2(Math.Min(p1.X, p2.X) - margin, Math.Min(p1.Y, p2.Y) - margin);
            aabb.upperBound = new Vector2(Math.Max(p1.X, p2.X) + margin, Math.Max(p1.Y, p2.Y) + margin);
        }

        /// <summary>The box around a point, halfSize to every side.</summary>
        public static void Create(ref AABB aabb, Vector2 center, float halfSize)
        {
            Create(ref aabb, center, center, halfSize);
        }

        /// <summary>True when a bound of other differs from this box by more than threshold (differences scaled per axis by scale).</summary>
        public bool Diff(ref AABB other, Vector2 scale, float threshold)
        {
            return Math.Abs((other.lowerBound.X - lowerBound.X) * scale.X) > threshold ||
                   Math.Abs((other.upperBound.X - upperBound.X) * scale.X) > threshold ||
                   Math.Abs((other.lowerBound.Y - lowerBound.Y) * scale.Y) > threshold ||
                   Math.Abs((other.upperBound.Y - upperBound.Y) * scale.Y) > threshold;
        }

        public bool RayCast(out RayCastOutput output, ref RayCastInput input)
        {
            output = new RayCastOutput();
            return RayCast(ref output, ref input, false);
        }

        /// <summary>Slab test of the ray p1 + t (p2 - p1), t in [0, maxFraction]; a ray starting inside hits at 0 only when includeInside.</summary>
        public bool RayCast(ref RayCastOutput output, ref RayCastInput input, bool includeInside)
        {
            Vector2 p = input.p1;
            Vector2 d = input.p2 - input.p1;
            float tmin = float.MinValue;
            float tmax = float.MaxValue;
            Vector2 normal = Vector2.Zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float pi = axis == 0 ? p.X : p.Y;
                float di = axis == 0 ? d.X : d.Y;
                float lo = axis == 0 ? lowerBound.X : lowerBound.Y;
                float hi = axis == 0 ? upperBound.X : upperBound.Y;
                if (Math.Abs(di) < 1e-12f)
                {
                    if (pi < lo || pi > hi)
                    {
                        return false;
                    }
                }
                else
                {
                    float inv = 1f / di;
                    float t1 = (lo - pi) * inv;
                    float t2 = (hi - pi) * inv;
                    float s = -1f;
                    if (t1 > t2)
                    {
                        float tmp = t1;
                        t1 = t2;
                        t2 = tmp;
                        s = 1f;
                    }
                    if (t1 > tmin)
                    {
                        tmin = t1;
                        normal = axis == 0 ? new Vector2(s, 0f) : new Vector2(0f, s);
                    }
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax)
                    {
                        return false;
                    }
                }
            }
            if (tmin < 0f)
            {
                if (includeInside && Contains(ref p))
                {
                    output.fraction = 0f;
                    output.normal = MathUtils.SafeNormalize(-d, Vector2.Zero);
                    output.point = p;
                    return true;
                }
                return false;
            }
            if (tmin > input.maxFraction)
            {
                return false;
            }
            output.fraction = tmin;
            output.normal = normal;
            output.point = p + d * tmin;
            return true;
        }
    }

    /// <summary>Collision filter data of a fixture, with the game's own flags.</summary>
    public struct Filter
    {
        public ushort categoryBits;
        public ushort maskBits;
        public short groupIndex;
        public ushort aboveBits;
        public bool isCloud;
        public float cloudRotation;
        public bool disableCloudCollision;
        public bool kickable;
        public bool kickableTop;
        public bool punchable;
        public bool blockMelee;
        public bool blockFire;
        public Dictionary<int, ushort> bodyIDToIgnore;

        public Filter Copy()
        {
            Filter copy = this;
            if (bodyIDToIgnore != null)
            {
                copy.bodyIDToIgnore = new Dictionary<int, ushort>(bodyIDToIgnore);
            }
            return copy;
        }
    }

    public struct ManifoldPoint
    {
        /// <summary>FaceA/Circles: point in body B's frame; FaceB: in body A's frame.</summary>
        public Vector2 LocalPoint;
        public float NormalImpulse;
        public float TangentImpulse;
        /// <summary>Feature key used to match points between steps.</summary>
        public uint Id;
    }

    public struct Manifold
    {
        public FixedArray2<ManifoldPoint> _points;
        public Vector2 _localNormal;
        public Vector2 _localPoint;
        public ManifoldType _type;
        public int _pointCount;
    }

    public struct WorldManifold
    {
        /// <summary>World normal pointing from fixture A to fixture B.</summary>
        public Vector2 _normal;
        public FixedArray2<Vector2> _points;

        public WorldManifold(ref Manifold manifold, ref Transform xfA, float radiusA, ref Transform xfB, float radiusB)
        {
            _normal = Vector2.Zero;
            _points = new FixedArray2<Vector2>();
            Initialize(ref manifold, ref xfA, radiusA, ref xfB, radiusB);
        }

        public void Initialize(ref Manifold manifold, ref Transform xfA, float radiusA, ref Transform xfB, float radiusB)
        {
            if (manifold._pointCount == 0)
            {
                return;
            }
            switch (manifold._type)
            {
                case ManifoldType.Circles:
                    {
                        Vector2 pA = xfA.ToWorld(manifold._localPoint);
                        Vector2 pB = xfB.ToWorld(manifold._points[0].LocalPoint);
                        _normal = MathUtils.SafeNormalize(pB - pA, Vector2.UnitX);
                        Vector2 cA = pA + radiusA * _normal;
                        Vector2 cB = pB - radiusB * _normal;
                        _points[0] = 0.5f * (cA + cB);
                    }
                    break;
                case ManifoldType.FaceA:
                    {
                        _normal = xfA.RotateToWorld(manifold._localNormal);
                        Vector2 planePoint = xfA.ToWorld(manifold._localPoint);
                        for (int i = 0; i < manifold._pointCount; i++)
                        {
                            Vector2 clip = xfB.ToWorld(manifold._points[i].LocalPoint);
                            Vector2 cA = clip + (radiusA - MathUtils.Dot(clip - planePoint, _normal)) * _normal;
                            Vector2 cB = clip - radiusB * _normal;
                            _points[i] = 0.5f * (cA + cB);
                        }
                    }
                    break;
                case ManifoldType.FaceB:
                    {
                        Vector2 normal = xfB.RotateToWorld(manifold._localNormal);
                        Vector2 planePoint = xfB.ToWorld(manifold._localPoint);
                        for (int i = 0; i < manifold._pointCount; i++)
                        {
                            Vector2 clip = xfA.ToWorld(manifold._points[i].LocalPoint);
                            Vector2 cB = clip + (radiusB - MathUtils.Dot(clip - planePoint, normal)) * normal;
                            Vector2 cA = clip - radiusA * normal;
                            _points[i] = 0.5f * (cA + cB);
                        }
                        _normal = -normal;
                    }
                    break;
            }
        }
    }

    public static class Collision
    {
        /// <summary>States of the points of manifold1 (Persist/Remove) and manifold2 (Persist/Add), matched by feature key.</summary>
        public static void GetPointStates(out FixedArray2<PointState> state1, out FixedArray2<PointState> state2, ref Manifold manifold1, ref Manifold manifold2)
        {
            state1 = new FixedArray2<PointState>();
            state2 = new FixedArray2<PointState>();
            for (int i = 0; i < manifold1._pointCount; i++)
            {
                state1[i] = PointState.Remove;
                for (int j = 0; j < manifold2._pointCount; j++)
                {
                    if (manifold2._points[j].Id == manifold1._points[i].Id)
                    {
                        state1[i] = PointState.Persist;
                        break;
                    }
                }
            }
            for (int i = 0; i < manifold2._pointCount; i++)
            {
                state2[i] = PointState.Add;
                for (int j = 0; j < manifold1._pointCount; j++)
                {
                    if (manifold1._points[j].Id == manifold2._points[i].Id)
                    {
                        state2[i] = PointState.Persist;
                        break;
                    }
                }
            }
        }

        internal static float PointSegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 closest = ClosestPointOnSegment(p, a, b);
            return (p - closest).Length();
        }

        internal static Vector2 ClosestPointOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = MathUtils.Dot(ab, ab);
            if (len2 < 1e-12f)
            {
                return a;
            }
            float t = MathUtils.Clamp(MathUtils.Dot(p - a, ab) / len2, 0f, 1f);
            return a + ab * t;
        }

        /// <summary>Fills the manifold of two shapes; a polygon is always shape A when paired with a circle.</summary>
        internal static void CollideShapes(ref Manifold manifold, Shape shapeA, ref Transform xfA, Shape shapeB, ref Transform xfB)
        {
            manifold._pointCount = 0;
            if (shapeA is CircleShape && shapeB is CircleShape)
            {
                CollideCircles(ref manifold, (CircleShape)shapeA, ref xfA, (CircleShape)shapeB, ref xfB);
            }
            else if (shapeA is PolygonShape && shapeB is CircleShape)
            {
                CollidePolygonAndCircle(ref manifold, (PolygonShape)shapeA, ref xfA, (CircleShape)shapeB, ref xfB);
            }
            else if (shapeA is PolygonShape && shapeB is PolygonShape)
            {
                CollidePolygons(ref manifold, (PolygonShape)shapeA, ref xfA, (PolygonShape)shapeB, ref xfB);
            }
        }

        private static void CollideCircles(ref Manifold manifold, CircleShape circleA, ref Transform xfA, CircleShape circleB, ref Transform xfB)
        {
            Vector2 d = xfB.ToWorld(circleB._p) - xfA.ToWorld(circleA._p);
            float r = circleA._radius + circleB._radius;
            if (MathUtils.Dot(d, d) > r * r)
            {
                return;
            }
            manifold._type = ManifoldType.Circles;
            manifold._localPoint = circleA._p;
            manifold._localNormal = Vector2.Zero;
            manifold._pointCount = 1;
            ManifoldPoint mp = new ManifoldPoint();
            mp.LocalPoint = circleB._p;
            mp.Id = 0;
            manifold._points[0] = mp;
        }

        private static void CollidePolygonAndCircle(ref Manifold manifold, PolygonShape polygon, ref Transform xfA, CircleShape circle, ref Transform xfB)
        {
            Vector2 c = xfA.ToLocal(xfB.ToWorld(circle._p));
            float radius = polygon._radius + circle._radius;
            int count = polygon._vertexCount;

            int face = 0;
            float separation = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                float s = MathUtils.Dot(polygon._normals[i], c - polygon._vertices[i]);
                if (s > radius)
                {
                    return;
                }
                if (s > separation)
                {
                    separation = s;
                    face = i;
                }
            }

            Vector2 v1 = polygon._vertices[face];
            Vector2 v2 = polygon._vertices[(face + 1) % count];
            Vector2 normal;
            Vector2 localPoint;
            uint id = (uint)face;
            if (separation < 1e-6f)
            {
                // centre inside the polygon
                normal = polygon._normals[face];
                localPoint = 0.5f * (v1 + v2);
            }
            else
            {
                float u1 = MathUtils.Dot(c - v1, v2 - v1);
                float u2 = MathUtils.Dot(c - v2, v1 - v2);
                if (u1 <= 0f)
                {
                    if (MathUtils.Dot(c - v1, c - v1) > radius * radius)
                    {
                        return;
                    }
                    normal = MathUtils.SafeNormalize(c - v1, polygon._normals[face]);
                    localPoint = v1;
                    id = 0x100u | (uint)face;
                }
                else if (u2 <= 0f)
                {
                    if (MathUtils.Dot(c - v2, c - v2) > radius * radius)
                    {
                        return;
                    }
                    normal = MathUtils.SafeNormalize(c - v2, polygon._normals[face]);
                    localPoint = v2;
                    id = 0x100u | (uint)((face + 1) % count);
                }
                else
                {
                    normal = polygon._normals[face];
                    localPoint = 0.5f * (v1 + v2);
                }
            }
            manifold._type = ManifoldType.FaceA;
            manifold._localNormal = normal;
            manifold._localPoint = localPoint;
            manifold._pointCount = 1;
            ManifoldPoint mp = new ManifoldPoint();
            mp.LocalPoint = circle._p;
            mp.Id = id;
            manifold._points[0] = mp;
        }

        /// <summary>Largest separation of poly2 from poly1's faces (world space); returns the face.</summary>
        private static float FindMaxSeparation(out int bestFace, PolygonShape poly1, ref Transform xf1, PolygonShape poly2, ref Transform xf2)
        {
            bestFace = 0;
            float best = float.MinValue;
            for (int i = 0; i < poly1._vertexCount; i++)
            {
                Vector2 n = xf1.RotateToWorld(poly1._normals[i]);
                Vector2 v = xf1.ToWorld(poly1._vertices[i]);
                float min = float.MaxValue;
                for (int j = 0; j < poly2._vertexCount; j++)
                {
                    float s = MathUtils.Dot(n, xf2.ToWorld(poly2._vertices[j]) - v);
                    if (s < min)
                    {
                        min = s;
                    }
                }
                if (min > best)
                {
                    best = min;
                    bestFace = i;
                }
            }
            return best;
        }

        private static void CollidePolygons(ref Manifold manifold, PolygonShape polyA, ref Transform xfA, PolygonShape polyB, ref Transform xfB)
        {
            float totalRadius = polyA._radius + polyB._radius;
            int faceA;
            float sepA = FindMaxSeparation(out faceA, polyA, ref xfA, polyB, ref xfB);
            if (sepA > totalRadius)
            {
                return;
            }
            int faceB;
            float sepB = FindMaxSeparation(out faceB, polyB, ref xfB, polyA, ref xfA);
            if (sepB > totalRadius)
            {
                return;
            }

            PolygonShape poly1;
            PolygonShape poly2;
            Transform xf1;
            Transform xf2;
            int face1;
            bool flip;
            // prefer A as the reference unless B is clearly better, so the choice does not flicker
            if (sepB > sepA + 0.1f * Settings.b2_linearSlop)
            {
                poly1 = polyB; poly2 = polyA; xf1 = xfB; xf2 = xfA; face1 = faceB; flip = true;
            }
            else
            {
                poly1 = polyA; poly2 = polyB; xf1 = xfA; xf2 = xfB; face1 = faceA; flip = false;
            }

            Vector2 refNormal = xf1.RotateToWorld(poly1._normals[face1]);
            Vector2 v11 = xf1.ToWorld(poly1._vertices[face1]);
            Vector2 v12 = xf1.ToWorld(poly1._vertices[(face1 + 1) % poly1._vertexCount]);

            // incident face: the face of poly2 most against the reference normal
            int face2 = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < poly2._vertexCount; i++)
            {
                float d = MathUtils.Dot(refNormal, xf2.RotateToWorld(poly2._normals[i]));
                if (d < minDot)
                {
                    minDot = d;
                    face2 = i;
                }
            }
            int i1 = face2;
            int i2 = (face2 + 1) % poly2._vertexCount;
            Vector2[] inc = new Vector2[] { xf2.ToWorld(poly2._vertices[i1]), xf2.ToWorld(poly2._vertices[i2]) };
            uint[] ids = new uint[] { (uint)i1, (uint)i2 };

            Vector2 tangent = MathUtils.SafeNormalize(v12 - v11, Vector2.UnitX);
            // clip against the two side planes of the reference face
            int n = ClipSegment(inc, ids, -tangent, -MathUtils.Dot(tangent, v11) + totalRadius, 0x10000u);
            if (n < 2)
            {
                return;
            }
            n = ClipSegment(inc, ids, tangent, MathUtils.Dot(tangent, v12) + totalRadius, 0x20000u);
            if (n < 2)
            {
                return;
            }

            manifold._localNormal = poly1._normals[face1];
            manifold._localPoint = 0.5f * (poly1._vertices[face1] + poly1._vertices[(face1 + 1) % poly1._vertexCount]);
            manifold._type = flip ? ManifoldType.FaceB : ManifoldType.FaceA;
            int count = 0;
            for (int i = 0; i < 2; i++)
            {
                float separation = MathUtils.Dot(refNormal, inc[i] - v11);
                if (separation <= totalRadius)
                {
                    ManifoldPoint mp = new ManifoldPoint();
                    mp.LocalPoint = xf2.ToLocal(inc[i]);
                    mp.Id = ids[i] | ((uint)face1 << 8) | (flip ? 0x40000u : 0u);
                    manifold._points[count] = mp;
                    count++;
                }
            }
            manifold._pointCount = count;
        }

        /// <summary>Keeps the part of the segment with dot(normal, p) - offset &lt;= 0; returns the points left (0 or 2).</summary>
        private static int ClipSegment(Vector2[] seg, uint[] ids, Vector2 normal, float offset, uint clipFlag)
        {
            float d0 = MathUtils.Dot(normal, seg[0]) - offset;
            float d1 = MathUtils.Dot(normal, seg[1]) - offset;
            if (d0 > 0f && d1 > 0f)
            {
                return 0;
            }
            if (d0 > 0f || d1 > 0f)
            {
                float t = d0 / (d0 - d1);
                Vector2 p = seg[0] + t * (seg[1] - seg[0]);
                if (d0 > 0f)
                {
                    seg[0] = p;
                    ids[0] = ids[1] | clipFlag;
                }
                else
                {
                    seg[1] = p;
                    ids[1] = ids[0] | clipFlag;
                }
            }
            return 2;
        }
    }

    /// <summary>
    /// Holds only a count in this stub, unlike Box2D's simplex cache, which also stores the metric
    /// and the vertex indices of the last simplex so that a later distance query can start from it.
    /// </summary>
    public struct SimplexCache
    {
        public int count;
    }

    /// <summary>A shape as a convex point set for distance queries (a circle is its centre).</summary>
    public struct DistanceProxy
    {
        public Vector2[] _vertices;
        public int _count;
        public float _radius;

        public void Set(Shape shape)
        {
            if (shape is CircleShape)
            {
                CircleShape circle = (CircleShape)shape;
                _vertices = new Vector2[] { circle._p };
                _count = 1;
                _radius = circle._radius;
            }
            else
            {
                PolygonShape polygon = (PolygonShape)shape;
                _vertices = polygon.GetVerticesArray();
                _count = polygon._vertexCount;
                _radius = polygon._radius;
            }
        }
    }

    public struct DistanceInput
    {
        public DistanceProxy proxyA;
        public DistanceProxy proxyB;
        public Transform transformA;
        public Transform transformB;
        public bool useRadii;
    }

    public struct DistanceOutput
    {
        public Vector2 pointA;
        public Vector2 pointB;
        public float distance;
        public int iterations;

        /// <summary>When the fixture (shape B of the query) is a circle, measures to its surface instead of its centre.</summary>
        public void AddForCircle(Fixture fixture)
        {
            CircleShape circle = fixture.GetShape() as CircleShape;
            if (circle == null || circle._radius <= 0f)
            {
                return;
            }
            Vector2 dir = MathUtils.SafeNormalize(pointA - pointB, Vector2.Zero);
            float move = Math.Min(circle._radius, distance);
            pointB += dir * move;
            distance = Math.Max(0f, distance - circle._radius);
        }
    }

    public static class Distance
    {
        /// <summary>Exact closest points of two convex point sets (shape cores); zero when they overlap.</summary>
        public static void ComputeDistance(out DistanceOutput output, out SimplexCache cache, ref DistanceInput input)
        {
            output = new DistanceOutput();
            // The cache passed in is overwritten here and its old contents are never read, so
            // nothing is warm-started, unlike Box2D's GJK distance, which reads the given cache
            // before iterating; the count written below is a fixed 1 for overlap or 2 otherwise,
            // not a real simplex size.
            cache = new SimplexCache();
            Vector2[] a = ToWorld(ref input.proxyA, ref input.transformA);
            Vector2[] b = ToWorld(ref input.proxyB, ref input.transformB);

            if (a.Length == 0 || b.Length == 0)
            {
                return;
            }
            Vector2 inside;
            if (Contains(a, b, out inside) || Contains(b, a, out inside))
            {
                output.pointA = inside;
                output.pointB = inside;
                output.distance = 0f;
                output.iterations = 1;
                cache.count = 1;
                return;
            }

            float best = float.MaxValue;
            Vector2 bestA = a[0];
            Vector2 bestB = b[0];
            for (int i = 0; i < a.Length; i++)
            {
                for (int j = 0; j < b.Length; j++)
                {
                    // vertex of A against edge of B and vertex of B against edge of A
                    Vector2 onB = b.Length > 1 ? Collision.ClosestPointOnSegment(a[i], b[j], b[(j + 1) % b.Length]) : b[j];
                    float d = (a[i] - onB).LengthSquared();
                    if (d < best)
                    {
                        best = d;
                        bestA = a[i];
                        bestB = onB;
                    }
                    Vector2 onA = a.Length > 1 ? Collision.ClosestPointOnSegment(b[j], a[i], a[(i + 1) % a.Length]) : a[i];
                    d = (b[j] - onA).LengthSquared();
                    if (d < best)
                    {
                        best = d;
                        bestA = onA;
                        bestB = b[j];
                    }
                }
            }
            output.pointA = bestA;
            output.pointB = bestB;
            output.distance = (float)Math.Sqrt(best);
            // Iterations is always 1 in this stub, where Box2D reports how many GJK iterations it
            // ran.
            output.iterations = 1;
            cache.count = 2;

            if (input.useRadii)
            {
                float rA = input.proxyA._radius;
                float rB = input.proxyB._radius;
                if (output.distance > rA + rB)
                {
                    Vector2 n = MathUtils.SafeNormalize(bestB - bestA, Vector2.Zero);
                    output.distance -= rA + rB;
                    output.pointA += rA * n;
                    output.pointB -= rB * n;
                }
                else
                {
                    Vector2 p = 0.5f * (output.pointA + output.pointB);
                    output.pointA = p;
                    output.pointB = p;
                    output.distance = 0f;
                }
            }
        }

        private static Vector2[] ToWorld(ref DistanceProxy proxy, ref Transform xf)
        {
            if (proxy._vertices == null)
            {
                return new Vector2[0];
            }
            Vector2[] result = new Vector2[proxy._count];
            for (int i = 0; i < proxy._count; i++)
            {
                result[i] = xf.ToWorld(proxy._vertices[i]);
            }
            return result;
        }

        /// <summary>True when convex polygon poly (3+ points, either winding) holds a point of points, or their edges cross.</summary>
        private static bool Contains(Vector2[] poly, Vector2[] points, out Vector2 inside)
        {
            inside = Vector2.Zero;
            if (poly.Length < 3)
            {
                return false;
            }
            float area2 = 0f;
            for (int i = 0; i < poly.Length; i++)
            {
                area2 += MathUtils.Cross(poly[i], poly[(i + 1) % poly.Length]);
            }
            float sign = area2 < 0f ? -1f : 1f;
            for (int p = 0; p < points.Length; p++)
            {
                bool isInside = true;
                for (int i = 0; i < poly.Length && isInside; i++)
                {
                    if (sign * MathUtils.Cross(poly[(i + 1) % poly.Length] - poly[i], points[p] - poly[i]) < 0f)
                    {
                        isInside = false;
                    }
                }
                if (isInside)
                {
                    inside = points[p];
                    return true;
                }
            }
            // edges crossing without a vertex inside
            for (int i = 0; i < poly.Length; i++)
            {
                for (int j = 0; j < points.Length && points.Length > 1; j++)
                {
                    Vector2 hit;
                    if (SegmentsCross(poly[i], poly[(i + 1) % poly.Length], points[j], points[(j + 1) % points.Length], out hit))
                    {
                        inside = hit;
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool SegmentsCross(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 hit)
        {
            hit = Vector2.Zero;
            Vector2 r = a2 - a1;
            Vector2 s = b2 - b1;
            float den = MathUtils.Cross(r, s);
            if (Math.Abs(den) < 1e-12f)
            {
                return false;
            }
            float t = MathUtils.Cross(b1 - a1, s) / den;
            float u = MathUtils.Cross(b1 - a1, r) / den;
            if (t < 0f || t > 1f || u < 0f || u > 1f)
            {
                return false;
            }
            hit = a1 + r * t;
            return true;
        }
    }
}
