// Stand-in for Box2D.XNA World: bodies, contacts, joints, queries and a small impulse solver; plain replacement written for this project from the game's calls, not Box2D.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        /// <summary>Boxes are widened by this much when pairing fixtures, so contacts exist a little before shapes touch.</summary>
        private const float PairMargin = 0.1f;
        private const int MinVelocityIterations = 16;

        private readonly List<Body> m_bodies = new List<Body>();
        private readonly List<Joint> m_joints = new List<Joint>();
        private readonly List<Contact> m_contacts = new List<Contact>();
        private readonly Dictionary<long, Contact> m_contactMap = new Dictionary<long, Contact>();
        private readonly List<Fixture> m_sweep = new List<Fixture>();
        private readonly List<ContactPoint> m_points = new List<ContactPoint>();
        private Body m_bodyList;
        private bool m_allowSleep;
        private bool m_locked;
        internal bool m_newFixture;

        public Vector2 Gravity;
        public IContactListener ContactListener;
        public IContactFilter ContactFilter;
        public DebugDraw DebugDraw;
        /// <summary>A static body at the origin, for joints to the world.</summary>
        public readonly Body GroundBody;

        public World(Vector2 gravity, bool doSleep)
        {
            Gravity = gravity;
            m_allowSleep = doSleep;
            GroundBody = CreateBody(new BodyDef());
        }

        public bool IsLocked
        {
            get { return m_locked; }
        }

        public Body GetBodyList()
        {
            return m_bodyList;
        }

        #region Bodies and joints

        /// <summary>Creates a body (also allowed inside callbacks; it joins the simulation on the next step).</summary>
        public Body CreateBody(BodyDef def)
        {
            // This stub creates the body even while the world is locked inside Step. The library's
            // CreateBody returns null while locked.
            Body body = new Body(def, this);
            m_bodies.Add(body);
            body.m_next = m_bodyList;
            if (m_bodyList != null)
            {
                m_bodyList.m_prev = body;
            }
            m_bodyList = body;
            return body;
        }

        /// <summary>Removes a body with its joints and contacts (ending touching contacts through the listener).</summary>
        public void DestroyBody(Body body)
        {
            // A body from another world is skipped silently here, and no destruction listener
            // hears about the joints removed with the body. The library asserts that the body
            // belongs to the world and calls its destruction listener for each joint and fixture
            // it removes.
            if (body.m_world != this)
            {
                return;
            }
            while (body.m_jointList != null)
            {
                DestroyJoint(body.m_jointList.Joint);
            }
            while (body.m_contactList != null)
            {
                DestroyContact(body.m_contactList.Contact);
            }
            if (body.m_prev != null) body.m_prev.m_next = body.m_next;
            if (body.m_next != null) body.m_next.m_prev = body.m_prev;
            if (m_bodyList == body) m_bodyList = body.m_next;
            body.m_prev = null;
            body.m_next = null;
            m_bodies.Remove(body);
            body.m_world = null;
            for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
            {
                f.m_body = null;
            }
        }

        public Joint CreateJoint(JointDef def)
        {
            Joint joint;
            switch (def.type)
            {
                case JointType.Revolute: joint = new RevoluteJoint((RevoluteJointDef)def); break;
                case JointType.Weld: joint = new WeldJoint((WeldJointDef)def); break;
                case JointType.Distance: joint = new DistanceJoint((DistanceJointDef)def); break;
                case JointType.MaxDistance: joint = new MaxDistanceJoint((MaxDistanceJointDef)def); break;
                case JointType.Prismatic: joint = new PrismaticJoint((PrismaticJointDef)def); break;
                case JointType.Pulley: joint = new PulleyJoint((PulleyJointDef)def); break;
                case JointType.Mouse: joint = new MouseJoint((MouseJointDef)def); break;
                // Gear, line and friction joint definitions fall into this throw. The library
                // builds those joint types.
                default: throw new ArgumentException("Unknown joint type " + def.type);
            }
            m_joints.Add(joint);
            Body a = joint.m_bodyA;
            Body b = joint.m_bodyB;
            joint.m_edgeA.Joint = joint;
            joint.m_edgeA.Other = b;
            joint.m_edgeA.Next = a.m_jointList;
            if (a.m_jointList != null) a.m_jointList.Prev = joint.m_edgeA;
            a.m_jointList = joint.m_edgeA;
            joint.m_edgeB.Joint = joint;
            joint.m_edgeB.Other = a;
            joint.m_edgeB.Next = b.m_jointList;
            if (b.m_jointList != null) b.m_jointList.Prev = joint.m_edgeB;
            b.m_jointList = joint.m_edgeB;
            // Contacts between the joined bodies are destroyed at once, so touching ones fire
            // EndContact inside CreateJoint. The library only flags such contacts for filtering,
            // and they end at its next collide pass.
            if (!def.collideConnected)
            {
                // the joined bodies stop colliding with each other
                List<Contact> doomed = new List<Contact>();
                for (ContactEdge edge = b.m_contactList; edge != null; edge = edge.Next)
                {
                    if (edge.Other == a)
                    {
                        doomed.Add(edge.Contact);
                    }
                }
                foreach (Contact c in doomed)
                {
                    DestroyContact(c);
                }
            }
            return joint;
        }

        public void DestroyJoint(Joint joint)
        {
            if (joint.IsRemoved)
            {
                return;
            }
            joint.IsRemoved = true;
            m_joints.Remove(joint);
            Unlink(joint.m_bodyA, joint.m_edgeA);
            Unlink(joint.m_bodyB, joint.m_edgeB);
            joint.m_bodyA.SetAwake(true);
            joint.m_bodyB.SetAwake(true);
            // The library flags contacts between the two bodies for filtering here. In this stub,
            // a pair that may now collide again is found by the FindNewContacts sweep at the next
            // Step.
            m_newFixture = true;
        }

        private static void Unlink(Body body, JointEdge edge)
        {
            if (edge.Prev != null) edge.Prev.Next = edge.Next;
            if (edge.Next != null) edge.Next.Prev = edge.Prev;
            if (body.m_jointList == edge) body.m_jointList = edge.Next;
            edge.Prev = null;
            edge.Next = null;
        }

        #endregion

        #region Contacts

        private static long PairKey(Fixture a, Fixture b)
        {
            int lo = Math.Min(a.m_proxyId, b.m_proxyId);
            int hi = Math.Max(a.m_proxyId, b.m_proxyId);
            return ((long)lo << 32) | (uint)hi;
        }

        private bool ShouldCollide(Fixture fixtureA, Fixture fixtureB)
        {
            Body a = fixtureA.m_body;
            Body b = fixtureB.m_body;
            if (a == b || (a.m_type != BodyType.Dynamic && b.m_type != BodyType.Dynamic))
            {
                return false;
            }
            for (JointEdge edge = b.m_jointList; edge != null; edge = edge.Next)
            {
                if (edge.Other == a && !edge.Joint.m_collideConnected)
                {
                    return false;
                }
            }
            if (ContactFilter != null)
            {
                return ContactFilter.ShouldCollide(fixtureA, fixtureB);
            }
            return Settings.b2ShouldCollide(fixtureA.m_filter, fixtureB.m_filter);
        }

        private void CreateContact(Fixture fixtureA, Fixture fixtureB, long key)
        {
            // a polygon is always fixture A when paired with a circle
            if (fixtureA.m_shape is CircleShape && fixtureB.m_shape is PolygonShape)
            {
                Fixture tmp = fixtureA;
                fixtureA = fixtureB;
                fixtureB = tmp;
            }
            Contact c = new Contact(fixtureA, fixtureB);
            c.m_key = key;
            Body a = fixtureA.m_body;
            Body b = fixtureB.m_body;
            c.m_nodeA.Contact = c;
            c.m_nodeA.Other = b;
            c.m_nodeA.Next = a.m_contactList;
            if (a.m_contactList != null) a.m_contactList.Prev = c.m_nodeA;
            a.m_contactList = c.m_nodeA;
            c.m_nodeB.Contact = c;
            c.m_nodeB.Other = a;
            c.m_nodeB.Next = b.m_contactList;
            if (b.m_contactList != null) b.m_contactList.Prev = c.m_nodeB;
            b.m_contactList = c.m_nodeB;
            m_contacts.Add(c);
            m_contactMap[key] = c;
        }

        internal void DestroyContact(Contact c)
        {
            if (c.m_destroyed)
            {
                return;
            }
            c.m_destroyed = true;
            if (c.m_touching && ContactListener != null)
            {
                ContactListener.EndContact(c);
            }
            c.m_touching = false;
            Body a = c.m_fixtureA.m_body;
            Body b = c.m_fixtureB.m_body;
            if (a != null) UnlinkContact(a, c.m_nodeA);
            if (b != null) UnlinkContact(b, c.m_nodeB);
            m_contactMap.Remove(c.m_key);
            m_contacts.Remove(c);
        }

        private static void UnlinkContact(Body body, ContactEdge edge)
        {
            if (edge.Prev != null) edge.Prev.Next = edge.Next;
            if (edge.Next != null) edge.Next.Prev = edge.Prev;
            if (body.m_contactList == edge) body.m_contactList = edge.Next;
            edge.Prev = null;
            edge.Next = null;
        }

        /// <summary>Pairs fixtures whose widened boxes overlap (sort and sweep along x).</summary>
        private void FindNewContacts()
        {
            // Every active fixture is gathered, sorted and swept again on each call. The library
            // uses a dynamic-tree broad phase instead. A pair is kept when the x and y ranges of
            // its boxes come within 2 * PairMargin of each other.
            m_sweep.Clear();
            foreach (Body body in m_bodies)
            {
                if (!body.m_active)
                {
                    continue;
                }
                for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
                {
                    if (body.m_type != BodyType.Static)
                    {
                        f.UpdateAABB();
                    }
                    m_sweep.Add(f);
                }
            }
            m_sweep.Sort((x, y) => x.m_aabb.lowerBound.X.CompareTo(y.m_aabb.lowerBound.X));
            int count = m_sweep.Count;
            for (int i = 0; i < count; i++)
            {
                Fixture fa = m_sweep[i];
                Body ba = fa.m_body;
                float maxX = fa.m_aabb.upperBound.X + 2f * PairMargin;
                for (int j = i + 1; j < count; j++)
                {
                    Fixture fb = m_sweep[j];
                    if (fb.m_aabb.lowerBound.X > maxX)
                    {
                        break;
                    }
                    Body bb = fb.m_body;
                    if (ba == bb || (ba.m_type == BodyType.Static && bb.m_type == BodyType.Static))
                    {
                        continue;
                    }
                    if (!ba.m_awake && !bb.m_awake)
                    {
                        continue;
                    }
                    if (fb.m_aabb.lowerBound.Y > fa.m_aabb.upperBound.Y + 2f * PairMargin || fa.m_aabb.lowerBound.Y > fb.m_aabb.upperBound.Y + 2f * PairMargin)
                    {
                        continue;
                    }
                    long key = PairKey(fa, fb);
                    if (m_contactMap.ContainsKey(key))
                    {
                        continue;
                    }
                    if (ShouldCollide(fa, fb))
                    {
                        CreateContact(fa, fb, key);
                    }
                }
            }
        }

        /// <summary>Drops contacts whose boxes parted or whose filter now says no; updates the rest (with callbacks).</summary>
        private void Collide()
        {
            Contact[] contacts = m_contacts.ToArray();
            foreach (Contact c in contacts)
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                Fixture fa = c.m_fixtureA;
                Fixture fb = c.m_fixtureB;
                Body ba = fa.m_body;
                Body bb = fb.m_body;
                if (ba == null || bb == null || !ba.m_active || !bb.m_active)
                {
                    DestroyContact(c);
                    continue;
                }
                if (c.m_filterFlag)
                {
                    c.m_filterFlag = false;
                    if (!ShouldCollide(fa, fb))
                    {
                        DestroyContact(c);
                        continue;
                    }
                }
                bool awakeA = ba.m_awake && ba.m_type != BodyType.Static;
                bool awakeB = bb.m_awake && bb.m_type != BodyType.Static;
                if (!awakeA && !awakeB)
                {
                    continue;
                }
                AABB boxA = fa.m_aabb;
                AABB boxB = fb.m_aabb;
                boxA.Grow(PairMargin);
                boxB.Grow(PairMargin);
                if (!AABB.TestOverlap(ref boxA, ref boxB))
                {
                    DestroyContact(c);
                    continue;
                }
                c.Update(ContactListener);
            }
        }

        #endregion

        #region Step

        /// <summary>One step of dt seconds: find and update contacts (callbacks), then solve velocities and positions (at least 16 velocity passes).</summary>
        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            m_locked = true;
            try
            {
                FindNewContacts();
                m_newFixture = false;
                Collide();
                if (dt > 0f)
                {
                    // stacks need a few more passes than the usual 8 without a block solver
                    Solve(dt, Math.Max(MinVelocityIterations, velocityIterations), Math.Max(1, positionIterations));
                }
                foreach (Body body in m_bodies)
                {
                    body.m_force = Vector2.Zero;
                    body.m_torque = 0f;
                }
            }
            finally
            {
                m_locked = false;
            }
        }

        private struct ContactPoint
        {
            public Contact Contact;
            public int Index;
            public Vector2 Normal;
            public Vector2 RA;
            public Vector2 RB;
            public float NormalMass;
            public float TangentMass;
            public float Bias;
        }

        private static bool Touches(Contact c)
        {
            return !c.m_destroyed && c.m_touching && c.m_enabled && !c.m_fixtureA.m_isSensor && !c.m_fixtureB.m_isSensor;
        }

        /// <summary>Wakes bodies linked to awake ones and groups them into islands (for sleeping).</summary>
        private List<List<Body>> BuildIslands()
        {
            List<List<Body>> islands = new List<List<Body>>();
            foreach (Body body in m_bodies)
            {
                body.m_islandMark = 0;
            }
            Stack<Body> stack = new Stack<Body>();
            foreach (Body seed in m_bodies)
            {
                if (seed.m_islandMark != 0 || !seed.m_awake || !seed.m_active || seed.m_type == BodyType.Static)
                {
                    continue;
                }
                List<Body> island = new List<Body>();
                seed.m_islandMark = 1;
                stack.Push(seed);
                while (stack.Count > 0)
                {
                    Body body = stack.Pop();
                    island.Add(body);
                    body.SetAwake(true);
                    if (body.m_type == BodyType.Static)
                    {
                        continue;
                    }
                    for (ContactEdge edge = body.m_contactList; edge != null; edge = edge.Next)
                    {
                        Body other = edge.Other;
                        if (other.m_islandMark != 0 || other.m_type == BodyType.Static || !other.m_active || !Touches(edge.Contact))
                        {
                            continue;
                        }
                        other.m_islandMark = 1;
                        stack.Push(other);
                    }
                    for (JointEdge edge = body.m_jointList; edge != null; edge = edge.Next)
                    {
                        Body other = edge.Other;
                        if (other.m_islandMark != 0 || other.m_type == BodyType.Static || !other.m_active)
                        {
                            continue;
                        }
                        other.m_islandMark = 1;
                        stack.Push(other);
                    }
                }
                islands.Add(island);
            }
            return islands;
        }

        private void Solve(float dt, int velocityIterations, int positionIterations)
        {
            List<List<Body>> islands = BuildIslands();
            List<Body> moving = new List<Body>();
            foreach (List<Body> island in islands)
            {
                moving.AddRange(island);
            }

            // velocities from gravity and forces
            foreach (Body body in moving)
            {
                body.m_averageLinearVelocity = body.m_v;
                if (body.m_type != BodyType.Dynamic)
                {
                    continue;
                }
                body.m_v += dt * (Gravity + body.m_invMass * body.m_force);
                body.m_w += dt * body.m_invI * body.m_torque;
                body.m_v *= 1f / (1f + dt * body.m_linearDamping);
                body.m_w *= 1f / (1f + dt * body.m_angularDamping);
            }

            // contact points with their masses, warm started with last step's impulses
            m_points.Clear();
            foreach (Contact c in m_contacts)
            {
                if (!Touches(c))
                {
                    continue;
                }
                Body a = c.m_fixtureA.m_body;
                Body b = c.m_fixtureB.m_body;
                if (!(a.m_awake && a.m_type != BodyType.Static) && !(b.m_awake && b.m_type != BodyType.Static))
                {
                    continue;
                }
                WorldManifold wm;
                c.GetWorldManifold(out wm);
                Vector2 n = wm._normal;
                Vector2 t = new Vector2(n.Y, -n.X);
                for (int i = 0; i < c.m_manifold._pointCount; i++)
                {
                    ContactPoint p = new ContactPoint();
                    p.Contact = c;
                    p.Index = i;
                    p.Normal = n;
                    p.RA = wm._points[i] - a.m_c;
                    p.RB = wm._points[i] - b.m_c;
                    float rnA = MathUtils.Cross(p.RA, n);
                    float rnB = MathUtils.Cross(p.RB, n);
                    float kn = a.m_invMass + b.m_invMass + a.m_invI * rnA * rnA + b.m_invI * rnB * rnB;
                    p.NormalMass = kn > 0f ? 1f / kn : 0f;
                    float rtA = MathUtils.Cross(p.RA, t);
                    float rtB = MathUtils.Cross(p.RB, t);
                    float kt = a.m_invMass + b.m_invMass + a.m_invI * rtA * rtA + b.m_invI * rtB * rtB;
                    p.TangentMass = kt > 0f ? 1f / kt : 0f;
                    Vector2 dv = b.m_v + MathUtils.Cross(b.m_w, p.RB) - a.m_v - MathUtils.Cross(a.m_w, p.RA);
                    float vn = MathUtils.Dot(dv, n);
                    p.Bias = vn < -Settings.b2_velocityThreshold ? -c.m_restitution * vn : 0f;
                    m_points.Add(p);

                    ManifoldPoint mp = c.m_manifold._points[i];
                    Vector2 P = mp.NormalImpulse * n + mp.TangentImpulse * t;
                    ApplyImpulse(a, b, P, p.RA, p.RB);
                }
            }

            Joint[] joints = m_joints.ToArray();
            List<Joint> activeJoints = new List<Joint>();
            foreach (Joint joint in joints)
            {
                if ((joint.m_bodyA.m_awake && joint.m_bodyA.m_type != BodyType.Static) || (joint.m_bodyB.m_awake && joint.m_bodyB.m_type != BodyType.Static))
                {
                    joint.InitVelocityConstraints(dt);
                    activeJoints.Add(joint);
                }
            }

            for (int iteration = 0; iteration < velocityIterations; iteration++)
            {
                foreach (Joint joint in activeJoints)
                {
                    joint.SolveVelocityConstraints(dt);
                }
                SolveContactVelocities();
            }

            // positions
            foreach (Body body in moving)
            {
                Vector2 translation = dt * body.m_v;
                if (translation.LengthSquared() > Settings.b2_maxTranslation * Settings.b2_maxTranslation)
                {
                    body.m_v *= Settings.b2_maxTranslation / translation.Length();
                }
                float rotation = dt * body.m_w;
                if (rotation * rotation > Settings.b2_maxRotation * Settings.b2_maxRotation)
                {
                    body.m_w *= Settings.b2_maxRotation / Math.Abs(rotation);
                }
                body.m_c += dt * body.m_v;
                body.m_a += dt * body.m_w;
                body.SynchronizeTransform();
                body.m_averageLinearVelocity = 0.5f * (body.m_averageLinearVelocity + body.m_v);
            }

            for (int iteration = 0; iteration < positionIterations; iteration++)
            {
                bool contactsOk = SolveContactPositions();
                bool jointsOk = true;
                foreach (Joint joint in activeJoints)
                {
                    jointsOk &= joint.SolvePositionConstraints();
                }
                if (contactsOk && jointsOk)
                {
                    break;
                }
            }

            foreach (Body body in moving)
            {
                for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
                {
                    f.UpdateAABB();
                }
            }

            // report impulses
            if (ContactListener != null)
            {
                Contact last = null;
                foreach (ContactPoint p in m_points)
                {
                    if (p.Contact == last || p.Contact.m_destroyed)
                    {
                        continue;
                    }
                    last = p.Contact;
                    ContactImpulse impulse = new ContactImpulse();
                    for (int i = 0; i < last.m_manifold._pointCount; i++)
                    {
                        impulse.normalImpulses[i] = last.m_manifold._points[i].NormalImpulse;
                        impulse.tangentImpulses[i] = last.m_manifold._points[i].TangentImpulse;
                    }
                    ContactListener.PostSolve(last, ref impulse);
                }
            }

            // sleep islands that stayed still long enough
            float linTol2 = Settings.b2_linearSleepTolerance * Settings.b2_linearSleepTolerance;
            float angTol2 = Settings.b2_angularSleepTolerance * Settings.b2_angularSleepTolerance;
            foreach (List<Body> island in islands)
            {
                float minSleepTime = float.MaxValue;
                foreach (Body body in island)
                {
                    if (body.m_type == BodyType.Static)
                    {
                        continue;
                    }
                    if (!m_allowSleep || !body.m_allowSleep || body.m_w * body.m_w > angTol2 || body.m_v.LengthSquared() > linTol2)
                    {
                        body.m_sleepTime = 0f;
                        minSleepTime = 0f;
                    }
                    else
                    {
                        body.m_sleepTime += dt;
                        minSleepTime = Math.Min(minSleepTime, body.m_sleepTime);
                    }
                }
                if (minSleepTime >= Settings.b2_timeToSleep && minSleepTime != float.MaxValue)
                {
                    foreach (Body body in island)
                    {
                        body.SetAwake(false);
                    }
                }
            }
        }

        private static void ApplyImpulse(Body a, Body b, Vector2 P, Vector2 rA, Vector2 rB)
        {
            a.m_v -= a.m_invMass * P;
            a.m_w -= a.m_invI * MathUtils.Cross(rA, P);
            b.m_v += b.m_invMass * P;
            b.m_w += b.m_invI * MathUtils.Cross(rB, P);
        }

        private void SolveContactVelocities()
        {
            for (int k = 0; k < m_points.Count; k++)
            {
                ContactPoint p = m_points[k];
                Contact c = p.Contact;
                Body a = c.m_fixtureA.m_body;
                Body b = c.m_fixtureB.m_body;
                if (a == null || b == null)
                {
                    continue;
                }
                ManifoldPoint mp = c.m_manifold._points[p.Index];
                Vector2 n = p.Normal;
                Vector2 t = new Vector2(n.Y, -n.X);

                // friction, bounded by the normal impulse
                Vector2 dv = b.m_v + MathUtils.Cross(b.m_w, p.RB) - a.m_v - MathUtils.Cross(a.m_w, p.RA);
                float lambda = -p.TangentMass * MathUtils.Dot(dv, t);
                float maxFriction = c.m_friction * mp.NormalImpulse;
                float newTangent = MathUtils.Clamp(mp.TangentImpulse + lambda, -maxFriction, maxFriction);
                lambda = newTangent - mp.TangentImpulse;
                mp.TangentImpulse = newTangent;
                ApplyImpulse(a, b, lambda * t, p.RA, p.RB);

                // non-penetration
                dv = b.m_v + MathUtils.Cross(b.m_w, p.RB) - a.m_v - MathUtils.Cross(a.m_w, p.RA);
                lambda = -p.NormalMass * (MathUtils.Dot(dv, n) - p.Bias);
                float newNormal = Math.Max(mp.NormalImpulse + lambda, 0f);
                lambda = newNormal - mp.NormalImpulse;
                mp.NormalImpulse = newNormal;
                ApplyImpulse(a, b, lambda * n, p.RA, p.RB);

                c.m_manifold._points[p.Index] = mp;
            }
        }

        /// <summary>Pushes overlapping shapes apart a little; true when all overlaps are within the slop.</summary>
        private bool SolveContactPositions()
        {
            float minSeparation = 0f;
            for (int k = 0; k < m_points.Count; k++)
            {
                ContactPoint p = m_points[k];
                Contact c = p.Contact;
                Body a = c.m_fixtureA.m_body;
                Body b = c.m_fixtureB.m_body;
                if (a == null || b == null)
                {
                    continue;
                }
                Vector2 normal;
                Vector2 point;
                float separation;
                PointSeparation(c, p.Index, out normal, out point, out separation);
                minSeparation = Math.Min(minSeparation, separation);

                Vector2 rA = point - a.m_c;
                Vector2 rB = point - b.m_c;
                float C = MathUtils.Clamp(Settings.b2_baumgarte * (separation + Settings.b2_linearSlop), -Settings.b2_maxLinearCorrection, 0f);
                float rnA = MathUtils.Cross(rA, normal);
                float rnB = MathUtils.Cross(rB, normal);
                float K = a.m_invMass + b.m_invMass + a.m_invI * rnA * rnA + b.m_invI * rnB * rnB;
                float impulse = K > 0f ? -C / K : 0f;
                Vector2 P = impulse * normal;
                a.m_c -= a.m_invMass * P;
                a.m_a -= a.m_invI * MathUtils.Cross(rA, P);
                b.m_c += b.m_invMass * P;
                b.m_a += b.m_invI * MathUtils.Cross(rB, P);
                a.SynchronizeTransform();
                b.SynchronizeTransform();
            }
            return minSeparation >= -1.5f * Settings.b2_linearSlop;
        }

        /// <summary>Current normal (A to B), contact point and separation of one manifold point.</summary>
        private static void PointSeparation(Contact c, int index, out Vector2 normal, out Vector2 point, out float separation)
        {
            Body a = c.m_fixtureA.m_body;
            Body b = c.m_fixtureB.m_body;
            float rA = c.m_fixtureA.m_shape._radius;
            float rB = c.m_fixtureB.m_shape._radius;
            Manifold m = c.m_manifold;
            switch (m._type)
            {
                case ManifoldType.Circles:
                    {
                        Vector2 pA = a.m_xf.ToWorld(m._localPoint);
                        Vector2 pB = b.m_xf.ToWorld(m._points[0].LocalPoint);
                        normal = MathUtils.SafeNormalize(pB - pA, Vector2.UnitX);
                        point = 0.5f * (pA + pB);
                        separation = MathUtils.Dot(pB - pA, normal) - rA - rB;
                    }
                    break;
                case ManifoldType.FaceA:
                    {
                        normal = a.m_xf.RotateToWorld(m._localNormal);
                        Vector2 plane = a.m_xf.ToWorld(m._localPoint);
                        point = b.m_xf.ToWorld(m._points[index].LocalPoint);
                        separation = MathUtils.Dot(point - plane, normal) - rA - rB;
                    }
                    break;
                default:
                    {
                        normal = b.m_xf.RotateToWorld(m._localNormal);
                        Vector2 plane = b.m_xf.ToWorld(m._localPoint);
                        point = a.m_xf.ToWorld(m._points[index].LocalPoint);
                        separation = MathUtils.Dot(point - plane, normal) - rA - rB;
                        normal = -normal;
                    }
                    break;
            }
        }

        #endregion

        #region Queries

        /// <summary>Calls back every fixture whose box overlaps aabb, until the callback returns false.</summary>
        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            Body[] bodies = m_bodies.ToArray();
            foreach (Body body in bodies)
            {
                if (!body.m_active)
                {
                    continue;
                }
                for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
                {
                    if (f.m_body == null)
                    {
                        continue;
                    }
                    AABB box;
                    f.GetAABB(out box);
                    if (AABB.TestOverlap(ref box, ref aabb) && !callback(f))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Casts a ray from point1 to point2. The callback gets each fixture hit with the point, normal and fraction, and answers
        /// -1 to ignore the fixture, 0 to stop, a fraction to shorten the ray, or 1 to go on.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            RayCastInput input = new RayCastInput();
            input.p1 = point1;
            input.p2 = point2;
            input.maxFraction = 1f;
            List<KeyValuePair<float, Fixture>> candidates = new List<KeyValuePair<float, Fixture>>();
            foreach (Body body in m_bodies)
            {
                if (!body.m_active)
                {
                    continue;
                }
                for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
                {
                    AABB box;
                    f.GetAABB(out box);
                    RayCastOutput boxHit = new RayCastOutput();
                    if (box.RayCast(ref boxHit, ref input, true))
                    {
                        candidates.Add(new KeyValuePair<float, Fixture>(boxHit.fraction, f));
                    }
                }
            }
            // Candidates are tried in order of where the ray enters their boxes, nearest first.
            // The library's tree visits fixtures in no set order. A callback answer above the
            // current maxFraction never lengthens the ray here, while the library takes any
            // positive answer as the new maximum.
            candidates.Sort((x, y) => x.Key.CompareTo(y.Key));
            foreach (KeyValuePair<float, Fixture> candidate in candidates)
            {
                Fixture f = candidate.Value;
                if (candidate.Key > input.maxFraction || f.m_body == null)
                {
                    continue;
                }
                RayCastOutput output;
                if (!f.RayCast(out output, ref input))
                {
                    continue;
                }
                float fraction = output.fraction;
                Vector2 point = point1 + fraction * (point2 - point1);
                float result = callback(f, point, output.normal, fraction);
                if (result == 0f)
                {
                    return;
                }
                if (result > 0f && result < input.maxFraction)
                {
                    input.maxFraction = result;
                }
            }
        }

        /// <summary>Wakes the bodies with a fixture overlapping aabb that would collide with filter.</summary>
        public void WakeBodies(ref AABB aabb, ref Filter filter)
        {
            foreach (Body body in m_bodies)
            {
                if (body.m_awake || body.m_type == BodyType.Static)
                {
                    continue;
                }
                for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
                {
                    AABB box;
                    f.GetAABB(out box);
                    if (AABB.TestOverlap(ref box, ref aabb) && Settings.b2ShouldCollide(filter, f.m_filter))
                    {
                        body.SetAwake(true);
                        break;
                    }
                }
            }
        }

        #endregion

        #region Debug drawing

        /// <summary>Draws every body, joint and box through DebugDraw, as its flags ask.</summary>
        public void DrawDebugData()
        {
            if (DebugDraw == null)
            {
                return;
            }
            DebugDrawFlags flags = DebugDraw.Flags;
            foreach (Body body in m_bodies)
            {
                if ((flags & DebugDrawFlags.Shape) != 0)
                {
                    DrawDebugBody(body);
                }
                if ((flags & DebugDrawFlags.AABB) != 0)
                {
                    for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
                    {
                        AABB box;
                        f.GetAABB(out box);
                        DebugDraw.DrawAABB(ref box, new Color(230, 77, 230));
                    }
                }
                if ((flags & DebugDrawFlags.CenterOfMass) != 0)
                {
                    Transform xf = body.m_xf;
                    xf.Position = body.m_c;
                    DebugDraw.DrawTransform(ref xf);
                }
            }
            if ((flags & DebugDrawFlags.Joint) != 0)
            {
                foreach (Joint joint in m_joints)
                {
                    // Each joint is drawn as a single segment between its two anchors. For most
                    // joint types the library instead draws from each body's position to its
                    // anchor and between the anchors.
                    DebugDraw.DrawSegment(joint.GetAnchorA(), joint.GetAnchorB(), new Color(128, 205, 205));
                }
            }
        }

        public void DrawDebugBody(Body body)
        {
            if (DebugDraw == null)
            {
                return;
            }
            Color color;
            if (!body.m_active) color = new Color(128, 128, 77);
            else if (body.m_type == BodyType.Static) color = new Color(128, 230, 128);
            else if (body.m_type == BodyType.Kinematic) color = new Color(128, 128, 230);
            else if (!body.m_awake) color = new Color(153, 153, 153);
            else color = new Color(230, 179, 179);
            for (Fixture f = body.m_fixtureList; f != null; f = f.m_next)
            {
                DrawShape(f, body.m_xf, color);
            }
        }

        public void DrawShape(Fixture fixture, Transform xf, Color color)
        {
            if (DebugDraw == null || fixture == null)
            {
                return;
            }
            CircleShape circle = fixture.m_shape as CircleShape;
            if (circle != null)
            {
                DebugDraw.DrawSolidCircle(xf.ToWorld(circle._p), circle._radius, xf.RotateToWorld(Vector2.UnitX), color);
                return;
            }
            PolygonShape polygon = (PolygonShape)fixture.m_shape;
            Vector2[] vertices = new Vector2[polygon._vertexCount];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = xf.ToWorld(polygon._vertices[i]);
            }
            DebugDraw.DrawSolidPolygon(vertices, vertices.Length, color);
        }

        #endregion
    }
}
