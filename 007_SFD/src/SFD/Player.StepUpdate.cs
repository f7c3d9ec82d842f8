/*
 * Steps a player's physics around each Box2D world step, and handles ranged weapon firing,
 * reloading and aiming. Before the step, StepPlayerPreBox2DAction refreshes contact, standing and
 * in-air state and switches the rectangle fixture's collision filter. It also cancels gravity
 * while the player is held in place, and writes a target velocity that carries the player along
 * with the body underneath. That velocity is kept in m_setLinearVelocity so
 * StepPlayerPostBox2DAction can reapply it as an average after the step, and UpdateStickyFeet runs
 * on both sides of the step. Reloading is a small state machine over m_reloadCooldown,
 * m_reloadPrepared and Reloading, driven by StartReloadWeapon, UpdateReloading and
 * ReloadAnimationDone, while FireWeapon consumes ammo, tracks burst counters in FireSequence and
 * spawns projectiles, with network updates sent on the server.
 */
using System;
using SFD.Weapons;
using SFD.Effects;
using SFD.Projectiles;
using SFD.Code;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace SFD
{
    public partial class Player 
    {
        #region Player update

        /// <summary>
        /// Runs before the Box2D step. It refreshes state in a fixed order: contacts first, then
        /// standing body, standing on ground, air control, landing and in-air. Ledge grab, gravity
        /// cancelling and the target velocity all read those values, so reordering these calls
        /// would make them act on last step's state.
        /// </summary>
        internal void StepPlayerPreBox2DAction(float box2Dtimestep)
		{
			if (this.IsRemoved)
			{
				return;
			}
			this.UpdateStickyFeet();
			this.m_currentActionTimeBeforeBox2DAction = this.CurrentActionTime;
			this.CheckRepositionToCloud();
			this.m_canLedgeGrabBeforeBox2DStep = this.CanLedgeGrab();
			// This holds the velocity recorded by the previous pre-step call, read before the
			// field is overwritten with the current one. It is the velocity handed on when a dive
			// ends on touching ground.
			Vector2 preBox2DLinearVelocity = this.m_preBox2DLinearVelocity;
			this.m_preBox2DLinearVelocity = this.WorldBody.GetLinearVelocity();
			this.m_preBox2DPosition = this.WorldBody.GetPosition();
			Vector2 gravityLineNormal = this.GetGravityLineNormal();
			this.CheckForceKneel(gravityLineNormal);
			this.UpdateEnableDisableRect();
			this.UpdateContactNormals(gravityLineNormal, box2Dtimestep);
			// For a remote player on a client, these three values are captured before the updates
			// below and restored at the end. The local re-evaluation then steers only this step's
			// physics, and the recomputed values are not kept.
			Body standingOnBody = this.StandingOnBody;
            bool standingOnGround = this.m_states[1];
            bool inAir = this.m_states[0];
			this.UpdateStandingOnBody();
			this.UpdateStandingOnGround();
			this.UpdateAirControlVelocity();
			this.CheckLandingSequence();
			this.UpdateInAir();
			// A remote player on a client who is shown lying down but not standing is made to fall
			// once more than 0.08 Box2D units away from the last ground position.
			if (this.GameOwner == GameOwnerEnum.Client && !this.IsLocal && this.LayingOnGround && !this.StandingOnGround)
			{
				Vector2 toLastOnGroundPosition = this.LastOnGroundPosition - this.WorldBody.GetPosition();
				if (SFDMath.CalcSafeLength(toLastOnGroundPosition) > 0.08f)
				{
					this.SimulateFall();
				}
			}
			// Friction is reset on every pre-step: zero while in air and 0.1 otherwise.
			if (this.InAir)
			{
				this.m_playerFixtureCircle.SetFriction(0f);
			}
			else
			{
				this.m_playerFixtureCircle.SetFriction(0.1f);
			}
			// Only the server or a local player detects new ledge grabs. A remote player on a
			// client only has an existing ledge-grab position updated.
			if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
			{
				this.CheckLedgeGrab(gravityLineNormal, this.WorldBody.GetPosition(), false);
			}
			this.UpdateLedgeGrabPosition(false, gravityLineNormal);
			bool groundedBeforeBox2DStep = false;
			bool crossContact = false;
			// Reports whether the player touches ground now, and through the out values whether it
			// was grounded before the step and whether there is a cross contact.
			bool touchingGround = this.CheckTouchingGround(out groundedBeforeBox2DStep, out crossContact);
			if (touchingGround)
			{
				this.m_haveTouchedGroundSinceLastInAir = true;
				if (this.Diving && (this.GameOwner != GameOwnerEnum.Client || this.IsLocal))
				{
					this.DropGrabbedPlayer(new Vector2?(preBox2DLinearVelocity), false);
					this.Roll(false);
				}
			}
			else if (!this.InAir && this.m_haveTouchedGroundSinceLastInAir && this.Movement != PlayerMovement.Idle && !this.Falling)
			{
				// A moving, non-falling player who is not in air and has touched ground since last
				// airborne still counts as touching. This keeps the ground velocity below applied.
				touchingGround = true;
			}
			// UpdateEnableDisableRect already ran at the top of this method, so this flag disables
			// the rectangle fixture only from the next pre-step on.
			this.m_disableRectTemporarily = crossContact;
			Vector2 objectSpeed = this.CurrentSpeed;
			// Walk speed toward a side that has wall contacts is dropped. For example, X = -3 with
			// a left contact gives zero, so the player does not push into the wall.
			if ((objectSpeed.X < 0f && this.Contacts.LeftCollisionContactsCount > 0) || (objectSpeed.X > 0f && this.Contacts.RightCollisionContactsCount > 0))
			{
				objectSpeed = Vector2.Zero;
			}
			if ((this.StandingOnGround && touchingGround) || this.Climbing || this.RocketRideProjectileWorldID > 0 || this.LedgeGrabbing)
			{
				// A force of minus gravity times mass at the centre cancels gravity for this step.
				// The body then keeps only the velocity set here while grounded, climbing, riding
				// a rocket or ledge grabbing.
				this.WorldBody.ApplyForce(-this.WorldBody.GetWorld().Gravity * this.WorldBody.GetMass(), this.WorldBody.GetWorldCenter());
			}
			// Carries the player with the body under their feet. The target is that body's
			// velocity plus the walk speed turned to follow the walk normal.
			if (this.StandingOnBody != null && this.StandingOnGround && this.m_haveTouchedGroundSinceLastInAir)
			{
				Vector2 targetVelocity;
				Vector2 rotatedSpeed = objectSpeed;
				// When the standing body's velocity is to be ignored, the air control base
				// velocity is used instead, and no walk speed is added.
				if (this.CheckIgnoreStandingOnBodyVelocity(ObjectData.Read(this.StandingOnBody)))
				{
					targetVelocity = this.AirControlBaseVelocity;
				}
				else
				{
					targetVelocity = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
					Vector2 walkNormal;
					Fixture fixture;
					if (this.Contacts.GetWalkNormal(ref this.CurrentSpeed, out walkNormal, out fixture))
					{
						// A circle body's surface moves differently from its centre when it turns.
						// So for circle fixtures, the velocity is sampled one player radius below
						// the centre along the walk normal, at the contact point.
						if (fixture.ShapeType == ShapeType.Circle)
						{
							targetVelocity = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition() - walkNormal * Player.BODY_CIRCLE_RADIUS_BOX2D);
						}
						// Rotates the walk speed by the walk normal's angle minus MAX_AIM_ANGLE,
						// so it runs along the slope. The rotation is zero when the normal's angle
						// equals MAX_AIM_ANGLE.
						SFDMath.RotatePosition(ref rotatedSpeed, (float)Math.Atan2((double)walkNormal.Y, (double)walkNormal.X) - Player.MAX_AIM_ANGLE, out rotatedSpeed);
						targetVelocity += rotatedSpeed;
						// A dead player on a cloud platform with fall-through prevention active is
						// kept on it. Dropping through clouds is blocked for 250, the drop and
						// jump triggers are cleared, X speed is cut to 90% of the current one (2
						// becomes 1.8) and Y is lowered by 0.1.
						if (this.IsDead && fixture.IsCloud() && this.PreventFallThroughCloudsActive)
						{
							this.TimeSequence.TimeDisableDownThroughCloud = 250f;
							this.TimeSequence.TimeTriggerDownThroughCloudsDelay = 0f;
							this.TimeSequence.TimeTriggerJump = 0f;
							this.CloudsDisabled = true;
							targetVelocity.X = this.WorldBody.GetLinearVelocity().X * 0.9f;
							targetVelocity.Y -= 0.1f;
						}
					}
				}
				// Applies only while moving up by more than 0.01, so the sign here is 1. The
				// damping is the gravity line normal times mass times 1.4.
				if (this.WorldBody.GetLinearVelocity().Y > 0.01f)
				{
					float velocitySignY = (float)Math.Sign(this.WorldBody.GetLinearVelocity().Y);
					Vector2 dampingVelocity = gravityLineNormal * this.WorldBody.GetMass() * 1.4f * velocitySignY;
					// If the target is longer than the damping, the damping is simply added.
					// Otherwise the target's projection onto the gravity line normal, scaled by
					// the damping length, is subtracted.
					if (targetVelocity.Length() > dampingVelocity.Length())
					{
						targetVelocity += dampingVelocity;
					}
					else
					{
						Vector2 projectedVelocity;
						SFDMath.ProjectUonV(ref targetVelocity, ref gravityLineNormal, out projectedVelocity);
						projectedVelocity *= dampingVelocity.Length();
						targetVelocity -= projectedVelocity;
					}
				}
				// Each branch also stores the velocity in m_setLinearVelocity, which the post-step
				// reapplies as the average velocity.
				if (touchingGround)
				{
					this.WorldBody.SetLinearVelocity(targetVelocity);
					this.m_setLinearVelocity = targetVelocity;
				}
				else if (!this.m_haveTouchedGroundSinceLastInAir)
				{
					Vector2 linearVelocity = this.WorldBody.GetLinearVelocity();
					linearVelocity.X = targetVelocity.X;
					this.WorldBody.SetLinearVelocity(linearVelocity);
					this.m_setLinearVelocity = linearVelocity;
				}
				else
				{
					this.WorldBody.SetLinearVelocity(targetVelocity);
					this.m_setLinearVelocity = targetVelocity;
				}
			}
			// The player left the ground during this step. Vertical velocity is kept, horizontal
			// velocity becomes the air control base X, and the wall-checked walk speed is added on
			// top.
			if (this.InAir && !this.LedgeGrabbing && this.CurrentAction != PlayerAction.Disabled && groundedBeforeBox2DStep)
			{
				Vector2 airVelocity = this.WorldBody.GetLinearVelocity();
				airVelocity = new Vector2(this.AirControlBaseVelocity.X, airVelocity.Y) + objectSpeed;
				this.WorldBody.SetLinearVelocity(airVelocity);
				this.m_setLinearVelocity = airVelocity;
			}
			if (this.GameOwner == GameOwnerEnum.Client && !this.IsLocal)
			{
				this.StandingOnBody = standingOnBody;
                this.m_states[1] = standingOnGround;
                this.m_states[0] = inAir;
			}
		}

        /// <summary>
        /// Because of the Conditional attribute, calls are dropped unless the DEBUG symbol is
        /// defined. The body is empty.
        /// </summary>
        [Conditional("DEBUG")]
        internal void OutputNewPlayerLinearVelocity(Vector2 newLinearVelocity)
		{
		}

        /// <summary>
        /// Runs after the Box2D step. On ground it reapplies the velocity chosen in the pre-step as
        /// the body's average velocity, then re-runs sticky feet against the new positions. Last,
        /// it records StandingOnGround as it was at this step.
        /// </summary>
        internal void StepPlayerPostBox2DAction()
		{
			this.CheckLedgeGrabFixtures();
			this.Contacts.CheckBounceContacts();
			this.CheckThrowableDisarmQueued();
			this.HandleRegisteredObjectImpacts();
			if (!this.InAir)
			{
				this.WorldBody.SetAverageLinearVelocity(this.m_setLinearVelocity);
			}
			this.UpdateStickyFeet();
			this.StandingOnGroundBox2DStep = this.StandingOnGround;
		}

        /// <summary>
        /// Keeps the player attached to a standing body whose ObjectData has StickyFeet set. It
        /// acts when that body's velocity changed by more than 0.2 on either axis since the last
        /// correction, or when the feet drift more than 0.22 from the walked fixture. It then
        /// corrects the position and sets the velocity to the body's point velocity plus the
        /// slope-rotated walk speed.
        /// </summary>
        private void UpdateStickyFeet()
		{
			if (!this.m_haveTouchedGroundSinceLastInAir || this.StandingOnBody == null || this.IsRemoved)
			{
				return;
			}
			ObjectData objectData = ObjectData.Read(this.StandingOnBody);
			Vector2 walkNormal;
			Fixture fixture;
			if (!objectData.StickyFeet || objectData.IsDisposed || !this.Contacts.GetWalkNormal(ref this.CurrentSpeed, out walkNormal, out fixture))
			{
				return;
			}
			Vector2 linearVelocityFromWorldPoint = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
			// m_standingOnBodyVelocity is the body velocity stored by the last correction. A jump
			// from (1,0) to (1.3,0), for example, counts as a change.
			Vector2 velocityDifference = this.m_standingOnBodyVelocity - linearVelocityFromWorldPoint;
			bool bodyVelocityChanged = Math.Abs(velocityDifference.X) > 0.2f || Math.Abs(velocityDifference.Y) > 0.2f;
			bool feetSeparated = false;
			if (!this.InAir && !bodyVelocityChanged)
			{
				Fixture fixtureCircle = this.GetFixtureCircle();
				DistanceInput distanceInput = default(DistanceInput);
				DistanceOutput distanceOutput;
				SimplexCache cache;
				// A zero count makes the distance query start without reusing an earlier simplex.
				cache.count = 0;
				Transform transform;
				fixtureCircle.GetBody().GetTransform(out transform);
				distanceInput.transformA = transform;
				distanceInput.proxyA.Set(fixtureCircle.GetShape());
				fixture.GetBody().GetTransform(out transform);
				distanceInput.proxyA.Set(fixtureCircle.GetShape());
				distanceInput.transformB = transform;
				distanceInput.proxyB.Set(fixture.GetShape());
				Distance.ComputeDistance(out distanceOutput, out cache, ref distanceInput);
				distanceOutput.AddForCircle(fixture);
				if (distanceOutput.distance > 0.22f)
				{
					feetSeparated = true;
				}
			}
			if (!bodyVelocityChanged && !feetSeparated)
			{
				return;
			}
			Vector2 correctionDirection = Microsoft.Xna.Framework.Vector2.Normalize(velocityDifference);
			Vector2 stickyPosition = this.StandingOnBody.GetWorldPoint(this.m_standingOnBodyRelativePosition);
			if (!feetSeparated)
			{
				// Only the part of the offset to the stored attach point that lies along the
				// velocity change is applied, so the player is not pulled sideways along the
				// surface.
				Vector2 positionCorrection = stickyPosition - this.WorldBody.GetPosition();
				SFDMath.ProjectUonV(ref positionCorrection, ref correctionDirection, out positionCorrection);
				this.WorldBody.SetTransform(this.WorldBody.GetPosition() + positionCorrection, 0f);
			}
			else
			{
				// When the feet have drifted, a ray 0.32 units straight down is cast against the
				// walked fixture. On a hit, the body is placed one body radius above the hit
				// point.
				RayCastInput rayCastInput = default(RayCastInput);
				rayCastInput.maxFraction = 1f;
				rayCastInput.p1 = this.WorldBody.GetPosition();
				rayCastInput.p2 = this.WorldBody.GetPosition() + new Vector2(0f, -0.32f);
				RayCastOutput rayCastOutput;
				if (fixture.RayCast(out rayCastOutput, ref rayCastInput))
				{
					this.WorldBody.SetTransform(rayCastInput.GetHitPosition(rayCastOutput.fraction) + new Vector2(0f, Player.BODY_CIRCLE_RADIUS_BOX2D), 0f);
				}
			}
			Vector2 walkSpeed = this.CurrentSpeed;
			if ((walkSpeed.X < 0f && this.Contacts.LeftCollisionContactsCount > 0) || (walkSpeed.X > 0f && this.Contacts.RightCollisionContactsCount > 0))
			{
				walkSpeed = Vector2.Zero;
			}
			Vector2 rotatedWalkSpeed = walkSpeed;
			SFDMath.RotatePosition(ref rotatedWalkSpeed, (float)Math.Atan2((double)walkNormal.Y, (double)walkNormal.X) - Player.MAX_AIM_ANGLE, out rotatedWalkSpeed);
			this.WorldBody.SetLinearVelocity(linearVelocityFromWorldPoint + rotatedWalkSpeed);
			// Stored so the next call can detect the next change in the body's velocity.
			this.m_standingOnBodyVelocity = linearVelocityFromWorldPoint;
		}

        /// <summary>
        /// Once m_repositionToCloudCounter exceeds 1 while the player is moving on a body with a
        /// cloud fixture, the player is lifted by one world unit converted to Box2D units, keeping
        /// the angle. The counter is then reset.
        /// </summary>
        private void CheckRepositionToCloud()
		{
			if (this.m_repositionToCloudCounter > 1 && this.StandingOnBody != null && this.Movement != PlayerMovement.Idle)
			{
				ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Repositioning player to clound");
				for (Fixture fixture = this.StandingOnBody.GetFixtureList(); fixture != null; fixture = fixture.GetNext())
				{
					if (fixture.IsCloud())
					{
						Vector2 upDirection = Microsoft.Xna.Framework.Vector2.UnitY;
						this.WorldBody.SetTransform(this.WorldBody.GetPosition() + upDirection * Converter.ConvertWorldToBox2D(1f), this.WorldBody.GetAngle());
						break;
					}
				}
				this.m_repositionToCloudCounter = 0;
			}
            // The counter survives only while it keeps rising between calls and the player stands
            // on a body. For example, going from 1 to 2 keeps it, and the next call with 2
            // triggers the lift. An unchanged value or no standing body resets it to zero.
            if (StandingOnBody == null || m_repositionToCloudCounter == m_repositionToCloudCounterOldCounter)
            {
                m_repositionToCloudCounter = 0;
            }
            m_repositionToCloudCounterOldCounter = m_repositionToCloudCounter;
        }

        /// <summary>
        /// The rectangle fixture stops colliding in every low, grabbed, carried or temporarily
        /// flagged state listed here, and collides again otherwise.
        /// </summary>
        internal void UpdateEnableDisableRect()
        {
			if (this.m_disableRectTemporarily || this.LayingOnGround || this.Diving || this.Falling || this.Crouching || this.Rolling || this.ForceKneel || this.LedgeGrabbing || this.CaughtByPlayerID != 0 || this.RocketRideProjectileWorldID != 0)
			{
				this.DisableRectFixture();
				return;
			}
			this.EnableRectFixture();
        }

        internal void UpdateContactNormals(Vector2 gravityLine, float box2Dtimestep)
		{
			if (this.IsRemoved)
			{
				return;
			}
			this.Contacts.Update(gravityLine, box2Dtimestep);
		}

        /// <summary>
        /// Filter data is swapped only on a real state change, tracked by m_polygonFixtureEnabled,
        /// so repeated calls cost nothing.
        /// </summary>
        private void EnableRectFixture()
        {
			if (!this.m_polygonFixtureEnabled)
			{
				this.m_playerFixturePolygon.SetFilterData(ref this.m_playerFilterCollision);
				this.m_polygonFixtureEnabled = true;
			}
        }

        private void DisableRectFixture()
        {
			if (this.m_polygonFixtureEnabled)
			{
				this.m_playerFixturePolygon.SetFilterData(ref this.m_playerFilterNoCollision);
				this.m_polygonFixtureEnabled = false;
			}
        }

        private void Player_SecondSubAnimationFrameEvent(AnimationEvent animationEvent, int subAnimation)
        {
            this.HandleAnimationMainEven(animationEvent, subAnimation);
        }

        /// <summary>
        /// Returns false only for a missile whose hold status is None while the player is rolling
        /// or diving. Every other case counts as a hit.
        /// </summary>
        public bool TestMissileHit(ObjectData od)
        {
            if (od.MissileData != null && od.MissileData.Status == MissileHoldStatus.None)
            {
                if (this.Rolling || this.Diving)
                {
                    return false;
                }
            }
            return true;
        }

        public bool TestProjectileHit(Projectile projectile)
        {
			bool alreadyMissed = false;
			// Walks backward so RemoveAt does not skip entries. While scanning, it drops missed
			// projectiles that have been flagged as removed.
			for (int i = this.m_projectileMissed.Count - 1; i >= 0; i--)
			{
				if (this.m_projectileMissed[i] == projectile)
				{
					alreadyMissed = true;
				}
				else if (this.m_projectileMissed[i].RemovedFlag)
				{
					this.m_projectileMissed.RemoveAt(i);
				}
			}
			// A projectile that was dodged once keeps missing this player for as long as it stays
			// in the list.
			if (alreadyMissed)
			{
				return false;
			}
			if (this.Rolling || this.Diving)
			{
				// The projectile hits when the roll is above DodgeChance. With DodgeChance 0.3, a
				// roll of 0.5 hits, while 0.2 misses and is remembered.
				if (Constants.RANDOM.NextDouble() > (double)projectile.Properties.DodgeChance)
				{
					return true;
				}
				this.m_projectileMissed.Add(projectile);
				return false;
			}
			return true;
        }
        #endregion

        #region Weapon handling

        /// <summary>
        /// Checked in ReloadAnimationDone, where it stops further rounds from being loaded after
        /// the current one.
        /// </summary>
        public void StopReloadWeapon()
        {
            this.m_abortReloading = true;
        }

        /// <summary>
        /// Arms a reload and ticks it once. If an auto reload was pending, the wait is
        /// AUTO_RELOAD_COOLDOWN. Otherwise a non-positive cooldown becomes 1, so the tick of 1
        /// brings it to zero and the reload starts at once.
        /// </summary>
        public void StartReloadWeapon()
        {
            if (!this.CanReload())
			{
				return;
			}
			RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
			if (currentRangedWeaponInUse == null)
			{
				return;
			}
			if (this.AutoReloadWeapon)
			{
				this.m_reloadCooldown = Player.AUTO_RELOAD_COOLDOWN;
			}
			this.AutoReloadWeapon = false;
			this.m_reloadPrepared = true;
			this.m_abortReloading = false;
			if (this.m_reloadCooldown <= 0f)
			{
				this.m_reloadCooldown = 1f;
			}
			this.UpdateReloading(1f);
        }

        /// <summary>
        /// Finishes one reload cycle. If the weapon can still reload, one reload is done and,
        /// unless aborted, the next cycle is prepared with a new upper animation. Otherwise the
        /// reload state is cleared and the weapon is told its animation finished. In every path
        /// with a weapon, the weapon's post-reload cooldown is set.
        /// </summary>
        public void ReloadAnimationDone()
        {
			RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
			if (currentRangedWeaponInUse == null)
			{
				this.m_reloadPrepared = false;
				this.Reloading = false;
				return;
			}
			if (!currentRangedWeaponInUse.CanReload())
			{
				this.m_reloadPrepared = false;
				this.Reloading = false;
				this.ReloadingToggle = !this.ReloadingToggle;
				currentRangedWeaponInUse.OnReloadAnimationFinished(this);
				this.FireSequence.WeaponReloadCooldown = currentRangedWeaponInUse.Properties.ReloadPostCooldown;
				return;
			}
            currentRangedWeaponInUse.Reload(this);
            m_reloadCooldown = Player.AUTO_RELOAD_COOLDOWN;
			if (this.GameOwner == GameOwnerEnum.Server)
			{
				NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), currentRangedWeaponInUse, NetMessage.PlayerReceiveItem.ReceiveSourceType.Reload);
				this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
			}
			if (!this.m_abortReloading && currentRangedWeaponInUse.CanReload())
			{
				this.m_reloadPrepared = true;
				// With no reload animation, Reloading is cleared but m_reloadPrepared stays true.
				// UpdateReloading then starts the next round once the AUTO_RELOAD_COOLDOWN set
				// above runs out.
				if (!string.IsNullOrEmpty(currentRangedWeaponInUse.Visuals.AnimReloadUpper))
				{
					this.m_reloadCooldown = 1f;
					this.ReloadingToggle = !this.ReloadingToggle;
					this.AnimationUpperOverride = new PlayerReloadingAnimation(this, currentRangedWeaponInUse);
				}
				else
				{
					this.Reloading = false;
				}
			}
			else
			{
				this.m_reloadPrepared = false;
				this.Reloading = false;
				this.ReloadingToggle = !this.ReloadingToggle;
				currentRangedWeaponInUse.OnReloadAnimationFinished(this);
				this.FireSequence.WeaponReloadCooldown = currentRangedWeaponInUse.Properties.ReloadPostCooldown;
			}
			this.FireSequence.WeaponReloadCooldown = currentRangedWeaponInUse.Properties.ReloadPostCooldown;
        }

        /// <summary>
        /// Counts m_reloadCooldown down by ms. When it reaches zero while a reload is prepared and
        /// none is running, the reload starts if the weapon can reload, and the preparation is
        /// dropped if it cannot.
        /// </summary>
        private void UpdateReloading(float ms)
        {
			if (this.m_reloadCooldown > 0f)
			{
				this.m_reloadCooldown -= ms;
				if (this.m_reloadCooldown <= 0f && this.m_reloadPrepared && !this.Reloading)
				{
					RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
					if (currentRangedWeaponInUse == null || !currentRangedWeaponInUse.CanReload())
					{
						this.m_reloadPrepared = false;
						return;
					}
					if (currentRangedWeaponInUse.Properties.ClearRoundsOnReloadStart)
					{
						currentRangedWeaponInUse.CurrentRoundsInActiveMag = 0;
					}
					currentRangedWeaponInUse.OnReloadStart(this);
					if (this.GameOwner == GameOwnerEnum.Server)
					{
						NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), currentRangedWeaponInUse, NetMessage.PlayerReceiveItem.ReceiveSourceType.ReloadStart);
						this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
					}
					this.AllowInstantCoverFromHipFire();
					// Weapons with an upper reload animation drop manual aim or hip fire to idle
					// and play it with Reloading set.
					if (!string.IsNullOrEmpty(currentRangedWeaponInUse.Visuals.AnimReloadUpper))
					{
						if (this.CurrentAction == PlayerAction.ManualAim || this.CurrentAction == PlayerAction.HipFire)
						{
							this.CurrentAction = PlayerAction.Idle;
						}
						this.Reloading = true;
						this.ReloadingToggle = !this.ReloadingToggle;
						this.AnimationUpperOverride = new PlayerReloadingAnimation(this, currentRangedWeaponInUse);
						this.m_reloadPrepared = false;
					}
					else
					{
						// Without an animation, the round is loaded at once. A post-reload
						// cooldown of 0 falls back to POST_FIRE_RELOAD_COOLDOWN. The timer is
						// re-armed so further rounds load one per AUTO_RELOAD_COOLDOWN while the
						// weapon can still reload.
						this.ReloadAnimationDone();
						this.FireSequence.WeaponReloadCooldown = ((currentRangedWeaponInUse.Properties.ReloadPostCooldown == 0f) ? Player.POST_FIRE_RELOAD_COOLDOWN : currentRangedWeaponInUse.Properties.ReloadPostCooldown);
						SoundHandler.PlaySound(currentRangedWeaponInUse.Properties.ReloadSoundID, this.Position, this.GameWorld);
						this.m_reloadPrepared = currentRangedWeaponInUse.CanReload();
						this.m_reloadCooldown = Player.AUTO_RELOAD_COOLDOWN;
					}
				}
			}
        }

        /// <summary>
        /// Leaving a burst early still spends its remaining rounds, as long as rounds are ready. On
        /// the server, the changed ammo is sent, and then the burst state is cleared.
        /// </summary>
        private void WeaponAbortBurstMode()
        {
            if (this.FireSequence.WeaponBurstMode)
            {
                RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
                if (currentRangedWeaponInUse != null)
                {
                    while (this.FireSequence.WeaponBurstRoundsToFireLeft > 0 && currentRangedWeaponInUse.RoundReady)
                    {
                        currentRangedWeaponInUse.ConsumeAmmoFromFire(this);
                        this.FireSequence.WeaponBurstRoundsToFireLeft--;
                    }
					if (this.GameOwner == GameOwnerEnum.Server)
					{
						NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), currentRangedWeaponInUse, NetMessage.PlayerReceiveItem.ReceiveSourceType.ConsumeAmmo);
						this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
					}
                }
                this.FireSequence.WeaponBurstMode = false;
                this.FireSequence.WeaponBurstCooldown = 0f;
                this.FireSequence.WeaponBurstRoundsToFireLeft = 0;
            }
        }

        public void CheckBurstFireWeapon()
        {
			if (this.FireSequence.WeaponBurstMode && this.CanFireWeapon())
			{
				this.FireWeapon();
			}
        }

        /// <summary>
        /// Fires one shot of the ranged weapon in use and returns whether it fired. A missing
        /// weapon or a failed muzzle lookup returns false, as does an empty chamber. A weapon that
        /// handles projectile creation itself supplies the result. Otherwise the method spawns
        /// ProjectilesEachBlast projectiles and returns true.
        /// </summary>
        public bool FireWeapon()
        {
            bool consumeAmmo = true;
			RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
			if (currentRangedWeaponInUse == null)
			{
				this.WeaponAbortBurstMode();
				return false;
			}
			this.FireSequence.HipFireEndTimer = 0f;
			this.FireSequence.HipFireAimTime = 250f;
			// With no round ready, the post-fire action is skipped and automatic fire is held off
			// for at least 300 (more if the weapon's extra cooldown is larger). Any burst is
			// aborted, and a reload is queued if the weapon is not fully empty.
			if (!currentRangedWeaponInUse.RoundReady && consumeAmmo)
			{
				this.FireSequence.PerformPostFireAction = false;
				this.FireSequence.WeaponBeforePostFireCooldown = Player.MULTIPLE_ANTI_KICKING_TIME;
				this.FireSequence.MinAutoFireTimer = ((currentRangedWeaponInUse.Properties.ExtraAutomaticCooldown < 300) ? 300 : currentRangedWeaponInUse.Properties.ExtraAutomaticCooldown);
				this.WeaponAbortBurstMode();
				EffectHandler.PlayEffect("OOAC", this.Position, this.GameWorld, new object[]
				{
					this.GetID()
				});
				if (!currentRangedWeaponInUse.IsEmpty)
				{
					this.AutoReloadWeapon = true;
				}
				return false;
			}
			// The sprint state is written back and the animation refreshed before the muzzle
			// position is read, so the position matches the pose after the override is aborted.
			bool sprinting = this.Sprinting;
			this.m_states[3] = sprinting;
			this.AbortAnimationOverride();
			this.UpdateAnimation();
			Vector2 muzzlePosition;
			Vector2 muzzleDirection;
			if (!this.GetWeaponInformation(Player.WeaponInformationType.MuzzlePosition, out muzzlePosition, out muzzleDirection))
			{
				this.m_states[3] = sprinting;
				this.UpdateAnimation();
				return false;
			}
			this.m_states[3] = sprinting;
			this.UpdateAnimation();
			this.ShowRangedWeaponFireRecoil();
			this.TimeSequence.TimeDisableDrawWeapon = Player.OVERKILL_DAMAGE_AMOUNT;
			this.TimeSequence.TimeDisableSheatheWeapon = Player.OVERKILL_DAMAGE_AMOUNT;
			this.FireSequence.FireKickDelayTimer = Player.AUTO_RELOAD_COOLDOWN;
			this.FireSequence.PerformPostFireAction = true;
			this.FireSequence.WeaponBeforePostFireCooldown = currentRangedWeaponInUse.Properties.CooldownBeforePostAction;
			this.FireSequence.WeaponBeforePostFireCooldownID = currentRangedWeaponInUse.Properties.WeaponID;
			this.FireSequence.WeaponAfterPostFireCooldown = currentRangedWeaponInUse.Properties.CooldownAfterPostAction;
			this.FireSequence.MinAutoFireTimer = currentRangedWeaponInUse.Properties.ExtraAutomaticCooldown;
			float fireDelaySeconds = 0f;
			// Starting a burst with BurstRoundsToFire 3 leaves 2 to fire. Later calls count down 1
			// and then 0, and at 0 the burst ends.
			if (!this.FireSequence.WeaponBurstMode)
			{
				if (currentRangedWeaponInUse.Properties.BurstRoundsToFire > 1)
				{
					this.FireSequence.WeaponBurstMode = true;
					this.FireSequence.WeaponBurstRoundsToFireLeft = currentRangedWeaponInUse.Properties.BurstRoundsToFire - 1;
					this.FireSequence.WeaponBurstCooldown = currentRangedWeaponInUse.Properties.BurstCooldown;
				}
			}
			else
			{
				this.FireSequence.WeaponBurstRoundsToFireLeft--;
				this.FireSequence.WeaponBurstCooldown = currentRangedWeaponInUse.Properties.BurstCooldown;
				if (this.FireSequence.WeaponBurstRoundsToFireLeft <= 0)
				{
					this.FireSequence.WeaponBurstMode = false;
					this.FireSequence.WeaponBurstCooldown = 0f;
					// On the last burst round, the time past the expected fire moment (last fire
					// plus BurstCooldown) is clamped between 0 and ENERGY_RECHARGE_COOLDOWN and
					// turned into seconds. For example, last fired 1000, cooldown 100, now 1130
					// gives 0.03.
					fireDelaySeconds = (float)Math.Min(Math.Max(this.GameWorld.ElapsedTotalTime - (this.FireSequence.LastGameElapsedTimeFired + currentRangedWeaponInUse.Properties.BurstCooldown), 0f), Player.ENERGY_RECHARGE_COOLDOWN) * 0.001f;
				}
			}
			// While the burst continues, drawing or sheathing a weapon stays blocked for at least
			// BurstCooldown plus 50.
			if (this.FireSequence.WeaponBurstMode)
			{
				this.TimeSequence.TimeDisableDrawWeapon = Math.Max(currentRangedWeaponInUse.Properties.BurstCooldown + 50f, this.TimeSequence.TimeDisableDrawWeapon);
				this.TimeSequence.TimeDisableSheatheWeapon = Math.Max(currentRangedWeaponInUse.Properties.BurstCooldown + 50f, this.TimeSequence.TimeDisableSheatheWeapon);
			}
			this.FireSequence.LastGameElapsedTimeFired = this.GameWorld.ElapsedTotalTime;
			if (consumeAmmo)
			{
				currentRangedWeaponInUse.ConsumeAmmoFromFire(this);
			}
			this.m_reloadPrepared = false;
			// The args object is created once and reused, so every field the weapon reads is reset
			// before each call.
			if (this.m_BeforeCreateProjectileArgs == null)
			{
				this.m_BeforeCreateProjectileArgs = new RWeapon.BeforeCreateProjectileArgs(this.m_gameWorld);
			}
			this.m_BeforeCreateProjectileArgs.FireResult = true;
			this.m_BeforeCreateProjectileArgs.Handled = false;
			// The spawn point is pushed forward along the aim by the burst delay times projectile
			// speed, so a late final burst round starts where it would have been.
			this.m_BeforeCreateProjectileArgs.WorldPosition = muzzlePosition + muzzleDirection * fireDelaySeconds * currentRangedWeaponInUse.Properties.Projectile.GetSpeed();
			this.m_BeforeCreateProjectileArgs.Direction = muzzleDirection;
			this.m_BeforeCreateProjectileArgs.TunnelingWorldPosition = muzzlePosition - muzzleDirection * (currentRangedWeaponInUse.Properties.MuzzlePosition.X + this.GetRangedFireArmLength());
			this.m_BeforeCreateProjectileArgs.Player = this;
			currentRangedWeaponInUse.BeforeCreateProjectile(this.m_BeforeCreateProjectileArgs);
			// If the weapon handled projectile creation itself, its FireResult is returned and no
			// projectiles are spawned here. The server still sends the item update.
			if (this.m_BeforeCreateProjectileArgs.Handled)
			{
				bool fireResult = this.m_BeforeCreateProjectileArgs.FireResult;
				if (this.GameOwner == GameOwnerEnum.Server)
				{
					NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), currentRangedWeaponInUse, (NetMessage.PlayerReceiveItem.ReceiveSourceType)(consumeAmmo ? 3 : 4));
					this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
				}
				return fireResult;
			}
			if (this.m_writeProjUpdateDataPool == null)
			{
				this.m_writeProjUpdateDataPool = new GenericClassPool<NetMessage.ProjectileUpdate.Data>(() => new NetMessage.ProjectileUpdate.Data());
			}
			NetMessage.ProjectileUpdate.Data[] projectileUpdates = new NetMessage.ProjectileUpdate.Data[(int)currentRangedWeaponInUse.Properties.ProjectilesEachBlast];
			for (int i = 0; i < currentRangedWeaponInUse.Properties.ProjectilesEachBlast; i++)
			{
				Vector2 projectileDirection = muzzleDirection;
				// Each projectile gets its own random turn within plus or minus half of
				// AccuracyDeflection, halved again with a laser upgrade. For example, a deflection
				// of 0.2 gives ±0.1, or ±0.05 with the laser.
				float accuracyDeflection = currentRangedWeaponInUse.Properties.AccuracyDeflection * 0.5f;
				if (currentRangedWeaponInUse.LazerUpgrade > 0)
				{
					accuracyDeflection *= 0.5f;
				}
				SFDMath.RotatePosition(ref projectileDirection, (float)Constants.RANDOM.NextFloat(-accuracyDeflection, accuracyDeflection), out projectileDirection);
				Projectile projectile = this.GameWorld.CreateProjectile(currentRangedWeaponInUse.Properties.Projectile, currentRangedWeaponInUse, muzzlePosition, projectileDirection, this.GetID());
				// Shots fired from cover ignore the cover object.
				if (this.m_coverObject != null)
				{
					projectile.ObjectIDToIgnore = this.m_coverObject.ObjectID;
				}
				projectile.CheckTunneling = true;
				projectile.TunnelingPosition = muzzlePosition - muzzleDirection * (currentRangedWeaponInUse.Properties.MuzzlePosition.X + this.GetRangedFireArmLength());
				projectileUpdates[i] = this.m_writeProjUpdateDataPool.GetFreeItem();
				projectileUpdates[i].SetData(projectile, projectile.MessageCountSend);
			}
			if (this.GameOwner == GameOwnerEnum.Server)
			{
				NetMessage.ProjectileUpdate.Write(ref projectileUpdates, currentRangedWeaponInUse.Properties.ProjectilesEachBlast, this.GameWorld.GetMultiPacket());
				NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), currentRangedWeaponInUse, (NetMessage.PlayerReceiveItem.ReceiveSourceType)(consumeAmmo ? 3 : 0));
				this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
			}
			// The pooled update records are only needed while the message is written, so all of
			// them are flagged free again.
			foreach (NetMessage.ProjectileUpdate.Data projectileUpdate in projectileUpdates)
			{
				this.m_writeProjUpdateDataPool.FlagFreeItem(projectileUpdate);
			}
			return true;
        }

        public void ShowRangedWeaponOutOfAmmoRecoil()
        {
            if (GetAnimationPlayerMode() == PlayerAction.HipFire || GetAnimationPlayerMode() == PlayerAction.ManualAim)
            {
                PlayAnimation(1, 1);
            }
			RWeapon currentRangedWeaponInUse = GetCurrentRangedWeaponInUse();
			if (currentRangedWeaponInUse != null)
			{
				SoundHandler.PlaySound(currentRangedWeaponInUse.Properties.OutOfAmmoSoundID, this.Position, this.GameWorld);
			}
        }

        /// <summary>
        /// Only one-time upper animations are aborted. Other overrides, such as looping ones, are
        /// left running.
        /// </summary>
        private void AbortAnimationOverride()
        {
			if (this.AnimationUpperOverride != null && this.AnimationUpperOverride.OverrideUpperAnimationType() == PlayerUpperAnimationType.OneTimeAnimationUpper)
			{
				this.AnimationUpperOverride.OverrideUpperAnimationAborted(this, Animation.None);
				this.AnimationUpperOverride = null;
			}
        }

        /// <summary>
        /// Plays the recoil for aim and hip-fire poses and sets the post-fire timers from the
        /// weapon in use. It then lets the weapon react to the recoil.
        /// </summary>
        public void ShowRangedWeaponFireRecoil()
        {
			this.AbortAnimationOverride();
			if (this.GetAnimationPlayerMode() == PlayerAction.HipFire || this.GetAnimationPlayerMode() == PlayerAction.ManualAim)
			{
				this.PlayAnimation(1, 1);
			}
			this.UpdateAnimation();
			RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
			if (currentRangedWeaponInUse != null)
			{
				this.FireSequence.PerformPostFireAction = true;
				this.FireSequence.WeaponBeforePostFireCooldown = currentRangedWeaponInUse.Properties.CooldownBeforePostAction;
				this.FireSequence.WeaponBeforePostFireCooldownID = currentRangedWeaponInUse.Properties.WeaponID;
				this.FireSequence.WeaponAfterPostFireCooldown = currentRangedWeaponInUse.Properties.CooldownAfterPostAction;
				this.FireSequence.MinAutoFireTimer = currentRangedWeaponInUse.Properties.ExtraAutomaticCooldown;
				currentRangedWeaponInUse.OnRecoilEvent(this);
			}
        }

        /// <summary>
        /// Adds value to the aim angle and clamps the result to the range MIN_AIM_ANGLE to
        /// MAX_AIM_ANGLE.
        /// </summary>
        public void AimAdjust(float value)
        {
			this.AimAngle += value;
			if (this.AimAngle > Player.MAX_AIM_ANGLE)
			{
				this.AimAngle = Player.MAX_AIM_ANGLE;
			}
			if (this.AimAngle < Player.MIN_AIM_ANGLE)
			{
				this.AimAngle = Player.MIN_AIM_ANGLE;
			}
        }

        /// <summary>
        /// Only changes speed when not already aiming up, so holding the input does not reset the
        /// growing speed. Holding Enter halves the start speed.
        /// </summary>
        public void AimUp()
        {
			if (this.AimSpeed >= 0f)
			{
				if (this.VirtualKeyboard.PressingKey(AllKeys.Enter, false))
				{
					this.AimSpeed = -0.00275f;
				}
				else
				{
					this.AimSpeed = -0.0055f;
				}
				this.ImportantUpdate = true;
			}
        }

        /// <summary>
        /// Mirrors AimUp: acts only when not already aiming down, and uses half speed while Enter
        /// is held.
        /// </summary>
        public void AimDown()
        {
			if (this.AimSpeed <= 0f)
			{
				if (this.VirtualKeyboard.PressingKey(AllKeys.Enter, false))
				{
					this.AimSpeed = 0.00275f;
				}
				else
				{
					this.AimSpeed = Player.AIM_SPEED_START;
				}
				this.ImportantUpdate = true;
			}
        }

        /// <summary>
        /// ImportantUpdate is raised only when the speed actually changes.
        /// </summary>
        public void AimStop()
        {
			if (this.AimSpeed != 0f)
			{
				this.AimSpeed = 0f;
				this.ImportantUpdate = true;
			}
        }

        /// <summary>
        /// In manual aim, the aim speed grows by AIM_SPEED_INCREASE per ms in its own direction.
        /// This happens only for a client's first local player, a bot, or a local player
        /// off-client. Speed is clamped to MAX_AIM_SPEED and -0.136, and the angle moves by speed
        /// times ms/15. For example, -0.0055 over 15 ms moves it by -0.0055.
        /// </summary>
        private void UpdateAimAngle(double ms)
        {
			if (this.CurrentAction != PlayerAction.ManualAim || this.AimSpeed == 0f)
			{
				return;
			}
			// Holding Enter halves the elapsed time, which slows both acceleration and turning.
			if (this.VirtualKeyboard.PressingKey(AllKeys.Enter, false))
			{
				ms *= 0.5;
			}
			if (this.GameOwner == GameOwnerEnum.Client)
			{
				if (this == this.m_game.Client.MyLocalPlayerOne)
				{
					this.AimSpeed += (float)Math.Sign(this.AimSpeed) * (Player.AIM_SPEED_INCREASE * (float)ms);
				}
			}
			else if (this.IsBot)
			{
				this.AimSpeed += (float)Math.Sign(this.AimSpeed) * (Player.AIM_SPEED_INCREASE * (float)ms);
			}
			else if (this.IsLocal)
			{
				this.AimSpeed += (float)Math.Sign(this.AimSpeed) * (Player.AIM_SPEED_INCREASE * (float)ms);
			}
			if (this.AimSpeed > Player.MAX_AIM_SPEED)
			{
				this.AimSpeed = Player.MAX_AIM_SPEED;
			}
			if (this.AimSpeed < -0.136f)
			{
				this.AimSpeed = -0.136f;
			}
			this.AimAdjust(this.AimSpeed * (float)(ms / 15.0));
        }

        #endregion

        /// <summary>
        /// While riding a rocket, each update puts the body on the live projectile's position. The
        /// body's velocity is set to the projectile's direction times its speed converted to Box2D
        /// units, scaled by the slow-motion modifier.
        /// </summary>
        public void PostUpdate(float totalMs, float realTotalMs)
		{
			if (this.IsRemoved)
			{
				return;
			}
			if (this.RocketRideProjectileWorldID > 0)
			{
				Projectile rocketRideProjectile = this.RocketRideProjectile;
				if (rocketRideProjectile != null && !rocketRideProjectile.HitFlag)
				{
					Vector2 position = Converter.ConvertWorldToBox2D(rocketRideProjectile.Position);
					if (this.WorldBody != null)
					{
						this.WorldBody.SetTransform(position, 0f);
						this.WorldBody.SetLinearVelocity(rocketRideProjectile.Direction * Converter.ConvertWorldToBox2D(rocketRideProjectile.GetSpeed()) * this.GameWorld.SlowmotionHandler.SlowmotionModifier);
					}
					// The player's facing is set opposite to the rocket's horizontal direction: a
					// rightward rocket gives -1.
					if (rocketRideProjectile.Direction.X > 0f)
					{
						this.LastDirectionX = -1;
					}
					else
					{
						this.LastDirectionX = 1;
					}
					this.Position = rocketRideProjectile.Position;
				}
			}
        }
    }
}
