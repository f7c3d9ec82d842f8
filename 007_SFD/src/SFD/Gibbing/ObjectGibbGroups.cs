/*
 * Sorts objects under gib pressure into groups that are linked through their contact points, so
 * that each group destroys only its member with the highest pressure. AddGibbObject adds an object
 * to an existing group that already holds something it touches, merges any other touched groups
 * into that one, or else takes a new group from a pool. HandleGibbGroups then, for each group,
 * clears the gib frame pressure of every member, destroys the main object unless its termination
 * has already begun, empties the group and returns it to the pool. ObjectImpulsePoints holds an
 * object, its body and a list of ImpulsePoint, the same data that AddGibbObject takes.
 */
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Code;
using SFD.Fire;

namespace SFD.Gibbing
{
    class ObjectGibbGroups
    {
        /// <summary>
        /// Maps each member to its pressure and keeps the member with the highest pressure as the
        /// main object. Because the comparisons are strict, the earlier of two equal pressures
        /// stays main.
        /// </summary>
        private class ObjectGibbGroup
        {
            private Dictionary<ObjectData, float> m_gibbObjects;
            private ObjectData m_mainGibbObject;
            private float m_mainGibbObjectPreassure;

            public ObjectGibbGroup()
            {
                m_gibbObjects = new Dictionary<ObjectData, float>();
            }
            /// <summary>
            /// Pressure is cleared on every member, but only the main object is destroyed.
            /// </summary>
            public void GibbMainObject()
            {
                foreach (KeyValuePair<ObjectData, float> pair in m_gibbObjects)
                {
                    pair.Key.ClearGibbFramePressure();
                }

                if (m_mainGibbObject != null && !m_mainGibbObject.TerminationInitiated)
                {
                    m_mainGibbObject.Destroy();
                }
            }
            public void Merge(ObjectGibbGroup objectGibbGroup)
            {
                foreach (KeyValuePair<ObjectData, float> pair in objectGibbGroup.m_gibbObjects)
                {
                    // Dictionary.Add throws on a key it already has, so the two groups must not
                    // share any object.
                    m_gibbObjects.Add(pair.Key, pair.Value);
                }
                // The other group's main object replaces this one only if its pressure is strictly
                // higher.
                if (m_mainGibbObjectPreassure < objectGibbGroup.m_mainGibbObjectPreassure)
                {
                    m_mainGibbObject = objectGibbGroup.m_mainGibbObject;
                    m_mainGibbObjectPreassure = objectGibbGroup.m_mainGibbObjectPreassure;
                }
                objectGibbGroup.Clear();
            }
            public bool ContainsObjectData(ObjectData od)
            {
                return m_gibbObjects.ContainsKey(od);
            }
            public void AddObjectToGroup(ObjectData od, float gibbPreassure)
            {
                // Throws if od is already a member, so one object must not be added twice to the
                // same group.
                m_gibbObjects.Add(od, gibbPreassure);

                // The null check makes the first member main even when its pressure is zero or
                // negative, since the stored pressure starts at 0.
                if (m_mainGibbObject == null || m_mainGibbObjectPreassure < gibbPreassure)
                {
                    m_mainGibbObject = od;
                    m_mainGibbObjectPreassure = gibbPreassure;
                }
            }
            public void Clear()
            {
                m_gibbObjects.Clear();
                m_mainGibbObject = null;
                m_mainGibbObjectPreassure = 0f;
            }

            /// <summary>
            /// Factory passed to the pool to create new instances.
            /// </summary>
            public static ObjectGibbGroup Create()
            {
                return new ObjectGibbGroup();
            }
        }

        /// <summary>
        /// Groups are reused through this pool instead of being created each time.
        /// </summary>
        private GenericClassPool<ObjectGibbGroup> m_gibbGroupPool;
        private List<ObjectGibbGroup> m_gibbGroups;

        public ObjectGibbGroups()
        {
            m_gibbGroupPool = new GenericClassPool<ObjectGibbGroup>(ObjectGibbGroup.Create);
            m_gibbGroups = new List<ObjectGibbGroup>();
        }

        /// <summary>
        /// Walks groups from last to first and tests whether any contact's OtherObject is a member.
        /// The first matching group gets the object, and later matches are merged into it. Example:
        /// groups G0, G1, G2 with contacts in G0 and G2: G2 takes the object, G1 is skipped, G0 is
        /// merged into G2 and removed, leaving only G2.
        /// </summary>
        public void AddGibbObject(ObjectData objectData, Body body, float totalGibbPreassure, List<ImpulsePoint> impulsePoints)
        {
            ObjectGibbGroup sameMainGibbGroup = null;
            for (int i = m_gibbGroups.Count - 1; i >= 0; i--)
            {
                for (int k = 0; k < impulsePoints.Count; k++)
                {
                    if (m_gibbGroups[i].ContainsObjectData(impulsePoints[k].OtherObject))
                    {
                        if (sameMainGibbGroup == null)
                        {
                            m_gibbGroups[i].AddObjectToGroup(objectData, totalGibbPreassure);
                            sameMainGibbGroup = m_gibbGroups[i];
                            // Setting k to the count ends the contact loop after the first match
                            // in this group.
                            k = impulsePoints.Count;
                        }
                        else
                        {
                            sameMainGibbGroup.Merge(m_gibbGroups[i]);
                            m_gibbGroups[i].Clear();
                            m_gibbGroups.RemoveAt(i);
                            k = impulsePoints.Count;
                            i--;
                        }
                    }
                }
            }
            // The object joined an existing group, so no new group is needed.
            if (sameMainGibbGroup != null)
            {
                return;
            }
            
            //Create new
            ObjectGibbGroup gibbGroup = m_gibbGroupPool.GetFreeItem();
            // Empties the pooled instance so no members or main object from earlier use remain.
            gibbGroup.Clear();
            gibbGroup.AddObjectToGroup(objectData, totalGibbPreassure);
            m_gibbGroups.Add(gibbGroup);
        }
        /// <summary>
        /// Call after all AddGibbObject calls for a step. GibbMainObject must run before Clear,
        /// because Clear drops the members and the main object.
        /// </summary>
        public void HandleGibbGroups()
        {
            if (m_gibbGroups.Count > 0)
            {
                for (int i = 0; i < m_gibbGroups.Count; i++)
                {
                    m_gibbGroups[i].GibbMainObject();
                    m_gibbGroups[i].Clear();
                    m_gibbGroupPool.FlagFreeItem(m_gibbGroups[i]);
                }
                m_gibbGroups.Clear();
            }
        }
        /// <summary>
        /// Drops every pending group without destroying anything.
        /// </summary>
        public void Clear()
        {
            m_gibbGroups.Clear();
            m_gibbGroupPool.Clear();
        }
        public void Dispose()
        {
            Clear();
            m_gibbGroups = null;
            m_gibbGroupPool = null;
        }
    }

    /// <summary>
    /// A reusable holder for one object's body and contact points.
    /// </summary>
    class ObjectImpulsePoints
    {
        public ObjectData ObjectData;
        public Body Body;
        public List<ImpulsePoint> ImpulsePoints;

        public ObjectImpulsePoints()
        {
            ObjectData = null;
            Body = null;
            ImpulsePoints = new List<ImpulsePoint>(4);
        }
        public void Clear()
        {
            ObjectData = null;
            Body = null;
            // Makes the list again if it was set to null; otherwise keeps the same list and
            // empties it.
            if (ImpulsePoints == null)
            {
                ImpulsePoints = new List<ImpulsePoint>(4);
            }
            else
            {
                ImpulsePoints.Clear();
            }
        }

        public static ObjectImpulsePoints CreateNew()
        {
            return new ObjectImpulsePoints();
        }
    }

    /// <summary>
    /// A struct, so List indexing returns a copy. Calling Clear on list[i] does not reset the
    /// stored element; assign the value back instead.
    /// </summary>
    struct ImpulsePoint
    {
        public ObjectData OtherObject;
        public Fixture OtherFixture;
        public Fixture Fixture;
        public Vector2 WorldNormal;
        public Vector2 WorldPoint;
        public Vector2 LocalNormal;
        public Vector2 LocalPoint;
        public float Impulse;

        public void Clear()
        {
            OtherObject = null;
            OtherFixture = null;
            Fixture = null;
            WorldNormal = Vector2.Zero;
            WorldPoint = Vector2.Zero;
            LocalNormal = Vector2.Zero;
            LocalPoint = Vector2.Zero;
            Impulse = 0f;
        }
        /// <summary>
        /// A default struct has every reference null and every vector and number zero, the same
        /// state that Clear sets.
        /// </summary>
        public static ImpulsePoint CreateNew()
        {
            return new ImpulsePoint();
        }
    }
}
