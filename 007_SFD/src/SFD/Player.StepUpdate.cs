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
			Vector2 preBox2DLinearVelocity = this.m_preBox2DLinearVelocity;
			this.m_preBox2DLinearVelocity = this.WorldBody.GetLinearVelocity();
			this.m_preBox2DPosition = this.WorldBody.GetPosition();
			Vector2 gravityLineNormal = this.GetGravityLineNormal();
			this.CheckForceKneel(gravityLineNormal);
			this.UpdateEnableDisableRect();
			this.UpdateContactNormals(gravityLineNormal, box2Dtimestep);
			Body standingOnBody = this.StandingOnBody;
            bool standingOnGround = this.m_states[1];
            bool inAir = this.m_states[0];
			this.UpdateStandingOnBody();
			this.UpdateStandingOnGround();
			this.UpdateAirControlVelocity();
			this.CheckLandingSequence();
			this.UpdateInAir();
			if (this.GameOwner == GameOwnerEnum.Client && !this.IsLocal && this.LayingOnGround && !this.StandingOnGround)
			{
				Vector2 vector = this.LastOnGroundPosition - this.WorldBody.GetPosition();
				if (SFDMath.CalcSafeLength(vector) > 0.08f)
				{
					this.SimulateFall();
				}
			}
			if (this.InAir)
			{
				this.m_playerFixtureCircle.SetFriction(0f);
			}
			else
			{
				this.m_playerFixtureCircle.SetFriction(0.1f);
			}
			if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
			{
				this.CheckLedgeGrab(gravityLineNormal, this.WorldBody.GetPosition(), false);
			}
			this.UpdateLedgeGrabPosition(false, gravityLineNormal);
			bool groundedBeforeBox2DStep = false;
			bool flag = false;
			bool flag2 = this.CheckTouchingGround(out groundedBeforeBox2DStep, out flag);
			if (flag2)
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
				flag2 = true;
			}
			this.m_disableRectTemporarily = flag;
			Vector2 objectSpeed = this.CurrentSpeed;
			if ((objectSpeed.X < 0f && this.Contacts.LeftCollisionContactsCount > 0) || (objectSpeed.X > 0f && this.Contacts.RightCollisionContactsCount > 0))
			{
				objectSpeed = Vector2.Zero;
			}
			if ((this.StandingOnGround && flag2) || this.Climbing || this.RocketRideProjectileWorldID > 0 || this.LedgeGrabbing)
			{
				this.WorldBody.ApplyForce(-this.WorldBody.GetWorld().Gravity * this.WorldBody.GetMass(), this.WorldBody.GetWorldCenter());
			}
			if (this.StandingOnBody != null && this.StandingOnGround && this.m_haveTouchedGroundSinceLastInAir)
			{
				Vector2 a;
				Vector2 vector2 = objectSpeed;
				if (this.CheckIgnoreStandingOnBodyVelocity(ObjectData.Read(this.StandingOnBody)))
				{
					a = this.AirControlBaseVelocity;
				}
				else
				{
					a = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
					Vector2 vector;
					Fixture fixture;
					if (this.Contacts.GetWalkNormal(ref this.CurrentSpeed, out vector, out fixture))
					{
						if (fixture.ShapeType == ShapeType.Circle)
						{
							a = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition() - vector * Player.BODY_CIRCLE_RADIUS_BOX2D);
						}
						SFDMath.RotatePosition(ref vector2, (float)Math.Atan2((double)vector.Y, (double)vector.X) - Player.MAX_AIM_ANGLE, out vector2);
						a += vector2;
						if (this.IsDead && fixture.IsCloud() && this.PreventFallThroughCloudsActive)
						{
							this.TimeSequence.TimeDisableDownThroughCloud = 250f;
							this.TimeSequence.TimeTriggerDownThroughCloudsDelay = 0f;
							this.TimeSequence.TimeTriggerJump = 0f;
							this.CloudsDisabled = true;
							a.X = this.WorldBody.GetLinearVelocity().X * 0.9f;
							a.Y -= 0.1f;
						}
					}
				}
				if (this.WorldBody.GetLinearVelocity().Y > 0.01f)
				{
					float value = (float)Math.Sign(this.WorldBody.GetLinearVelocity().Y);
					Vector2 vector4 = gravityLineNormal * this.WorldBody.GetMass() * 1.4f * value;
					if (a.Length() > vector4.Length())
					{
						a += vector4;
					}
					else
					{
						Vector2 a2;
						SFDMath.ProjectUonV(ref a, ref gravityLineNormal, out a2);
						a2 *= vector4.Length();
						a -= a2;
					}
				}
				if (flag2)
				{
					this.WorldBody.SetLinearVelocity(a);
					this.m_setLinearVelocity = a;
				}
				else if (!this.m_haveTouchedGroundSinceLastInAir)
				{
					Vector2 linearVelocity = this.WorldBody.GetLinearVelocity();
					linearVelocity.X = a.X;
					this.WorldBody.SetLinearVelocity(linearVelocity);
					this.m_setLinearVelocity = linearVelocity;
				}
				else
				{
					this.WorldBody.SetLinearVelocity(a);
					this.m_setLinearVelocity = a;
				}
			}
			if (this.InAir && !this.LedgeGrabbing && this.CurrentAction != PlayerAction.Disabled && groundedBeforeBox2DStep)
			{
				Vector2 linearVelocity2 = this.WorldBody.GetLinearVelocity();
				linearVelocity2 = new Vector2(this.AirControlBaseVelocity.X, linearVelocity2.Y) + objectSpeed;
				this.WorldBody.SetLinearVelocity(linearVelocity2);
				this.m_setLinearVelocity = linearVelocity2;
			}
			if (this.GameOwner == GameOwnerEnum.Client && !this.IsLocal)
			{
				this.StandingOnBody = standingOnBody;
                this.m_states[1] = standingOnGround;
                this.m_states[0] = inAir;
			}
		}

        [Conditional("DEBUG")]
        internal void OutputNewPlayerLinearVelocity(Vector2 newLinearVelocity)
		{
		}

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

        private void UpdateStickyFeet()
		{
			if (!this.m_haveTouchedGroundSinceLastInAir || this.StandingOnBody == null || this.IsRemoved)
			{
				return;
			}
			ObjectData objectData = ObjectData.Read(this.StandingOnBody);
			Vector2 vector;
			Fixture fixture;
			if (!objectData.StickyFeet || objectData.IsDisposed || !this.Contacts.GetWalkNormal(ref this.CurrentSpeed, out vector, out fixture))
			{
				return;
			}
			Vector2 linearVelocityFromWorldPoint = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
			Vector2 vector2 = this.m_standingOnBodyVelocity - linearVelocityFromWorldPoint;
			bool flag = Math.Abs(vector2.X) > 0.2f || Math.Abs(vector2.Y) > 0.2f;
			bool flag2 = false;
			if (!this.InAir && !flag)
			{
				Fixture fixtureCircle = this.GetFixtureCircle();
				DistanceInput distanceInput = default(DistanceInput);
				DistanceOutput distanceOutput;
				SimplexCache cache;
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
					flag2 = true;
				}
			}
			if (!flag && !flag2)
			{
				return;
			}
			Vector2 vector3 = Microsoft.Xna.Framework.Vector2.Normalize(vector2);
			Vector2 vector4 = this.StandingOnBody.GetWorldPoint(this.m_standingOnBodyRelativePosition);
			if (!flag2)
			{
				Vector2 a = vector4 - this.WorldBody.GetPosition();
				SFDMath.ProjectUonV(ref a, ref vector3, out a);
				this.WorldBody.SetTransform(this.WorldBody.GetPosition() + a, 0f);
			}
			else
			{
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
			Vector2 vector5 = this.CurrentSpeed;
			if ((vector5.X < 0f && this.Contacts.LeftCollisionContactsCount > 0) || (vector5.X > 0f && this.Contacts.RightCollisionContactsCount > 0))
			{
				vector5 = Vector2.Zero;
			}
			Vector2 vector6 = vector5;
			SFDMath.RotatePosition(ref vector6, (float)Math.Atan2((double)vector.Y, (double)vector.X) - Player.MAX_AIM_ANGLE, out vector6);
			this.WorldBody.SetLinearVelocity(linearVelocityFromWorldPoint + vector6);
			this.m_standingOnBodyVelocity = linearVelocityFromWorldPoint;
		}

        private void CheckRepositionToCloud()
		{
			if (this.m_repositionToCloudCounter > 1 && this.StandingOnBody != null && this.Movement != PlayerMovement.Idle)
			{
				ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Repositioning player to clound");
				for (Fixture fixture = this.StandingOnBody.GetFixtureList(); fixture != null; fixture = fixture.GetNext())
				{
					if (fixture.IsCloud())
					{
						Vector2 vector = Microsoft.Xna.Framework.Vector2.UnitY;
						this.WorldBody.SetTransform(this.WorldBody.GetPosition() + vector * Converter.ConvertWorldToBox2D(1f), this.WorldBody.GetAngle());
						break;
					}
				}
				this.m_repositionToCloudCounter = 0;
			}
            if (StandingOnBody == null || m_repositionToCloudCounter == m_repositionToCloudCounterOldCounter)
            {
                m_repositionToCloudCounter = 0;
            }
            m_repositionToCloudCounterOldCounter = m_repositionToCloudCounter;
        }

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
			bool flag = false;
			for (int i = this.m_projectileMissed.Count - 1; i >= 0; i--)
			{
				if (this.m_projectileMissed[i] == projectile)
				{
					flag = true;
				}
				else if (this.m_projectileMissed[i].RemovedFlag)
				{
					this.m_projectileMissed.RemoveAt(i);
				}
			}
			if (flag)
			{
				return false;
			}
			if (this.Rolling || this.Diving)
			{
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

        public void StopReloadWeapon()
        {
            this.m_abortReloading = true;
        }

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
						this.ReloadAnimationDone();
						this.FireSequence.WeaponReloadCooldown = ((currentRangedWeaponInUse.Properties.ReloadPostCooldown == 0f) ? Player.POST_FIRE_RELOAD_COOLDOWN : currentRangedWeaponInUse.Properties.ReloadPostCooldown);
						SoundHandler.PlaySound(currentRangedWeaponInUse.Properties.ReloadSoundID, this.Position, this.GameWorld);
						this.m_reloadPrepared = currentRangedWeaponInUse.CanReload();
						this.m_reloadCooldown = Player.AUTO_RELOAD_COOLDOWN;
					}
				}
			}
        }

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
			bool sprinting = this.Sprinting;
			this.m_states[3] = sprinting;
			this.AbortAnimationOverride();
			this.UpdateAnimation();
			Vector2 vector;
			Vector2 vector2;
			if (!this.GetWeaponInformation(Player.WeaponInformationType.MuzzlePosition, out vector, out vector2))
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
			float num = 0f;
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
					num = (float)Math.Min(Math.Max(this.GameWorld.ElapsedTotalTime - (this.FireSequence.LastGameElapsedTimeFired + currentRangedWeaponInUse.Properties.BurstCooldown), 0f), Player.ENERGY_RECHARGE_COOLDOWN) * 0.001f;
				}
			}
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
			if (this.m_BeforeCreateProjectileArgs == null)
			{
				this.m_BeforeCreateProjectileArgs = new RWeapon.BeforeCreateProjectileArgs(this.m_gameWorld);
			}
			this.m_BeforeCreateProjectileArgs.FireResult = true;
			this.m_BeforeCreateProjectileArgs.Handled = false;
			this.m_BeforeCreateProjectileArgs.WorldPosition = vector + vector2 * num * currentRangedWeaponInUse.Properties.Projectile.GetSpeed();
			this.m_BeforeCreateProjectileArgs.Direction = vector2;
			this.m_BeforeCreateProjectileArgs.TunnelingWorldPosition = vector - vector2 * (currentRangedWeaponInUse.Properties.MuzzlePosition.X + this.GetRangedFireArmLength());
			this.m_BeforeCreateProjectileArgs.Player = this;
			currentRangedWeaponInUse.BeforeCreateProjectile(this.m_BeforeCreateProjectileArgs);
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
			NetMessage.ProjectileUpdate.Data[] array = new NetMessage.ProjectileUpdate.Data[(int)currentRangedWeaponInUse.Properties.ProjectilesEachBlast];
			for (int i = 0; i < currentRangedWeaponInUse.Properties.ProjectilesEachBlast; i++)
			{
				Vector2 vector3 = vector2;
				float num2 = currentRangedWeaponInUse.Properties.AccuracyDeflection * 0.5f;
				if (currentRangedWeaponInUse.LazerUpgrade > 0)
				{
					num2 *= 0.5f;
				}
				SFDMath.RotatePosition(ref vector3, (float)Constants.RANDOM.NextFloat(-num2, num2), out vector3);
				Projectile projectile = this.GameWorld.CreateProjectile(currentRangedWeaponInUse.Properties.Projectile, currentRangedWeaponInUse, vector, vector3, this.GetID());
				if (this.m_coverObject != null)
				{
					projectile.ObjectIDToIgnore = this.m_coverObject.ObjectID;
				}
				projectile.CheckTunneling = true;
				projectile.TunnelingPosition = vector - vector2 * (currentRangedWeaponInUse.Properties.MuzzlePosition.X + this.GetRangedFireArmLength());
				array[i] = this.m_writeProjUpdateDataPool.GetFreeItem();
				array[i].SetData(projectile, projectile.MessageCountSend);
			}
			if (this.GameOwner == GameOwnerEnum.Server)
			{
				NetMessage.ProjectileUpdate.Write(ref array, currentRangedWeaponInUse.Properties.ProjectilesEachBlast, this.GameWorld.GetMultiPacket());
				NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), currentRangedWeaponInUse, (NetMessage.PlayerReceiveItem.ReceiveSourceType)(consumeAmmo ? 3 : 0));
				this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
			}
			foreach (NetMessage.ProjectileUpdate.Data item in array)
			{
				this.m_writeProjUpdateDataPool.FlagFreeItem(item);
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

        private void AbortAnimationOverride()
        {
			if (this.AnimationUpperOverride != null && this.AnimationUpperOverride.OverrideUpperAnimationType() == PlayerUpperAnimationType.OneTimeAnimationUpper)
			{
				this.AnimationUpperOverride.OverrideUpperAnimationAborted(this, Animation.None);
				this.AnimationUpperOverride = null;
			}
        }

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

        public void AimStop()
        {
			if (this.AimSpeed != 0f)
			{
				this.AimSpeed = 0f;
				this.ImportantUpdate = true;
			}
        }

        private void UpdateAimAngle(double ms)
        {
			if (this.CurrentAction != PlayerAction.ManualAim || this.AimSpeed == 0f)
			{
				return;
			}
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
