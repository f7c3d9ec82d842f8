// Stand-in for Box2D.XNA shapes (circle, convex polygon): plain replacement written for this project from the game's calls, not Box2D.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public struct MassData
    {
        public float mass;
        public Vector2 center;
        public float I;
    }

    public abstract class Shape
    {
        public float _radius;
        protected ShapeType m_type = ShapeType.Unknown;

        public ShapeType ShapeType
        {
            get { return m_type; }
        }

        public abstract Shape Clone();

        public abstract bool TestPoint(ref Transform xf, Vector2 p);

        public abstract bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform xf);

        public abstract void ComputeAABB(out AABB aabb, ref Transform xf);

        public abstract void ComputeMass(out MassData massData, float density);

        /// <summary>Local vertex furthest along the local direction d (a circle answers its centre).</summary>
        public abstract Vector2 GetSupportVertex(Vector2 d);

        /// <summary>Index of the vertex furthest along the local direction d.</summary>
        public abstract int GetSupport(Vector2 d);

        /// <summary>Distance from a local point to the shape's outline.</summary>
        public abstract float ComputeDistanceToEdge(Vector2 localPoint);
    }

    public class CircleShape : Shape
    {
        public Vector2 _p;

        public CircleShape()
        {
            m_type = ShapeType.Circle;
            _radius = 0f;
        }

        public override Shape Clone()
        {
            CircleShape clone = new CircleShape();
            clone._radius = _radius;
            clone._p = _p;
            return clone;
        }

        public override bool TestPoint(ref Transform xf, Vector2 p)
        {
            Vector2 d = p - xf.ToWorld(_p);
            return d.X * d.X + d.Y * d.Y <= _radius * _radius;
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform xf)
        {
            output = new RayCastOutput();
            Vector2 center = xf.ToWorld(_p);
            Vector2 s = input.p1 - center;
            Vector2 r = input.p2 - input.p1;
            float a = MathUtils.Dot(r, r);
            float b = MathUtils.Dot(s, r);
            float c = MathUtils.Dot(s, s) - _radius * _radius;
            if (c < 0f || a < 1e-12f)
            {
                // starts inside the circle, or no ray
                return false;
            }
            float disc = b * b - a * c;
            if (disc < 0f)
            {
                return false;
            }
            float t = (-b - (float)Math.Sqrt(disc)) / a;
            if (t < 0f || t > input.maxFraction)
            {
                return false;
            }
            output.fraction = t;
            output.point = input.p1 + r * t;
            output.normal = MathUtils.SafeNormalize(output.point - center, Vector2.UnitY);
            return true;
        }

        public override void ComputeAABB(out AABB aabb, ref Transform xf)
        {
            Vector2 p = xf.ToWorld(_p);
            aabb.lowerBound = new Vector2(p.X - _radius, p.Y - _radius);
            aabb.upperBound = new Vector2(p.X + _radius, p.Y + _radius);
        }

        public override void ComputeMass(out MassData massData, float density)
        {
            float area = (float)Math.PI * _radius * _radius;
            massData.mass = density * area;
            massData.center = _p;
            // inertia about the body origin
            massData.I = massData.mass * (0.5f * _radius * _radius + MathUtils.Dot(_p, _p));
        }

        public override Vector2 GetSupportVertex(Vector2 d)
        {
            return _p;
        }

        public override int GetSupport(Vector2 d)
        {
            return 0;
        }

        /// <summary>Unit direction of d (the circle's surface normal facing d).</summary>
        public Vector2 GetSupportNormal(Vector2 d)
        {
            return MathUtils.SafeNormalize(d, Vector2.UnitY);
        }

        public override float ComputeDistanceToEdge(Vector2 localPoint)
        {
            return Math.Abs(_radius - (localPoint - _p).Length());
        }
    }

    public class PolygonShape : Shape
    {
        public Vector2[] _vertices = new Vector2[Settings.b2_maxPolygonVertices];
        public Vector2[] _normals = new Vector2[Settings.b2_maxPolygonVertices];
        public Vector2 _centroid;
        public int _vertexCount;

        public PolygonShape()
        {
            m_type = ShapeType.Polygon;
            _radius = Settings.b2_polygonRadius;
        }

        public override Shape Clone()
        {
            PolygonShape clone = new PolygonShape();
            clone._radius = _radius;
            clone._vertexCount = _vertexCount;
            clone._centroid = _centroid;
            Array.Copy(_vertices, clone._vertices, _vertexCount);
            Array.Copy(_normals, clone._normals, _vertexCount);
            return clone;
        }

        /// <summary>Sets a convex polygon from points (counter-clockwise order is taken; clockwise input is reversed).</summary>
        public void Set(Vector2[] vertices, int count)
        {
            // Counts outside 2 to b2_maxPolygonVertices throw an ArgumentException here. The
            // library only checks this range with a debug assertion.
            if (count < 2 || count > Settings.b2_maxPolygonVertices)
            {
                throw new ArgumentException("A polygon needs 2 to " + Settings.b2_maxPolygonVertices + " vertices.");
            }
            float area2 = 0f;
            for (int i = 0; i < count; i++)
            {
                area2 += MathUtils.Cross(vertices[i], vertices[(i + 1) % count]);
            }
            // When the signed area is negative (clockwise input), the vertices are copied in
            // reverse, so either winding is accepted. The library copies the vertices as given,
            // requires counter-clockwise order, and only asserts convexity in debug builds.
            for (int i = 0; i < count; i++)
            {
                _vertices[i] = area2 < 0f ? vertices[count - 1 - i] : vertices[i];
            }
            _vertexCount = count;
            ComputeNormals();
            _centroid = ComputeCentroid();
        }

        public void SetAsBox(float hx, float hy)
        {
            _vertexCount = 4;
            _vertices[0] = new Vector2(-hx, -hy);
            _vertices[1] = new Vector2(hx, -hy);
            _vertices[2] = new Vector2(hx, hy);
            _vertices[3] = new Vector2(-hx, hy);
            ComputeNormals();
            _centroid = Vector2.Zero;
        }

        public void SetAsBox(float hx, float hy, Vector2 center, float angle)
        {
            SetAsBox(hx, hy);
            Transform xf = new Transform(center, angle);
            for (int i = 0; i < 4; i++)
            {
                _vertices[i] = xf.ToWorld(_vertices[i]);
                _normals[i] = xf.RotateToWorld(_normals[i]);
            }
            _centroid = center;
        }

        private void ComputeNormals()
        {
            for (int i = 0; i < _vertexCount; i++)
            {
                Vector2 edge = _vertices[(i + 1) % _vertexCount] - _vertices[i];
                // outward normal of a counter-clockwise edge
                _normals[i] = MathUtils.SafeNormalize(new Vector2(edge.Y, -edge.X), Vector2.UnitY);
            }
            if (_vertexCount == 2)
            {
                _normals[1] = -_normals[0];
            }
        }

        private Vector2 ComputeCentroid()
        {
            Vector2 c = Vector2.Zero;
            float area = 0f;
            if (_vertexCount < 3)
            {
                for (int i = 0; i < _vertexCount; i++)
                {
                    c += _vertices[i];
                }
                return _vertexCount > 0 ? c / _vertexCount : c;
            }
            Vector2 o = _vertices[0];
            for (int i = 1; i < _vertexCount - 1; i++)
            {
                Vector2 e1 = _vertices[i] - o;
                Vector2 e2 = _vertices[i + 1] - o;
                float a = 0.5f * MathUtils.Cross(e1, e2);
                area += a;
                c += a * (o + _vertices[i] + _vertices[i + 1]) / 3f;
            }
            // A polygon whose fan area is not positive gets its first vertex as its centroid here.
            // The library asserts that the area exceeds epsilon instead.
            return area > 1e-12f ? c / area : o;
        }

        public int GetVertexCount()
        {
            return _vertexCount;
        }

        public Vector2 GetVertex(int index)
        {
            return _vertices[index];
        }

        public Vertices Vertices
        {
            get
            {
                Vertices list = new Vertices();
                for (int i = 0; i < _vertexCount; i++)
                {
                    list.Add(_vertices[i]);
                }
                return list;
            }
        }

        public Vector2[] GetVerticesArray()
        {
            Vector2[] result = new Vector2[_vertexCount];
            Array.Copy(_vertices, result, _vertexCount);
            return result;
        }

        /// <summary>The two vertices of the edge whose outward normal is closest to the local direction normal.</summary>
        public FixedArray2<Vector2> GetTopVertices(Vector2 normal)
        {
            int best = 0;
            float bestDot = float.MinValue;
            for (int i = 0; i < _vertexCount; i++)
            {
                float d = MathUtils.Dot(_normals[i], normal);
                if (d > bestDot)
                {
                    bestDot = d;
                    best = i;
                }
            }
            FixedArray2<Vector2> result = new FixedArray2<Vector2>();
            result[0] = _vertices[best];
            result[1] = _vertices[(best + 1) % _vertexCount];
            return result;
        }

        /// <summary>Outward normals of the edge ending at the vertex [0] and the edge starting at it [1].</summary>
        public FixedArray2<Vector2> GetNormalsForVertex(int index)
        {
            FixedArray2<Vector2> result = new FixedArray2<Vector2>();
            result[0] = _normals[(index + _vertexCount - 1) % _vertexCount];
            result[1] = _normals[index];
            return result;
        }

        /// <summary>True when the local direction is (nearly) the outward normal of one of the edges.</summary>
        public bool IsSurfaceNormal(Vector2 normal)
        {
            Vector2 n = MathUtils.SafeNormalize(normal, Vector2.Zero);
            for (int i = 0; i < _vertexCount; i++)
            {
                if (MathUtils.Dot(_normals[i], n) > 0.999f)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool TestPoint(ref Transform xf, Vector2 p)
        {
            Vector2 local = xf.ToLocal(p);
            for (int i = 0; i < _vertexCount; i++)
            {
                if (MathUtils.Dot(_normals[i], local - _vertices[i]) > 0f)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Transform xf)
        {
            output = new RayCastOutput();
            Vector2 p1 = xf.ToLocal(input.p1);
            Vector2 p2 = xf.ToLocal(input.p2);
            Vector2 d = p2 - p1;
            float lower = 0f;
            float upper = input.maxFraction;
            int index = -1;
            for (int i = 0; i < _vertexCount; i++)
            {
                float num = MathUtils.Dot(_normals[i], _vertices[i] - p1);
                float den = MathUtils.Dot(_normals[i], d);
                if (den == 0f)
                {
                    if (num < 0f)
                    {
                        return false;
                    }
                }
                else
                {
                    float t = num / den;
                    if (den < 0f)
                    {
                        if (t > lower)
                        {
                            lower = t;
                            index = i;
                        }
                    }
                    else if (t < upper)
                    {
                        upper = t;
                    }
                }
                if (upper < lower)
                {
                    return false;
                }
            }
            if (index < 0)
            {
                return false;
            }
            output.fraction = lower;
            output.normal = xf.RotateToWorld(_normals[index]);
            output.point = input.p1 + (input.p2 - input.p1) * lower;
            return true;
        }

        public override void ComputeAABB(out AABB aabb, ref Transform xf)
        {
            Vector2 lower = xf.ToWorld(_vertices[0]);
            Vector2 upper = lower;
            for (int i = 1; i < _vertexCount; i++)
            {
                Vector2 v = xf.ToWorld(_vertices[i]);
                lower = MathUtils.Min(lower, v);
                upper = MathUtils.Max(upper, v);
            }
            aabb.lowerBound = new Vector2(lower.X - _radius, lower.Y - _radius);
            aabb.upperBound = new Vector2(upper.X + _radius, upper.Y + _radius);
        }

        public override void ComputeMass(out MassData massData, float density)
        {
            if (_vertexCount < 3)
            {
                massData.mass = 0f;
                massData.center = ComputeCentroid();
                massData.I = 0f;
                return;
            }
            // triangle fan from the first vertex; area, centroid and inertia about the origin
            Vector2 o = _vertices[0];
            float area = 0f;
            Vector2 center = Vector2.Zero;
            float inertia = 0f;
            for (int i = 1; i < _vertexCount - 1; i++)
            {
                Vector2 a = _vertices[i];
                Vector2 b = _vertices[i + 1];
                float triArea = 0.5f * MathUtils.Cross(a - o, b - o);
                area += triArea;
                center += triArea * (o + a + b) / 3f;
                // second moment of the triangle (o, a, b) about the origin
                float sum = MathUtils.Dot(o, o) + MathUtils.Dot(a, a) + MathUtils.Dot(b, b) + MathUtils.Dot(o, a) + MathUtils.Dot(a, b) + MathUtils.Dot(b, o);
                inertia += triArea * sum / 6f;
            }
            massData.mass = density * area;
            massData.center = area > 1e-12f ? center / area : o;
            massData.I = density * inertia;
            // The library's ComputeMass leaves the shape unchanged. This stub also overwrites
            // _centroid with the centre it just computed.
            _centroid = massData.center;
        }

        public override Vector2 GetSupportVertex(Vector2 d)
        {
            return _vertices[GetSupport(d)];
        }

        public override int GetSupport(Vector2 d)
        {
            int best = 0;
            float bestValue = MathUtils.Dot(_vertices[0], d);
            for (int i = 1; i < _vertexCount; i++)
            {
                float value = MathUtils.Dot(_vertices[i], d);
                if (value > bestValue)
                {
                    best = i;
                    bestValue = value;
                }
            }
            return best;
        }

        public override float ComputeDistanceToEdge(Vector2 localPoint)
        {
            float best = float.MaxValue;
            for (int i = 0; i < _vertexCount; i++)
            {
                float dist = Collision.PointSegmentDistance(localPoint, _vertices[i], _vertices[(i + 1) % _vertexCount]);
                if (dist < best)
                {
                    best = dist;
                }
            }
            return best;
        }
    }
}
