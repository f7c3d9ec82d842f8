// Stand-in for Box2D.XNA fixtures: plain replacement written for this project from the game's calls, not Box2D.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public class FixtureDef
    {
        public Shape shape;
        public object userData;
        public float friction = 0.2f;
        public float restitution;
        public float density;
        public bool isSensor;
        public Filter filter;

        public FixtureDef()
        {
            filter.categoryBits = 0x0001;
            filter.maskBits = 0xFFFF;
            filter.groupIndex = 0;
        }
    }

    public class Fixture
    {
        private static int s_nextProxyId;

        internal Body m_body;
        internal Fixture m_next;
        internal Shape m_shape;
        internal float m_density;
        internal float m_friction;
        internal float m_restitution;
        internal bool m_isSensor;
        internal Filter m_filter;
        internal object m_userData;
        internal AABB m_aabb;
        internal readonly int m_proxyId;
        /// <summary>Mass set by SetMass (0: from density).</summary>
        internal float m_mass;

        /// <summary>The game's name of the tile fixture.</summary>
        public string ID;
        /// <summary>Index of the fixture within its tile.</summary>
        public byte TileFixtureIndex;
        public bool ProjectileHit;
        public bool AbsorbProjectile;
        public float ObjectStrength;

        internal Fixture(Body body, FixtureDef def)
        {
            // Unlike Box2D, where the broad-phase hands out proxy ids when a fixture is added and
            // frees them on removal, this stub numbers fixtures from a static counter starting at
            // 1, fixed at construction and never reused.
            m_proxyId = ++s_nextProxyId;
            m_body = body;
            m_shape = def.shape.Clone();
            m_density = def.density;
            m_friction = def.friction;
            m_restitution = def.restitution;
            m_isSensor = def.isSensor;
            m_filter = def.filter.Copy();
            m_userData = def.userData;
        }

        public Body GetBody()
        {
            return m_body;
        }

        public Shape GetShape()
        {
            return m_shape;
        }

        public ShapeType ShapeType
        {
            get { return m_shape.ShapeType; }
        }

        public Fixture GetNext()
        {
            return m_next;
        }

        public object GetUserData()
        {
            return m_userData;
        }

        public void SetUserData(object data)
        {
            m_userData = data;
        }

        public bool IsSensor()
        {
            return m_isSensor;
        }

        public void SetSensor(bool sensor)
        {
            if (m_isSensor != sensor)
            {
                m_isSensor = sensor;
                if (m_body != null)
                {
                    m_body.SetAwake(true);
                }
            }
        }

        public void GetFilterData(out Filter filter)
        {
            filter = m_filter;
        }

        /// <summary>Sets the filter; the fixture's contacts are filtered again on the next step.</summary>
        public void SetFilterData(ref Filter filter)
        {
            m_filter = filter;
            if (m_body == null)
            {
                return;
            }
            for (ContactEdge edge = m_body.GetContactList(); edge != null; edge = edge.Next)
            {
                if (edge.Contact.m_fixtureA == this || edge.Contact.m_fixtureB == this)
                {
                    edge.Contact.FlagForFiltering();
                }
            }
            if (m_body.m_world != null)
            {
                m_body.m_world.m_newFixture = true;
            }
            m_body.SetAwake(true);
        }

        public float GetDensity()
        {
            return m_density;
        }

        public void SetDensity(float density)
        {
            m_density = density;
        }

        public float GetFriction()
        {
            return m_friction;
        }

        public void SetFriction(float friction)
        {
            m_friction = friction;
        }

        public float GetRestitution()
        {
            return m_restitution;
        }

        public void SetRestitution(float restitution)
        {
            m_restitution = restitution;
        }

        /// <summary>Gives the fixture this mass (the body takes it on ResetMassData).</summary>
        public void SetMass(float mass)
        {
            m_mass = mass;
        }

        public void SetSpecialValues(bool projectileHit, bool absorbProjectile, float objectStrength)
        {
            ProjectileHit = projectileHit;
            AbsorbProjectile = absorbProjectile;
            ObjectStrength = objectStrength;
        }

        internal void GetMassData(out MassData massData)
        {
            if (m_mass > 0f)
            {
                MassData unit;
                m_shape.ComputeMass(out unit, 1f);
                float scale = unit.mass > 0f ? m_mass / unit.mass : 0f;
                massData.mass = m_mass;
                massData.center = unit.center;
                massData.I = unit.I * scale;
                return;
            }
            m_shape.ComputeMass(out massData, m_density);
        }

        public bool TestPoint(Vector2 p)
        {
            Transform xf;
            m_body.GetTransform(out xf);
            return m_shape.TestPoint(ref xf, p);
        }

        public bool RayCast(out RayCastOutput output, ref RayCastInput input)
        {
            Transform xf;
            m_body.GetTransform(out xf);
            return m_shape.RayCast(out output, ref input, ref xf);
        }

        /// <summary>Ray cast against the child with this index (fixtures here have one child).</summary>
        public bool RayCast(out RayCastOutput output, ref RayCastInput input, int childIndex)
        {
            return RayCast(out output, ref input);
        }

        /// <summary>Index of the fixture's child to test (fixtures here have one child).</summary>
        public int IfCloudIndexTo()
        {
            return 0;
        }

        public void GetAABB(out AABB aabb)
        {
            Transform xf;
            m_body.GetTransform(out xf);
            m_shape.ComputeAABB(out aabb, ref xf);
        }

        internal void UpdateAABB()
        {
            Transform xf;
            m_body.GetTransform(out xf);
            m_shape.ComputeAABB(out m_aabb, ref xf);
        }

        #region Game flags

        public bool IsCloud()
        {
            return m_filter.isCloud;
        }

        /// <summary>Static solid ground: a non-cloud fixture of a static body.</summary>
        public bool IsTerrain()
        {
            return m_body != null && m_body.GetType() == BodyType.Static && !m_filter.isCloud && !m_isSensor;
        }

        public bool IsLadder()
        {
            return NameHas("ladder") && !IsLadderTop();
        }

        public bool IsLadderTop()
        {
            return NameHas("laddertop") || NameHas("ladder_top");
        }

        public bool IsGlass()
        {
            return NameHas("glass");
        }

        /// <summary>A solid part of a movable object.</summary>
        public bool IsStructure()
        {
            return m_body != null && m_body.GetType() != BodyType.Static && !m_filter.isCloud && !m_isSensor;
        }

        /// <summary>A fixture that no longer collides with anything.</summary>
        public bool IsBroken()
        {
            return m_filter.categoryBits == 0 && m_filter.maskBits == 0;
        }

        private bool NameHas(string part)
        {
            return ID != null && ID.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>The cloud's up direction in the body's frame: world up turned by filter.cloudRotation (degrees).</summary>
        public Vector2 GetCloudLocalNormal()
        {
            float angle = MathHelper.ToRadians(m_filter.cloudRotation);
            return new Vector2(-(float)Math.Sin(angle), (float)Math.Cos(angle));
        }

        public Vector2 GetCloudWorldNormal()
        {
            Transform xf;
            m_body.GetTransform(out xf);
            return xf.RotateToWorld(GetCloudLocalNormal());
        }

        /// <summary>A world point on the cloud's top surface (middle of its top edge).</summary>
        public Vector2 GetCloudWorldPoint()
        {
            Vector2 localNormal = GetCloudLocalNormal();
            Vector2 local;
            PolygonShape polygon = m_shape as PolygonShape;
            if (polygon != null)
            {
                FixedArray2<Vector2> top = polygon.GetTopVertices(localNormal);
                local = 0.5f * (top[0] + top[1]);
            }
            else
            {
                CircleShape circle = (CircleShape)m_shape;
                local = circle._p + localNormal * circle._radius;
            }
            return m_body.GetWorldPoint(local);
        }

        /// <summary>The polygon's outline in world space, each corner pushed out by the polygon's skin radius.</summary>
        public Vertices GetExtendedPolyVerticesInWorldSpace()
        {
            Vertices result = new Vertices();
            PolygonShape polygon = m_shape as PolygonShape;
            if (polygon == null)
            {
                return result;
            }
            for (int i = 0; i < polygon._vertexCount; i++)
            {
                FixedArray2<Vector2> normals = polygon.GetNormalsForVertex(i);
                Vector2 dir = MathUtils.SafeNormalize(normals[0] + normals[1], Vector2.Zero);
                result.Add(m_body.GetWorldPoint(polygon._vertices[i] + dir * polygon._radius));
            }
            return result;
        }

        #endregion
    }
}
