// Stand-in for Box2D.XNA bodies: plain replacement written for this project from the game's calls, not Box2D.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public class BodyDef
    {
        public BodyType type = BodyType.Static;
        public Vector2 position;
        public float angle;
        public Vector2 linearVelocity;
        public float angularVelocity;
        public float linearDamping;
        public float angularDamping;
        public bool allowSleep = true;
        public bool awake = true;
        public bool fixedRotation;
        public bool bullet;
        public bool active = true;
        public object userData;
        public float inertiaScale = 1f;
    }

    public class Body
    {
        internal World m_world;
        internal BodyType m_type;
        internal Transform m_xf;
        internal Vector2 m_localCenter;
        /// <summary>World centre of mass and angle (the solver works on these).</summary>
        internal Vector2 m_c;
        internal float m_a;
        internal Vector2 m_v;
        internal float m_w;
        internal Vector2 m_force;
        internal float m_torque;
        internal float m_mass;
        internal float m_invMass;
        internal float m_I;
        internal float m_invI;
        internal float m_linearDamping;
        internal float m_angularDamping;
        internal float m_sleepTime;
        internal bool m_awake;
        internal bool m_allowSleep;
        internal bool m_bullet;
        internal bool m_fixedRotation;
        internal bool m_active;
        internal object m_userData;
        internal Fixture m_fixtureList;
        internal int m_fixtureCount;
        internal ContactEdge m_contactList;
        internal JointEdge m_jointList;
        internal Body m_prev;
        internal Body m_next;
        internal int m_islandMark;
        internal Vector2 m_averageLinearVelocity;

        /// <summary>The game's id of the body.</summary>
        public int BodyID;
        /// <summary>Scale the game applies to this body's velocity for network prediction.</summary>
        public float VelocityNetworkFactor = 1f;

        internal Body(BodyDef def, World world)
        {
            m_world = world;
            m_type = def.type;
            m_xf.Set(def.position, def.angle);
            m_c = def.position;
            m_a = def.angle;
            m_v = def.linearVelocity;
            m_w = def.angularVelocity;
            m_linearDamping = def.linearDamping;
            m_angularDamping = def.angularDamping;
            m_allowSleep = def.allowSleep;
            // Here every non-static body starts awake whatever def.awake says; Box2D takes the
            // awake flag from the definition alone, so a dynamic body defined asleep stays asleep
            // there.
            m_awake = def.awake || def.type != BodyType.Static;
            m_fixedRotation = def.fixedRotation;
            m_bullet = def.bullet;
            m_active = def.active;
            m_userData = def.userData;
            if (m_type == BodyType.Dynamic)
            {
                m_mass = 1f;
                m_invMass = 1f;
            }
            if (m_type == BodyType.Static)
            {
                m_v = Vector2.Zero;
                m_w = 0f;
            }
        }

        #region Fixtures

        public Fixture CreateFixture(FixtureDef def)
        {
            Fixture fixture = new Fixture(this, def);
            fixture.m_next = m_fixtureList;
            m_fixtureList = fixture;
            m_fixtureCount++;
            fixture.UpdateAABB();
            if (fixture.m_density > 0f)
            {
                ResetMassData();
            }
            if (m_world != null)
            {
                m_world.m_newFixture = true;
            }
            return fixture;
        }

        public Fixture CreateFixture(Shape shape, float density)
        {
            FixtureDef def = new FixtureDef();
            def.shape = shape;
            def.density = density;
            return CreateFixture(def);
        }

        public void DestroyFixture(Fixture fixture)
        {
            // A fixture of another body is silently ignored here; Box2D checks this only with a
            // debug assertion.
            if (fixture.m_body != this)
            {
                return;
            }
            Fixture prev = null;
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                if (f == fixture)
                {
                    if (prev == null) m_fixtureList = f.m_next; else prev.m_next = f.m_next;
                    break;
                }
                prev = f;
            }
            if (m_world != null)
            {
                List<Contact> doomed = new List<Contact>();
                for (ContactEdge edge = m_contactList; edge != null; edge = edge.Next)
                {
                    if (edge.Contact.m_fixtureA == fixture || edge.Contact.m_fixtureB == fixture)
                    {
                        doomed.Add(edge.Contact);
                    }
                }
                foreach (Contact c in doomed)
                {
                    m_world.DestroyContact(c);
                }
            }
            fixture.m_body = null;
            fixture.m_next = null;
            m_fixtureCount--;
            ResetMassData();
        }

        public Fixture GetFixtureList()
        {
            return m_fixtureList;
        }

        public HashSet<Fixture> GetFixtureSet()
        {
            HashSet<Fixture> set = new HashSet<Fixture>();
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                set.Add(f);
            }
            return set;
        }

        /// <summary>The fixture with this TileFixtureIndex (or at this place in the list when none has it).</summary>
        public Fixture GetFixtureByIndex(int index)
        {
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                if (f.TileFixtureIndex == index)
                {
                    return f;
                }
            }
            int i = 0;
            for (Fixture f = m_fixtureList; f != null; f = f.m_next, i++)
            {
                if (i == index)
                {
                    return f;
                }
            }
            return null;
        }

        #endregion

        #region Transform

        public Vector2 Position
        {
            get { return m_xf.Position; }
        }

        public Vector2 GetPosition()
        {
            return m_xf.Position;
        }

        public float GetAngle()
        {
            return m_a;
        }

        public float Rotation
        {
            get { return m_a; }
            set { SetTransform(m_xf.Position, value); }
        }

        public void GetTransform(out Transform xf)
        {
            xf = m_xf;
        }

        public void SetTransform(Vector2 position, float angle)
        {
            m_xf.Set(position, angle);
            m_a = angle;
            m_c = m_xf.ToWorld(m_localCenter);
            // Box2D moves each fixture's broad-phase proxy here and has the contact manager find
            // new contacts at once; this stub only recomputes the fixture boxes and flags the
            // world.
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                f.UpdateAABB();
            }
            if (m_world != null)
            {
                m_world.m_newFixture = true;
            }
        }

        internal void SynchronizeTransform()
        {
            m_xf.Set(Vector2.Zero, m_a);
            m_xf.Position = m_c - m_xf.RotateToWorld(m_localCenter);
        }

        public Vector2 GetWorldCenter()
        {
            return m_c;
        }

        public Vector2 GetLocalCenter()
        {
            return m_localCenter;
        }

        public Vector2 GetWorldPoint(Vector2 localPoint)
        {
            return m_xf.ToWorld(localPoint);
        }

        public Vector2 GetWorldVector(Vector2 localVector)
        {
            return m_xf.RotateToWorld(localVector);
        }

        public Vector2 GetLocalPoint(Vector2 worldPoint)
        {
            return m_xf.ToLocal(worldPoint);
        }

        public Vector2 GetLocalVector(Vector2 worldVector)
        {
            return m_xf.RotateToLocal(worldVector);
        }

        /// <summary>The box around all fixtures of the body.</summary>
        public void GetAABB(ref AABB aabb)
        {
            bool first = true;
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                AABB box;
                f.GetAABB(out box);
                if (first)
                {
                    aabb = box;
                    first = false;
                }
                else
                {
                    aabb.Combine(ref aabb, ref box);
                }
            }
            if (first)
            {
                aabb.lowerBound = m_xf.Position;
                aabb.upperBound = m_xf.Position;
            }
        }

        #endregion

        #region Velocity and forces

        public Vector2 GetLinearVelocity()
        {
            return m_v;
        }

        public void SetLinearVelocity(Vector2 v)
        {
            if (m_type == BodyType.Static)
            {
                return;
            }
            if (v.X * v.X + v.Y * v.Y > 0f)
            {
                SetAwake(true);
            }
            m_v = v;
        }

        public float GetAngularVelocity()
        {
            return m_w;
        }

        public void SetAngularDamping(float angularDamping)
        {
            m_angularDamping = angularDamping;
        }

        public void SetAngularVelocity(float w)
        {
            if (m_type == BodyType.Static)
            {
                return;
            }
            if (w * w > 0f)
            {
                SetAwake(true);
            }
            m_w = w;
        }

        /// <summary>Mean of the velocities before and after the last step.</summary>
        public Vector2 GetAverageLinearVelocity()
        {
            return m_averageLinearVelocity;
        }

        public void SetAverageLinearVelocity(Vector2 v)
        {
            m_averageLinearVelocity = v;
        }

        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 worldPoint)
        {
            return m_v + MathUtils.Cross(m_w, worldPoint - m_c);
        }

        public Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint)
        {
            return GetLinearVelocityFromWorldPoint(GetWorldPoint(localPoint));
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            if (m_type != BodyType.Dynamic)
            {
                return;
            }
            SetAwake(true);
            m_force += force;
            m_torque += MathUtils.Cross(point - m_c, force);
        }

        public void ApplyTorque(float torque)
        {
            if (m_type != BodyType.Dynamic)
            {
                return;
            }
            SetAwake(true);
            m_torque += torque;
        }

        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            if (m_type != BodyType.Dynamic)
            {
                return;
            }
            SetAwake(true);
            m_v += m_invMass * impulse;
            m_w += m_invI * MathUtils.Cross(point - m_c, impulse);
        }

        public void ApplyAngularImpulse(float impulse)
        {
            if (m_type != BodyType.Dynamic)
            {
                return;
            }
            SetAwake(true);
            m_w += m_invI * impulse;
        }

        #endregion

        #region Mass

        public float GetMass()
        {
            return m_mass;
        }

        /// <summary>The mass the fixtures would give the body, also when it is static.</summary>
        public float GetStaticMass()
        {
            float mass = 0f;
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                MassData md;
                f.GetMassData(out md);
                mass += md.mass;
            }
            return mass;
        }

        public float GetInertia()
        {
            return m_I + m_mass * MathUtils.Dot(m_localCenter, m_localCenter);
        }

        /// <summary>Mass, centre and inertia from the fixtures (density, or the mass a fixture was given).</summary>
        public void ResetMassData()
        {
            m_mass = 0f;
            m_invMass = 0f;
            m_I = 0f;
            m_invI = 0f;
            m_localCenter = Vector2.Zero;
            if (m_type != BodyType.Dynamic)
            {
                m_c = m_xf.Position;
                return;
            }
            Vector2 center = Vector2.Zero;
            for (Fixture f = m_fixtureList; f != null; f = f.m_next)
            {
                if (f.m_density == 0f && f.m_mass == 0f)
                {
                    continue;
                }
                MassData md;
                f.GetMassData(out md);
                m_mass += md.mass;
                center += md.mass * md.center;
                m_I += md.I;
            }
            if (m_mass > 0f)
            {
                m_invMass = 1f / m_mass;
                center /= m_mass;
            }
            else
            {
                m_mass = 1f;
                m_invMass = 1f;
            }
            if (m_I > 0f && !m_fixedRotation)
            {
                // inertia about the centre of mass
                m_I -= m_mass * MathUtils.Dot(center, center);
                m_invI = m_I > 0f ? 1f / m_I : 0f;
            }
            else
            {
                m_I = 0f;
                m_invI = 0f;
            }
            Vector2 oldCenter = m_c;
            m_localCenter = center;
            m_c = m_xf.ToWorld(m_localCenter);
            m_v += MathUtils.Cross(m_w, m_c - oldCenter);
        }

        #endregion

        #region State

        public new BodyType GetType()
        {
            return m_type;
        }

        public void SetType(BodyType type)
        {
            if (m_type == type)
            {
                return;
            }
            m_type = type;
            ResetMassData();
            if (m_type == BodyType.Static)
            {
                m_v = Vector2.Zero;
                m_w = 0f;
            }
            SetAwake(true);
            m_force = Vector2.Zero;
            m_torque = 0f;
            for (ContactEdge edge = m_contactList; edge != null; edge = edge.Next)
            {
                edge.Contact.FlagForFiltering();
            }
            if (m_world != null)
            {
                m_world.m_newFixture = true;
            }
        }

        public bool IsBullet()
        {
            return m_bullet;
        }

        public void SetBullet(bool isBullet)
        {
            m_bullet = isBullet;
        }

        public bool IsAwake()
        {
            return m_awake;
        }

        public void SetAwake(bool flag)
        {
            if (flag)
            {
                if (!m_awake)
                {
                    m_awake = true;
                    m_sleepTime = 0f;
                }
            }
            else
            {
                m_awake = false;
                m_sleepTime = 0f;
                m_v = Vector2.Zero;
                m_w = 0f;
                m_force = Vector2.Zero;
                m_torque = 0f;
            }
        }

        public void AllowSleeping(bool flag)
        {
            m_allowSleep = flag;
            if (!flag)
            {
                SetAwake(true);
            }
        }

        public bool IsSleepingAllowed()
        {
            return m_allowSleep;
        }

        public bool IsActive()
        {
            return m_active;
        }

        public void SetActive(bool flag)
        {
            if (m_active == flag)
            {
                return;
            }
            m_active = flag;
            // Box2D also destroys the fixtures' broad-phase proxies when deactivating and creates
            // them again when activating; this stub only destroys the contacts on deactivation and
            // flags the world.
            if (!flag && m_world != null)
            {
                List<Contact> doomed = new List<Contact>();
                for (ContactEdge edge = m_contactList; edge != null; edge = edge.Next)
                {
                    doomed.Add(edge.Contact);
                }
                foreach (Contact c in doomed)
                {
                    m_world.DestroyContact(c);
                }
            }
            if (m_world != null)
            {
                m_world.m_newFixture = true;
            }
        }

        public bool IsFixedRotation()
        {
            return m_fixedRotation;
        }

        public void SetFixedRotation(bool flag)
        {
            m_fixedRotation = flag;
            m_w = 0f;
            ResetMassData();
        }

        public object GetUserData()
        {
            return m_userData;
        }

        public void SetUserData(object data)
        {
            m_userData = data;
        }

        public World GetWorld()
        {
            return m_world;
        }

        public Body GetNext()
        {
            return m_next;
        }

        public ContactEdge GetContactList()
        {
            return m_contactList;
        }

        public JointEdge GetJointList()
        {
            return m_jointList;
        }

        #endregion

        #region Connected bodies

        /// <summary>The bodies joined to this one through weld joints, directly or through others (this body not included).</summary>
        public List<Body> GetConnectedWeldedBodies()
        {
            HashSet<JointType> types = new HashSet<JointType>();
            types.Add(JointType.Weld);
            List<Body> result = Collect(this, int.MaxValue, int.MaxValue, null, types, null);
            result.Remove(this);
            return result;
        }

        /// <summary>The bodies reachable through joints within maxDepth joints, at most maxCount (this body included).</summary>
        public List<Body> GetConnectedJointBodies(int maxDepth, int maxCount)
        {
            return Collect(this, maxDepth, maxCount, null, null, null);
        }

        /// <summary>
        /// The bodies of the given type reachable through joints of the given types (null: all) within maxDepth joints, at most maxCount,
        /// skipping those in ignore; this body is left out when excludeSelf.
        /// </summary>
        public List<Body> GetConnectedJointBodies(BodyType bodyType, BodyFilter filter, int maxCount, HashSet<Body> ignore, HashSet<JointType> jointTypes, bool excludeSelf)
        {
            return GetConnectedJointBodies(bodyType, int.MaxValue, maxCount, ignore, jointTypes, excludeSelf);
        }

        public List<Body> GetConnectedJointBodies(BodyType bodyType, int maxDepth, int maxCount, HashSet<Body> ignore, HashSet<JointType> jointTypes, bool excludeSelf)
        {
            List<Body> result = Collect(this, maxDepth, maxCount, ignore, jointTypes, bodyType);
            if (excludeSelf)
            {
                result.Remove(this);
            }
            return result;
        }

        private static List<Body> Collect(Body start, int maxDepth, int maxCount, HashSet<Body> ignore, HashSet<JointType> jointTypes, BodyType? bodyType)
        {
            List<Body> result = new List<Body>();
            HashSet<Body> seen = new HashSet<Body>();
            Queue<KeyValuePair<Body, int>> queue = new Queue<KeyValuePair<Body, int>>();
            seen.Add(start);
            queue.Enqueue(new KeyValuePair<Body, int>(start, 0));
            while (queue.Count > 0 && result.Count < maxCount)
            {
                KeyValuePair<Body, int> item = queue.Dequeue();
                Body body = item.Key;
                if ((ignore == null || !ignore.Contains(body)) && (bodyType == null || body.m_type == bodyType.Value))
                {
                    result.Add(body);
                }
                if (item.Value >= maxDepth)
                {
                    continue;
                }
                for (JointEdge edge = body.m_jointList; edge != null; edge = edge.Next)
                {
                    if (jointTypes != null && !jointTypes.Contains(edge.Joint.JointType))
                    {
                        continue;
                    }
                    if (edge.Other != null && seen.Add(edge.Other))
                    {
                        queue.Enqueue(new KeyValuePair<Body, int>(edge.Other, item.Value + 1));
                    }
                }
            }
            return result;
        }

        #endregion
    }
}
