/*
 * Implements the physics contact callbacks so game objects react to collisions and so fixtures
 * flagged as clouds collide only from the side their cloud normal faces. BeginContact marks each
 * new contact and tells sensor owners. It also runs the Settings above-bits checks, which can flag
 * a contact for filtering. PreSolve does most of the work: ignore lists, sensors, the cloud side
 * tests, and then impact and impulse reporting to GameWorld and ObjectData. EndContact only
 * notifies sensors. BeginContact must run before a contact's first PreSolve, because PreSolve
 * relies on the BeginFlag it sets and clears that flag after the cloud decision.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;

namespace SFD
{
    /// <summary>
    /// Passed to the physics world as its contact listener; the engine calls these methods during
    /// each step, so they run inside the step.
    /// </summary>
    public class WorldContactListener : IContactListener
    {
        /// <summary>
        /// Target of impulse point registration; its GameOwner decides whether this instance
        /// registers impulses (only when it is not Client).
        /// </summary>
        private GameWorld m_gameWorld;
        private DefaultContactListener _cloudContactListener;
        /// <summary>
        /// Scratch output of Distance.ComputeDistance in the cloud-versus-cloud test; along with
        /// m_cache and m_input it is reused on every call instead of being allocated per contact.
        /// </summary>
        private DistanceOutput m_output;
        // Caching
        private SimplexCache m_cache;
        // Input
        private DistanceInput m_input;
        /// <summary>
        /// m_output is not set here because ComputeDistance fills it through its out parameter
        /// before it is read.
        /// </summary>
        public WorldContactListener(GameWorld gameWorld)
        {
            m_gameWorld = gameWorld;
            m_cache = new SimplexCache();
            m_input = new DistanceInput();
            _cloudContactListener = new DefaultContactListener();
        }

        ~WorldContactListener()
        {

        }

        /// <summary>
        /// Only drops references; after this, PreSolve would fail on m_gameWorld when it reaches
        /// impulse registration.
        /// </summary>
        public void Dispose()
        {
            m_gameWorld = null;
            _cloudContactListener = null;
        }

        /// <summary>
        /// Runs once when two fixtures' bounding boxes start to overlap, which can be before they
        /// actually touch, so both the touching and the not-touching paths below are needed.
        /// </summary>
        public void BeginContact(Contact contact)
        {
            //无论是否触碰都设置开始标签为真
            contact.BeginFlag = true;
            //每次开启接触时上次允许接触判断清除，每次需要都进行判断允许接触
            contact.LastContactEnabledFlag = false;

            // Filters are read here so the Settings checks can compare both fixtures' filter bits.
            Filter filterA, filterB;
            Fixture fixtureA, fixtureB;
            fixtureA = contact.GetFixtureA();
            fixtureB = contact.GetFixtureB();
            fixtureA.GetFilterData(out filterA);
            fixtureB.GetFilterData(out filterB);

            // Each sensor owner gets its own fixture first and the other fixture second; if both
            // fixtures are sensors with user data, both are notified.
            if (fixtureA.IsSensor() && fixtureA.GetUserData() != null)
            {
                ObjectData controller = ObjectData.Read(fixtureA);
                controller.SensorBeginContact(contact, fixtureA, fixtureB);
            }
            if (fixtureB.IsSensor() && fixtureB.GetUserData() != null)
            {
                ObjectData controller = ObjectData.Read(fixtureB);
                controller.SensorBeginContact(contact, fixtureB, fixtureA);
            }

            
            // Touching contacts pass the world manifold to the above-bits check so it can use the
            // contact points; a contact that is not touching is judged on the filters alone.
            if (contact.IsTouching())
            {
                WorldManifold worldPoints;
                contact.GetWorldManifold(out worldPoints);
                if (Settings.b2AboveBitsCheckContactTouching(ref contact, ref filterA, ref filterB, ref worldPoints))
                {
                    contact.FlagForFiltering();
                }
            }
            else
            {
                if (Settings.b2AboveBitsCheckContactNotTouching(ref contact, ref filterA, ref filterB))
                {
                    contact.FlagForFiltering();
                }
            }
        }

        /// <summary>
        /// Unlike BeginContact, a sensor owner already disposed is skipped, since contacts can end
        /// while their objects are being torn down.
        /// </summary>
        public void EndContact(Contact contact)
        {
            Fixture fixtureA, fixtureB;
            fixtureA = contact.GetFixtureA();
            fixtureB = contact.GetFixtureB();

            if (fixtureA.IsSensor() && fixtureA.GetUserData() != null)
            {
                ObjectData controllerA = ObjectData.Read(fixtureA);
                if (!controllerA.IsDisposed)
                {
                    controllerA.SensorEndContact(contact, fixtureA, fixtureB);
                }
            }
            if (fixtureB.IsSensor() && fixtureB.GetUserData() != null)
            {
                ObjectData controllerB = ObjectData.Read(fixtureB);
                if (!controllerB.IsDisposed)
                {
                    controllerB.SensorEndContact(contact, fixtureB, fixtureA);
                }
            }
        }

        /// <summary>
        /// Order matters here: the ignore lists and sensor exit run first, then the cloud decision,
        /// then the Settings filtering, and only a contact that gets past all of these reaches the
        /// impact and impulse reporting at the end.
        /// </summary>
        public void PreSolve(Contact contact, ref Manifold oldManifold)
        {
            Filter filterA, filterB;
            contact.GetFixtureA().GetFilterData(out filterA);
            contact.GetFixtureB().GetFilterData(out filterB);
            // bodyIDToIgnore is keyed by BodyID; if either fixture lists the other's body, the
            // contact is disabled for this step and nothing else is done, including impulse
            // registration.
            if (filterA.bodyIDToIgnore != null && filterA.bodyIDToIgnore.ContainsKey(contact.GetFixtureB().GetBody().BodyID))
            {
                contact.SetEnabled(false);
                return;
            }
            else if (filterB.bodyIDToIgnore != null && filterB.bodyIDToIgnore.ContainsKey(contact.GetFixtureA().GetBody().BodyID))
            {
                contact.SetEnabled(false);
                return;
            }
            //传感器不处理接触，直接返回
            if (contact.GetFixtureA().IsSensor() || contact.GetFixtureB().IsSensor())
            {
                return;
            }

            // The world manifold gives world-space points and a normal that points from fixture A
            // toward fixture B; the dot product tests below depend on that direction.
            WorldManifold worldManifold; //世界碰撞流形
            contact.GetWorldManifold(out worldManifold);
            Manifold manifold; //当前碰撞流形数据
            contact.GetManifold(out manifold);

            FixedArray2<PointState> currentPointState; //当前接触流形的点接触状态
            FixedArray2<PointState> previousPointState; //前一次的接触流形点接触状态
            // previousPointState holds Persist or Remove for each point of oldManifold, and
            // currentPointState holds Add or Persist for each point of the new manifold; unused
            // slots are Null.
            Collision.GetPointStates(out previousPointState, out currentPointState, ref oldManifold, ref manifold);
            // For each of the two slots, the local manifold keeps whichever point has the larger
            // normal impulse, and ties keep the old point. For example, old 3 and new 2 keeps the
            // old point.
            if (oldManifold._points[0].NormalImpulse < manifold._points[0].NormalImpulse) { }
            else manifold._points[0] = oldManifold._points[0];
            if (oldManifold._points[1].NormalImpulse < manifold._points[1].NormalImpulse) { }
            else manifold._points[1] = oldManifold._points[1];


            if (contact.IsTouching())
            {
                //有云时发生碰撞
                if (filterA.isCloud || filterB.isCloud)
                {
                    // A non-cloud side that has disableCloudCollision passes through any cloud, so
                    // the contact is switched off without any geometry test.
                    if (filterA.isCloud && filterB.disableCloudCollision || filterB.isCloud && filterA.disableCloudCollision)
                    {
                        contact.SetEnabled(false);
                        return;
                    }

                    BodyType bodyTypeA = contact.GetFixtureA().GetBody().GetType();
                    BodyType bodyTypeB = contact.GetFixtureB().GetBody().GetType();

                    //以下处理只有一个是碰云的情况
                    if (filterA.isCloud ^ filterB.isCloud)
                    {
                        if ((filterA.isCloud && bodyTypeA == BodyType.Dynamic || filterB.isCloud && bodyTypeB == BodyType.Dynamic) && (bodyTypeA == BodyType.Static || bodyTypeB == BodyType.Static))
                        {  
                            contact.SetEnabled(true);
                            return;
                        }
                    }
                    else if (bodyTypeA == BodyType.Static || bodyTypeB == BodyType.Static)
                    {
                        if (bodyTypeA == BodyType.Dynamic)
                        {
                            filterA = filterA.Copy();
                            filterA.isCloud = false;
                        }
                        else
                        {
                            filterB = filterB.Copy();
                            filterB.isCloud = false;
                        }
                    }

                    // Only polygon face manifolds with at least one point go through the cloud
                    // test; other manifold types skip it and keep their enabled state for the
                    // filtering checks below.
                    if (manifold._pointCount >= 1 && (manifold._type == ManifoldType.FaceA || manifold._type == ManifoldType.FaceB))
                    {
                        Fixture cloudFixture;
                        Fixture objectFixture;

                        // isValidContact is the final enabled state; cloudCollided records that
                        // some rule has already decided, which stops later rules from running.
                        bool isValidContact = true;
                        bool cloudCollided = false;
                        // When both filters still say cloud, fixture A is treated as the cloud and
                        // B as the object.
                        if (filterA.isCloud)
                        {
                            cloudFixture = contact.GetFixtureA();
                            objectFixture = contact.GetFixtureB();
                        }
                        else
                        {
                            cloudFixture = contact.GetFixtureB();
                            objectFixture = contact.GetFixtureA();
                        }

                        Vector2 cloudNormal = cloudFixture.GetCloudWorldNormal(); //获取碰云fixture的法线方向
                        Vector2 cloudNormalInObjectLocalSpace = Vector2.Zero;

                        // The cloud's world normal is rotated by the negative body angle into the
                        // object's local frame, and the support vertex for the reversed normal is
                        // the object's point closest to the cloud's face.
                        SFDMath.RotatePosition(ref cloudNormal, -objectFixture.GetBody().GetAngle(), out cloudNormalInObjectLocalSpace);
                        Vector2 objectContactPoint = objectFixture.GetShape().GetSupportVertex(-cloudNormalInObjectLocalSpace);
                        ObjectData objectFixtureData = ObjectData.Read(objectFixture);
                        if (!objectFixtureData.IsPlayer)
                        {
                            // For circles the point is set on the support normal at radius minus
                            // 0.04; with a radius of 0.5 it lies at 0.46 from the centre.
                            if (objectFixture.GetShape().ShapeType == ShapeType.Circle)
                                objectContactPoint = ((CircleShape)objectFixture.GetShape()).GetSupportNormal(cloudNormalInObjectLocalSpace) * (((CircleShape)objectFixture.GetShape())._radius - 0.04f);
                        }
                        else //是玩家
                        {
                            // If this cloud fixture is already among the player's tracked
                            // contacts, the contact counts as decided and stays valid, skipping
                            // the neighbour scans and the side tests.
                            Player player = (Player)objectFixtureData.InternalData;
                            for (int i = 0; i < player.Contacts.ContactsCount; i++)
                            {
                                if (player.Contacts.Contacts[i].Fixture == cloudFixture)
                                {
                                    isValidContact = true;
                                    cloudCollided = true;
                                }
                            }
                        }

                        Vector2 objectWorldPoint = objectFixture.GetBody().GetWorldPoint(objectContactPoint);
                        Vector2 cloudWorldPoint = cloudFixture.GetCloudWorldPoint();
                        // With the cloud as fixture A, the object body's other touching contacts
                        // are scanned; those that are new (BeginFlag) or have
                        // LastContactEnabledFlag set are skipped, as is this contact itself.
                        if (filterA.isCloud && !cloudCollided)
                        {
                            HashSet<Fixture> set = objectFixture.GetBody().GetFixtureSet();
                            for (ContactEdge list = objectFixture.GetBody().GetContactList(); list != null; list = list.Next) //查询刚体的另外的接触对象
                            {
                                if (!list.Contact.LastContactEnabledFlag && !list.Contact.BeginFlag && !list.Contact.Equals(contact) && list.Contact.IsTouching())
                                {
                                    Fixture otherFixture = null;
                                    // The set holds the object body's own fixtures, so the fixture
                                    // of the edge's contact that is not in it is the one on the
                                    // other body.
                                    if (!set.Contains(list.Contact.GetFixtureA()))
                                        otherFixture = list.Contact.GetFixtureA();
                                    else
                                        otherFixture = list.Contact.GetFixtureB();
                                    // Another settled touching contact with this same cloud, or
                                    // with a cloud whose top corner lies within 0.04 of this
                                    // one's, makes this contact invalid. The body is then treated
                                    // as already resting through that other contact.
                                    if (cloudFixture == otherFixture)
                                    {
                                        isValidContact = false;
                                        cloudCollided = true;
                                    }
                                    else if (CheckCloudNeighbours(cloudFixture, otherFixture))
                                    {
                                        isValidContact = false;
                                        cloudCollided = true;
                                    }
                                }
                            }
                        }
                        // With the cloud as fixture B, the scan runs over the cloud body's
                        // contacts instead, and uses CheckNeighbours, which does not require the
                        // other fixture to be a cloud.
                        if (filterB.isCloud && !cloudCollided)
                        {
                            HashSet<Fixture> set = cloudFixture.GetBody().GetFixtureSet();
                            for (ContactEdge list = cloudFixture.GetBody().GetContactList(); list != null; list = list.Next)
                            {
                                if (!list.Contact.LastContactEnabledFlag && !list.Contact.BeginFlag && !list.Contact.Equals(contact) && list.Contact.IsTouching())
                                {
                                    Fixture fixture2 = null;
                                    if (!set.Contains(list.Contact.GetFixtureA()))
                                        fixture2 = list.Contact.GetFixtureA();
                                    else
                                        fixture2 = list.Contact.GetFixtureB();
                                    if (objectFixture == fixture2)
                                    {
                                        isValidContact = false;
                                        cloudCollided = true;
                                    }
                                    else if (this.CheckNeighbours(objectFixture, fixture2))
                                    {
                                        isValidContact = false;
                                        cloudCollided = true;
                                    }
                                }
                            }
                        }
                        if (!cloudCollided)
                        {
                            // This branch handles the first PreSolve after BeginContact, or a
                            // contact whose LastContactEnabledFlag is set; the else branch further
                            // down handles all others.
                            if (contact.BeginFlag || contact.LastContactEnabledFlag)
                            {
                                // A player's first contact starts out invalid and must be proven
                                // valid by one of the side tests below.
                                if (contact.BeginFlag && ObjectData.Read(objectFixture).IsPlayer == true)
                                {
                                    cloudCollided = true;
                                    isValidContact = false;
                                    // Both values hold the same dot product; the sign tested
                                    // depends on which side is the cloud, because the manifold
                                    // normal points from A to B.
                                    float cloudDotNormalA = Vector2.Dot(cloudNormal, worldManifold._normal);
                                    float cloudDotNormalB = Vector2.Dot(cloudNormal, worldManifold._normal);

                                    // The normal is closely aligned (dot above 0.75 in magnitude).
                                    // Here the object's support point is compared with the cloud's
                                    // world point, and the contact is valid only when the arrow
                                    // between them has a positive dot with the cloud normal.
                                    if (filterA.isCloud && cloudDotNormalA > 0.75f || filterB.isCloud && cloudDotNormalB < -0.75f)
                                    {
                                        Vector2 worldPoint = objectFixture.GetShape().GetSupportVertex(-cloudNormal);
                                        worldPoint = objectFixture.GetBody().GetWorldPoint(worldPoint);

                                        Vector2 contactArrow = worldPoint - cloudWorldPoint;
                                        contactArrow.Normalize();
                                        // A zero-length arrow fails IsValid after Normalize, and
                                        // the contact is treated as invalid.
                                        if (contactArrow.IsValid())
                                        {
                                            if (Vector2.Dot(cloudNormal, contactArrow) > 0f)
                                                isValidContact = true;
                                            else isValidContact = false;
                                        }
                                        else
                                            isValidContact = false;
                                    }

                                    else
                                    {
                                        //利用接触的邻居接触的信息判断当前接触有效性
                                        if (filterA.isCloud && cloudDotNormalA > 0.1f || filterB.isCloud && cloudDotNormalB < -0.1f)
                                        {
                                            HashSet<Fixture> values = objectFixture.GetBody().GetFixtureSet();
                                            for (ContactEdge list = objectFixture.GetBody().GetContactList(); list != null; list = list.Next) //列举此接触点的邻居
                                            {
                                                Fixture otherFixture = null;
                                                if (!values.Contains(list.Contact.GetFixtureA()))
                                                    otherFixture = list.Contact.GetFixtureA();
                                                else
                                                    otherFixture = list.Contact.GetFixtureB();

                                                // The neighbour test repeats the arrow check from
                                                // above, using the neighbour's own normal and cloud
                                                // world point in place of this cloud's.
                                                if (CheckCloudNeighbours(cloudFixture, otherFixture))
                                                {
                                                    Vector2 otherLocalNormal = otherFixture.GetCloudWorldNormal();
                                                    Vector2 otherCloudInLocalSpaceNormal = Vector2.Zero;
                                                    SFDMath.RotatePosition(ref otherLocalNormal, -objectFixture.GetBody().GetAngle(), out otherCloudInLocalSpaceNormal);
                                                    Vector2 objectContactPoint2 = objectFixture.GetShape().GetSupportVertex(-otherCloudInLocalSpaceNormal);
                                                    objectFixture.GetBody().GetWorldPoint(objectContactPoint2);

                                                    Vector2 otherWorldPoint = objectFixture.GetShape().GetSupportVertex(-otherLocalNormal);
                                                    otherWorldPoint = objectFixture.GetBody().GetWorldPoint(otherWorldPoint);
                                                    Vector2 otherCloudWorldPoint = otherFixture.GetCloudWorldPoint();
                                                    Vector2 otherContactArrow = otherWorldPoint - otherCloudWorldPoint;
                                                    otherContactArrow.Normalize();
                                                    if (otherContactArrow.IsValid())
                                                    {
                                                        if (Vector2.Dot(otherLocalNormal, otherContactArrow) > 0f)
                                                            isValidContact = true;
                                                        else isValidContact = false;
                                                    }
                                                    else
                                                    {
                                                        isValidContact = false;
                                                    }
                                                    cloudCollided = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                    if (filterA.isCloud && filterB.isCloud)
                                    {
                                        isValidContact = true;
                                        cloudCollided = true;

                                        Vector2 localPoint1 = worldManifold._points[0];
                                        if (manifold._pointCount >= 2 && (currentPointState[0] == PointState.Null || previousPointState[0] == PointState.Remove))
                                        {
                                            localPoint1 = worldManifold._points[1];
                                        }
                                        isValidContact = PointBetweenCloudSurfaces(cloudFixture, objectFixture, localPoint1, -0.1f);
                                    }
                                    else if (filterA.isCloud && Vector2.Dot(cloudNormal, worldManifold._normal) < -0.1f ||
                                             filterB.isCloud && Vector2.Dot(cloudNormal, worldManifold._normal) > 0.1f)
                                    {
                                        isValidContact = false;
                                        cloudCollided = true;

                                        //接触点靠近云顶部顶点时接触有效
                                        FixedArray2<Vector2> rectTopVectors = ((PolygonShape)cloudFixture.GetShape()).GetTopVertices(cloudFixture.GetCloudLocalNormal());
                                        rectTopVectors[0] = cloudFixture.GetBody().GetWorldPoint(rectTopVectors[0]);
                                        rectTopVectors[1] = cloudFixture.GetBody().GetWorldPoint(rectTopVectors[1]);
                                        if (Vector2.Distance(rectTopVectors[0], worldManifold._points[0]) < 0.04f || Vector2.Distance(rectTopVectors[1], worldManifold._points[0]) < 0.04f)
                                            isValidContact = true;
                                        if (!isValidContact && manifold._pointCount >= 2 && (Vector2.Distance(rectTopVectors[0], worldManifold._points[1]) < 0.04f || Vector2.Distance(rectTopVectors[1], worldManifold._points[1]) < 0.04f))
                                            isValidContact = true;
                                    }
                                    else
                                    {
                                        isValidContact = true;
                                        cloudCollided = true;
                                    }
                            }
                            else
                            {
                                // For two clouds on a later step, a fresh distance query (cache
                                // count reset to 0, so no warm start) finds the closest points.
                                // The contact is valid if either point passes the surface test
                                // with threshold 0.
                                if (filterA.isCloud && filterB.isCloud) //cloudA ~ cloudB
                                {
                                    m_cache.count = 0;
                                    cloudFixture.GetBody().GetTransform(out m_input.transformA);
                                    objectFixture.GetBody().GetTransform(out m_input.transformB);
                                    m_input.proxyA = new DistanceProxy();
                                    m_input.proxyA.Set(cloudFixture.GetShape());
                                    m_input.proxyB = new DistanceProxy();
                                    m_input.proxyB.Set(objectFixture.GetShape());
                                    Distance.ComputeDistance(out m_output, out m_cache, ref m_input);
                                    isValidContact = PointBetweenCloudSurfaces(cloudFixture, objectFixture, m_output.pointA, 0f) ||
                                                            PointBetweenCloudSurfaces(cloudFixture, objectFixture, m_output.pointB, 0f);
                                }

                                else
                                {
                                    // Otherwise the object's support point must lie on the
                                    // positive side of the cloud normal, seen from the cloud's
                                    // world point. For example, a normal of (0,1) with the object
                                    // point directly above gives a dot of 1 and passes.
                                    Vector2 cloudObjectlWorldDirection = objectWorldPoint - cloudWorldPoint;
                                    cloudObjectlWorldDirection.Normalize();
                                    if (cloudObjectlWorldDirection.IsValid())
                                    {
                                        if (Vector2.Dot(cloudNormal, cloudObjectlWorldDirection) > 0f)
                                            isValidContact = true;
                                        else isValidContact = false;
                                    }
                                    else
                                    {
                                        isValidContact = false;
                                    }
                                }
                                cloudCollided = true;
                            }
                        }

                        // A valid contact is overridden when a body welded with
                        // ContinousCloudCollision already has a settled touching contact with this
                        // cloud, so only one body of a welded group holds the cloud.
                        if (isValidContact) //设置接触时，判断焊接关节连接的刚体是否已接触此云
                        {
                            for (JointEdge list2 = objectFixture.GetBody().GetJointList(); list2 != null; list2 = list2.Next)
                            {
                                if (list2.Joint.JointType == JointType.Weld && ((WeldJoint)list2.Joint).ContinousCloudCollision)
                                {
                                    Body bodyB = null;
                                    // The joint's other body is whichever of its two bodies is not
                                    // the object's body.
                                    if (objectFixture.GetBody() != list2.Joint.GetBodyA())
                                    {
                                        bodyB = list2.Joint.GetBodyA();
                                    }
                                    else
                                    {
                                        bodyB = list2.Joint.GetBodyB();
                                    }
                                    for (ContactEdge list3 = bodyB.GetContactList(); list3 != null; list3 = list3.Next)
                                    {
                                        if (!(list3.Contact == contact) && !list3.Contact.LastContactEnabledFlag && !list3.Contact.BeginFlag && list3.Contact.IsTouching() && (list3.Contact.GetFixtureA() == cloudFixture || list3.Contact.GetFixtureB() == cloudFixture))
                                        {
                                            isValidContact = false;
                                            cloudCollided = true;
                                            break;
                                        }
                                    }
                                    // Once one welded body invalidates the contact, the remaining
                                    // joints are not checked.
                                    if (!isValidContact)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // The cloud decision is applied, and BeginFlag is cleared so that later
                        // PreSolves of this contact take the settled path; an invalid contact
                        // returns before the filtering checks and the impact handling.
                        contact.SetEnabled(isValidContact);

                        contact.BeginFlag = false;
                        if (isValidContact) { }
                        else
                            return;
                    }
                }

                // The same above-bits checks as in BeginContact run on every PreSolve, using the
                // filters as adjusted above; a flagged contact gets no impact handling.
                if (Settings.b2AboveBitsCheckContactTouching(ref contact, ref filterA, ref filterB, ref worldManifold))
                {
                    contact.FlagForFiltering();
                    return;
                }
            }
            else
            if (Settings.b2AboveBitsCheckContactNotTouching(ref contact, ref filterA, ref filterB))
            {
                contact.FlagForFiltering();
                return;
            }

            Fixture hitFixtureA, hitFixtureB;
            bool firstPointRegistered = false;
            bool secondPointRegistered = false;
            // New contact points mean an impact: each new point is registered twice with
            // GameWorld, once from each side with opposite normals. Only a game owner other than
            // Client does this.
            if (currentPointState[0] == PointState.Add || currentPointState[1] == PointState.Add)
            {
                hitFixtureA = contact.GetFixtureA();
                hitFixtureB = contact.GetFixtureB();
                ObjectData objectDataA = ObjectData.Read(hitFixtureA);
                ObjectData objectDataB = ObjectData.Read(hitFixtureB);
                if (!objectDataA.IsDisposed & !objectDataB.IsDisposed)
                {
                    if (m_gameWorld.GameOwner != GameOwnerEnum.Client)
                    {
                        if (currentPointState[0] == PointState.Add)
                        {
                            Vector2 localPoint1 = worldManifold._points[0];
                            // The impulse passed is the old manifold's normal impulse for that
                            // slot.
                            m_gameWorld.RegisterImpulsePoint(objectDataA, hitFixtureA, objectDataB, hitFixtureB, -worldManifold._normal, localPoint1, oldManifold._points[0].NormalImpulse);
                            m_gameWorld.RegisterImpulsePoint(objectDataB, hitFixtureB, objectDataA, hitFixtureA, worldManifold._normal, localPoint1, oldManifold._points[0].NormalImpulse);
                            // These flags stop the persist block below from registering the same
                            // slot a second time in this call.
                            firstPointRegistered = true;
                        }
                        if (currentPointState[1] == PointState.Add)
                        {
                            Vector2 localPoint2 = worldManifold._points[1];
                            m_gameWorld.RegisterImpulsePoint(objectDataA, hitFixtureA, objectDataB, hitFixtureB, -worldManifold._normal, localPoint2, oldManifold._points[1].NormalImpulse);
                            m_gameWorld.RegisterImpulsePoint(objectDataB, hitFixtureB, objectDataA, hitFixtureA, worldManifold._normal, localPoint2, oldManifold._points[1].NormalImpulse);
                            secondPointRegistered = true;
                        }
                    }
                    // Both objects get to resolve the hit, each seeing itself as the first party;
                    // this runs on clients too.
                    objectDataA.SolveImpactContactHit(contact, objectDataB, hitFixtureA, hitFixtureB, ref worldManifold, ref currentPointState, ref manifold);
                    objectDataB.SolveImpactContactHit(contact, objectDataA, hitFixtureB, hitFixtureA, ref worldManifold, ref currentPointState, ref manifold);


                    // If either object has begun termination, both bodies keep 85% of their linear
                    // velocity and the contact is disabled. For example, (10,0) becomes (8.5,0).
                    if (objectDataA.TerminationInitiated || objectDataB.TerminationInitiated)
                    {
                        objectDataA.Body.SetLinearVelocity(objectDataA.Body.GetLinearVelocity() * 0.85f);
                        objectDataB.Body.SetLinearVelocity(objectDataB.Body.GetLinearVelocity() * 0.85f);
                        contact.SetEnabled(false);
                    }

                    // On a client, a contact involving an object with empty health is disabled
                    // when the empty object is a static body, or when both bodies are dynamic.
                    if (objectDataA.GameOwner == GameOwnerEnum.Client && (objectDataA.Health.IsEmpty || objectDataB.Health.IsEmpty))
                    {
                        if (((hitFixtureA.GetBody().GetType() == BodyType.Static && objectDataA.Health.IsEmpty) || (hitFixtureB.GetBody().GetType() == BodyType.Static && objectDataB.Health.IsEmpty)) || (hitFixtureA.GetBody().GetType() == BodyType.Dynamic && hitFixtureB.GetBody().GetType() == BodyType.Dynamic))
                        {
                            contact.SetEnabled(false);
                        }
                    }
                }
                else
                {
                    // A contact with a disposed object on either side is disabled.
                    contact.SetEnabled(false);
                }

            }
            // Persisting points are registered each step on the owning side, unless the slot was
            // already registered as added in this call or has no current point.
            if (previousPointState[0] == PointState.Persist || previousPointState[1] == PointState.Persist)
            {
                hitFixtureA = contact.GetFixtureA();
                hitFixtureB = contact.GetFixtureB();
                ObjectData objectDataA = ObjectData.Read(hitFixtureA);
                ObjectData objectDataB = ObjectData.Read(hitFixtureB);

                if (!objectDataA.IsDisposed & !objectDataB.IsDisposed)
                {
                    if (m_gameWorld.GameOwner != GameOwnerEnum.Client)
                    {
                        if (previousPointState[0] == PointState.Persist && currentPointState[0] != PointState.Null && !firstPointRegistered)
                        {
                            Vector2 localPoint1 = worldManifold._points[0];
                            m_gameWorld.RegisterImpulsePoint(objectDataA, hitFixtureA, objectDataB, hitFixtureB, -worldManifold._normal, localPoint1, oldManifold._points[0].NormalImpulse);
                            m_gameWorld.RegisterImpulsePoint(objectDataB, hitFixtureB, objectDataA, hitFixtureA, worldManifold._normal, localPoint1, oldManifold._points[0].NormalImpulse);
                        }
                        if (previousPointState[1] == PointState.Persist && currentPointState[1] != PointState.Null && !secondPointRegistered)
                        {
                            Vector2 localPoint2 = worldManifold._points[1];

                            m_gameWorld.RegisterImpulsePoint(objectDataA, hitFixtureA, objectDataB, hitFixtureB, -worldManifold._normal, localPoint2, oldManifold._points[1].NormalImpulse);
                            m_gameWorld.RegisterImpulsePoint(objectDataB, hitFixtureB, objectDataA, hitFixtureA, worldManifold._normal, localPoint2, oldManifold._points[1].NormalImpulse);
                        }
                    }

                    // For persisting contacts, hit resolution and the termination damping only run
                    // when a player is involved.
                    if (objectDataA.IsPlayer || objectDataB.IsPlayer)
                    {
                        objectDataA.SolveImpactContactHit(contact, objectDataB, hitFixtureA, hitFixtureB, ref worldManifold, ref currentPointState, ref manifold);
                        objectDataB.SolveImpactContactHit(contact, objectDataA, hitFixtureB, hitFixtureA, ref worldManifold, ref currentPointState, ref manifold);

                        if (objectDataA.TerminationInitiated || objectDataB.TerminationInitiated)
                        {
                            objectDataA.Body.SetLinearVelocity(objectDataA.Body.GetLinearVelocity() * 0.85f);
                            objectDataB.Body.SetLinearVelocity(objectDataB.Body.GetLinearVelocity() * 0.85f);
                            contact.SetEnabled(false);
                        }
                    }

                    // Unlike the new-point block, this empty-health disable applies on every game
                    // owner, not only on clients.
                    if (objectDataA.Health.IsEmpty || objectDataB.Health.IsEmpty)
                    {
                        if (((hitFixtureA.GetBody().GetType() == BodyType.Static && objectDataA.Health.IsEmpty) || (hitFixtureB.GetBody().GetType() == BodyType.Static && objectDataB.Health.IsEmpty)) || (hitFixtureA.GetBody().GetType() == BodyType.Dynamic && hitFixtureB.GetBody().GetType() == BodyType.Dynamic))
                        {
                            contact.SetEnabled(false);
                        }
                    }
                }
                else
                {
                    contact.SetEnabled(false);
                }

            }
        }

        /// <summary>
        /// Intentionally empty; impulses are taken from oldManifold in PreSolve instead.
        /// </summary>
        public void PostSolve(Contact contact, ref ContactImpulse impulse)
        {

        }

        /// <summary>
        /// Returns true when the two distinct polygon fixtures have any pair of top vertices, in
        /// world space, closer than 0.04. For example, tops ending at (2,1) and starting at
        /// (2.03,1) are 0.03 apart and count as neighbours. Non-polygons and the same fixture give
        /// false.
        /// </summary>
        public bool CheckNeighbours(Fixture fixtureA, Fixture fixtureB)
        {
            if (fixtureA.GetShape().ShapeType != ShapeType.Polygon || fixtureB.GetShape().ShapeType != ShapeType.Polygon ||
                        fixtureA == fixtureB)
                return false;

            Vector2 rectLocalNormalA = fixtureA.GetCloudLocalNormal();
            FixedArray2<Vector2> rectTopVectorsA = ((PolygonShape)(fixtureA.GetShape())).GetTopVertices(rectLocalNormalA);
            rectTopVectorsA[0] = fixtureA.GetBody().GetWorldPoint(rectTopVectorsA[0]);
            rectTopVectorsA[1] = fixtureA.GetBody().GetWorldPoint(rectTopVectorsA[1]);

            Vector2 rectLocalNormalB = fixtureB.GetCloudLocalNormal();
            FixedArray2<Vector2> rectTopVectorsB = ((PolygonShape)(fixtureB.GetShape())).GetTopVertices(rectLocalNormalB);
            rectTopVectorsB[0] = fixtureB.GetBody().GetWorldPoint(rectTopVectorsB[0]);
            rectTopVectorsB[1] = fixtureB.GetBody().GetWorldPoint(rectTopVectorsB[1]);
            if (Vector2.Distance(rectTopVectorsA[0], rectTopVectorsB[0]) < 0.04f || Vector2.Distance(rectTopVectorsA[0], rectTopVectorsB[1]) < 0.04f || Vector2.Distance(rectTopVectorsA[1], rectTopVectorsB[0]) < 0.04f || Vector2.Distance(rectTopVectorsA[1], rectTopVectorsB[1]) < 0.04f)
                return true;
            return false;
        }

        /// <summary>
        /// 两个云是否为邻居
        /// </summary>
        public bool CheckCloudNeighbours(Fixture fixtureA, Fixture fixtureB)
        {
            // Requires both fixtures to be clouds as well as neighbours; the check is done on each
            // fixture in turn, and the polygon tests run only if both are clouds.
            return fixtureA.IsCloud() && fixtureB.IsCloud() && CheckNeighbours(fixtureA, fixtureB);
        }

        /// <summary>
        /// 矫正判断，云平台矫正区域内，碰撞的区域是否真实
        /// </summary>
        /// <param name="worldManifoldPoint">世界碰撞点</param>
        public bool PointBetweenCloudSurfaces(Fixture fixtureA, Fixture fixtureB, Vector2 worldManifoldPoint, float treshold)
        {
            // The point must pass the test against both fixtures in turn; fixture B is checked
            // only while A still passes.
            bool isValidContact = true; //是否有效接触

            Vector2 cloudNormalA = fixtureA.GetCloudWorldNormal();
            Vector2 cloudNormalInObjectLocalSpaceA = fixtureA.GetCloudLocalNormal();
            // The support vertex along the local cloud normal is the fixture's topmost point,
            // which is then moved into world space as the surface reference.
            cloudNormalInObjectLocalSpaceA = fixtureA.GetShape().GetSupportVertex(cloudNormalInObjectLocalSpaceA);
            cloudNormalInObjectLocalSpaceA = fixtureA.GetBody().GetWorldPoint(cloudNormalInObjectLocalSpaceA);

            Vector2 cloudNormalB = fixtureB.GetCloudWorldNormal();
            Vector2 cloudNormalInObjectLocalSpaceB = fixtureB.GetCloudLocalNormal();
            cloudNormalInObjectLocalSpaceB = fixtureB.GetShape().GetSupportVertex(cloudNormalInObjectLocalSpaceB);
            cloudNormalInObjectLocalSpaceB = fixtureB.GetBody().GetWorldPoint(cloudNormalInObjectLocalSpaceB);

            // The point is pushed 0.01 along the normal before the comparison. The offset from the
            // surface reference goes through SFDMath.ProjectUonV with the normal and is
            // normalized, and a valid result whose dot with the normal is below treshold fails. A
            // zero-length result fails IsValid and does not fail the point.
            Vector2 pointWorld = worldManifoldPoint + cloudNormalA * 0.01f;
            Vector2 pointWorldMinusCloudPosA = pointWorld - cloudNormalInObjectLocalSpaceA;
            SFDMath.ProjectUonV(ref pointWorldMinusCloudPosA, ref cloudNormalA, out pointWorldMinusCloudPosA);
            pointWorldMinusCloudPosA.Normalize();
            if (pointWorldMinusCloudPosA.IsValid() && Vector2.Dot(pointWorldMinusCloudPosA, cloudNormalA) < treshold)
            {
                isValidContact = false;
            }
            if (isValidContact)
            {
                // The same test repeats with fixture B's normal and top point; the variable named
                // for A is reused.
                pointWorld = worldManifoldPoint + cloudNormalB * 0.01f;
                pointWorldMinusCloudPosA = pointWorld - cloudNormalInObjectLocalSpaceB;
                SFDMath.ProjectUonV(ref pointWorldMinusCloudPosA, ref cloudNormalB, out pointWorldMinusCloudPosA);
                pointWorldMinusCloudPosA.Normalize();
                if (pointWorldMinusCloudPosA.IsValid() && Vector2.Dot(pointWorldMinusCloudPosA, cloudNormalB) < treshold)
                {
                    isValidContact = false;
                }
            }
            return isValidContact;
        }
    }
}
