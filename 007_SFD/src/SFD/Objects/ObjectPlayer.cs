/*
 * Links the physics object of a player to the Player instance held in InternalData, and passes
 * drawing, hits, fire and removal on to it. The core is SolveImpactContactHit, which classifies
 * each contact point into an action: none, full land, full-land knockdown or fall. Before applying
 * that action it damages the touched object through CheckObjectImpactDamage. Damage, gibbing and
 * authoritative falls run where GameOwner is not Client, and effects and sounds where it is not
 * Server. Initialize registers the object with the world's TriggerMineObjectsToKeepTrackOf list,
 * and OnRemoveObject unregisters it.
 */
namespace SFD.Objects
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SFD;
    using SFD.Effects;
    using SFD.Projectiles;
    using SFDGameScriptInterface;
    using BodyType = Box2D.XNA.BodyType;
    using CameraMode = SFD.CameraMode;
    using Explosion = SFD.Explosion;
    using Vector2 = Microsoft.Xna.Framework.Vector2;
    using System;
    using System.Runtime.CompilerServices;

    public class ObjectPlayer : ObjectData
    {
        public ObjectPlayer(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            Player internalData = (Player) this.InternalData;
            // After removal the Player is no longer drawn, even though this object can still
            // exist.
            if (!internalData.IsRemoved)
            {
                internalData.Draw(spriteBatch, internalData.DrawColor, ms);
            }
        }

        public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            if (base.GameOwner != GameOwnerEnum.Client)
            {
                Player internalData = (Player) this.InternalData;
                // The knock-back is 7 times the X direction, and 3 plus 5 times the Y direction.
                // For direction (1, 0) at 50% impact the fall velocity is (7, 3) × 0.5 = (3.5,
                // 1.5).
                Vector2 explosionVelocity = new Vector2(explosionData.ExplosionForceDirection.X * 7f, 3f + (explosionData.ExplosionForceDirection.Y * 5f));
                internalData.Fall(explosionVelocity * explosionData.ExplosionImpactPercentage);
                internalData.TakeExplosionDamage(explosionData);
            }
        }

        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            Player internalData = (Player) this.InternalData;
            // Teammates never register a hit, and default effects are suppressed for them too.
            if (!internalData.InSameTeam(player))
            {
                if (e.PlayerHitAction == PlayerHitAction.Punch)
                {
                    if (player.CurrentAction == PlayerAction.JumpAttack)
                    {
                        // When a jump-attack punch comes from an attacker whose Y is more than 0.5
                        // below the target's, it is dropped without a hit and without effects.
                        float heightDifference = player.WorldBody.GetPosition().Y - internalData.WorldBody.GetPosition().Y;
                        if (heightDifference < -0.5f)
                        {
                            e.ShowDefaultEffects = false;
                            return;
                        }
                    }
                    // Damage is applied only on a non-client; every side sets the hit flags so the
                    // local feedback agrees.
                    if (base.GameOwner != GameOwnerEnum.Client)
                    {
                        internalData.HitByMelee(player);
                    }
                    e.HitSomething = true;
                    e.ShowDefaultEffects = false;
                }
                else if (e.PlayerHitAction == PlayerHitAction.Kick)
                {
                    if (base.GameOwner != GameOwnerEnum.Client)
                    {
                        internalData.HitByKick(player);
                    }
                    e.HitSomething = true;
                    e.ShowDefaultEffects = false;
                }
            }
            else
            {
                e.ShowDefaultEffects = false;
                e.HitSomething = false;
            }
        }

        /// <summary>
        /// Returns null when no Player is attached yet.
        /// </summary>
        internal override BaseObject GetScriptBridge()
        {
            if (this.InternalData == null)
            {
                return null;
            }
            return ((Player) this.InternalData).ScriptBridge;
        }

        public override void Initialize()
        {
            this.GameWorld.TriggerMineObjectsToKeepTrackOf.Add(this);
        }

        public override void OnDestroyObject()
        {
            // The Player is gibbed only on a non-client, but both flags are set on every side so
            // it stops drawing and acting.
            if (this.InternalData != null)
            {
                Player internalData = (Player) this.InternalData;
                if (base.GameOwner != GameOwnerEnum.Client)
                {
                    internalData.Gib();
                }
                internalData.IsDead = true;
                internalData.IsRemoved = true;
            }
        }

        public override void OnRemoveObject()
        {
            // Unregistering first keeps trigger mines from tracking an object that is being
            // removed.
            base.GameWorld.TriggerMineObjectsToKeepTrackOf.Remove(this);
            Player internalData = (Player) this.InternalData;
            internalData.IsRemoved = true;
            internalData.IsDead = true;
            if (internalData.GameWorld != null)
            {
                // When a player is removed within 2000 of death while the dynamic camera follows
                // it, a focus point at its centre lasting 2000 keeps the view on that spot.
                if (((internalData.GameOwner != GameOwnerEnum.Server) && (internalData.DeadTime < 2000f)) && ((internalData.GameWorld.GetCameraMode == CameraMode.Dynamic) && internalData.GameWorld.CameraFocusObjects.Contains(this)))
                {
                    internalData.GameWorld.AddCameraFocusPoint(this.GetWorldCenterPosition(), 2000f);
                }
                // The removed player is cleared from every other player's overlap map before it
                // leaves the Players list, so none of them keep a reference to it.
                for (int i = 0; i < internalData.GameWorld.Players.Count; i++)
                {
                    if (internalData.GameWorld.Players[i].CurrentlyOverlappingPlayers.ContainsKey(internalData))
                    {
                        internalData.GameWorld.Players[i].CurrentlyOverlappingPlayers.Remove(internalData);
                    }
                }
                internalData.GameWorld.Players.Remove(internalData);
            }
            base.OnRemoveObject();
        }

        /// <summary>
        /// Returns the strongest outcome of a player hitting another object, and adjusts the
        /// player's damage and velocity. Only Fall and FullLandKnockdown do anything. The result
        /// starts as PlayerDamage when relativeDamage is positive or the flag is set. It becomes
        /// Damaged when a destructible object with a positive player-impact modifier takes damage
        /// above 0. It becomes Destroyed when the object's health ends at or below 0.
        /// </summary>
        private ObjectImpactDamageResult CheckObjectImpactDamage(Player plr, Fixture otherFixture, ObjectData otherObject, Vector2 worldPoint, SolveImpactContactHitAction action, float objectDamage, bool willKnockDownPlayer, float objBreakDamageModifier, Vector2 plrTotalLinearVelocity, ref float relativeDamage, out float objectHealthAfterImpact)
        {
            ObjectImpactDamageResult result = ObjectImpactDamageResult.None;
            plr.WorldBody.GetMass();
            otherFixture.GetBody().GetMass();
            otherFixture.GetBody().GetLinearVelocityFromWorldPoint(worldPoint);
            objectHealthAfterImpact = otherObject.Health.CurrentValue;
            if ((action == SolveImpactContactHitAction.Fall) || (action == SolveImpactContactHitAction.FullLandKnockdown))
            {
                if ((relativeDamage > 0f) || willKnockDownPlayer)
                {
                    result = ObjectImpactDamageResult.PlayerDamage;
                }
                float objectHealthBeforeImpact = otherObject.Health.CurrentValue;
                if (otherObject.Destructable && (otherObject.Tile.Material.Resistance.PlayerImpact.Modifier > 0f))
                {
                    if (objectDamage > 0f)
                    {
                        result = ObjectImpactDamageResult.Damaged;
                    }
                    otherObject.TakePlayerImpactDamage(objectDamage);
                }
                objectHealthAfterImpact = otherObject.Health.CurrentValue;
                if (otherObject.Health.CurrentValue <= 0f)
                {
                    result = ObjectImpactDamageResult.Destroyed;
                    // Breaking through lowers the player's damage, for example 10 × 0.75 = 7.5.
                    // The velocity is cut to 65%, so (10, -20) becomes (6.5, -13).
                    relativeDamage *= objBreakDamageModifier;
                    Vector2 slowedVelocity = plrTotalLinearVelocity * 0.65f;
                    plr.WorldBody.SetLinearVelocity(slowedVelocity);
                }
                // A client predicts the outcome but restores the object's health, so only the
                // non-client result changes it. objectHealthAfterImpact still reports the
                // predicted value.
                if (base.GameOwner == GameOwnerEnum.Client)
                {
                    otherObject.Health.CurrentValue = objectHealthBeforeImpact;
                }
            }
            return result;
        }

        /// <summary>
        /// Runs for each contact of the player's body, and uses the two manifold point states to
        /// find newly added points. It first fixes the air-control base velocity against walls.
        /// Each new point, or each persisting point while RefilterContacts is set, then goes
        /// through several steps: classify the action, damage the other object, apply fall or land,
        /// queue a bounce, adopt the ground velocity and play the landing sound. Nothing is
        /// processed while another player holds this one.
        /// </summary>
        public override void SolveImpactContactHit(Contact contact, ObjectData otherObject, Fixture myFixture, Fixture otherFixture, ref WorldManifold worldManifold, ref FixedArray2<PointState> pointStates, ref Manifold manifold)
        {
            bool hitByMovingObject;
            // True when neither manifold point is newly added.
            bool noPointAdded = !(((PointState) pointStates[0]) == PointState.Add) && !(((PointState) pointStates[1]) == PointState.Add);
            // A new contact with an object that has no health left, or that takes no impact hits,
            // is disabled and nothing else is done.
            if (!noPointAdded && (otherObject.Health.IsEmpty || !otherObject.DoImpactHit))
            {
                contact.SetEnabled(false);
            }
            else
            {
                Player internalData = (Player) this.InternalData;
                if (!noPointAdded && internalData.InAir)
                {
                    // The first manifold point whose state is not Null is used, or the player's
                    // position when both are Null.
                    Vector2 contactPoint = PointState.Null != pointStates[0] ? worldManifold._points[0] : (PointState.Null != pointStates[1] ? worldManifold._points[1] : internalData.WorldBody.GetPosition());
                    // While moving left against left-side contacts, the base X velocity is raised
                    // to the fastest of those surfaces. With base -4 and walls moving at -1 and -6
                    // it becomes -1, so air control cannot push into a wall faster than the wall
                    // moves. The right side below mirrors this with the minimum.
                    if ((internalData.AirControlBaseVelocity.X < 0f) && (internalData.Contacts.LeftCollisionContactsCount > 0))
                    {
                        float leftBaseVelocityX = internalData.AirControlBaseVelocity.X;
                        float leftFixtureVelocityX = 0f;
                        for (int i = 0; i < internalData.Contacts.LeftCollisionContactsCount; i++)
                        {
                            Fixture leftFixture = internalData.Contacts.LeftCollisionContacts[i].Fixture;
                            if (leftFixture != null)
                            {
                                leftFixtureVelocityX = leftFixture.GetBody().GetLinearVelocityFromWorldPoint(contactPoint).X;
                                if (leftFixtureVelocityX > leftBaseVelocityX)
                                {
                                    leftBaseVelocityX = leftFixtureVelocityX;
                                }
                            }
                        }
                        internalData.AirControlBaseVelocity.X = leftBaseVelocityX;
                    }
                    if ((internalData.AirControlBaseVelocity.X > 0f) && (internalData.Contacts.RightCollisionContactsCount > 0))
                    {
                        float rightBaseVelocityX = internalData.AirControlBaseVelocity.X;
                        float rightFixtureVelocityX = 0f;
                        for (int j = 0; j < internalData.Contacts.RightCollisionContactsCount; j++)
                        {
                            Fixture rightFixture = internalData.Contacts.RightCollisionContacts[j].Fixture;
                            if (rightFixture != null)
                            {
                                rightFixtureVelocityX = rightFixture.GetBody().GetLinearVelocityFromWorldPoint(contactPoint).X;
                                if (rightFixtureVelocityX < rightBaseVelocityX)
                                {
                                    rightBaseVelocityX = rightFixtureVelocityX;
                                }
                            }
                        }
                        internalData.AirControlBaseVelocity.X = rightBaseVelocityX;
                    }
                }
                if (internalData.CaughtByPlayerID == 0)
                {
                    for (int k = 0; k <= 1; k++)
                    {
                        // Persisting points are processed again only when RefilterContacts asks
                        // for it.
                        if ((((PointState) pointStates[k]) == PointState.Add) || ((((PointState) pointStates[k]) == PointState.Persist) && internalData.RefilterContacts))
                        {
                            Vector2 contactNormal = worldManifold._normal;
                            // Box2D's world normal points from fixture A to fixture B. For circle
                            // manifolds it is negated when the player's circle is fixture A, so it
                            // points from the other fixture toward the player.
                            if ((ManifoldType.Circles == manifold._type) && (contact.GetFixtureA() == internalData.GetFixtureCircle()))
                            {
                                contactNormal = -contactNormal;
                            }
                            Vector2 feetContactPoint = Vector2.Zero;
                            // normalDotUp ≥ 0.97, within about 14° of the up direction taken from
                            // the gravity line, counts as ground even without a valid feet
                            // contact.
                            float normalDotUp = Vector2.Dot(-internalData.GetGravityLineNormal(), contactNormal);
                            bool isFeetContact = internalData.Contacts.IsValidFeetContact(otherFixture, out feetContactPoint);
                            bool isGroundContact = isFeetContact || (normalDotUp >= 0.97f);
                            // A stored dive-catch velocity takes priority over the velocity from
                            // before the physics step, and both are scaled by
                            // VelocityNetworkFactor.
                            Vector2 playerTotalVelocity = ((Vector2) (internalData.LastCaughtInDiveVelocity.HasValue ? internalData.LastCaughtInDiveVelocity.Value : internalData.PreBox2DLinearVelocity)) * internalData.VelocityNetworkFactor;
                            Vector2 point = worldManifold._points[k];
                            Vector2 linearVelocityFromWorldPoint = otherFixture.GetBody().GetLinearVelocityFromWorldPoint(point);
                            Vector2 relativeLinearVelocity = playerTotalVelocity;
                            bool wasCaughtInDive = internalData.LastCaughtInDiveVelocity.HasValue;
                            // On the server, a player who cannot act and falls faster than -9 has
                            // the impact Y raised by 1, so -12 becomes -11. Only
                            // relativeLinearVelocity is changed.
                            if (((GameOwner == GameOwnerEnum.Server) && !internalData.CanDoPlayerAction()) && (relativeLinearVelocity.Y < -9f))
                            {
                                relativeLinearVelocity.Y++;
                            }
                            // An insta-gib dynamic body never collides with the standing player's
                            // polygon fixture. If the normal points against up (normalDotUp <
                            // -0.6), and the player stands on nothing or on a static body, a
                            // circle contact with a different body gibs the player on the next
                            // update and ends the method.
                            if (otherObject.InstaGibPlayer && (internalData.StandingOnGround && (otherFixture.GetBody().GetType() == BodyType.Dynamic)))
                            {
                                if ((internalData.GetFixturePolygon() == contact.GetFixtureB()) || (internalData.GetFixturePolygon() == contact.GetFixtureA()))
                                {
                                    contact.SetEnabled(false);
                                }
                                if (normalDotUp < -0.6f)
                                {
                                    if ((null == internalData.StandingOnBody) || (internalData.StandingOnBody.GetType() == BodyType.Static))
                                    {
                                        if ((otherFixture.GetBody() != internalData.StandingOnBody) && ((internalData.GetFixtureCircle() == contact.GetFixtureB()) || (internalData.GetFixtureCircle() == contact.GetFixtureA())))
                                        {
                                            contact.SetEnabled(false);
                                            if (GameOwner != GameOwnerEnum.Client)
                                            {
                                                internalData.GibNextUpdate();
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                            // Only the other body's velocity along the contact normal counts, so a
                            // platform sliding sideways under the player adds no impact.
                            SFDMath.ProjectUonV(ref linearVelocityFromWorldPoint, ref contactNormal, out linearVelocityFromWorldPoint);
                            Vector2 impactVelocity = relativeLinearVelocity - linearVelocityFromWorldPoint;
                            if (!MathUtils.IsValid(impactVelocity))
                            {
                                impactVelocity = Vector2.Zero;
                            }
                            float otherBodySpeed = linearVelocityFromWorldPoint.Length();
                            float playerSpeed = relativeLinearVelocity.Length();
                            float impactSpeed = impactVelocity.Length();
                            Vector2 impactDirection = impactVelocity;
                            // Normalizing a zero vector gives NaN in XNA, so a motionless player
                            // falls back to UnitY below.
                            impactDirection.Normalize();
                            Vector2 velocityDirection = relativeLinearVelocity;
                            velocityDirection.Normalize();
                            bool movingAwayFromSurface = false;
                            if (!MathUtils.IsValid(velocityDirection))
                            {
                                velocityDirection = Vector2.UnitY;
                            }
                            float velocityNormalDot = Vector2.Dot(contactNormal, velocityDirection);
                            // A point whose velocity has a component of at least 0.38 along the
                            // normal is skipped completely: no action, no damage, no sound.
                            movingAwayFromSurface = velocityNormalDot >= 0.38f;
                            if (!movingAwayFromSurface)
                            {
                                float breakDamageModifier = 1f;
                                if (Vector2.Dot(impactDirection, velocityDirection) > 0f)
                                {
                                    // The result ranges from 0.5 against a still object to nearly
                                    // 1 when the other body moves much faster. With playerSpeed 12
                                    // and otherBodySpeed 4 it is 1 - (1 - 4/16) × 0.5 = 0.625.
                                    breakDamageModifier = 1f - ((1f - (otherBodySpeed / (playerSpeed + otherBodySpeed))) * 0.5f);
                                }
                                bool isGlancingImpact = false;
                                // A hit counts as glancing only at impact speed 2 or more, with
                                // the velocity within a 0.38 dot of the surface plane.
                                if (impactSpeed >= 2f)
                                {
                                    isGlancingImpact = Math.Abs(Vector2.Dot(velocityDirection, contactNormal)) <= 0.38f;
                                }
                                bool canIgnoreImpact = internalData.CanIgnoreObjectImpact(otherObject);
                                // Being hit by a moving object needs both the object and the
                                // impact above 5.5 and an impact that cannot be ignored. Ground
                                // contacts never count, since standing on a moving platform is not
                                // a hit.
                                hitByMovingObject = ((otherBodySpeed > 5.5f) && (impactSpeed > 5.5f)) && !canIgnoreImpact;
                                if (hitByMovingObject && isGroundContact)
                                {
                                    hitByMovingObject = false;
                                }
                                if (canIgnoreImpact)
                                {
                                    impactSpeed *= 0.5f;
                                }
                                bool forceActionAsFall = false;
                                bool isServerOrLocal = !(GameOwner == GameOwnerEnum.Client) || internalData.IsLocal;
                                bool willKnockDownPlayer = false;
                                SolveImpactContactHitAction action = SolveImpactContactHitAction.None;
                                // objectDamage keeps the full value, while the player's own damage
                                // loses 5.4 unless hit by a moving object. Fall damage 8 leaves
                                // 2.6, and 4 leaves 0.
                                float relativeDamage = Player.CalculateFallDamage(impactSpeed);
                                float objectDamage = relativeDamage;
                                if (!hitByMovingObject)
                                {
                                    relativeDamage = Math.Max(relativeDamage - 5.4f, 0f);
                                }
                                // Precedence: a moving-object hit always gives Fall. Otherwise,
                                // when neither rolling nor diving, a falling, dive-caught or
                                // cloud-guarded dead player gives FullLandKnockdown. Next, an
                                // impact Y of -13.3 or below that is not glancing, or laying on
                                // the ground, gives FullLandKnockdown. Finally, -11 or below that
                                // is not glancing gives FullLand.
                                if (hitByMovingObject)
                                {
                                    action = SolveImpactContactHitAction.Fall;
                                }
                                else if (!internalData.Rolling && !internalData.Diving)
                                {
                                    if (internalData.Falling || wasCaughtInDive || (internalData.IsDead && internalData.PreventFallThroughCloudsActive))
                                    {
                                        action = SolveImpactContactHitAction.FullLandKnockdown;
                                    }
                                    else if (((impactVelocity.Y <= -13.3f) && !isGlancingImpact) || internalData.LayingOnGround)
                                    {
                                        action = SolveImpactContactHitAction.FullLandKnockdown;
                                    }
                                    else if ((impactVelocity.Y <= -11f) && !isGlancingImpact)
                                    {
                                        action = SolveImpactContactHitAction.FullLand;
                                    }
                                }
                                if (!internalData.Diving)
                                {
                                    // A ground contact with no action sets forceActionAsFall,
                                    // which only skips the object damage step below. Otherwise
                                    // fast downward travel, or a disabled player faster than 13.3,
                                    // becomes Fall.
                                    if (action == SolveImpactContactHitAction.None)
                                    {
                                        forceActionAsFall = isGroundContact;
                                        if (!forceActionAsFall && !isGlancingImpact)
                                        {
                                            if ((relativeLinearVelocity.Y <= -13.3f) || (internalData.Disabled && (playerSpeed > Math.Abs((float) -13.3f))))
                                            {
                                                action = SolveImpactContactHitAction.Fall;
                                            }
                                        }
                                    }
                                    else if (!isGroundContact && !internalData.LayingOnGround)
                                    {
                                        action = SolveImpactContactHitAction.Fall;
                                    }
                                }
                                // Any action on a ground contact stops movement and makes the
                                // touched body the one the player stands on.
                                if ((action != SolveImpactContactHitAction.None) & isGroundContact)
                                {
                                    internalData.Movement = PlayerMovement.Idle;
                                    internalData.CurrentTargetSpeed = Vector2.Zero;
                                    internalData.StandingOnBody = otherFixture.GetBody();
                                    internalData.StandingOnGround = true;
                                    internalData.InAir = false;
                                    internalData.Falling = false;
                                }
                                if (isServerOrLocal)
                                {
                                    if ((action == SolveImpactContactHitAction.Fall) || (action == SolveImpactContactHitAction.FullLandKnockdown))
                                    {
                                        if (!hitByMovingObject)
                                        {
                                            // If the other shape's support vertex along the
                                            // manifold normal lies within 0.04 of the contact
                                            // point in both axes, the player hit a corner, and a
                                            // ledge grab check is queued for it.
                                            Vector2 supportVertexLocal = otherFixture.GetShape().GetSupportVertex(manifold._localNormal);
                                            Vector2 supportVertexWorld = otherFixture.GetBody().GetWorldPoint(supportVertexLocal);
                                            Vector2 supportVertexOffset = supportVertexWorld - point;
                                            if ((Math.Abs(supportVertexOffset.X) < 0.04f) && (Math.Abs(supportVertexOffset.Y) < 0.04f))
                                            {
                                                internalData.AddLedgeGrabFixtureCheck(otherFixture, otherFixture.GetShape().GetSupport(manifold._localNormal), supportVertexWorld);
                                            }
                                        }
                                    }
                                }
                                ObjectImpactDamageResult damageResult = ObjectImpactDamageResult.None;
                                // Object damage is checked for every point except a plain ground
                                // contact with no action.
                                if (!forceActionAsFall)
                                {
                                    float objectHealthBeforeImpact = otherObject.Health.CurrentValue;
                                    float objectHealthAfterImpact;
                                    damageResult = this.CheckObjectImpactDamage(internalData, otherFixture, otherObject, point, action, objectDamage, hitByMovingObject, breakDamageModifier, playerTotalVelocity, ref relativeDamage, out objectHealthAfterImpact);
                                    if (damageResult == ObjectImpactDamageResult.Destroyed)
                                    {
                                        // Objects flagged to keep contacts when destroyed leave
                                        // the collision alone. Otherwise the contact is disabled
                                        // and refiltered, and the player is made to fall through
                                        // where the object was.
                                        if (otherObject.ClientSyncEnableContactsOnDestroyedByPlayerImpact)
                                        {
                                            willKnockDownPlayer = false;
                                        }
                                        else
                                        {
                                            willKnockDownPlayer = false;
                                            isGroundContact = false;
                                            contact.SetEnabled(false);
                                            contact.FlagForFiltering();
                                            action = SolveImpactContactHitAction.Fall;
                                            if (GameOwner == GameOwnerEnum.Client)
                                            {
                                                // On a client the broken body is ignored for the
                                                // average latency plus 25, so the player does not
                                                // land on it again before the server removes it.
                                                internalData.StartIgnoreBodyID(otherFixture.GetBody().BodyID, internalData.GetAverageLatencyTime() + 25f);
                                            }
                                        }
                                    }
                                    if (damageResult != ObjectImpactDamageResult.None)
                                    {
                                        // Any non-None result is reported with the player's
                                        // current velocity and position, which can differ from the
                                        // pre-step velocity used for the impact.
                                        Vector2 hitDirection = internalData.WorldBody.GetLinearVelocity() * internalData.VelocityNetworkFactor;
                                        internalData.RegisterObjectImpact(otherObject, objectDamage, objectHealthBeforeImpact, objectHealthAfterImpact, relativeDamage, hitDirection, internalData.WorldBody.GetPosition());
                                    }
                                }
                                switch (action)
                                {
                                    case SolveImpactContactHitAction.Fall:
                                    {
                                        // A moving-object hit gives knock-back, -0.2 × impact
                                        // velocity plus 2.5 up unless already falling or
                                        // dive-caught. An impact of (-10, 0) gives (2, 2.5). Other
                                        // falls use zero and set the knockdown flag.
                                        willKnockDownPlayer = !hitByMovingObject;
                                        Vector2 direction = Vector2.Zero;
                                        if (hitByMovingObject)
                                        {
                                            if (internalData.Falling || wasCaughtInDive)
                                            {
                                                direction = (Vector2) (-impactVelocity * 0.2f);
                                            }
                                            else
                                            {
                                                direction = (Vector2) ((-impactVelocity * 0.2f) + (Vector2.UnitY * 2.5f));
                                            }
                                        }
                                        // The server or the owning client applies the fall and
                                        // forces its position state; other clients only simulate
                                        // it.
                                        if (isServerOrLocal)
                                        {
                                            internalData.Fall(direction);
                                            internalData.ForceServerPositionState();
                                        }
                                        else
                                        {
                                            internalData.SimulateFall(direction);
                                        }
                                        break;
                                    }
                                    case SolveImpactContactHitAction.FullLand:
                                        internalData.PerformFullLand();
                                        break;

                                    case SolveImpactContactHitAction.FullLandKnockdown:
                                        willKnockDownPlayer = true;
                                        internalData.PerformFullLandKnockdown();
                                        // A dead player held by the cloud guard does not adopt the
                                        // cloud's velocity below.
                                        if (internalData.IsDead && (otherFixture.IsCloud() && internalData.PreventFallThroughCloudsActive))
                                        {
                                            isFeetContact = false;
                                        }
                                        break;

                                    default:
                                        break;
                                }
                                // The bounce uses the fresh pre-step velocity, without the dive
                                // velocity or the -9 adjustment.
                                if ((willKnockDownPlayer && (damageResult != ObjectImpactDamageResult.Destroyed)) && !otherObject.IgnoreBounceChecks)
                                {
                                    relativeLinearVelocity = internalData.PreBox2DLinearVelocity * internalData.VelocityNetworkFactor;
                                    playerSpeed = relativeLinearVelocity.Length();
                                    internalData.Contacts.AddBounceContact(otherFixture, point, contactNormal, internalData.WorldBody.GetPosition(), relativeLinearVelocity, velocityDirection, playerSpeed);
                                }
                                // The player takes on the ground velocity at the feet point when
                                // the relative speed check on this fixture passes with 2, unless
                                // this is the body already stood on and its velocity is to be
                                // ignored.
                                if (isFeetContact && (((internalData.StandingOnBody != otherFixture.GetBody()) || !internalData.CheckIgnoreStandingOnBodyVelocity(otherObject)) && internalData.CheckRelativeVelocitySpeedOnFixturePositive(otherFixture, contactNormal, 2f)))
                                {
                                    Vector2 groundVelocity = otherFixture.GetBody().GetLinearVelocityFromWorldPoint(feetContactPoint);
                                    internalData.WorldBody.SetLinearVelocity(groundVelocity);
                                    internalData.AirControlBaseVelocity = groundVelocity;
                                }
                                // The landing sound needs a ground contact above impact speed 4,
                                // and none plays when the object just broke.
                                if ((GameOwner != GameOwnerEnum.Server) && (isGroundContact & (impactSpeed > 4f)) && (damageResult != ObjectImpactDamageResult.Destroyed))
                                {
                                    SoundHandler.PlaySound("PlayerLand", internalData.Position, this.GameWorld);
                                }
                            }
                        }
                    }
                    // Both are cleared once all points of this contact are handled, so later
                    // contacts use the normal velocity and only new points. The insta-gib return
                    // above leaves them as they were.
                    internalData.LastCaughtInDiveVelocity = null;
                    internalData.RefilterContacts = false;
                }
            }
        }

        public override void SetMaxFire()
        {
            // 46 is the ignition cap in TakeFireDamage. The zero-damage call with a huge ignite
            // value sets the inferno state and the burn and smoke timers.
            this.Fire.IgnitionValue = 46f;
            this.TakeFireDamage(0f, 99999f);
            this.StartTrackingFireValues();
        }

        public override void ClearFire()
        {
            Player internalData = (Player) this.InternalData;
            internalData.BurningInferno = false;
            this.Fire.SmokeTime = 0f;
            this.Fire.BurnTime = 0f;
            this.Fire.IgnitionValue = 0f;
        }

        /// <summary>
        /// Fire is worked out only on a non-client. Below 22 the ignite value counts double, so 20
        /// plus an ignite of 3 gives 26, which reaches 22 and sets a 5000 burn time. Reaching 46
        /// caps the value and enters the inferno state once.
        /// </summary>
        public override void TakeFireDamage(float damage, float igniteValue)
        {
            if (base.GameOwner != GameOwnerEnum.Client)
            {
                Player internalData = (Player) this.InternalData;
                if (!internalData.IsDead || !internalData.Burned)
                {
                    float igniteMultiplier = 1f;
                    if (this.Fire.IgnitionValue < 22f)
                    {
                        igniteMultiplier = 2f;
                    }
                    this.Fire.IgnitionValue += igniteValue * igniteMultiplier;
                    if (this.Fire.IgnitionValue >= 46f)
                    {
                        this.Fire.IgnitionValue = 46f;
                        if (!internalData.BurningInferno)
                        {
                            internalData.BurningInferno = true;
                            ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Player set fire rank 2");
                        }
                    }
                    if (this.Fire.IgnitionValue >= 22f)
                    {
                        this.Fire.BurnTime = 5000f;
                    }
                }
                else
                {
                    internalData.BurningInferno = false;
                    if (this.Fire.IgnitionValue > 22f)
                    {
                        this.Fire.IgnitionValue = 22f;
                        this.Fire.BurnTime = 5000f;
                    }
                }
                // Smoke starts at ignition 5, and damage is scaled by the tile's fire resistance
                // modifier only while burning.
                if (this.Fire.IgnitionValue >= 5f)
                {
                    this.Fire.SmokeTime = 3000f;
                }
                if (this.Fire.IsBurning)
                {
                    internalData.TakeFireDamage(damage * base.Tile.Material.Resistance.Fire.Modifier);
                }
            }
        }

        public override bool CanTakeFireDamage
        {
            get
            {
                Player internalData = (Player) this.InternalData;
                return !internalData.Burned;
            }
        }

        public override bool CanBurn
        {
            get
            {
                Player internalData = (Player) this.InternalData;
                return !internalData.Burned;
            }
        }

        /// <summary>
        /// Outcomes of CheckObjectImpactDamage, where a later check overrides an earlier one, so
        /// Destroyed wins.
        /// </summary>
        private enum ObjectImpactDamageResult
        {
            None,
            PlayerDamage,
            Damaged,
            Destroyed
        }

        /// <summary>
        /// Contact actions in SolveImpactContactHit; None means the contact causes no fall or
        /// landing.
        /// </summary>
        private enum SolveImpactContactHitAction
        {
            None,
            FullLandKnockdown,
            FullLand,
            Fall
        }
    }
}
