/*
 * Keeps players placed correctly when a body they touch moves on a client, and runs the whole life
 * of projectiles: creation, lookup, network updates, per-step movement with hit handling, and
 * removal. Created projectiles go into NewProjectiles. Lookup and both removal overloads search
 * Projectiles first and then NewProjectiles. HandleProjectileUpdate sends incoming messages to a
 * server path or a client path depending on GameOwner. On a client, OldProjectiles holds world ids
 * whose removal message came before a matching projectile existed, and UpdateProjectile removes
 * such a projectile once it hits. On a non-client, hit projectiles are queued in
 * RemovedProjectiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Projectiles;
using SFD.Weapons;

namespace SFD
{
    public partial class GameWorld
    {
        #region Body (Block) Interactions

        #region Physics

        #region Update object position check player standing on
        /// <summary>
        /// Works out where the player should be after the body moved from the pose saved in
        /// transformInfo. If the player stands on the body, the player's offset from the old body
        /// position is rotated by the body's angle change and added to the new body position.
        /// Otherwise a player near the body is raycast against the moved body, and on a hit is
        /// placed just outside its surface. The result has DoSync set only when a position was
        /// produced.
        /// </summary>
        private void UpdateObjectPositionCheckPlayerSyncTransform(Body body, Player player, ref BodyDataTransformInfo transformInfo, out PlayerSyncTransformData playerSyncTransformData)
        {
            // The out value starts as "no sync", so every early return below leaves DoSync false
            // with zero vectors and no body.
            playerSyncTransformData = new PlayerSyncTransformData();
            playerSyncTransformData.Position = Vector2.Zero;
            playerSyncTransformData.Velocity = Vector2.Zero;
            playerSyncTransformData.Body = null;
            playerSyncTransformData.DoSync = false;

            // No sync is worked out on the server, for static bodies, or for a null or removed
            // player.
            if (this.GameOwner == GameOwnerEnum.Server || body.GetType() == BodyType.Static || player == null || player.IsRemoved)
            {
                return;
            }


            // Tiny moves are ignored. For example, a body that rotated 0.005 rad and moved 0.005
            // units is skipped, because both values are under 0.01.
            if (Math.Abs(transformInfo.AngleDiff) < 0.01f && SFDMath.CalcSafeLength(transformInfo.PositionDiff) < 0.01f)
            {
                return;
            }

            // The body only matters if at least one non-sensor fixture would collide with the
            // player's filter. Sensors and filtered-out fixtures can neither carry nor push the
            // player.
            bool hasSolidCollisionFilter = false;
            Filter playerFilter = player.CollisionFilter;
            Filter bodyFilter;
            for (Fixture f = body.GetFixtureList(); f != null; f = f.GetNext())
            {
                if (!f.IsSensor())
                {
                    f.GetFilterData(out bodyFilter);
                    if (Settings.b2ShouldCollide(playerFilter, bodyFilter))
                    {
                        hasSolidCollisionFilter = true;
                        break;
                    }
                }
            }

            if (!hasSolidCollisionFilter)
            {
                return;
            }

            Vector2 bodyPosition = body.GetPosition();
            Vector2 playerPosition = player.WorldBody.GetPosition();

            // Standing case: the player is carried along with the body.
            if (player.StandingOnBody == body)
            {
                ObjectData objData = ObjectData.Read(body);
                

                // This is the angle change since the saved pose. With the
                // ClientSyncDisableAnglePositionClippingCheck flag it is forced to 0, so the
                // player's offset is only translated and never rotated.
                float bodyDiffAngle = body.GetAngle() - transformInfo.OriginalAngle;
                if(objData != null && objData.ClientSyncDisableAnglePositionClippingCheck)
                {
                    bodyDiffAngle = 0f;
                }


                // Example with no rotation: the body was at (0,0) and is now at (0.5,0), and the
                // player is at (1,0.2). The offset is (1,0.2), so the synced position becomes
                // (1.5,0.2).
                Vector2 relativePlayerPosition = playerPosition - transformInfo.OriginalPosition;

                Vector2 rotatedPlayerPosition;
                SFDMath.RotatePosition(ref relativePlayerPosition, bodyDiffAngle, out rotatedPlayerPosition);

                playerSyncTransformData.Position = bodyPosition + rotatedPlayerPosition;
                // The body's velocity is taken at the player's new point, so a rotating body gives
                // the tangential velocity at that spot and not just its centre velocity.
                playerSyncTransformData.Velocity = body.GetLinearVelocityFromWorldPoint(playerSyncTransformData.Position);

                // When the player ignores the body's velocity for this object, only Y follows the
                // body. X keeps the player's own position and horizontal velocity.
                if (player.CheckIgnoreStandingOnBodyVelocity(objData))
                {
                    playerSyncTransformData.Position.X = player.WorldBody.GetPosition().X;
                    playerSyncTransformData.Velocity.X = player.WorldBody.GetLinearVelocity().X;
                }


                playerSyncTransformData.Body = body;
                playerSyncTransformData.DoSync = true;
            }
            else
            {
                // Not standing on the body: its AABB is widened to make a generous search box,
                // before any exact raycast is made. It is grown by its own diagonal, by the offset
                // back to the original position, by 0.16 and by the sleep tolerance.
                Vector2 relativePosition = (transformInfo.OriginalPosition - bodyPosition);
                AABB aabb = default(AABB);
                body.GetAABB(ref aabb);
                aabb.Grow((aabb.upperBound - aabb.lowerBound).Length());
                aabb.Grow(ref relativePosition);
                aabb.Grow(0.16f);
                aabb.Grow(Settings.b2_linearSleepTolerance);

                // Players outside this widened box are left alone, and the method falls through to
                // the "no sync" reset at the end.
                if (aabb.Contains(ref playerPosition))
                {
                    ObjectData objData = ObjectData.Read(body);

                    float bodyDiffAngle = body.GetAngle() - transformInfo.OriginalAngle;
                    if(objData != null && objData.ClientSyncDisableAnglePositionClippingCheck)
                    {
                        bodyDiffAngle = 0f;
                    }


                    Vector2 relativePlayerPosition = playerPosition - transformInfo.OriginalPosition;

                    Vector2 rotatedPlayerPosition;
                    SFDMath.RotatePosition(ref relativePlayerPosition, bodyDiffAngle, out rotatedPlayerPosition);

                    // bodyPlayerPosition is where the player would be if carried with the body.
                    // direction points from there to the player's real position, rotated back by
                    // the angle change.
                    Vector2 bodyPlayerPosition = bodyPosition + rotatedPlayerPosition;

                    Vector2 direction = playerPosition - bodyPlayerPosition;
                    SFDMath.RotatePosition(ref direction, -bodyDiffAngle, out direction);


                    // The ray runs from the carried position toward the player and is lengthened
                    // 0.16 past its end. This catches a surface lying right at the player.
                    RayCastInput input = new RayCastInput();
                    float hitFraction = 1f;
                    Vector2 hitPosition = Vector2.Zero;

                    input.maxFraction = 1f;
                    input.p1 = bodyPlayerPosition;
                    input.p2 = bodyPlayerPosition + direction;

                    Vector2 directionN = Vector2.Normalize(input.p2 - input.p1);
                    input.p2 = input.p2 + directionN * 0.16f;

                    RayCastOutput output;
                    // Every solid fixture of this body that collides with the player is tested.
                    // The smallest hit fraction wins, so hitPosition is the nearest surface along
                    // the ray.
                    for (Fixture hitFixture = body.GetFixtureList(); hitFixture != null; hitFixture = hitFixture.GetNext())
                    {
                        if (!hitFixture.IsSensor())
                        {
                            hitFixture.GetFilterData(out bodyFilter);
                            if (Settings.b2ShouldCollide(playerFilter, bodyFilter))
                            {
                                if (hitFixture.RayCast(out output, ref input))
                                {
                                    if (hitFraction > output.fraction)
                                    {
                                        hitFraction = output.fraction;
                                        hitPosition = input.GetHitPosition(hitFraction);
                                    }
                                }
                            }
                        }
                    }


                    // A hit means part of the moved body lies between the carried point and the
                    // player. The player is placed 0.16 back from that surface toward the carried
                    // point.
                    if (hitFraction < 1f)
                    {
                        playerSyncTransformData.Position = hitPosition - directionN * 0.16f;
                        playerSyncTransformData.Velocity = body.GetLinearVelocityFromWorldPoint(playerSyncTransformData.Position);

                        // As in the standing case, X can keep the player's own position and
                        // velocity when the body's velocity is ignored for this object.
                        if (player.CheckIgnoreStandingOnBodyVelocity(objData))
                        {
                            playerSyncTransformData.Position.X = player.WorldBody.GetPosition().X;
                            playerSyncTransformData.Velocity.X = player.WorldBody.GetLinearVelocity().X;
                        }

                        playerSyncTransformData.Body = body;
                        playerSyncTransformData.DoSync = true;
                        return;
                    }
                }

                // Reached when the player is outside the box or the ray hit nothing. The "no sync"
                // defaults are written again, because nothing was found.
                playerSyncTransformData.Position = Vector2.Zero;
                playerSyncTransformData.Velocity = Vector2.Zero;
                playerSyncTransformData.Body = null;
                playerSyncTransformData.DoSync = false;
            }
        }

        #endregion 
        #region Update object position check do sync player transform
        /// <summary>
        /// Moves the player toward the synced position without passing through other geometry. A
        /// world raycast from the current position to the target is cut short at the nearest
        /// colliding fixture. Sensors and the syncing body itself are skipped. The player is then
        /// set there with angle 0.
        /// </summary>
        private void UpdateObjectPositionCheckDoSyncPlayerTransform(Player player, ref PlayerSyncTransformData playerTransformData)
        {
            if(player.IsRemoved)
            {
                return;
            }

            Vector2 relativeSyncedPlayerPosition = playerTransformData.Position - player.WorldBody.GetPosition();

            // A gap under 0.02 units is treated as already in place, and the player is not moved.
            if (SFDMath.CalcSafeLength(relativeSyncedPlayerPosition) < 0.02f)
            {
                //We respect the sync position from the server because it's close enough
                return;
            }
            
            RayCastInput input = new RayCastInput();
            input.p1 = player.WorldBody.GetPosition();
            input.p2 = playerTransformData.Position;
            input.maxFraction = 1f;
            
            Body ignoreBody = playerTransformData.Body;
            // The collision filter is read from the Player stored in the player's
            // ObjectData.InternalData.
            Filter filterPlayer = ((Player)player.ObjectData.InternalData).CollisionFilter;
            Filter filterTestFixture;
            player.WorldBody.GetWorld().RayCast((Fixture testFixture, Vector2 point, Vector2 normal, float rayFraction) =>
            {
                // Returning 1 from the callback leaves the ray unclipped. Sensors, the body being
                // synced and hits beyond the nearest one found so far are passed over this way.
                if (testFixture.IsSensor() | ignoreBody == testFixture.GetBody() | rayFraction > input.maxFraction)
                {
                    return 1f;
                }

                //Filter
                testFixture.GetFilterData(out filterTestFixture);
                if (Settings.b2ShouldCollide(filterPlayer, filterTestFixture))
                {
                    // Clipping to rayFraction and storing it in input.maxFraction keeps the
                    // closest hit. After the cast, maxFraction is 1 if nothing blocked the path.
                    input.maxFraction = rayFraction;
                    return rayFraction;
                }

                return 1f;
            }, input.p1, input.p2);

            //Calculate the safe player position
            Vector2 safePlayerPosition = input.GetHitPosition(input.maxFraction);

            //Move the player creation position backwards a bit to make damage work when close to surface
            if (input.maxFraction < 1f)
            {
                // When blocked, the player is pulled back along the ray by 0.16 * 0.25 = 0.04
                // units, so it stays off the surface. An invalid (zero-length) direction skips the
                // pull-back.
                Vector2 safePlayerPositionDiff = Vector2.Normalize(input.p2 - input.p1);
                if (MathUtils.IsValid(safePlayerPositionDiff))
                {
                    safePlayerPosition -= safePlayerPositionDiff * 0.16f * 0.25f;
                }
            }

            // The transform is set with angle 0, so any rotation of the player body is cleared.
            player.WorldBody.SetTransform(safePlayerPosition, 0f);
        }
        #endregion


        #endregion

        #endregion

        #region Projectile Interractions
        /// <summary>
        /// Projectiles that are searched first by GetProjectile and both RemoveProjectile
        /// overloads.
        /// </summary>
        public List<Projectile> Projectiles { get; set; }
        /// <summary>
        /// Every CreateProjectile overload and SpawnProjectile append here rather than to
        /// Projectiles. Lookups and removals search this list after Projectiles.
        /// </summary>
        private List<Projectile> NewProjectiles { get; set; }
        /// <summary>
        /// Client only: world ids whose Remove message arrived while no matching projectile
        /// existed. UpdateProjectile removes a projectile in this list once it hits.
        /// </summary>
        private List<int> OldProjectiles { get; set; }

        /// <summary>
        /// Pre-increment, so the first id given out is one more than the field's starting value.
        /// For example, a field at 0 yields 1, then 2.
        /// </summary>
        public int GetNextProjectileWorldId()
        {
            m_projectileWorldId++;
            return m_projectileWorldId;
        }

        /// <summary>
        /// senderGameUsers is only passed on the server path. A GameOwner that is neither client
        /// nor server only logs an error.
        /// </summary>
        public void HandleProjectileUpdate(ref NetMessage.ProjectileUpdate.Data[] data, int count, GameUser[] senderGameUsers = null)
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                HandleProjectileUpdateClient(ref data, count);
            }
            else if (this.GameOwner == GameOwnerEnum.Server)
            {
                HandleProjectileUpdateServer(ref data, count, senderGameUsers);
            }
            else
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("{0}: Unhandled GameOwner for GameWorld.HandleProjectileUpdate()", this.GameOwner));
            }
        }

        /// <summary>
        /// Server-side acceptance of client corrections. Remove entries are ignored. Otherwise, for
        /// an existing projectile whose message count is newer and whose ProjectileID is 17, the
        /// projectile is cast to ProjectileBazooka. Its state is corrected only if a sender's
        /// UserIdentifier matches the player riding it.
        /// </summary>
        public void HandleProjectileUpdateServer(ref NetMessage.ProjectileUpdate.Data[] data, int count, GameUser[] senderGameUsers)
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                throw new Exception("Only server is allowed to call GameWorld.HandleProjectileUpdateServer()");
            }

            for (int i = 0; i < count; i++)
            {
                var d = data[i];

                //If the projectile is about to be removed by the client, we don't need to do anything.
                if (d.Remove == false)
                {
                    Projectile projectile = this.GetProjectile(d.WorldID);
                    if (projectile != null)
                    {
                        if (projectile.NetMessageClient.MessageIsNewer(d.MessageCount, true) &&
                            projectile.Properties.ProjectileID == 17)
                        {
                            ProjectileBazooka bazookaRocket = (ProjectileBazooka)projectile;
                            Player ridePlr = bazookaRocket.GetRocketRidePlayer();
                            if (ridePlr != null && senderGameUsers.Any(x => x.UserIdentifier == ridePlr.UserIdentifier)) //Is the client sending the packet the client was sent from?
                            {
                                // dirDot is the cosine between the current and the reported
                                // direction. 1 means the same heading.
                                float dirDot = Vector2.Dot(projectile.Direction, d.Direction);

                                projectile.Velocity = d.Velocity;
                                projectile.DistanceTraveled = d.DistanceTraveled;

                                Vector2 diffPosition = d.Position - projectile.Position;

                                // rocketRadius is the distance the projectile covers in 0.05 s at
                                // its current speed. For example, speed 400 gives 20 units.
                                const float radiusContraint = 0.05f;
                                float rocketRadius = projectile.GetSpeed() * radiusContraint;

                                float posDist = diffPosition.Length();
                                diffPosition.Normalize();

                                float dirDot2 = 1f;

                                if (MathUtils.IsValid(diffPosition))
                                {
                                    dirDot2 = Vector2.Dot(d.Direction, diffPosition);
                                }

                                // Snap straight to the reported position in four cases: the gap is
                                // beyond rocketRadius, the gap is under 1 unit, the heading
                                // changed (dot < 0.98), or the gap is mostly sideways (|dot| <=
                                // 0.7). In these cases catch-up is reset to 1.
                                if (posDist > rocketRadius || posDist < 1f || dirDot < 0.98f || Math.Abs(dirDot2) <= 0.7f)
                                {
                                    projectile.Position = d.Position;
                                    projectile.CatchUpSpeedModifier = 1f;
                                }
                                else
                                {
                                    // Otherwise the gap is closed gradually. Speed is raised when
                                    // the reported position is ahead and lowered when it is
                                    // behind, by posDist * 1.3333334. Example: speed 400,
                                    // InitialSpeed 400, 6 units ahead gives 408, so the modifier
                                    // is 1.02. Six units behind gives 0.98.
                                    const float catchupIntensityModifier = 1.3333334f;

                                    float catchUpDot = Vector2.Dot(diffPosition, projectile.Direction);
                                    float catchUpSpeed = projectile.GetSpeed() + posDist * (Math.Sign(catchUpDot)) * catchupIntensityModifier; //change intensity of this variable to increase catchup position intensity

                                    projectile.CatchUpSpeedModifier = catchUpSpeed / projectile.Properties.InitialSpeed;
                                }
                            }
                            else
                            {
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Server: "));
                            }                            
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies server updates on the client. Remove entries finish or pre-record a projectile.
        /// Unknown ids create a local projectile. Newer messages correct an existing one. Owners of
        /// newly created projectiles get recoil and are brought to the front once each.
        /// </summary>
        private void HandleProjectileUpdateClient(ref NetMessage.ProjectileUpdate.Data[] data, int count)
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                throw new Exception("Only client is allowed to call GameWorld.HandleProjectileUpdateClient()");
            }

            // Collects each distinct owner of a projectile created in this batch. Recoil is then
            // shown once per player even when several projectiles arrive together.
            List<Player> rangedPlayerFireDisplay = new List<Player>();

            for (int i = 0; i < count; i++)
            {
                NetMessage.ProjectileUpdate.Data d = data[i];
                if (d.Remove)
                {
                    Projectile projectile = this.GetProjectile(d.WorldID);
                    if (projectile == null)
                    {
                        // The removal arrived before the projectile exists locally, so its id is
                        // remembered. UpdateProjectile can then remove the projectile when it
                        // hits.
                        OldProjectiles.Add(d.WorldID);
                    }
                    else
                    {
                        // The projectile is stepped once by 0.015 s before being snapped to the
                        // server's final position.
                        UpdateProjectile(projectile, 0.015f);
                        projectile.Position = d.Position;

                        // The server's hit is replayed only when it differs from the local one,
                        // and only for non-player objects. It uses the server's normal and fixture
                        // index.
                        if (projectile.HitObjectID != d.HitObjectID)
                        {
                            ObjectData objectHit = GetObjectDataByID(d.HitObjectID);

                            if (objectHit != null)
                            {
                                if (objectHit.IsPlayer == false)
                                {
                                    projectile.HitNormal = d.HitNormal;
                                    projectile.HitObjectID = d.HitObjectID;
                                    projectile.HitFixtureIndex = d.HitFixtureIndex;
                                    Fixture fixtureHit = objectHit.GetFixtureByIndex(d.HitFixtureIndex);
                                    // An empty fixture id is stored when the fixture index cannot
                                    // be resolved on this client.
                                    projectile.HitFixtureID = fixtureHit != null ? fixtureHit.ID : "";

                                    ProjectileHitEventArgs args = new ProjectileHitEventArgs(fixtureHit, objectHit, false);

                                    // BeforeHitObject can claim the hit through CustomHandled. In
                                    // that case neither the object nor the projectile hit handling
                                    // runs.
                                    projectile.BeforeHitObject(args);
                                    if (!args.CustomHandled)
                                    {
                                        objectHit.ProjectileHit(projectile, args);
                                        projectile.HitObject(objectHit, args);
                                    }
                                }
                            }
                            else
                            {
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "Client: Failed to simulate projectile hit correctly - could not find object hit");
                            }
                        }

                        // The projectile is flagged as hit and removed whether or not the hit
                        // could be replayed.
                        projectile.HitFlag = true;
                        this.RemoveProjectile(projectile);
                    }
                }
                else
                {
                    Projectile projectile = this.GetProjectile(d.WorldID);

                    if (projectile == null)
                    {
                        #region Create new projectile
                        Player pShooter = this.GetPlayer(d.PlayerOwnerID);
                        RWeapon weapon = pShooter != null ? pShooter.GetCurrentRangedWeaponInUse() : null;
                        // Local simulation is capped at 32 units of travel, and the projectile
                        // starts that much short of the reported position. Example:
                        // DistanceTraveled 100 starts it 68 units back along the direction, with
                        // 32 traveled. A value of 20 starts it at the reported position.
                        float maxDistSimulate = d.DistanceTraveled < 32f ? d.DistanceTraveled : 32f;
                        //Keep the max distance traveled created locally and we wait until the next update message to get it to a proper correction 
                        projectile = this.CreateProjectile(d.ProjectileID, weapon, d.WorldID, d.Position - d.Direction * (d.DistanceTraveled - maxDistSimulate), d.Direction, maxDistSimulate, d.PlayerOwnerID);

                        // The deflection value and message count come from the message. The
                        // Projectile-id overload of CreateProjectile does not set the deflection
                        // value.
                        projectile.NextDeflectionValue = d.NextDeflectionValue;
                        projectile.MessageCountReceive = d.MessageCount;
                        projectile.ReadAdditionalData(d.AdditionalData);

                        if (projectile.PlayerOwner != null && rangedPlayerFireDisplay.Contains(projectile.PlayerOwner) == false)
                        {
                            rangedPlayerFireDisplay.Add(projectile.PlayerOwner);
                        }


                        // The drawn weapon type chooses between the owner's handgun and rifle. Any
                        // other drawn type also falls to the rifle slot.
                        RWeapon shooterWeaponInUse = null;

                        if (projectile.PlayerOwner != null)
                        {
                            if (projectile.PlayerOwner.CurrentWeaponDrawn == WeaponItemType.Handgun)
                            {
                                shooterWeaponInUse = projectile.PlayerOwner.CurrentHandgunWeapon;
                            }
                            else
                            {
                                shooterWeaponInUse = projectile.PlayerOwner.CurrentRifleWeapon;
                            }
                        }

                        // With a known weapon, TunnelingPosition is placed behind the projectile
                        // by the muzzle X offset plus the arm length. CheckTunneling is set, so
                        // the next UpdateProjectile runs CheckProjectileTunneling for that step
                        // instead of Update.
                        if (shooterWeaponInUse != null)
                        {
                            projectile.CheckTunneling = true;
                            projectile.TunnelingPosition = projectile.Position - projectile.Direction * (shooterWeaponInUse.Properties.MuzzlePosition.X + projectile.PlayerOwner.GetRangedFireArmLength());
                        }
                        #endregion
                    }
                    else if (projectile.MessageIsNewer(d.MessageCount, true) && projectile.HandleDataMessage(d) == false)
                    {
                        // Reached only for a newer message that the projectile's own
                        // HandleDataMessage did not consume. Its ownership, ignore id, motion and
                        // extra data are taken from the server, and HitFlag is cleared.
                        float dirDot = Vector2.Dot(projectile.Direction, d.Direction);

                        projectile.PlayerOwnerID = d.PlayerOwnerID;
                        projectile.ObjectIDToIgnore = d.ObjectIDToIgnore;
                        projectile.Velocity = d.Velocity;
                        projectile.DistanceTraveled = d.DistanceTraveled;
                        projectile.NextDeflectionValue = d.NextDeflectionValue;
                        projectile.HitFlag = false;
                        projectile.ReadAdditionalData(d.AdditionalData);

                        #region Update projectile pos
                        // Same snap-or-catch-up rule as on the server. The reported position is
                        // applied at once when far, very close, turned or sideways, and otherwise
                        // reached through CatchUpSpeedModifier.
                        Vector2 diffPosition = d.Position - projectile.Position;

                        float rocketRadius = projectile.GetSpeed() * 0.05f;

                        float posDist = diffPosition.Length();
                        diffPosition.Normalize();

                        float dirDot2 = 1f;

                        if (MathUtils.IsValid(diffPosition))
                        {
                            dirDot2 = Vector2.Dot(d.Direction, diffPosition);
                        }

                        if (posDist > rocketRadius || posDist < 1f || dirDot < 0.98f || Math.Abs(dirDot2) <= 0.7f)
                        {
                            projectile.Position = d.Position;
                            projectile.CatchUpSpeedModifier = 1f;
                        }
                        else
                        {
                            const float catchupIntensityModifier = 1.3333334f;
                            float catchUpDot = Vector2.Dot(diffPosition, projectile.Direction);
                            float catchUpSpeed = projectile.GetSpeed() + posDist * (Math.Sign(catchUpDot)) * catchupIntensityModifier; //change intensity of this variable to increase catchup position intensity

                            projectile.CatchUpSpeedModifier = catchUpSpeed / projectile.Properties.InitialSpeed;
                        }
                        #endregion
                    }
                }
            }

            //Final actions to do
            if (rangedPlayerFireDisplay.Count > 0)
            {
                // Each collected owner shows fire recoil once and is added to BringPlayerToFront
                // at most once.
                foreach (var plr in rangedPlayerFireDisplay)
                {
                    plr.ShowRangedWeaponFireRecoil();

                    if (BringPlayerToFront.Contains(plr) == false)
                    {
                        BringPlayerToFront.Add(plr);
                    }
                }
            }

            rangedPlayerFireDisplay.Clear();
            rangedPlayerFireDisplay = null;
        }


        /// <summary>
        /// Searches the active list first and then the newly created list. Returns null when the id
        /// is in neither.
        /// </summary>
        public Projectile GetProjectile(int worldId)
        {
            Projectile projectile = Projectiles.FirstOrDefault(x => x.WorldID == worldId);
            
            if (projectile == default(Projectile))
            {
                var projectileNew = NewProjectiles.FirstOrDefault(o => o.WorldID == worldId);
                return projectileNew;
            }

            return projectile;
        }

        /// <summary>
        /// Removes a projectile from the world. (Returns true if it exists - false otherwise)
        /// </summary>
        /// <param name="projectile"> The projectile to remove. </param>
        public bool RemoveProjectile(Projectile projectile)
        {
            // Matches by reference and removes only the first match. RemovedFlag is set only when
            // the projectile was found in one of the two lists.
            for (int i = 0; i < this.Projectiles.Count; i++)
            {
                if (this.Projectiles[i] == projectile)
                {
                    projectile.RemovedFlag = true;
                    this.Projectiles.RemoveAt(i);
                    return true;
                }
            }

            for (int i = 0; i < NewProjectiles.Count; i++)
            {
                if (NewProjectiles[i] == projectile)
                {
                    projectile.RemovedFlag = true;
                    NewProjectiles.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Removes a projectile from the world by id. (Returns true if it exists - false otherwise)
        /// </summary>
        /// <param name="worldId"></param>
        public bool RemoveProjectile(int worldId)
        {
            // Removes the first projectile with this world id, checking Projectiles before
            // NewProjectiles. Only that one gets RemovedFlag.
            for (int i = 0; i < this.Projectiles.Count; i++)
            {
                if (this.Projectiles[i].WorldID == worldId)
                {
                    this.Projectiles[i].RemovedFlag = true;
                    this.Projectiles.RemoveAt(i);
                    return true;
                }
            }

            for (int i = 0; i < NewProjectiles.Count; i++ )
            {
                if(NewProjectiles[i].WorldID == worldId)
                {
                    NewProjectiles[i].RemovedFlag = true;
                    NewProjectiles.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a new projectile into the world and returns it (projectile can become null if projectileId was invalid).
        /// </summary>
        /// <param name="projectileId"> The id of the new projectile, as seen in ProjectileUtil. </param>
        /// <param name="worldPosition"> The position of the new projectile. </param>
        /// <param name="direction"> The direction of the new projectile. </param>
        /// <param name="ownerPlayerId"> The owner player id (0 = none) of the new projectile. </param>
        public Projectile CreateProjectile(short projectileId, RWeapon firedFromWeapon, Vector2 worldPosition, Vector2 direction, int ownerPlayerId)
        {
            // Gets a fresh world id and starts with zero distance traveled.
            return this.CreateProjectile(projectileId, firedFromWeapon, this.GetNextProjectileWorldId(), worldPosition, direction, 0f, ownerPlayerId);
        }
        /// <summary>
        /// Creates a new projectile into the world and returns it (projectile can become null if projectileId was invalid).
        /// </summary>
        /// <param name="projectileId"> The id of the new projectile, as seen in ProjectileUtil. </param>
        /// <param name="worldId"> The worldId of the new projectile in the world. </param>
        /// <param name="worldPosition"> The position of the new projectile. </param>
        /// <param name="direction"> The direction of the new projectile. </param>
        /// <param name="distanceTraveled"> The distance traveled of the new projectile. </param>
        /// <param name="ownerPlayerId"> The owner player id (0 = none) of the new projectile. </param>
        public Projectile CreateProjectile(short projectileId, RWeapon firedFromWeapon, int worldId, Vector2 worldPosition, Vector2 direction, float distanceTraveled, int ownerPlayerId)
        {
            // The database entry is looked up and its Copy() is configured. An unknown id logs a
            // warning and returns null, and nothing is added.
            Projectile projectile = ProjectileDatabase.GetProjectile(projectileId);
            if (projectile == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "GameWorld.CreateProjectile: Couldn't find projectile with Id " + projectileId);
                return null;
            }
            projectile = projectile.Copy();

            projectile.Position = worldPosition;
            // Velocity is direction times InitialSpeed without normalizing. A direction of length
            // 2 would double the starting speed.
            projectile.Velocity = direction * projectile.Properties.InitialSpeed;
            projectile.DistanceTraveled = distanceTraveled;
            projectile.PlayerOwnerID = ownerPlayerId;
            projectile.WorldID = worldId;
            projectile.GameWorld = this;
            // When the owner is behind a cover object, that object's id becomes ObjectIDToIgnore
            // for this projectile.
            if (projectile.PlayerOwner != null && projectile.PlayerOwner.CoverObject != null)
            {
                projectile.ObjectIDToIgnore = projectile.PlayerOwner.CoverObject.ObjectID;
            }
            projectile.FiredByWeapon(firedFromWeapon);

            NewProjectiles.Add(projectile);
            return projectile;
        }

        public Projectile CreateProjectile(Projectile projectileToCopy, RWeapon firedFromWeapon, Vector2 worldPosition, Vector2 direction, int ownerPlayerId)
        {
            return this.CreateProjectile(projectileToCopy, firedFromWeapon, this.GetNextProjectileWorldId(), worldPosition, direction, 0f, ownerPlayerId);
        }
        /// <summary>
        /// Same setup as the id-based overload, but it copies the given projectile and always gives
        /// it a random NextDeflectionValue. A null source logs a warning and returns null.
        /// </summary>
        public Projectile CreateProjectile(Projectile projectileToCopy, RWeapon firedFromWeapon, int worldId, Vector2 worldPosition, Vector2 direction, float distanceTraveled, int ownerPlayerId)
        {
            if (projectileToCopy == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "GameWorld.CreateProjectile: Couldn't create projectile, projectileToCopy is null");
                return null;
            }
            Projectile projectile = projectileToCopy.Copy();
            projectile.Position = worldPosition;
            projectile.Velocity = direction * projectile.Properties.InitialSpeed;
            projectile.DistanceTraveled = distanceTraveled;
            projectile.PlayerOwnerID = ownerPlayerId;
            projectile.WorldID = worldId;
            projectile.GameWorld = this;
            projectile.NextDeflectionValue = Constants.RANDOM.NextFloat();
            if (projectile.PlayerOwner != null && projectile.PlayerOwner.CoverObject != null)
            {
                projectile.ObjectIDToIgnore = projectile.PlayerOwner.CoverObject.ObjectID;
            }
            projectile.FiredByWeapon(firedFromWeapon);

            NewProjectiles.Add(projectile);
            return projectile;
        }
        #endregion
        #region Entities (Particles)
        #region Projectiles
        #region Removed projectiles
        /// <summary>
        /// Filled by UpdateProjectile on non-clients with projectiles that hit something.
        /// </summary>
        public List<Projectile> RemovedProjectiles { get; set; }
        #endregion


        /// <summary>
        /// Spawns a new projectile into the world.
        /// </summary>
        /// <param name="projectileId"> The id of the new projectile. </param>
        /// <param name="worldPosition"> The position of the new projectile. </param>
        /// <param name="direction"> The direction of the new projectile. </param>
        public void SpawnProjectile(short projectileId, Vector2 worldPosition, Vector2 direction)
        {
            // Spawns an ownerless projectile with a fresh world id and zero distance. A direction
            // that normalizes to an invalid vector falls back to Vector2.UnitX. On the server the
            // new projectile is also written as a single-entry ProjectileUpdate into the
            // multi-packet.
            Projectile projectile = ProjectileDatabase.GetProjectile(projectileId);
            if (projectile == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Warning, "GameWorld.SpawnProjectile: Couldn't find projectile with Id " + projectileId);
                return;
            }
            direction.Normalize();
            if (!MathUtils.IsValid(direction))
            {
                direction = Vector2.UnitX;
            }
            projectile = projectile.Copy();

            projectile.Position = worldPosition;
            projectile.Velocity = direction * projectile.Properties.InitialSpeed;
            projectile.DistanceTraveled = 0f;
            projectile.PlayerOwnerID = 0;
            projectile.WorldID = GetNextProjectileWorldId();
            projectile.GameWorld = this;
            projectile.NextDeflectionValue = Constants.RANDOM.NextFloat();
            if (projectile.PlayerOwner != null && projectile.PlayerOwner.CoverObject != null)
            {
                projectile.ObjectIDToIgnore = projectile.PlayerOwner.CoverObject.ObjectID;
            }
            projectile.FiredByWeapon(null);

            NewProjectiles.Add(projectile);

            if (this.GameOwner == GameOwnerEnum.Server)
            {
                // A one-element array is used because ProjectileUpdate.Write takes an array and a
                // count.
                NetMessage.ProjectileUpdate.Data[] d = new NetMessage.ProjectileUpdate.Data[1];
                d[0] = new NetMessage.ProjectileUpdate.Data();
                d[0].SetData(projectile, projectile.MessageCountSend);
                NetMessage.ProjectileUpdate.Write(ref d, 1, this.GetMultiPacket());
            }
        }


        /// <summary>
        /// Advances one projectile by elapsedSeconds. Until it has hit, it is raycast along its
        /// path and each returned fixture is handled in order, stopping at the first hit. If
        /// nothing stops it, the full-step position and distance are applied, followed by water and
        /// out-of-world checks and queueing for removal. A projectile that has already hit just
        /// counts down to removal.
        /// </summary>
        public void UpdateProjectile(Projectile projectile, float elapsedSeconds)
        {
            // Slow motion scales the step. For example, 0.016 s with SlowmotionFactor 0.5 becomes
            // 0.008 s.
            elapsedSeconds *= projectile.SlowmotionFactor;

            // velStart stores the position at the start of the step. It is passed to deflection
            // checks and restored when the projectile leaves the world.
            Vector2 velStart = projectile.Position;

            if (projectile.HitFlag == false)
            {
                #region Update projectile position - check tunneling
                if (projectile.CheckTunneling)
                {
                    //This will only happened when the projectile is created on the client and they might have been tunneling, or missed a hit
                    CheckProjectileTunneling(projectile);
                }
                else
                {
                    // Update receives the step in milliseconds.
                    projectile.Update(elapsedSeconds * 1000f);
                }
                #endregion

                elapsedSeconds *= projectile.AdjustSpeed();

                // distToTravel includes catch-up, but destPos below uses plain Velocity. Example:
                // speed 400, 0.016 s and modifier 1.02 give 6.528 units of distance.
                float distToTravel = projectile.GetSpeed() * elapsedSeconds * projectile.CatchUpSpeedModifier;
                Vector2 destPos = projectile.Position + projectile.Velocity * elapsedSeconds;
                RayCastInput rci;

                projectile.GetRayCastInput(out rci, elapsedSeconds);

                // The hits along the ray are collected first, then handled in the order they are
                // returned.
                List<KeyValuePair<RayCastOutput, Fixture>> collisions = CheckProjectileHit(projectile, ref rci, true, true, true);

                // These are the values used when nothing stops the projectile: the whole step's
                // distance and end point.
                float newDistanceTraveled = projectile.DistanceTraveled + distToTravel;
                Vector2 newProjPos = destPos;

                //data that is used if projectile goes past a static tile (happend when 2 static tile has exact same corners)
                KeyValuePair<RayCastOutput, Fixture>? lastStaticOutput = null;

                //Finally, let's go through the goodies
                foreach (KeyValuePair<RayCastOutput, Fixture> keyValue in collisions)
                {
                    ObjectData objectData = ObjectData.Read(keyValue.Value);

                    #region Update projectile position
                    float hitFraction = keyValue.Key.fraction;
                    // The hit point is interpolated in Box2D space and converted to world units.
                    // Distance traveled grows by the segment from the current position, so several
                    // pass-through hits accumulate.
                    destPos = (1.0f - hitFraction) * rci.p1 + hitFraction * rci.p2;
                    destPos = Converter.Box2DToWorld(destPos);
                    //Update traveled distance (determines damage)
                    distToTravel = (destPos - projectile.Position).Length();
                    projectile.DistanceTraveled += distToTravel;
                    projectile.Position = destPos;
                    #endregion

                    Fixture fixture = keyValue.Value;

                    projectile.HitObjectID = objectData.ObjectID;
                    projectile.HitNormal = keyValue.Key.normal;
                    projectile.HitFixtureID = keyValue.Value.ID;
                    projectile.HitFixtureIndex = objectData.GetFixtureIndex(keyValue.Value);

                    // A deflecting player stops the loop. The fallback values become the last
                    // segment's length and hit point, not the accumulated total.
                    if (objectData.IsPlayer)
                    {
                        Player player = (Player)objectData.InternalData;
                        if (player.CheckProjectileDeflection(projectile, velStart))
                        {
                            //The projectile deflected - there is no need to keep going through the hit fixture lists
                            // deflect on top of player - reset the information to what it was before hitting the player (prevents distance travel glitch)
                            newDistanceTraveled = distToTravel;
                            newProjPos = destPos;
                            break;
                        }
                        else
                        {
                            // HitFlag is set before HitPlayer. HitPlayer may clear it again, and
                            // the projectile then continues to the next fixture.
                            projectile.HitFlag = true;
                            projectile.HitPlayer(player, objectData);
                            if (projectile.HitFlag)
                            {
                                break;
                            }
                        }

                    }
                    else
                    {
                        bool doStaticFullCheck = true;
                        // A zero-fraction hit on the fixture the projectile already overlapped
                        // last step means it started inside that fixture. It is not hit a second
                        // time.
                        if (keyValue.Key.fraction == 0 && projectile.PreviouslyOverlapFixture == keyValue.Value)
                        {
                            lastStaticOutput = keyValue;
                            projectile.PreviouslyOverlapFixture = keyValue.Value;
                            doStaticFullCheck = false;
                        }

                        // Two close hits on static fixtures of the same tile with the same
                        // material are merged, and the second gets no full hit. This happens only
                        // when the tile allows it. Example: segment 10, fractions 0.3 and 0.5 give
                        // 10 * 0.2 = 2, which is under 20, so they merge.
                        if (lastStaticOutput != null)
                        {
                            if (lastStaticOutput.Value.Value.GetBody().GetType() == BodyType.Static && keyValue.Value.GetBody().GetType() == BodyType.Static)
                            {
                                float fraction1 = lastStaticOutput.Value.Key.fraction;
                                float fraction2 = keyValue.Key.fraction;
                                float fractionDifference = fraction2 - fraction1;

                                if (distToTravel * fractionDifference < 20f)
                                {
                                    ObjectData lastStaticOutputData = ObjectData.Read(lastStaticOutput.Value.Value);
                                    if (lastStaticOutputData.DoMergeProjectileHitsForStaticTiles)
                                    {
                                        if (lastStaticOutputData.Tile.Key == objectData.Tile.Key) //Prevents merging of fixtures from other tiles
                                        {
                                            //When projectile solids needs to be the same for merging fixtures (because projectile does nothing, when hitting no solid tiles)
                                            if (lastStaticOutputData.Tile.GetTileFixtureMaterial((int)lastStaticOutput.Value.Value.TileFixtureIndex) == objectData.Tile.GetTileFixtureMaterial((int)fixture.TileFixtureIndex))
                                            {
                                                doStaticFullCheck = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The current hit becomes the reference for merging the next one and for
                        // the overlap check on the next step.
                        lastStaticOutput = keyValue;
                        projectile.PreviouslyOverlapFixture = keyValue.Value;

                        // Full hit: BeforeHitObject and then the object's ProjectileHit can each
                        // claim the hit through CustomHandled, which skips the strength and absorb
                        // rules.
                        if (doStaticFullCheck)
                        {
                            ProjectileHitEventArgs args = new ProjectileHitEventArgs(fixture, objectData, false);

                            projectile.BeforeHitObject(args);
                            if (!args.CustomHandled)
                            {
                                objectData.ProjectileHit(projectile, args);

                                if (!args.CustomHandled)
                                {
                                    // Object strength is subtracted from the projectile's
                                    // remaining strength. Example: StrengthLeft 10 against
                                    // strength 4 leaves 6, so a destructible object is destroyed
                                    // (not on clients) and the projectile flies on. Against
                                    // strength 12 it leaves -2, and an absorbing fixture stops it.
                                    if (keyValue.Value.ObjectStrength != 0f)
                                    {
                                        projectile.StrengthLeft -= keyValue.Value.ObjectStrength;
                                        if (projectile.StrengthLeft > 0f && objectData.Destructable)
                                        {
                                            if (this.GameOwner != GameOwnerEnum.Client)
                                            {
                                                objectData.Destroy();
                                            }
                                        }
                                        else
                                        {
                                            if (keyValue.Value.AbsorbProjectile)
                                            {
                                                projectile.HitFlag = true;
                                            }
                                        }
                                    }
                                    else if (keyValue.Value.AbsorbProjectile)
                                    {
                                        projectile.HitFlag = true;
                                    }
                                }

                                // A stopping hit calls HitObject once and ends the loop. Otherwise
                                // HitObject still runs for unclaimed hits and may itself stop the
                                // projectile.
                                if (projectile.HitFlag)
                                {
                                    projectile.HitObject(objectData, args);
                                    break;
                                }
                                
                                if (!args.CustomHandled)
                                {
                                    projectile.HitObject(objectData, args);
                                    if (projectile.HitFlag)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Tunneling checks last for one step only.
                projectile.CheckTunneling = false;

                #region Apply new pos or deflect projectile
                if (projectile.HitFlag == false)
                {
                    bool deflected = false;
                    // The |= lets every player check for a deflection, even after an earlier
                    // player already returned true.
                    foreach (Player player in Players)
                    {
                        deflected |= player.CheckProjectileDeflection(projectile, velStart);
                    }

                    if (deflected == false)
                    {
                        // deflect on top of player or object - set the information back to (prevents distance travel glitch)
                        projectile.DistanceTraveled = newDistanceTraveled;
                        projectile.Position = newProjPos;

                        // A projectile flagged InWater stays so until it has gone more than 8
                        // units outside any water zone, counted with the last segment length.
                        if (projectile.InWater && !TestInsideWaterZone(Converter.WorldToBox2D(projectile.Position)))
                        {
                            projectile.OutboundsWaterDistanceTraveled += distToTravel;
                            if (projectile.OutboundsWaterDistanceTraveled > 8f)
                            {
                                projectile.InWater = false;
                                projectile.OutboundsWaterDistanceTraveled = 0.0f;
                            }
                        }
                    }
                }
                #endregion

                #region Outside world check
                if (projectile.HitFlag == false)
                {
                    // The projectile is out of the world at |X| or |Y| of 4000 or more, or when
                    // more than 400 units past the edge of BoundsBorders. RemoveWhenOutsideWorld
                    // decides whether it ends. If it does, the projectile goes back to its start
                    // position and its hit data is cleared before OutsideWorld.
                    if (Math.Abs(projectile.Position.X) >= 4000f || Math.Abs(projectile.Position.Y) >= 4000f || this.BoundsBorders.GetDistanceFromEdge(projectile.Position) > 400f)
                    {
                        if (projectile.RemoveWhenOutsideWorld())
                        {
                            projectile.HitFlag = true;
                            projectile.Position = velStart;
                            projectile.HitObjectID = 0;
                            projectile.HitFixtureID = "";
                            projectile.HitFixtureIndex = -1;
                            projectile.OutsideWorld();
                        }
                    }
                }
                #endregion

                #region Remove projectile check
                // Non-clients queue hit projectiles in RemovedProjectiles. A client removes a hit
                // projectile only if the server's removal already arrived (its id is in
                // OldProjectiles). Otherwise it waits for that message.
                if(this.GameOwner != GameOwnerEnum.Client && projectile.HitFlag)
                {
                    RemovedProjectiles.Add(projectile);
                }
                else if(this.GameOwner == GameOwnerEnum.Client && projectile.HitFlag && this.OldProjectiles.Contains(projectile.WorldID))
                {
                    this.OldProjectiles.Remove(projectile.WorldID);
                    this.RemoveProjectile(projectile);
                }
                #endregion
            }
            else
            {
                //Wait for max 4 seconds
                projectile.WaitTime += elapsedSeconds;
                // A hit projectile waits up to 4 s of slow-motion-scaled time before removal. At
                // 0.016 s per step and factor 1, that is about 250 steps.
                if (projectile.WaitTime > 4.0f)
                {
                    this.RemoveProjectile(projectile);
                }
            }
        }

        /// <summary>
        /// Below 1, the slow-motion slowdown is strengthened by 1.15 with a floor of 0.1. Example:
        /// 0.5 gives 1 - 0.575 = 0.425, and 0.2 gives 0.08, which is raised to 0.1. Values of 1 or
        /// more are returned unchanged.
        /// </summary>
        public float ProjectileUpdateModifier
        {
            get
            {
                if (this.SlowmotionHandler.SlowmotionModifier < 1f)
                {
                    float remainderModifier = 1f - this.SlowmotionHandler.SlowmotionModifier;
                    remainderModifier *= 1.15f;
                    return Math.Max(1f - remainderModifier, 0.1f);
                }
                return this.SlowmotionHandler.SlowmotionModifier;
            }
        }

        #endregion
        #endregion

    }
}
