using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using SFD.Code;

namespace SFD
{
    /// <summary>
    /// Holds all contacts from the player's circular and rectangular primary fixture.
    /// </summary>
    public class PlayerContacts
    {
        /// <summary>
        /// Creates an instance of a player bounce contact; used by the bounce contact pool.
        /// </summary>
        /// <returns></returns>
        static PlayerBounceContact CreatePlayerBounceContactInstance()
        {
            return new PlayerBounceContact();
        }

        /// <summary>
        /// Creates an instance of a player contact; used by the contact pool.
        /// </summary>
        /// <returns></returns>
        static PlayerContact CreatePlayerContactInstance()
        {
            return new PlayerContact();
        }

        /// <summary>
        /// Also pushes ray ends 0.08 beyond the contact point along -N, so the ray crosses the
        /// surface.
        /// </summary>
        private const float RAY_MAX_CONTINUATION = 0.08f; //Represent the max continuation of the contact <-> worldbody ray
        /// <summary>
        /// Also the per-axis tolerance for treating a contact as unmoved in RegisterContact.
        /// </summary>
        private const float RAY_ADJUST_DIST = 0.04f; //Represent the N adjustment

        internal const float MAX_PLAYER_DIST = 0.22f; //Represent the distance to a world object that is deemed to 'touch' the player's body
        internal const float MAX_PLAYER_DIST_RECT = 0.06f; //Represent the distance, for the player's rectangle, required for it to register a collision with the player wall below his feet when standing on the ground

        /// <summary>
        /// Get the player to whom these contacts belong
        /// </summary>
        public Player Player { get { return m_player; } }
        Player m_player = null;

        /// <summary>
        /// Gets the contact placed most to the left, which is the next contact the player would hit when walking to the left
        /// </summary>
        /// <remarks>
        /// If the player has hit the side of a world box, this the next contact would be, say, the ground surface.
        /// </remarks>
        public PlayerContact LeftMostWalkContact { get { return m_leftMostWalkContact; } }
        PlayerContact m_leftMostWalkContact = null;

        /// <summary>
        /// Gets the contact placed most to the right, which is the next contact the player would hit when walking to the right
        /// </summary>
        /// <remarks>
        /// If the player has hit the side of a world box, this the next contact would be, say, the ground surface.
        /// </remarks>
        public PlayerContact RightMostWalkContact { get { return m_rightMostWalkContact; } }
        PlayerContact m_rightMostWalkContact = null;

        /// <summary>
        /// Gets the contact which resides in the middle of the two player contacts
        /// </summary>
        public PlayerContact CenterMostWalkContact { get { return m_centerMostWalkContact; } }
        PlayerContact m_centerMostWalkContact = null;

        /// <summary>
        /// Gets all player contacts of the player
        /// </summary>
        /// <remarks>
        /// Either collision contacts or just touching contacts depending on ContactType
        /// </remarks>
        public PlayerContact[] Contacts { get { return m_contacts; } }
        PlayerContact[] m_contacts;
        int m_contactsCount = 8;

        /// <summary>
        /// Gets all player bounce contacts of the player
        /// </summary>
        public PlayerBounceContact[] BounceContacts { get { return m_bounceContacts; } }
        PlayerBounceContact[] m_bounceContacts;
        int m_bounceContactsCount = 4;

        /// <summary>
        /// Gets the number of valid contacts in Contacts
        /// </summary>
        public int ContactsCount { get { return m_contactsCount; } }

        /// <summary>
        /// Gets the number of valid bounce contacts in BounceContacts
        /// </summary>
        public int BounceContactsCount { get { return m_bounceContactsCount; } }

        /// <summary>
        /// Gets all collision contacts from the player's rectangular fixture to the left
        /// </summary>
        /// <remarks>
        /// This array isn't resized between length calls tp avoid GC memory occupation but is instead assumed to be considered invalid past LeftCollisionContactsCount
        /// </remarks>
        public PlayerContact[] LeftCollisionContacts { get { return m_leftCollisionContacts; } }
        PlayerContact[] m_leftCollisionContacts;
        int m_leftCollisionContactsCount = 4;

        /// <summary>
        /// Gets all collision contacts from the player's rectangular fixture to the right
        /// </summary>
        /// <remarks>        
        /// This array isn't resized between length calls tp avoid GC memory occupation but is instead assumed to be considered invalid past RightCollisionContactsCount
        /// </remarks>
        public PlayerContact[] RightCollisionContacts { get { return m_rightCollisionContacts; } }
        PlayerContact[] m_rightCollisionContacts;
        int m_rightCollisionContactsCount = 4;

        /// <summary>
        /// Gets all collision contacts from the player's rectangular fixture to the top
        /// </summary>
        /// <remarks>
        /// This array isn't resized between length calls tp avoid GC memory occupation but is instead assumed to be considered invalid past TopCollisionContactsCount
        /// </remarks>
        public PlayerContact[] TopCollisionContacts { get { return m_topCollisionContacts; } }
        PlayerContact[] m_topCollisionContacts;
        int m_topCollisionContactsCount = 4;

        /// <summary>
        /// Gets the number of valid contacts in LeftCollisionContacts
        /// </summary>
        public int LeftCollisionContactsCount { get { return m_leftCollisionContactsCount; } }

        /// <summary>
        /// Gets the number of valid contacts in RightCollisionContacts
        /// </summary>
        public int RightCollisionContactsCount { get { return m_rightCollisionContactsCount; } }

        /// <summary>
        /// Gets the number of valid contacts in TopCollisionContacts
        /// </summary>
        public int TopCollisionContactsCount { get { return m_topCollisionContactsCount; } }

        //Global pool for all player contacts
        private GenericClassPool<PlayerBounceContact> PlayerBounceContactPool = new GenericClassPool<PlayerBounceContact>(CreatePlayerBounceContactInstance);
        private GenericClassPool<PlayerContact> PlayerContactPool = new GenericClassPool<PlayerContact>(CreatePlayerContactInstance);

        public PlayerContacts(Player player)
        {
            this.m_player = player;

            // The main and bounce arrays are filled with pooled instances, so registration writes
            // into existing objects. The left, right and top arrays stay empty because they only
            // hold references into m_contacts.
            m_contactsCount = 8;
            m_contacts = new PlayerContact[m_contactsCount];
            for (int i = 0; i < m_contacts.Length; i++)
            {
                m_contacts[i] = PlayerContactPool.GetFreeItem();
            }

            m_bounceContactsCount = 4;
            m_bounceContacts = new PlayerBounceContact[m_bounceContactsCount];
            for (int i = 0; i < m_bounceContacts.Length; i++)
            {
                m_bounceContacts[i] = PlayerBounceContactPool.GetFreeItem();
            }
            // The bounce count starts at zero; the four pooled entries remain as capacity.
            m_bounceContactsCount = 0;

            m_leftCollisionContactsCount = 4;
            m_leftCollisionContacts = new PlayerContact[m_leftCollisionContactsCount];

            m_rightCollisionContactsCount = 4;
            m_rightCollisionContacts = new PlayerContact[m_rightCollisionContactsCount];

            m_topCollisionContactsCount = 4;
            m_topCollisionContacts = new PlayerContact[m_topCollisionContactsCount];

            m_contactsCount = 0;
        }

        /// <summary>
        /// Forcefully removes any bounce contact for the next update, use for when either the player or a bounceable world object is removed
        /// </summary>
        public void ClearBounceContacts()
        {
            m_bounceContactsCount = 0;
        }

        /// <summary>
        /// Adds a bounce contact forcefully
        /// </summary>
        /// <param name="fixture">The fixture being hit</param>
        /// <param name="worldPoint">The contact point in world space</param>
        /// <param name="worldNormal">The contact normal in world space</param>
        /// <param name="playerVelocity">The velocity of the player</param>
        /// <param name="playerVelocityNorm">The velocity normal of the player</param>
        /// <param name="playerVelocityLength">The velocity length of the player</param>
        public void AddBounceContact(Fixture fixture, Vector2 worldPoint, Vector2 worldNormal, Vector2 playerPoint, Vector2 playerVelocity, Vector2 playerVelocityNorm, float playerVelocityLength)
        {
            Vector2 gravityLineNormal = m_player.GetGravityLineNormal();

            //Check if player and circle is moving towards each other or if
            //the normal is 'stair-like'/parallel to the gravity line (if the
            //angle of hit velocity and normal is greater than this, then we
            //determine the bounce to be a stair bounce and a recalculation
            //of the normal is attempted at a later stage).

            bool accept = false;
            float normalCheck = Vector2.Dot(playerVelocityNorm, worldNormal);
            // 0.71 is about cos 45 degrees, so stairCheck is true when the normal is more than
            // about 45 degrees from -gravityLineNormal.
            bool stairCheck = Vector2.Dot(-gravityLineNormal, worldNormal) < 0.71f; //Normal is parallel to gravity line
            // A contact is accepted when the velocity does not point along the normal (dot below
            // 0.05) or when the normal is steep.
            accept = normalCheck < 0.05f | stairCheck;
            if (!accept)
            {
                //Approve the bounce normal if the velocity isn't just wingeling around (down) the gravity line.
                Vector2 playerVelocityProjectedOnLine = playerVelocity;
                SFDMath.ProjectUonV(ref playerVelocityProjectedOnLine, ref gravityLineNormal, out playerVelocityProjectedOnLine);
                // Otherwise it is accepted only when the velocity part perpendicular to
                // gravityLineNormal exceeds 0.5. With a normal of (0, 1), (0.3, -5) leaves 0.3 and
                // is dropped; (1, -5) leaves 1 and is kept.
                accept = (playerVelocity - playerVelocityProjectedOnLine).Length() > 0.5f;
            }

            if (accept)
            {
                //Enlarge array if required
                if (m_bounceContacts.Length <= m_bounceContactsCount)
                {
                    // Doubling the length (4 to 8) and filling the new slots from the pool ensures
                    // the slot written below exists.
                    SetContactsCapacity(ref m_bounceContacts, m_bounceContactsCount + 1, true);
                }

                m_bounceContacts[m_bounceContactsCount].Fixture = fixture;
                m_bounceContacts[m_bounceContactsCount].WorldPoint = worldPoint;
                m_bounceContacts[m_bounceContactsCount].WorldNormal = worldNormal;
                m_bounceContacts[m_bounceContactsCount].PlayerVelocity = playerVelocity;
                m_bounceContacts[m_bounceContactsCount].PlayerVelocityNorm = playerVelocityNorm;
                m_bounceContacts[m_bounceContactsCount].PlayerVelocityLength = playerVelocityLength;
                m_bounceContacts[m_bounceContactsCount].PlayerPoint = playerPoint;
                m_bounceContacts[m_bounceContactsCount].IsStairBounce = stairCheck;
                m_bounceContactsCount++;
            }
        }

        /// <summary>
        /// Checks all physics registered player bounce contacts
        /// </summary>
        public void CheckBounceContacts()
        {
            if (m_bounceContactsCount > 0)
            {
                // Makes CalculateBounceNormal rebuild its fixture list once for this check and
                // reuse it for every bounce contact.
                m_bounceFixtureListCreated = false;

                //See which bounce contacts can actually be used as a surface normal
                for (int i = 0; i < m_bounceContactsCount; i++)
                {
                    m_bounceContacts[i].CheckIsSurfaceNormal();
                }

                //Find collision bounce contact which the player hit fastest
                int bounceID = 0;
                // The fastest contact wins. A later contact of equal speed with a surface normal
                // takes over and adds its normal to the sum; a strictly faster contact restarts
                // the sum from its own normal.
                PlayerBounceContact playerBounce = m_bounceContacts[0];
                Vector2 totalSurfaceNormal = m_bounceContacts[0].WorldNormal;
                for (int i = 1; i < m_bounceContactsCount; i++)
                {
                    if (m_bounceContacts[i].PlayerVelocityLength > playerBounce.PlayerVelocityLength)
                    {
                        bounceID = i;
                        playerBounce = m_bounceContacts[i];
                        totalSurfaceNormal = playerBounce.WorldNormal;
                    }
                    else if (m_bounceContacts[i].PlayerVelocityLength >= playerBounce.PlayerVelocityLength && m_bounceContacts[i].IsSurfaceNormal)
                    {
                        //Collide with the normal with the most surface-like normal (likely from one place on a stair-type surface
                        //Accumulate normal if it's a surface one
                        if (m_bounceContacts[i].IsSurfaceNormal)
                        {
                            totalSurfaceNormal += m_bounceContacts[i].WorldNormal;
                        }
                        bounceID = i;
                        playerBounce = m_bounceContacts[i];
                    }
                }
                // Opposite normals can sum to zero, and normalising zero gives NaN, hence the
                // check below.
                totalSurfaceNormal.Normalize();

                //Sanity check for nan error, but these should be caught earlier during Checks and calculations
                if (!MathUtils.IsValid(totalSurfaceNormal))
                {
                    totalSurfaceNormal = Vector2.UnitY;
                }

                //Well, only if moving velocity is too big, so the player can rest happily on stuff (but not oscillate around)
                if (playerBounce.PlayerVelocityLength > 0.1f)
                {
                    // Only contacts faster than 0.1 get this far, so a resting player is not
                    // bounced. A winner without a surface normal gets a ray-corrected normal
                    // instead of the accumulated sum.
                    if (!playerBounce.IsSurfaceNormal)
                    {
                        totalSurfaceNormal = CalculateBounceNormal(bounceID);
                    }

                    Vector2 gravityLineNormal = m_player.GetGravityLineNormal();

                    //Is the normal pointing at least 45 degrees against the x-axis (not horizontal)?
                    bool isNormalValidCollision = Vector2.Dot(-gravityLineNormal, totalSurfaceNormal) < 0.71f;

                    //Check for old aligments between normal and velocity, when standing on the ground (causes insane jumping)
                    bool useBounce = false;
                    Vector2 playerVelocityNorm = playerBounce.PlayerVelocityNorm;

                    // A zero velocity normalises to NaN, and then no bounce happens.
                    if (MathUtils.IsValid(playerVelocityNorm))
                    {
                        float dotCheck = Vector2.Dot(totalSurfaceNormal, playerVelocityNorm);
                        // A bounce happens when the velocity does not point along the normal (dot
                        // below 0.03). For normals within about 45 degrees of -gravityLineNormal,
                        // any dot strictly between -0.9 and 0.9 is accepted instead, which
                        // excludes hits within about 26 degrees of the normal in either direction.
                        useBounce = dotCheck < 0.03f;
                        if (!isNormalValidCollision) //Quick fixes for steep curves on stone tiles
                        {
                            useBounce = dotCheck > -0.9f & dotCheck < 0.9f;
                        }
                    }

                    if (useBounce)
                    {
                        m_player.GetGravityLineNormal();

                        //Perform a bounce with respective to the player bounce velocity
                        //I.E. reflect the velocity for more exciting/fun results!
                        Vector2 vFall = Vector2.Reflect(playerBounce.PlayerVelocity, totalSurfaceNormal) * 0.5f;

                        //ShouldSlideOnSurface does something weird in Box2D so just loosely calculate it ourselves
                        Vector2 vFallNorm = Vector2.Normalize(vFall);
                        // vFall is the reflection halved, and reflection keeps the length.
                        // Example: (4, -8) against normal (0, 1) reflects to (4, 8) and becomes
                        // (2, 4).
                        float ndot = Vector2.Dot(vFallNorm, totalSurfaceNormal);
                        float theta = (float)Math.Acos(ndot);
                        // 1.134464 rad is about 65 degrees. Directions further from the normal are
                        // rotated by minus the excess angle. If ndot is outside [-1, 1], Acos
                        // gives NaN and this test is false.
                        if (theta > 1.134464f)
                        {
                            float diffTheta = theta - 1.134464f;
                            SFDMath.RotatePosition(ref vFall, -diffTheta, out vFall);
                            vFallNorm = Vector2.Normalize(vFall);
                        }

                        // Below 3, i.e. an incoming velocity shorter than 6, nothing happens and
                        // all bounce contacts are dropped.
                        if (vFall.Length() < 3)
                        {
                            m_bounceContactsCount = 0;
                            return;
                        }

                        m_player.AirControlBaseVelocity.X = 0;
                        m_player.AirControlBaseVelocity.Y = 0;
                        // A remote player on a client is only simulated. The server or the owning
                        // client applies the fall, forces the movement state and flags an
                        // important update.
                        if (m_player.GameOwner == GameOwnerEnum.Client && !m_player.IsLocal)
                        {
                            m_player.SimulateFallWithSpeed(vFall);
                        }
                        else
                        {
                            m_player.FallWithSpeed(vFall);
                            m_player.ForceServerMovementState(1);
                            m_player.ImportantUpdate = true;
                        }

                        //Play effects and sounds
                        if (m_player.GameOwner != GameOwnerEnum.Server)
                        {
                            // Effects and sounds are skipped when the game owner is the server.
                            SFD.Effects.EffectHandler.PlayEffect("H_T", m_player.PreWorld2DPosition, m_player.GameWorld);
                            SoundHandler.PlaySound("MeleePunch", m_player.PreWorld2DPosition, 1f, m_player.GameWorld);
                            SFD.Effects.EffectHandler.PlayEffect("Smack", m_player.PreWorld2DPosition, m_player.GameWorld);
                        }

                        //Small shake effect                    
                        Player.Shake.Start(150.0f);

                        //Damage
                        float fallDamage = Math.Max((Player.CalculateFallDamage(playerBounce.PlayerVelocityLength) * 0.25f) - 2, 0);
                        // fallDamage is a quarter of the fall damage minus 2, floored at 0.
                        // Example: a fall damage of 20 gives 3, and 8 or less gives none.
                        if (fallDamage > 0)
                        {
                            ObjectData od = ObjectData.Read(playerBounce.Fixture);
                            m_player.RegisterObjectImpact(od, 0, od.Health.CurrentValue, od.Health.CurrentValue, fallDamage, vFall, playerBounce.PlayerPoint);
                        }
                    }
                }
                // Every check consumes all bounce contacts, whether or not a bounce happened.
                m_bounceContactsCount = 0;
            }
        }

        /// <summary>
        /// Calculates a raycast based on the normal of the player's hit with a collision object
        /// </summary>
        /// <param name="bounceContactIndex">The index of the bounce contact in the bounce contacts array</param>
        /// <returns></returns>
        public Vector2 CalculateBounceNormal(int bounceContactIndex)
        {
            // A removed player skips the ray work and keeps the stored normal.
            if (!m_player.IsRemoved)
            {
                AABB aabb = new AABB();

                Fixture fixtureCircle = m_player.GetFixtureCircle();
                AABB.Create(ref aabb, m_player.WorldBody.GetPosition() - QUERY_SIZE_LOWER, m_player.WorldBody.GetPosition() + QUERY_SIZE_UPPER, 0);
                if (!m_bounceFixtureListCreated)
                {
                    Filter filterCircle;

                    //Fetch fixtures to search (no point creating this for each bounce contact)
                    m_fixturesList.Clear();
                    m_player.GetFixtureCircle().GetFilterData(out filterCircle);
                    m_player.WorldBody.GetWorld().QueryAABB((fixture) =>
                    {
                        if (fixture.GetUserData() != null && !fixture.IsSensor())
                        {
                            if (filterCircle.bodyIDToIgnore == null || !filterCircle.bodyIDToIgnore.ContainsKey(fixture.GetBody().BodyID))
                            {
                                ObjectData od;
                                if (m_player.CheckCollisionFixture(fixture, false, out od) && !od.Health.IsEmpty && !od.TerminationInitiated)
                                {
                                    m_fixturesList.Add(fixture);
                                }
                            }
                        }
                        return true;
                    }, ref aabb);

                    m_bounceFixtureListCreated = true;
                }

                //Perform a new velocity nRay calculation for a better bounce!
                Vector2 contactN = m_bounceContacts[bounceContactIndex].WorldNormal;
                Vector2 playerPoint = m_bounceContacts[bounceContactIndex].PlayerPoint;
                Vector2 contactWorldPoint = m_bounceContacts[bounceContactIndex].WorldPoint;
                // The rays run from the player point to 0.08 past the contact along -N, shifted
                // 0.04 to either side along N rotated clockwise.
                Vector2 adjust = contactWorldPoint - contactN * RAY_MAX_CONTINUATION;
                Vector2 toAdd = Vector2.Zero;
                SFDMath.RotateVector90CW(ref contactN, out toAdd);
                Fixture contactHitFixture = null;
                Vector2 hitWPoint = Vector2.Zero;
                Vector2 nRotTest = Vector2.Zero;
                Vector2 realN = m_bounceContacts[bounceContactIndex].WorldNormal;
                GetNRayResult(m_fixturesList, 1, m_bounceContacts[bounceContactIndex].WorldNormal, m_bounceContacts[bounceContactIndex].Fixture, playerPoint, adjust, toAdd, out hitWPoint, out nRotTest, out contactHitFixture);
                Vector2 nRotCW = nRotTest;
                GetNRayResult(m_fixturesList, -1, m_bounceContacts[bounceContactIndex].WorldNormal, m_bounceContacts[bounceContactIndex].Fixture, playerPoint, adjust, toAdd, out hitWPoint, out nRotTest, out contactHitFixture);
                Vector2 nRotCCW = nRotTest;
                SFDMath.RotateVector90CCW(ref nRotCCW, out toAdd);
                // Same rule as in Update: disagreeing side normals keep the stored normal;
                // otherwise it is swapped for any side normal it falls behind.
                if (Vector2.Dot(nRotCW, toAdd) > 0.05f)
                {
                    nRotCCW = realN;
                    nRotCW = realN;
                }
                else
                {
                    SFDMath.RotateVector90CW(ref nRotCCW, out toAdd);
                    if (Vector2.Dot(realN, toAdd) < 0)
                    {
                        realN = nRotCCW;
                    }
                    SFDMath.RotateVector90CCW(ref nRotCW, out toAdd);
                    if (Vector2.Dot(realN, toAdd) < 0)
                    {
                        realN = nRotCW;
                    }
                }
                return realN;
            }
            return m_bounceContacts[bounceContactIndex].WorldNormal;
        }
        /// <summary>
        /// The query box reaches 0.28 from the body position to each side and towards -Y, and 0.56
        /// towards +Y (0.22 * 2 + 0.12).
        /// </summary>
        static Vector2 QUERY_SIZE_LOWER = new Vector2(PlayerContacts.MAX_PLAYER_DIST + 0.06f, PlayerContacts.MAX_PLAYER_DIST + 0.06f);
        static Vector2 QUERY_SIZE_UPPER = new Vector2(PlayerContacts.MAX_PLAYER_DIST + 0.06f, PlayerContacts.MAX_PLAYER_DIST * 2 + 0.12f);
        /// <summary>
        /// Shared by Update and CalculateBounceNormal, which each rebuild it;
        /// m_bounceFixtureListCreated only tracks the bounce rebuild. GetNRayResult considers only
        /// fixtures in this list.
        /// </summary>
        List<Fixture> m_fixturesList = new List<Fixture>(8);
        bool m_bounceFixtureListCreated = false;

        /// <summary>
        /// Attempts to pick the leftmost contact of the player for the purposes of the player having to "walk"
        /// on the ground. Without this, the player would be able to step over 'gaps'
        /// </summary>
        /// <param name="currentSpeed">Current speed of the player!</param>
        /// <param name="walkNormal">The normal of the returned 'walk' contact. Note that it is the normal of the next surface depending on 'currentSpeed', so </param>
        /// <returns>Returns True if there were any contacts found</returns>
        public bool GetWalkContact(ref Vector2 currentSpeed, out Vector2 walkNormal, out Fixture walkFixture, out PlayerContact playerContact)
        {
            // Picks by the sign of world X speed, not by the gravity line. Zero speed, or no
            // contact on the moving side, falls back to the centre contact.
            if (currentSpeed.X > 0 && m_rightMostWalkContact != null)
            {
                // A valid RN returns the contact's own N. LN is returned only when RN is invalid
                // and LN is valid; otherwise N is returned even if it is invalid. The left side
                // mirrors this.
                if (m_rightMostWalkContact.RNIsValid)
                {
                    walkNormal = m_rightMostWalkContact.N;
                }
                else if (m_rightMostWalkContact.LNIsValid)
                {
                    walkNormal = m_rightMostWalkContact.LN;
                }
                else
                {
                    walkNormal = m_rightMostWalkContact.N;
                }
                walkFixture = m_rightMostWalkContact.Fixture;
                playerContact = m_rightMostWalkContact;
                return true;
            }
            else if (currentSpeed.X < 0 && m_leftMostWalkContact != null)
            {
                if (m_leftMostWalkContact.LNIsValid)
                {
                    walkNormal = m_leftMostWalkContact.N;
                }
                else if (m_leftMostWalkContact.RNIsValid)
                {
                    walkNormal = m_leftMostWalkContact.RN;
                }
                else
                {
                    walkNormal = m_leftMostWalkContact.N;
                }
                walkFixture = m_leftMostWalkContact.Fixture;
                playerContact = m_leftMostWalkContact;
                return true;
            }
            else if (m_centerMostWalkContact != null)
            {
                walkNormal = m_centerMostWalkContact.N;
                walkFixture = m_centerMostWalkContact.Fixture;
                playerContact = m_centerMostWalkContact;
                return true;
            }
            // With no walk contact the outputs are UnitY and null, and false is returned.
            walkNormal = Vector2.UnitY;
            walkFixture = null;
            playerContact = null;
            return false;
        }

        /// <summary>
        /// Gets the walk contact normal for the purposes of stopping the player from walking down edges too steep
        /// </summary>
        /// <param name="currentSpeed">Current speed of the player!</param>
        /// <param name="walkNormal">The normal of the returned 'walk' contact. Note that it is the normal of the next surface depending on 'currentSpeed', so </param>
        /// <returns></returns>
        public bool GetWalkNormal(ref Vector2 currentSpeed, out Vector2 walkNormal, out Fixture walkFixture)
        {
            // Same selection as GetWalkContact.
            if (currentSpeed.X > 0 && m_rightMostWalkContact != null)
            {
                if (m_rightMostWalkContact.RNIsValid)
                {
                    walkNormal = m_rightMostWalkContact.N;
                }
                else if (m_rightMostWalkContact.LNIsValid)
                {
                    walkNormal = m_rightMostWalkContact.LN;
                }
                else
                {
                    walkNormal = m_rightMostWalkContact.N;
                }
                walkFixture = m_rightMostWalkContact.Fixture;
                return true;
            }
            else if (currentSpeed.X < 0 && m_leftMostWalkContact != null)
            {
                if (m_leftMostWalkContact.LNIsValid)
                {
                    walkNormal = m_leftMostWalkContact.N;
                }
                else if (m_leftMostWalkContact.RNIsValid)
                {
                    walkNormal = m_leftMostWalkContact.RN;
                }
                else
                {
                    walkNormal = m_leftMostWalkContact.N;
                }
                walkFixture = m_leftMostWalkContact.Fixture;
                return true;
            }
            else if (m_centerMostWalkContact != null)
            {
                walkNormal = m_centerMostWalkContact.N;
                walkFixture = m_centerMostWalkContact.Fixture;
                return true;
            }
            walkNormal = Vector2.UnitY;
            walkFixture = null;
            return false;
        }

        /// <summary>
        /// Gets the walk contact normal for the purposes of stopping the player from walking down edges too steep
        /// </summary>
        /// <param name="currentSpeed">Current speed of the player!</param>
        /// <param name="walkNormal">The normal of the returned 'walk' contact. Note that it is the normal of the next surface depending on 'currentSpeed', so </param>
        /// <returns></returns>
        public bool GetWalkNormal(ref Vector2 currentSpeed, out Vector2 walkNormal, out Fixture walkFixture, out Vector2 walkWorldPoint, out PlayerContact walkContact)
        {
            // Same selection as GetWalkContact; the world point belongs to the returned normal, so
            // a side normal returns LNWorldPoint or RNWorldPoint.
            if (currentSpeed.X > 0 && m_rightMostWalkContact != null)
            {
                if (m_rightMostWalkContact.RNIsValid)
                {
                    walkNormal = m_rightMostWalkContact.N;
                    walkWorldPoint = m_rightMostWalkContact.WorldPoint;
                }
                else if (m_rightMostWalkContact.LNIsValid)
                {
                    walkNormal = m_rightMostWalkContact.LN;
                    walkWorldPoint = m_rightMostWalkContact.LNWorldPoint;
                }
                else
                {
                    walkNormal = m_rightMostWalkContact.N;
                    walkWorldPoint = m_rightMostWalkContact.WorldPoint;
                }
                walkFixture = m_rightMostWalkContact.Fixture;
                walkContact = m_rightMostWalkContact;
                return true;
            }
            else if (currentSpeed.X < 0 && m_leftMostWalkContact != null)
            {
                if (m_leftMostWalkContact.LNIsValid)
                {
                    walkNormal = m_leftMostWalkContact.N;
                    walkWorldPoint = m_leftMostWalkContact.WorldPoint;
                }
                else if (m_leftMostWalkContact.RNIsValid)
                {
                    walkNormal = m_leftMostWalkContact.RN;
                    walkWorldPoint = m_leftMostWalkContact.RNWorldPoint;
                }
                else
                {
                    walkNormal = m_leftMostWalkContact.N;
                    walkWorldPoint = m_leftMostWalkContact.WorldPoint;
                }
                walkFixture = m_leftMostWalkContact.Fixture;
                walkContact = m_leftMostWalkContact;
                return true;
            }
            else if (m_centerMostWalkContact != null)
            {
                walkNormal = m_centerMostWalkContact.N;
                walkFixture = m_centerMostWalkContact.Fixture;
                walkContact = m_centerMostWalkContact;
                walkWorldPoint = m_centerMostWalkContact.WorldPoint;
                return true;
            }
            walkNormal = Vector2.UnitY;
            walkFixture = null;
            walkContact = null;
            walkWorldPoint = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Sets the capacity of the given player contacts array. If the array is smaller than
        /// the desired count it will be resized appropriately.
        /// </summary>
        /// <param name="contactArray">The contact array to modify</param>
        /// <param name="count">The desired length count</param>
        /// <param name="setNewItems">Indicates whether newly created internal array items should be assigned an instance</param>
        private void SetContactsCapacity(ref PlayerContact[] contactArray, int count, bool setNewItems)
        {
            // Growth doubles the current length whatever count asks for. Callers ask for one more
            // slot, which doubling covers for the non-empty arrays used here. Existing instances
            // keep their slots, so references to them stay valid.
            if (contactArray.Length < count)
            {
                count = contactArray.Length * 2;
                PlayerContact[] newCollisionContacts = new PlayerContact[count];
                for (int i = 0; i < count; i++)
                {
                    if (i < contactArray.Length)
                    {
                        newCollisionContacts[i] = contactArray[i];
                    }
                    else if (setNewItems)
                    {
                        // New slots stay null unless setNewItems is true.
                        newCollisionContacts[i] = this.PlayerContactPool.GetFreeItem();
                    }
                }
                contactArray = newCollisionContacts;
            }
        }

        /// <summary>
        /// Sets the capacity of the given player contacts array. If the array is smaller than
        /// the desired count it will be resized appropriately.
        /// </summary>
        /// <param name="contactArray">The contact array to modify</param>
        /// <param name="count">The desired length count</param>
        /// <param name="setNewItems">Indicates whether newly created internal array items should be assigned an instance</param>
        private void SetContactsCapacity(ref PlayerBounceContact[] contactArray, int count, bool setNewItems)
        {
            if (contactArray.Length < count)
            {
                count = contactArray.Length * 2;
                PlayerBounceContact[] newCollisionContacts = new PlayerBounceContact[count];
                for (int i = 0; i < count; i++)
                {
                    if (i < contactArray.Length)
                    {
                        newCollisionContacts[i] = contactArray[i];
                    }
                    else if (setNewItems)
                    {
                        newCollisionContacts[i] = this.PlayerBounceContactPool.GetFreeItem();
                    }
                }
                contactArray = newCollisionContacts;
            }
        }

        /// <summary>
        /// Checks whether the given fixture is valid for feet contact with the player, also acts quite
        /// similarly to RegisterContact
        /// </summary>
        /// <param name="fixture">The fixture to check</param>
        /// <param name="worldPoint">The point in world space where the contact is</param>
        /// <returns></returns>
        public bool IsValidFeetContact(Fixture fixture, out Vector2 worldPoint)
        {
            // A removed player has no feet contacts.
            if (m_player.IsRemoved)
            {
                worldPoint = Vector2.Zero;
                return false;
            }

            if (fixture.GetUserData() != null && !fixture.IsSensor())
            {
                Fixture fixtureCircle = m_player.GetFixtureCircle();
                DistanceInput distInput = new DistanceInput();
                DistanceOutput distOutput;
                SimplexCache cache = new SimplexCache();
                Transform xf;
                fixtureCircle.GetBody().GetTransform(out xf);
                distInput.transformA = xf;
                distInput.proxyA.Set(fixtureCircle.GetShape());
                cache.count = 0;
                fixture.GetBody().GetTransform(out xf);
                distInput.transformB = xf;
                distInput.proxyB.Set(fixture.GetShape());
                Distance.ComputeDistance(out distOutput, out cache, ref distInput);
                distOutput.AddForCircle(fixture);
                // Same 0.22 range as the circle contacts in Update.
                if (distOutput.distance <= MAX_PLAYER_DIST)
                {
                    Vector2 normal = fixtureCircle.GetBody().GetPosition() - distOutput.pointB;
                    normal.Normalize();
                    // A circle centre lying on the closest point gives a NaN normal and no
                    // contact.
                    if (MathUtils.IsValid(normal))
                    {
                        Vector2 gravityNormal = -m_player.GetGravityLineNormal();
                        // 0.38 is about cos 68 degrees, so the normal must be within about 68
                        // degrees of -gravityLineNormal.
                        bool isFeetContact = Vector2.Dot(normal, gravityNormal) > 0.38f;
                        // A feet contact reports a point 0.16 from the body position towards the
                        // fixture, not the fixture's closest point.
                        if (isFeetContact)
                        {
                            //Do not count contacts such as near the chest etc.
                            worldPoint = m_player.WorldBody.GetPosition() - normal * 0.16f;
                        }
                        else
                        {
                            worldPoint = Vector2.Zero;
                        }
                        return isFeetContact;
                    }
                }
            }

            worldPoint = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Sets the time of all contact end times to zero
        /// </summary>
        public void ClearContactTimes()
        {
            // Only the first ContactsCount entries are touched; the rest are stale pool entries.
            for (int i = 0; i < m_contactsCount; i++)
            {
                m_contacts[i].ContactTime = 0;
            }
        }

        /// <summary>
        /// Resets all contact relative positions to the current position of the player. Useful for specifically
        /// registering that the player has changed his position recently and all contacts are considered 'new'.
        /// </summary>
        public void ResetContactRelativePositions()
        {
            // The next Update compares against these positions, so a contact keeps accumulating
            // time unless its fixture moves more than 0.04 per axis relative to the player from
            // now on.
            Vector2 playerPosition = m_player.WorldBody.GetPosition();
            for (int i = 0; i < m_contactsCount; i++)
            {
                if (m_contacts[i].Fixture != null)
                {
                    m_contacts[i].ContactRelativePosition = playerPosition - m_contacts[i].Fixture.GetBody().GetPosition();
                }
            }
        }

        /// <summary>
        /// Checks if the minimum contact time on all contacts exceeds the given time
        /// </summary>
        /// <param name="exceedTime">The time which is the reference</param>
        /// <returns>Returns True if the minimum contact time exceeds the time given</returns>
        public bool CheckMinimumContactTimeExceeds(float exceedTime)
        {
            // The comparison is strict: a minimum of zero, as after a new or lost contact, never
            // exceeds a non-negative time.
            return m_minimumContactTime > exceedTime;
        }

        /// <summary>
        /// Gets the minimum collision time in seconds from all contacts
        /// </summary>
        public float GetMinimumContactTime()
        {
            return m_minimumContactTime;
        }

        /// <summary>
        /// Resolves all current player contacts from the player's fixture circle and rectangle and saves
        /// the results internally for future querying.
        /// </summary>
        public void Update(Vector2 gravityLine, float box2Dtimestep)
        {
            // A removed player keeps the contacts and walk contacts from the last update
            // untouched.
            if (!m_player.IsRemoved)
            {
                ObjectData od;

                DistanceInput distInput = new DistanceInput();
                DistanceOutput distOutput;
                SimplexCache cache;
                Transform xf;
                Filter filterCircle;
                Filter fixtureFilter;

                m_leftMostWalkContact = null;
                m_rightMostWalkContact = null;
                m_centerMostWalkContact = null;

                m_rightCollisionContactsCount = 0;
                m_leftCollisionContactsCount = 0;
                m_topCollisionContactsCount = 0;

                ///
                /// Store all previous original contacts
                /// 
                int originalContactsCount = m_contactsCount;
                this.m_originalContactTimes.Clear();
                for (int i = 0; i < m_contactsCount; i++)
                {
                    PlayerContact originalContact = m_contacts[i];
                    if (originalContact.Fixture != null)
                    {
                        //We only grab the original ContactTime since we have no guarantee that the player hasn't
                        //just been hit by something which pushed him far away. In that case we wish to find the
                        //latest collision time (0)
                        Pair<float, Vector2> originalContactTime = null;
                        if (m_originalContactTimes.TryGetValue(originalContact.Fixture, out originalContactTime))
                        {
                            originalContactTime.ItemA = Math.Min(originalContactTime.ItemA, originalContact.ContactTime);
                        }
                        else
                        {
                            originalContactTime = new Pair<float, Vector2>(originalContact.ContactTime, originalContact.ContactRelativePosition);
                            m_originalContactTimes.Add(originalContact.Fixture, originalContactTime);
                        }
                    }
                }

                m_contactsCount = 0;
                m_minimumContactTime = 0;

                // While riding a rocket the player has no contacts at all; the walk contacts and
                // collision lists are already cleared above.
                if (m_player.RocketRideProjectileWorldID > 0)
                {
                    return;
                }

                // From here gravityLine points opposite to the passed direction. Walkability is
                // measured against this reversed line, and gravityLineNorm, its 90 degree
                // counter-clockwise rotation, decides which side counts as right.
                gravityLine = -gravityLine;
                Fixture plrCircle = m_player.GetFixtureCircle();
                Fixture plrRectangle = m_player.GetFixturePolygon();

                Vector2 gravityLineNorm;
                SFDMath.RotateVector90CCW(ref gravityLine, out gravityLineNorm);

                //Simply get all world objects in the vicinity of the player!
                AABB aabb = new AABB();
                AABB.Create(ref aabb, m_player.WorldBody.GetPosition() - QUERY_SIZE_LOWER, m_player.WorldBody.GetPosition() + QUERY_SIZE_UPPER, 0);

                distInput = new DistanceInput();
                cache = new SimplexCache();

                plrCircle.GetBody().GetTransform(out xf);
                distInput.transformA = xf;
                distInput.proxyA.Set(plrCircle.GetShape());
                m_fixturesList.Clear();
                m_player.GetFixtureCircle().GetFilterData(out filterCircle);
                short checkCollisionFixture = 0;

                // A ray is also cast only while the Y velocity is below -4, so fixtures beyond
                // MAX_PLAYER_DIST along the motion can still register.
                bool performRayCastTest = m_player.WorldBody.GetLinearVelocity().Y < -4;
                bool fixtureRegisteredContact = false; //If the player already registered a contact with this fixture (causes duplicated contacts)
                RayCastInput rci = new RayCastInput();
                RayCastOutput rco;

                Vector2 playerLinearVelocityNormal = -Vector2.UnitY;
                if (performRayCastTest)
                {
                    playerLinearVelocityNormal = Vector2.Normalize(m_player.WorldBody.GetLinearVelocity());
                    if (!MathUtils.IsValid(playerLinearVelocityNormal))
                    {
                        playerLinearVelocityNormal = -Vector2.UnitY;
                    }

                    // The ray starts WorldToBox2D(4) lower in Y. Because the direction is
                    // normalised, the ray is exactly box2Dtimestep long, e.g. 0.016 for a step of
                    // 0.016.
                    rci.p1 = m_player.WorldBody.GetPosition();
                    rci.p2 = m_player.WorldBody.GetPosition() + playerLinearVelocityNormal * box2Dtimestep;
                    rci.p1.Y -= Converter.WorldToBox2D(4);
                    rci.p2.Y -= Converter.WorldToBox2D(4);
                    rci.maxFraction = 1;
                }

                m_player.WorldBody.GetWorld().QueryAABB((fixture) =>
                    {
                        //Find and save all fixtures!
                        if (fixture.GetUserData() != null &
                            !fixture.IsSensor() &
                            !fixture.Equals(plrCircle) &
                            !fixture.Equals(plrRectangle))
                        {
                            //Check b2 collisionFilter flag
                            fixture.GetFilterData(out fixtureFilter);
                            if (!Settings.b2ShouldCollide(m_player.CollisionFilter, fixtureFilter))
                            {
                                //No need to check for this
                                return true;
                            }

                            if (filterCircle.bodyIDToIgnore == null || !filterCircle.bodyIDToIgnore.ContainsKey(fixture.GetBody().BodyID))
                            {
                                fixtureRegisteredContact = false;

                                checkCollisionFixture = 0;

                                od = ObjectData.Read(fixture);
                                if (!od.Health.IsEmpty && !od.TerminationInitiated)
                                {
                                    //Circular fixture test
                                    cache.count = 0;
                                    // Each fixture pair starts from an empty simplex cache.
                                    // transformA is set once from the circle's body and reused for
                                    // the rectangle test.
                                    fixture.GetBody().GetTransform(out xf);
                                    distInput.proxyA.Set(plrCircle.GetShape());
                                    distInput.transformB = xf;
                                    distInput.proxyB.Set(fixture.GetShape());
                                    Distance.ComputeDistance(out distOutput, out cache, ref distInput);
                                    distOutput.AddForCircle(fixture); //For additional functionality to support platform fixtures
                                    // A fixture counts when it is within MAX_PLAYER_DIST (0.22) of
                                    // the circle, or when the fast-fall ray hits it.
                                    if (distOutput.distance <= PlayerContacts.MAX_PLAYER_DIST ||
                                       (performRayCastTest && fixture.RayCast(out rco, ref rci)))
                                    {
                                        //If the player "can touch" the world fixture
                                        //Record the distance difference!
                                        Microsoft.Xna.Framework.Vector2 normal = Vector2.Zero;
                                        // Ray-only hits lie further than 0.22 away, so their
                                        // normal is taken against the fall direction instead of
                                        // from the closest point.
                                        if (distOutput.distance > PlayerContacts.MAX_PLAYER_DIST)
                                        {
                                            //Ray cast contact OR really fast player, make the normal simulate vertical hit
                                            normal = -playerLinearVelocityNormal;
                                        }
                                        else
                                        {
                                            normal = plrCircle.GetBody().GetPosition() - distOutput.pointB;
                                            normal.Normalize();
                                        }
                                        // Normalising a zero vector yields NaN, e.g. when the
                                        // circle centre lies on the closest point; UnitY is used
                                        // then.
                                        if (!MathUtils.IsValid(normal))
                                        {
                                            //can happen on fast platforms?
                                            normal = Vector2.UnitY;
                                        }

                                        //Add this fixture
                                        checkCollisionFixture = m_player.CheckCollisionFixture(fixture, false, out od) ? (short)1 : (short)(-1);
                                        // checkCollisionFixture is 0 when not yet asked, 1 when
                                        // the fixture collides and -1 when it is rejected. Asking
                                        // only once keeps each fixture in m_fixturesList at most
                                        // once.
                                        if (checkCollisionFixture == 1)
                                        {
                                            m_fixturesList.Add(fixture);

                                            //Enlarge array if required
                                            if (m_contacts.Length <= m_contactsCount)
                                            {
                                                this.SetContactsCapacity(ref m_contacts, m_contactsCount + 1, true);
                                            }

                                            RegisterContact(fixture, originalContactsCount, box2Dtimestep, normal, distOutput.pointB, true);
                                            fixtureRegisteredContact = true;
                                        }
                                    }

                                    //Quad fixture test - Only if circle fixture test yielded no results
                                    if (checkCollisionFixture != -1 && m_player.GetFixturePolygonEnabled())
                                    {
                                        // This test also runs after a circle hit, so one fixture
                                        // may give both a circle and a rectangle contact. It is
                                        // skipped only when the fixture was rejected. proxyA is
                                        // replaced here, which is why the circle test sets it
                                        // again for every fixture.
                                        cache.count = 0;
                                        fixture.GetBody().GetTransform(out xf);
                                        distInput.proxyA.Set(plrRectangle.GetShape());
                                        distInput.transformB = xf;
                                        distInput.proxyB.Set(fixture.GetShape());
                                        Distance.ComputeDistance(out distOutput, out cache, ref distInput);
                                        distOutput.AddForCircle(fixture);
                                        // The rectangle must be within MAX_PLAYER_DIST_RECT
                                        // (0.06), much tighter than the circle's 0.22.
                                        if (distOutput.distance <= MAX_PLAYER_DIST_RECT)
                                        {
                                            Vector2 normal = distOutput.pointB - distOutput.pointA;
                                            normal.Normalize();

                                            // Only directions whose dot with the reversed gravity
                                            // line is above -0.1 are kept. The normal is stored
                                            // negated, so it points from the fixture to the player
                                            // like the circle normals.
                                            if (MathUtils.IsValid(normal) && Vector2.Dot(normal, gravityLine) > -0.1f)
                                            {
                                                //Add this fixture
                                                if (checkCollisionFixture == 0)
                                                {
                                                    checkCollisionFixture = m_player.CheckCollisionFixture(fixture, false, out od) ? (short)1 : (short)(-1);
                                                    if (checkCollisionFixture == 1)
                                                    {
                                                        m_fixturesList.Add(fixture);
                                                    }
                                                }

                                                if (checkCollisionFixture == 1)
                                                {
                                                    //Enlarge array if required
                                                    if (m_contacts.Length <= m_contactsCount)
                                                    {
                                                        this.SetContactsCapacity(ref m_contacts, m_contactsCount + 1, true);
                                                    }

                                                    RegisterContact(fixture, originalContactsCount, box2Dtimestep, -normal, distOutput.pointB, false);
                                                    fixtureRegisteredContact = true;
                                                }
                                            }
                                        }
                                    }

                                    // Fixtures still in the snapshot after the query are ones lost
                                    // since the last update, and they drive the reset at the end.
                                    if (fixtureRegisteredContact)
                                    {
                                        //We don't need to solve this stuck issue!
                                        m_originalContactTimes.Remove(fixture);
                                    }
                                }
                            }
                        }
                        return true;
                    }, ref aabb);

                //Do special handling of found normals on all contacts (For example finding the correct normal for walking)
                float walkRightCurrentSign = 0;
                float walkLeftCurrentSign = 0;
                float walkCenterCurrentSign = 0;
                // Each contact gets two side normals from rays that run from the player centre to
                // 0.08 past the contact along -N, shifted 0.04 either way along N rotated
                // clockwise.
                for (int i = 0; i < m_contactsCount; i++)
                {
                    PlayerContact contact = m_contacts[i];
                    Vector2 N = contact.N;
                    Vector2 a = m_player.WorldBody.GetPosition();
                    Vector2 b = contact.WorldPoint - contact.N * RAY_MAX_CONTINUATION;
                    Vector2 toAdd = Vector2.Zero;
                    SFDMath.RotateVector90CW(ref N, out toAdd);
                    
                    Fixture contactHitFixture = null;
                    Vector2 hitWPoint = Vector2.Zero;
                    Vector2 nRotTest = Vector2.Zero;
                    // Sign 1 gives LN and sign -1 gives RN. A ray that hits nothing returns the
                    // sideways direction as its normal.
                    GetNRayResult(m_fixturesList, 1, contact.WorldPoint, contact.Fixture, a, b, toAdd, out hitWPoint, out nRotTest, out contactHitFixture);

                    contact.LN = nRotTest;
                    contact.LNWorldPoint = hitWPoint;

                    GetNRayResult(m_fixturesList, -1, contact.WorldPoint, contact.Fixture, a, b, toAdd, out hitWPoint, out nRotTest, out contactHitFixture);

                    contact.RN = nRotTest;
                    contact.RNWorldPoint = hitWPoint;

                    SFDMath.RotateVector90CCW(ref contact.RN, out toAdd);
                    // If LN leans more than 0.05 along RN's counter-clockwise tangent, both side
                    // normals are replaced by N. Otherwise N is swapped for RN, then for LN,
                    // whenever it has a negative dot with that normal's tangent.
                    if (Vector2.Dot(contact.LN, toAdd) > 0.05f)
                    {
                        contact.RN = contact.N;
                        contact.LN = contact.N;
                    }
                    else
                    {
                        SFDMath.RotateVector90CW(ref contact.RN, out toAdd);
                        if (Vector2.Dot(contact.N, toAdd) < 0)
                        {
                            contact.N = contact.RN;
                        }
                        SFDMath.RotateVector90CCW(ref contact.LN, out toAdd);
                        if (Vector2.Dot(contact.N, toAdd) < 0)
                        {
                            contact.N = contact.LN;
                        }
                    }

                    //Is normal valid
                    contact.RNIsValid = Vector2.Dot(contact.RN, gravityLine) > 0.38f;
                    // 0.38 is about cos 68 degrees, so each of RN, LN and N is walkable when it
                    // lies within about 68 degrees of the reversed gravity line.
                    contact.LNIsValid = Vector2.Dot(contact.LN, gravityLine) > 0.38f;
                    contact.NIsValid = Vector2.Dot(contact.N, gravityLine) > 0.38f;

                    //Also do special calculation on which contact is the leftMost and which is the rightmost when we
                    //are not colliding with a object too close to the player
                    bool isStairContact = false;
                    bool result = false;
                    bool validN = false;
                    Vector2 approachDirection;

                    if (contact.IsCircle)
                    {
                        // While airborne, a contact whose relative velocity along the gravity line
                        // exceeds 1.5 and points against the line is marked a stair contact and
                        // gets no walk role.
                        if (!m_player.HaveTouchedGroundSinceLastInAir)
                        {
                            //If the player is less than a certain angle dependand towards a normal which the friction of the player can
                            //counteract (how much gravity pulls him into the normal) then just let the physics do the rest and ignore this contact!
                            //This progress allows the player to not react to jumps diretly towards the convex point that are floating in the air
                            approachDirection = contact.Fixture.GetBody().GetLinearVelocityFromWorldPoint(contact.WorldPoint) - m_player.WorldBody.GetLinearVelocity();
                            SFDMath.ProjectUonV(ref approachDirection, ref gravityLine, out approachDirection);
                            if (MathUtils.IsValid(approachDirection))
                            {
                                if (approachDirection.Length() > 1.5f)
                                {
                                    approachDirection.Normalize();
                                    if (Vector2.Dot(approachDirection, gravityLine) < 0)
                                    {
                                        isStairContact = true;
                                    }
                                }
                            }
                        }

                        //Patch for standing on conveyor belts
                        od = (ObjectData)contact.Fixture.GetUserData();
                        // Conveyor belts with an ObjectID above 0 are likewise kept out of walk
                        // selection.
                        if (od is SFD.Objects.ObjectConveyorBelt && od.ObjectID > 0)
                        {
                            isStairContact = true;
                        }

                        if (!isStairContact)
                        {
                            Vector2 point1 = m_player.WorldBody.GetPosition();
                            Vector2 point2 = (point1 + gravityLine);
                            if (contact.NIsValid || contact.RNIsValid)
                            {
                                //right direction = walk
                                Vector2 toothColPointNorm = contact.WorldPoint - m_player.WorldBody.GetPosition();
                                toothColPointNorm.Normalize();
                                if (!MathUtils.IsValid(toothColPointNorm))
                                {
                                    toothColPointNorm = Vector2.UnitY;
                                }
                                float vecSignCurrRight = Math.Sign(Vector2.Dot(gravityLineNorm, toothColPointNorm));
                                // distAdj is the distance from the contact point to the gravity
                                // line through the player centre, positive on the gravityLineNorm
                                // side. The largest value wins, so points at 0.10 and 0.15 on that
                                // side select the 0.15 one.
                                float distAdj = SFDMath.GetClosestDistanceToLineFromPoint(point1, point2, contact.WorldPoint, true) * vecSignCurrRight;
                                // The null check takes the first valid contact even when its
                                // distAdj is negative; the initial 0 is not a floor.
                                if (m_rightMostWalkContact == null || distAdj > walkRightCurrentSign)
                                {
                                    m_rightMostWalkContact = contact;
                                    walkRightCurrentSign = distAdj;
                                }
                                validN = true;
                            }
                            if (contact.NIsValid || contact.LNIsValid)
                            {
                                Vector2 toothColPointNorm = contact.WorldPoint - m_player.WorldBody.GetPosition();
                                toothColPointNorm.Normalize();
                                if (!MathUtils.IsValid(toothColPointNorm))
                                {
                                    toothColPointNorm = Vector2.UnitY;
                                }
                                // Mirrors the right case using -gravityLineNorm.
                                float vecSignCurrLeft = Math.Sign(Vector2.Dot(-gravityLineNorm, toothColPointNorm));
                                float distAdj = SFDMath.GetClosestDistanceToLineFromPoint(point1, point2, contact.WorldPoint, true) * vecSignCurrLeft;
                                if (m_leftMostWalkContact == null || distAdj > walkLeftCurrentSign)
                                {
                                    m_leftMostWalkContact = contact;
                                    walkLeftCurrentSign = distAdj;
                                }
                                validN = true;
                            }
                            if (contact.NIsValid)
                            {
                                // The centre contact has the smallest distance to the gravity
                                // line. Circle fixtures subtract their radius, so a round body is
                                // compared by its edge.
                                float distAdj = SFDMath.GetClosestDistanceToLineFromPoint(point1, point2, contact.WorldPoint, true);
                                if (contact.Fixture.ShapeType == ShapeType.Circle)
                                {
                                    distAdj -= ((CircleShape)contact.Fixture.GetShape())._radius;
                                }
                                if (m_centerMostWalkContact == null || distAdj < walkCenterCurrentSign)
                                {
                                    m_centerMostWalkContact = contact;
                                    walkCenterCurrentSign = distAdj;

                                    // od is this contact's data, read at the conveyor check above.
                                    if (od is SFD.Objects.ObjectConveyorBelt)
                                    {
                                        result = true;
                                    }
                                }
                                validN = true;
                            }
                        }
                    }
                    else if (Vector2.Distance(contact.WorldPoint, m_player.WorldBody.GetPosition()) <= PlayerContacts.MAX_PLAYER_DIST)
                    {
                        //Not a circle shape, so we treat all contacts within the distance radius as valid!
                        validN = true;
                    }

                    //Patch feet standing on conveyor belt
                    if (result && m_centerMostWalkContact != null)
                    {
                        // When the new centre contact is a conveyor belt, left and right are
                        // forced onto it too. A later contact in this loop can still replace them.
                        m_rightMostWalkContact = m_centerMostWalkContact;
                        walkRightCurrentSign = walkCenterCurrentSign;

                        m_leftMostWalkContact = m_centerMostWalkContact;
                        walkLeftCurrentSign = walkCenterCurrentSign;
                    }

                    // Walk contacts skip this sorting. Rectangle contacts skip it only when they
                    // lie within 0.22 of the body position, and they never become walk contacts.
                    if (!validN && !isStairContact)
                    {
                        // N within about 18 degrees of -Y (dot 0.95) goes to the top list; the
                        // rest go right or left by their gravityLineNorm side, and a zero sign
                        // goes left. These lists hold references to entries in m_contacts, not
                        // copies.
                        if (Vector2.Dot(contact.N, -Vector2.UnitY) < 0.95f)
                        {
                            //It appears certain contacts won't have Left or Right normals as for instance with the floating mine
                            //There's a guaranteed collision as seen by the native physics but the distance check rejects it due
                            //to the nose being right on the surface
                            Vector2 toothColPointNorm = contact.WorldPoint - m_player.WorldBody.GetPosition();
                            toothColPointNorm.Normalize();
                            if (!MathUtils.IsValid(toothColPointNorm))
                            {
                                toothColPointNorm = Vector2.UnitY;
                            }

                            float vecSignCurrTest = Math.Sign(Vector2.Dot(gravityLineNorm, toothColPointNorm));
                            if (vecSignCurrTest > 0)
                            {
                                if (m_rightCollisionContacts.Length <= m_rightCollisionContactsCount)
                                {
                                    this.SetContactsCapacity(ref m_rightCollisionContacts, m_rightCollisionContactsCount + 1, true);
                                }
                                m_rightCollisionContacts[m_rightCollisionContactsCount] = contact;
                                m_rightCollisionContactsCount++;
                            }
                            else
                            {
                                if (m_leftCollisionContacts.Length <= m_leftCollisionContactsCount)
                                {
                                    SetContactsCapacity(ref m_leftCollisionContacts, m_leftCollisionContactsCount + 1, true);
                                }
                                m_leftCollisionContacts[m_leftCollisionContactsCount] = contact;
                                m_leftCollisionContactsCount++;
                            }
                        }
                        else
                        {
                            if (m_topCollisionContacts.Length <= m_topCollisionContactsCount)
                            {
                                SetContactsCapacity(ref m_topCollisionContacts, m_topCollisionContactsCount + 1, true);
                            }
                            m_topCollisionContacts[m_topCollisionContactsCount] = contact;
                            m_topCollisionContactsCount++;
                        }
                    }
                }

                // A fixture from the last update that was not found again resets the minimum, so
                // CheckMinimumContactTimeExceeds is false after a contact is lost.
                if (m_originalContactTimes.Count > 0)
                {
                    this.m_minimumContactTime = 0;
                }
            }
        }

        /// <summary>
        /// Writes into the pooled entry at m_contactsCount, so callers must grow m_contacts first
        /// to make that index exist.
        /// </summary>
        private void RegisterContact(Fixture fixture, int originalContactsCount, float box2Dtimestep, Vector2 normal, Vector2 worldPoint, bool isCircle)
        {
            Vector2 relativePosition = m_player.WorldBody.GetPosition() - fixture.GetBody().GetPosition();

            //Set the contact!
            PlayerContact contact = m_contacts[m_contactsCount];
            Pair<float, Vector2> originalContactTime = null;
            bool newContact = true;
            // History is only looked up while fewer contacts than last update have been
            // registered. Once this update reaches the previous count, every further contact
            // starts as new.
            if (originalContactsCount > m_contactsCount)
            {
                if (m_originalContactTimes.TryGetValue(fixture, out originalContactTime))
                {
                    //Only "add" contact times to old contacts if the player hasn't moved since the colliding object
                    Vector2 originalRelativePosition = originalContactTime.ItemB;
                    // A contact continues only if the fixture moved no more than RAY_ADJUST_DIST
                    // (0.04) per axis relative to the player. Example: stored (1.00, 0.50) and now
                    // (1.03, 0.49) continues; now (1.05, 0.50) restarts at zero.
                    if (Math.Abs(relativePosition.X - originalRelativePosition.X) <= PlayerContacts.RAY_ADJUST_DIST &&
                        Math.Abs(relativePosition.Y - originalRelativePosition.Y) <= PlayerContacts.RAY_ADJUST_DIST)
                    {
                        newContact = false;
                    }
                }
            }

            // IgnoreSolvingStuckContacts makes every contact count as new, so ContactTime never
            // accumulates while it is set.
            if (newContact || m_player.IgnoreSolvingStuckContacts)
            {
                //This is a new contact!
                contact.ContactTime = 0;
                contact.ContactRelativePosition = relativePosition;
                m_minimumContactTime = 0;

            }
            else
            {
                //Old contact, we need to adjust the ContactTime to the new time
                contact.ContactTime = originalContactTime.ItemA + box2Dtimestep;
                // Zero is treated as unset, so the first continued contact sets the minimum and
                // later ones can only lower it. Example: a stored 0.5 and a step of 0.016 give a
                // ContactTime of 0.516.
                m_minimumContactTime = m_minimumContactTime == 0 ? contact.ContactTime : Math.Min(m_minimumContactTime, contact.ContactTime);
            }

            contact.IsCircle = isCircle;
            contact.N = normal;
            contact.WorldPoint = worldPoint;
            contact.Fixture = fixture;
            m_contactsCount++;
        }

        /// <summary>
        /// Casts one side ray against the given fixtures only; sign 1 or -1 picks the side.
        /// </summary>
        private void GetNRayResult(List<Fixture> fixtures, float sign, Microsoft.Xna.Framework.Vector2 contactWorldPoint, Fixture contactFixture, Microsoft.Xna.Framework.Vector2 rayPointA, Microsoft.Xna.Framework.Vector2 rayPointB, Microsoft.Xna.Framework.Vector2 adjust, out Microsoft.Xna.Framework.Vector2 oHitWorldPoint, out Microsoft.Xna.Framework.Vector2 oHitNormal, out Fixture oHitFixture)
        {
            RayCastOutput rco;
            RayCastInput rci = new RayCastInput();

            // Keeps the nearest hit by ray fraction. The starting 9 is never compared, because the
            // first hit is taken unconditionally.
            float currentBestFraction = 9;
            Fixture fixtureHit = null;
            Vector2 normalHit = Vector2.Zero;
            Vector2 worldPointHit = Vector2.Zero;
            for (int l = 0; l < fixtures.Count; l++)
            {
                Fixture fixturQ = fixtures[l];
                rci.p1 = rayPointA + (adjust * RAY_ADJUST_DIST * sign);
                rci.p2 = rayPointB + (adjust * RAY_ADJUST_DIST * sign);
                rci.maxFraction = 1;
                if (fixturQ.RayCast(out rco, ref rci))
                {
                    if (fixtureHit == null || currentBestFraction > rco.fraction)
                    {
                        fixtureHit = fixturQ;
                        currentBestFraction = rco.fraction;
                        normalHit = rco.normal;
                        worldPointHit = rci.GetHitPosition(rco.fraction);
                    }
                }
            }
            if (fixtureHit != null)
            {
                oHitNormal = normalHit;
                oHitWorldPoint = worldPointHit;
                oHitFixture = fixtureHit;
            }
            else
            {
                // With no hit, the normal is the sideways direction times sign and the point is
                // the contact point shifted 0.04 along it.
                oHitNormal = adjust * sign;
                oHitWorldPoint = contactWorldPoint + (adjust * RAY_ADJUST_DIST * sign);
                oHitFixture = contactFixture;
            }
        }

        //A holder for the fixtures found along the contour used to check the normals
        private Dictionary<Fixture, Pair<float, Vector2>> m_originalContactTimes = new Dictionary<Fixture, Pair<float, Vector2>>();

        //The 'lowest' contact time of all registered contacts, used by the player/physics manager
        private float m_minimumContactTime = 0;
    }
}
