// Stand-in for Box2D.XNA contacts and contact callbacks: plain replacement written for this project from the game's calls, not Box2D.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public interface IContactListener
    {
        void BeginContact(Contact contact);
        void EndContact(Contact contact);
        void PreSolve(Contact contact, ref Manifold oldManifold);
        void PostSolve(Contact contact, ref ContactImpulse impulse);
    }

    public interface IContactFilter
    {
        bool ShouldCollide(Fixture fixtureA, Fixture fixtureB);
    }

    /// <summary>A listener that does nothing.</summary>
    public class DefaultContactListener : IContactListener
    {
        public virtual void BeginContact(Contact contact)
        {
        }

        public virtual void EndContact(Contact contact)
        {
        }

        public virtual void PreSolve(Contact contact, ref Manifold oldManifold)
        {
        }

        public virtual void PostSolve(Contact contact, ref ContactImpulse impulse)
        {
        }
    }

    public struct ContactImpulse
    {
        public FixedArray2<float> normalImpulses;
        public FixedArray2<float> tangentImpulses;
    }

    /// <summary>Links a body to one of its contacts (a body's contacts form a list).</summary>
    public class ContactEdge
    {
        public Body Other;
        public Contact Contact;
        public ContactEdge Prev;
        public ContactEdge Next;
    }

    /// <summary>A pair of fixtures whose boxes overlap; touching when their shapes meet.</summary>
    public class Contact
    {
        internal Fixture m_fixtureA;
        internal Fixture m_fixtureB;
        internal Manifold m_manifold;
        internal ContactEdge m_nodeA = new ContactEdge();
        internal ContactEdge m_nodeB = new ContactEdge();
        internal bool m_touching;
        internal bool m_enabled = true;
        internal bool m_filterFlag;
        internal bool m_destroyed;
        internal long m_key;
        internal float m_friction;
        internal float m_restitution;

        /// <summary>Set by the game's listener when the contact begins.</summary>
        public bool BeginFlag;
        /// <summary>Whether the contact was left enabled after the last PreSolve.</summary>
        public bool LastContactEnabledFlag;

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            m_fixtureA = fixtureA;
            m_fixtureB = fixtureB;
            m_friction = (float)Math.Sqrt(fixtureA.m_friction * fixtureB.m_friction);
            m_restitution = Math.Max(fixtureA.m_restitution, fixtureB.m_restitution);
        }

        public Fixture GetFixtureA()
        {
            return m_fixtureA;
        }

        public Fixture GetFixtureB()
        {
            return m_fixtureB;
        }

        public void GetManifold(out Manifold manifold)
        {
            manifold = m_manifold;
        }

        public void GetWorldManifold(out WorldManifold worldManifold)
        {
            worldManifold = new WorldManifold();
            Body bodyA = m_fixtureA.GetBody();
            Body bodyB = m_fixtureB.GetBody();
            if (bodyA == null || bodyB == null)
            {
                return;
            }
            worldManifold.Initialize(ref m_manifold, ref bodyA.m_xf, m_fixtureA.m_shape._radius, ref bodyB.m_xf, m_fixtureB.m_shape._radius);
        }

        public bool IsTouching()
        {
            return m_touching;
        }

        /// <summary>Enables or disables the contact for the current step (PreSolve may turn it off).</summary>
        public void SetEnabled(bool flag)
        {
            m_enabled = flag;
        }

        public bool IsEnabled()
        {
            return m_enabled;
        }

        /// <summary>The contact sits out this step and its fixtures are filtered again on the next one.</summary>
        public void FlagForFiltering()
        {
            m_filterFlag = true;
            m_enabled = false;
        }

        /// <summary>New manifold, touching state and callbacks.</summary>
        internal void Update(IContactListener listener)
        {
            Manifold oldManifold = m_manifold;
            m_enabled = true;
            bool wasTouching = m_touching;
            Body bodyA = m_fixtureA.m_body;
            Body bodyB = m_fixtureB.m_body;
            bool sensor = m_fixtureA.m_isSensor || m_fixtureB.m_isSensor;

            Collision.CollideShapes(ref m_manifold, m_fixtureA.m_shape, ref bodyA.m_xf, m_fixtureB.m_shape, ref bodyB.m_xf);
            m_touching = m_manifold._pointCount > 0;
            if (sensor)
            {
                m_manifold._pointCount = 0;
            }
            else
            {
                // carry impulses of matching points over for warm starting
                for (int i = 0; i < m_manifold._pointCount; i++)
                {
                    ManifoldPoint mp = m_manifold._points[i];
                    mp.NormalImpulse = 0f;
                    mp.TangentImpulse = 0f;
                    for (int j = 0; j < oldManifold._pointCount; j++)
                    {
                        if (oldManifold._points[j].Id == mp.Id)
                        {
                            mp.NormalImpulse = oldManifold._points[j].NormalImpulse;
                            mp.TangentImpulse = oldManifold._points[j].TangentImpulse;
                            break;
                        }
                    }
                    m_manifold._points[i] = mp;
                }
            }

            if (m_touching != wasTouching)
            {
                bodyA.SetAwake(true);
                bodyB.SetAwake(true);
            }
            if (listener == null)
            {
                LastContactEnabledFlag = m_enabled;
                return;
            }
            if (!wasTouching && m_touching)
            {
                listener.BeginContact(this);
            }
            if (wasTouching && !m_touching)
            {
                listener.EndContact(this);
            }
            if (!sensor && m_touching && !m_destroyed)
            {
                listener.PreSolve(this, ref oldManifold);
            }
            LastContactEnabledFlag = m_enabled;
        }
    }
}
