using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using SFD.Weapons;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Determines if this player can LedgeGrab
        /// </summary>
        private bool CanLedgeGrab()
        {
            // Grabbing is only ever possible while airborne.
            if (InAir == false)
            {
                return false;
            }

            if (Falling || LedgeGrabbing || ThrowCharging || RocketRideProjectileWorldID > 0)
            {
                return false;
            }

            // A full landing returns true before the Disabled and action checks below, so those
            // never block it; only the conditions above still apply.
            if (FullLanding)
            {
                return true;
            }

            if (Disabled || LedgeGrabbing || RocketRideProjectileWorldID > 0)
            {
                return false;
            }

            if (CurrentAction == PlayerAction.Disabled ||
                CurrentAction == PlayerAction.Kick ||
                CurrentAction == PlayerAction.ThrowThrowing ||
                CurrentAction == PlayerAction.ManualAim)
            {
                return false;
            }

            if (CurrentAction == PlayerAction.HipFire && CurrentWeaponDrawn == WeaponItemType.Thrown)
            {
                return false;
            }

            // Holding crouch always prevents a grab.
            if (VirtualKeyboard.PressingKey(VirtualKey.CROUCH))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disables all LedgeGrab objects that currently are within grabbing range of the player.
        /// Use this to allow the player to fall through an LedgeGrab object they are standing on.
        /// </summary>
        public void LedgeGrabDisableGrabbingCurrentLedges()
        {
            // Replaces any earlier set. CheckLedgeGrab skips these fixtures until
            // LedgeGrabClearDisabledGrabbingLedges runs.
            m_disabledFixturesForLedgeGrab = ScanLedgeGrab(GetGravityLineNormal());
        }

        /// <summary>
        /// Clears the disabled LedgeGrab objects
        /// </summary>
        public void LedgeGrabClearDisabledGrabbingLedges()
        {
            // Null means no exclusions; CheckLedgeGrab tests for null before using the set.
            if (m_disabledFixturesForLedgeGrab != null)
            {
                m_disabledFixturesForLedgeGrab.Clear();
                m_disabledFixturesForLedgeGrab = null;
            }
        }

        #region LedgeGrab Actions

        /// <summary>
        /// Clears the ledgeGrab and the bodiesToIgnore
        /// </summary>
        public void ClearLedgeGrab()
        {
            // Does nothing when no ledge is held, so repeated calls are no-ops.
            if (LedgeGrabData.Fixture != null)
            {
                m_havePerformedJumpAttack = false;

                LedgeGrabData.Clear();

                //Clear the bodiesToIgnore from the collision filter
                Filter filter;
                m_playerFixtureCircle.GetFilterData(out filter);
                if (filter.bodyIDToIgnore != null)
                {
                    filter.bodyIDToIgnore.Clear();
                    filter.bodyIDToIgnore = null;
                    // The ignore list must be removed here, because LedgeGrabUpdateBodyIdsToIgnore
                    // only builds a new list when none exists.
                    m_playerFixtureCircle.SetFilterData(ref filter);
                }

                //The ClientMoveState should be forced again so that contact with the ledgegrab will disappear.
                ForceClientMovementState(PlayerClientMoveState.FallingLedgeGrabPerformed);
            }
        }

        /// <summary>
        /// If LedgeGrabData.Fixture is assigned with a new body, this method should be called to ignore collision
        /// detection between the player's main body fixture and the LedgeGrabData.Fixture body and all
        /// jointed bodies
        /// </summary>
        public void LedgeGrabUpdateBodyIdsToIgnore()
        {
            Fixture fixture = LedgeGrabData.Fixture;
            if (fixture != null)
            {
                Filter filter;
                m_playerFixtureCircle.GetFilterData(out filter);
                // An existing ignore list is left untouched, so a new grab only takes effect after
                // ClearLedgeGrab has dropped the old list.
                if (filter.bodyIDToIgnore == null)
                {
                    filter.bodyIDToIgnore = new Dictionary<int, ushort>();
                    filter.bodyIDToIgnore.Add(fixture.GetBody().BodyID, 1);
                    for (JointEdge jointEdge = fixture.GetBody().GetJointList(); jointEdge != null; jointEdge = jointEdge.Next)
                    {
                        // Dictionary.Add throws on a duplicate key, which two joints to the same
                        // body would otherwise cause.
                        if (jointEdge.Other != null && !filter.bodyIDToIgnore.ContainsKey(jointEdge.Other.BodyID))
                        {
                            filter.bodyIDToIgnore.Add(jointEdge.Other.BodyID, 1);
                        }
                    }
                    m_playerFixtureCircle.SetFilterData(ref filter);
                }
            }
        }

        #endregion

        #region LedgeGrab Post Step

        /// <summary>
        /// Checks whether the player can grab a ledge at the given position and starts the LedgeGrab
        /// if a suitable ledge is found.
        /// </summary>
        /// <param name="gravityLineNormal">The worldGravity normal</param>
        /// <param name="worldCheckPosition">The position on which to do the check. The body position is is not what you usually want.</param>
        private void CheckLedgeGrab(Vector2 gravityLineNormal, Vector2 worldCheckPosition, bool forceState = false)
        {
            //Rule out bad conditions immediately. Only for non-server enforces states
            if (!forceState && CanLedgeGrab() == false)
            {
                return;
            }

            //Check input direction
            if (VirtualKeyboardLastMovement == PlayerMovement.Right ||
                VirtualKeyboardLastMovement == PlayerMovement.Left)
            {
                //LedgeGrabbing always look in the direction of the movement. The last given direction should always be what/when it should be.
                int direction = VirtualKeyboardLastMovement == PlayerMovement.Right ? 1 : -1;

                #region General Special LedgeGrab Restriction Checks

                //If the player is close the ground, don't allow ledgeGrab
                Fixture groundFixture = null;
                RayCastInput rci = new RayCastInput();
                bool groundExist = false;
                // The probe runs from 4 world units against gravity to FIRE_RANK1_TRESHOLD beyond
                // that along gravity, so it ends FIRE_RANK1_TRESHOLD - 4 past the check point.
                rci.p1 = worldCheckPosition - gravityLineNormal * Converter.WorldToBox2D(4f);
                rci.p2 = rci.p1 + gravityLineNormal * Converter.WorldToBox2D(FIRE_RANK1_TRESHOLD);
                rci.maxFraction = 1f;
                AABB aabb = new AABB();
                // The box only gathers candidates for the ray test. Its 0.04 margin keeps a ray
                // along one axis from giving a zero-width box.
                AABB.Create(ref aabb, rci.p1, rci.p2, 0.04f);
                WorldBody.GetWorld().QueryAABB((Fixture fixture) =>
                {
                    if (fixture != null && fixture.IsSensor() == false &&
                        (fixture.IsTerrain() || fixture.IsCloud()))
                    {
                        RayCastOutput rco;

                        //A hit means there is ground close below
                        if (fixture.RayCast(out rco, ref rci, fixture.IfCloudIndexTo()) == true)
                        {
                            groundExist = true;
                        }
                    }
                    // Returning true keeps the query going; a hit does not stop it early.
                    return true;
                }, ref aabb);
                if (groundExist == true)
                {
                    return;
                }

                //Check for a shape on the player's grabbing side
                AABB ledgeCheckAABB;
                GetAABBLedgeGrab(out ledgeCheckAABB, worldCheckPosition, direction);
                m_ledgeGrabaabbFixtures.Clear();
                // Grown by 4 world units only for this presence test; it is shrunk back before the
                // vertex search.
                ledgeCheckAABB.Grow(Converter.WorldToBox2D(4f));
                //Get the fixtures in the area and cache them
                bool anyFixtures = false;
                WorldBody.GetWorld().QueryAABB(delegate(Fixture fixture)
                {
                    if (fixture != null && fixture.IsSensor() == false &&
                        (fixture.IsTerrain() || fixture.IsCloud() || fixture.IsLadder() || fixture.IsLadderTop() ||
                        ((fixture.IsGlass() || fixture.IsStructure()) && fixture.IsBroken() == false)))
                    {
                        anyFixtures = true;
                        m_ledgeGrabaabbFixtures.Add(fixture);
                    }
                    return true;
                }, ref ledgeCheckAABB);
                // Nothing grabbable is nearby, so the costlier vertex search is skipped.
                if (anyFixtures == false)
                {
                    return;
                }
                // This must run before the main query, which searches the original box.
                ledgeCheckAABB.Grow(-Converter.WorldToBox2D(4f));

                #endregion

                //Prepare for the main check by getting the gravityline normal for horizontal checking its needed
                Vector2 gravityLineHNormal = gravityLineNormal;
                // Perpendicular to gravity; the blocked check offsets its two probe points along
                // this axis.
                SFDMath.RotateVector90CW(ref gravityLineHNormal, out gravityLineHNormal);

                //Get the player's current velocity
                Vector2 currentVelocity = WorldBody.GetLinearVelocity();

                Vector2 relativeVelocity = Vector2.Zero;

                //Query to collect all potential world edges
                Fixture bestEdge = null;
                Vector2 bestEdgeWorldPoint = Vector2.Zero;
                // Sentinel so the first qualifying vertex is accepted. The distance is shared
                // across all fixtures in the query, so only a strictly closer vertex replaces the
                // best one, and ties keep the earlier vertex.
                float bestEdgeWorldPointXDist = 9999f;
                Vector2 localVertex = Vector2.Zero;
                int vertexIndex = 0;
                int vertexNormalIndex = 0;
                Vector2 worldPoint = Vector2.Zero;
                PolygonShape ps = null;
                Vertices vertices = null;
                WorldBody.GetWorld().QueryAABB(delegate(Fixture fixture)
                {
                    // Fixtures of the player's own body and any fixture disabled by
                    // LedgeGrabDisableGrabbingCurrentLedges are never candidates.
                    if (fixture != null && fixture.IsSensor() == false &&
                        (fixture.IsTerrain() || fixture.IsCloud() || fixture.IsLadder() || fixture.IsLadderTop() ||
                        ((fixture.IsGlass() || fixture.IsStructure()) && fixture.IsBroken() == false)) &&
                        fixture.GetBody() != WorldBody &&
                        (m_disabledFixturesForLedgeGrab == null || m_disabledFixturesForLedgeGrab.Contains(fixture) == false))
                    {
                        // Only polygon shapes can be grabbed; other shapes are ignored.
                        ps = fixture.GetShape() as PolygonShape;
                        if (ps != null)
                        {
                            //Get the shape's vertices in world space
                            vertices = fixture.GetExtendedPolyVerticesInWorldSpace();

                            //ledgeCheckAABB centerpoints
                            worldPoint = ledgeCheckAABB.CenterBounds();
                            // The distance tests use these vertices, but the grab point is read
                            // from ps.Vertices by the same index, so both lists must have the same
                            // count and order.
                            for (int i = 0; i < vertices.Count; ++i)
                            {
                                //Try and find the closest vertex, but the vertex has to be close both horizontally and vertically
                                if ((Math.Abs(worldPoint.X - vertices[i].X) < bestEdgeWorldPointXDist) &&
                                    (Math.Abs(worldPoint.Y - vertices[i].Y) < GameSave.TILE_SIZE_IN_WORLD * 1.2f))
                                {
                                    //If it has a  < -0.73f dot (>137 degree angle) between neighboring normals - continue
                                    int candidateNormalIndex;
                                    if (CheckFixtureLedgeGrabNormals(fixture, ps, i, gravityLineNormal, out candidateNormalIndex) == false)
                                    {
                                        continue;
                                    }

                                    //Vertex distances seem OK, convert vertex point to fixture local space
                                    localVertex = ps.Vertices[i];

                                    //Should not allow ledgeGrab if there is a body in front of the player's grab location
                                    localVertex = fixture.GetBody().GetWorldPoint(localVertex);
                                    if (CheckFixtureLedgeGrabBlocked(clientActiveBodyLedgeGrabFixtures,
                                        fixture, localVertex, gravityLineNormal, gravityLineHNormal) == true)
                                    {
                                        continue;
                                    }

                                    //Check if it's a good new position
                                    bestEdge = fixture;
                                    bestEdgeWorldPoint = localVertex;
                                    bestEdgeWorldPointXDist = Math.Abs(worldPoint.X - vertices[i].X);
                                    vertexIndex = i;
                                    vertexNormalIndex = candidateNormalIndex;
                                }
                            }
                        }
                    }
                    return true;
                }, ref ledgeCheckAABB);

                //Start ledgeGrabbing if we found a good fixture
                if (bestEdge != null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Information,
                        string.Format("Player {0} starting LedgeGrab on {1} ({2}, {3}, {4})", GetID(),
                        bestEdge.GetBody().BodyID, bestEdge.ID, vertexIndex, vertexNormalIndex));

                    //Change the player to ledgeGrabbing
                    if (CurrentAction != PlayerAction.DrawWeapon)
                    {
                        // A weapon draw in progress is left running; any other action is reset to
                        // Idle.
                        CurrentAction = PlayerAction.Idle;
                    }
                    Sprinting = false;
                    Climbing = false;
                    Diving = false;
                    Rolling = false;
                    FullLanding = false;
                    TimeSequence.TimeFullLanding = 0f;

                    // LedgeGrabData must be filled before LedgeGrabUpdateBodyIdsToIgnore and
                    // UpdateLedgeGrabPosition run, since both read it.
                    LedgeGrabData.Fixture = bestEdge;
                    LedgeGrabData.FixtureIndex = bestEdge.TileFixtureIndex;
                    LedgeGrabData.FixtureShape = (PolygonShape)bestEdge.GetShape();
                    LedgeGrabData.Body = bestEdge.GetBody();
                    // Stored body-local so the grab point follows the body as it moves or rotates.
                    LedgeGrabData.LocalVertexPoint = bestEdge.GetBody().GetLocalPoint(bestEdgeWorldPoint);
                    // Both indices are stored as bytes, so they must stay within 0 to 255.
                    LedgeGrabData.VertexIndex = (byte)vertexIndex;
                    LedgeGrabData.VertexNormalIndex = (byte)vertexNormalIndex;
                    LedgeGrabData.ObjectData = ObjectData.Read(bestEdge);
                    LedgeGrabData.GrabDirectionX = direction;

                    //Calculates which ids should be ignored during physics updates
                    LedgeGrabUpdateBodyIdsToIgnore();

                    //Forced state: make sure the player is in the air
                    if (forceState)
                    {
                        //Make sure player is not standing and in the air
                        StandingOnGround = false;
                        // A forced grab skipped CanLedgeGrab, so the player may still be flagged
                        // as grounded; the airborne flags are set directly.
                        StandingOnBody = null;
                        InAir = true;
                        Falling = false;
                        LayingOnGround = false;
                        CurrentAction = PlayerAction.Idle;

                        //Force client movement
                        ForceClientMovementState(PlayerClientMoveState.LedgeGrabForced);
                    }

                    //Transfer the player's momentum to the grabbed body
                    Vector2 playerVelocity = WorldBody.GetLinearVelocity();
                    float playerSpeed = WorldBody.GetLinearVelocity().Length();
                    playerVelocity.Normalize();
                    // Normalizing a zero velocity yields NaN components. IsValid catches that and
                    // falls back to the gravity direction; the force is zero in that case anyway.
                    if (!MathUtils.IsValid(playerVelocity))
                    {
                        playerVelocity = gravityLineNormal;
                    }
                    // Uses the smaller of the two masses, so a light body is not pushed with a
                    // heavy player's full momentum. Example: player mass 2, body mass 0.5, speed 4
                    // gives force 0.5 * 4 = 2.
                    float force = Math.Min(WorldBody.GetMass() * playerSpeed, LedgeGrabData.Body.GetMass() * playerSpeed);
                    // Applied at the check position, so an off-centre grab also turns the body.
                    LedgeGrabData.Body.ApplyForce(playerVelocity * force, worldCheckPosition);

                    //Force a position update so the ledge grab is properly updated
                    UpdateLedgeGrabPosition(true, gravityLineNormal);

                    //Flag the update as important
                    ImportantUpdate = true;

                    //Force client movement available just in case
                    ForceClientMovementState(PlayerClientMoveState.FallingLedgeGrabPerformed);
                }
            }
        }

        /// <summary>
        /// Returns the potential LedgeGrab objects that the player can currently grab
        /// </summary>
        private HashSet<Fixture> ScanLedgeGrab(Vector2 gravityLineNormal)
        {
            HashSet<Fixture> scanResult = new HashSet<Fixture>();

            AABB ledgeCheckAABB;
            // Uses the body position and LastDirectionX rather than a check position and input
            // direction. The disabled set is not consulted here because this scan produces it.
            GetAABBLedgeGrab(out ledgeCheckAABB, WorldBody.GetPosition(), LastDirectionX);
            WorldBody.GetWorld().QueryAABB(delegate(Fixture fixture)
            {
                if (fixture != null && fixture.IsSensor() == false &&
                    (fixture.IsTerrain() || fixture.IsCloud() || fixture.IsLadder() || fixture.IsLadderTop() ||
                    ((fixture.IsGlass() || fixture.IsStructure() && fixture.IsBroken() == false))) &&
                    fixture.GetBody() != WorldBody)
                {
                    scanResult.Add(fixture);
                }
                return true;
            }, ref ledgeCheckAABB);
            return scanResult;
        }

        #endregion

        #region LedgeGrab Helper Calls

        /// <summary>
        /// Performs a LedgeGrab shape blocking check which is called after the ledgeGrab shape candidate have been found.
        /// This call does checks on both the candidate and neighboring shapes, and invalidates the candidate if any of 
        /// the neigboring shapes S are found to be colliding with the player's predicted grap position.
        /// </summary>
        private bool CheckFixtureLedgeGrabBlocked(List<Fixture> fixturesToCheck, Fixture checkFixture, Vector2 worldPoint, Vector2 gravityLineNormal, Vector2 gravityLineHNormal)
        {
            // Returns true when the grab is blocked. Only fixtures in fixturesToCheck are tested.
            // checkFixture itself is skipped, but other fixtures on its body are not.
            List<Body> weldBodies = checkFixture.GetBody().GetConnectedWeldedBodies();
            float offset = Converter.WorldToBox2D(2f);
            // Both probes sit 2 world units against gravity from the grab point, one on each side
            // along the horizontal normal.
            Vector2 upPoint = worldPoint + gravityLineHNormal * offset - gravityLineNormal * offset;
            Vector2 downPoint = worldPoint - gravityLineHNormal * offset - gravityLineNormal * offset;
            foreach (Fixture fixture in fixturesToCheck)
            {
                if (fixture != checkFixture)
                {
                    bool isWeldJointBody = weldBodies != null && weldBodies.Contains(fixture.GetBody());
                    // Static bodies are always tested. Other bodies are tested only if they are
                    // welded to or the same as the grabbed body, or when the grabbed body returns
                    // no weld list.
                    if (fixture.GetBody().GetType() == BodyType.Static ||
                        weldBodies == null || isWeldJointBody || fixture.GetBody() == checkFixture.GetBody())
                    {
                        //Test collision with the point a bit up and a bit down
                        if (fixture.GetBody().GetType() == BodyType.Dynamic)
                        {
                            //Is a welded dynamic body
                            if (fixture.GetBody() == checkFixture.GetBody() || isWeldJointBody)
                            {
                                //The body is the same as the one we are hanging on, at least one point have to return true
                                if (fixture.TestPoint(upPoint) || (fixture.TestPoint(downPoint) ||
                                    fixture.TestPoint(worldPoint)))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                //They are not welded together, check both points
                                if (fixture.TestPoint(upPoint) && fixture.TestPoint(downPoint))
                                {
                                    // An unwelded dynamic body only reaches this branch when
                                    // weldBodies is null, and it must cover both probes to block.
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            //Is not a dynamic body
                            if (fixture.TestPoint(upPoint) || fixture.TestPoint(downPoint))
                            {
                                // A static or kinematic body blocks when either probe is inside
                                // it.
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the closest normal of the checked fixture choose a vertex normal which is either not possible 
        /// because the normal is vertical, goes to far away, or is invalid for the given player's gravity situation.
        /// </summary>
        private bool CheckFixtureLedgeGrabNormals(Fixture fixture, PolygonShape ps, int vertexIndex, Vector2 gravityLineNormal, out int vertexNormalIndex)
        {
            // -1 remains when the first test rejects; the caller only reads the index after a true
            // result.
            vertexNormalIndex = -1;

            //Get a vertex's current neighbouring normals. They must not cover to great of an area
            FixedArray2<Vector2> normals = ps.GetNormalsForVertex(vertexIndex);
            // Rotation leaves the dot product between the two normals unchanged, so this test can
            // run before they are rotated.
            if (Vector2.Dot(normals[0], normals[1]) < -0.73f)
            {
                return false;
            }
            // Shape normals are body-local. Rotating them by the body angle gives world-space
            // normals for the gravity tests.
            Vector2 rotatedNormal = normals[0];
            SFDMath.RotatePosition(ref rotatedNormal, fixture.GetBody().GetAngle(), out rotatedNormal);
            normals[0] = rotatedNormal;
            rotatedNormal = normals[1];
            SFDMath.RotatePosition(ref rotatedNormal, fixture.GetBody().GetAngle(), out rotatedNormal);
            normals[1] = rotatedNormal;

            //Find which normal is closest to the grav dir
            if (Vector2.Dot(gravityLineNormal, normals[0]) > Vector2.Dot(gravityLineNormal, normals[1]))
            {
                vertexNormalIndex = 0;
            }
            else
            {
                // Also taken when both dot products are equal.
                vertexNormalIndex = 1;
            }

            //The normal must be in the same direction as player aiming
            Vector2 playerAimingNormal = gravityLineNormal;
            // Uses LastDirectionX, not the input direction chosen in CheckLedgeGrab. Any value
            // other than -1 rotates counter-clockwise.
            if (LastDirectionX == -1)
            {
                SFDMath.RotateVector90CW(ref playerAimingNormal, out playerAimingNormal);
            }
            else
            {
                SFDMath.RotateVector90CCW(ref playerAimingNormal, out playerAimingNormal);
            }
            // 0.73 allows roughly 43 degrees between the chosen normal and the aiming direction.
            if (Vector2.Dot(playerAimingNormal, normals[vertexNormalIndex]) < 0.73f)
            {
                return false;
            }

            //If it's a cloud fixture, the normal must be close to the cloud normal
            if (fixture.IsCloud() && Vector2.Dot(fixture.GetCloudWorldNormal(), normals[vertexNormalIndex]) < 0.98f)
            {
                // 0.98 allows roughly 11.5 degrees between the chosen normal and the cloud normal.
                return false;
            }

            //Success
            return true;
        }

        #endregion       
    }
}
