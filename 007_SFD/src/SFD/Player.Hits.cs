/*
 * Decides from the player's physics contacts whether the player stands on the ground or rides a
 * moving body, and resolves what happens when the player is struck by a kick, a melee swing or a
 * flying object. The three hit handlers share one shape: try to disarm, test whether the victim is
 * blocking while facing the attacker, apply damage, then pick a reaction (a fall with an impulse,
 * a stagger, a stun or a death sequence) depending on whether the player is airborne, dead or
 * lying down, and push the changed state toward the server. Disarming drops the drawn weapon or an
 * armed throwable. While the physics world is locked, the throwable drop is only queued, and
 * CheckThrowableDisarmQueued replays it later. StartStaggering, GetHitAndStunned and
 * DrainEnergyOnBlock write timers into TimeSequence. The weapon helpers at the end equip items and
 * decide whether the current weapon is dropped on pickup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;
using SFD.Materials;
using Physics = Box2D.XNA;
using Lidgren.Network;
using SFD.Weapons;
using SFD.Tiles;
using SFD.States;
using SFD.Objects;
using SFD.Effects;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Returns true when some touched solid fixture passes FallingTowardsGround, or when
        /// contact has lasted past the 0.5 threshold. Through the out parameters it also reports
        /// whether the current horizontal movement pushes into a contact, and whether one fixture
        /// touches the player from two opposing sides.
        /// </summary>
        public Boolean CheckTouchingGround(out Boolean movementValid, out Boolean crossContact)
        {
            movementValid = true;
            crossContact = false;
            // Left and Right map to the horizontal axis. Any other non-idle movement value keeps
            // the vertical axis for the blocking test.
            Vector2 movementDirection = Vector2.UnitY;
            if (this.Movement == PlayerMovement.Left)
            {
                movementDirection = -Vector2.UnitX;
            }
            else if (this.Movement == PlayerMovement.Right)
            {
                movementDirection = Vector2.UnitX;
            }
            if (this.Movement != PlayerMovement.Idle)
            {
                for (int i = 0; i < this.Contacts.ContactsCount; i++)
                {
                    // A contact normal pointing against the movement direction by more than a
                    // small tolerance blocks movement. For example, moving right (1,0) into a wall
                    // whose normal is (-1,0) gives a dot product of -1, which is below -0.01, so
                    // movementValid becomes false.
                    if ((double)Vector2.Dot(movementDirection, this.Contacts.Contacts[i].N) < -0.00999999977648258)
                    {
                        movementValid = false;
                        break;
                    }
                }
            }

            // Holds, for each touched fixture, the first manifold normal seen for it, so that a
            // later contact with the same fixture can be compared against it.
            Dictionary<Fixture, Vector2> dictionary = new Dictionary<Fixture, Vector2>(8);
            for (ContactEdge contactList = this.WorldBody.GetContactList(); contactList != null; contactList = contactList.Next)
            {
                if (contactList.Contact.IsTouching())
                {
                    Fixture fixtureA = contactList.Contact.GetFixtureA();
                    Fixture fixtureB = contactList.Contact.GetFixtureB();
                    // When the player's circle is fixture A, the pair is swapped so that fixtureA
                    // is the other fixture. The landing test below relies on fixtureB being the
                    // circle.
                    if (fixtureA == this.m_playerFixtureCircle)
                    {
                        fixtureA = fixtureB;
                        fixtureB = this.m_playerFixtureCircle;
                    }
                    // While cloud collision is disabled, cloud fixtures are skipped completely and
                    // take part in neither the cross-contact test nor the landing test.
                    if ((!this.TimeSequence.DisableCloudCollision || !fixtureA.IsCloud()))
                    {
                        Manifold manifold;
                        contactList.Contact.GetManifold(out manifold);
                        if (!dictionary.ContainsKey(fixtureA))
                        {
                            dictionary.Add(fixtureA, manifold._localNormal);
                        }
                        else
                        {
                            float normalDot = Vector2.Dot(dictionary[fixtureA], manifold._localNormal);
                            // Two normals from the same fixture that point roughly opposite each
                            // other mean the player is wedged against it from both sides. For
                            // example, (0,1) and (0,-1) give -1, which is below -0.1, so
                            // crossContact is set.
                            if ((double)normalDot < -0.100000001490116)
                            {
                                crossContact = true;
                            }
                        }
                        // Only solid contacts between the player's circle and another fixture are
                        // checked for landing. Sensor overlaps never count as ground.
                        if ((!fixtureB.IsSensor() && !fixtureA.IsSensor() && fixtureB == this.m_playerFixtureCircle))
                        {
                            for (int i = 0; i < this.Contacts.ContactsCount; i++)
                            {
                                if (this.Contacts.Contacts[i].NIsValid && this.Contacts.Contacts[i].Fixture == fixtureA)
                                {
                                    // Uses the player's velocity relative to the contact point on
                                    // the other body, projected onto the contact normal. A moving
                                    // platform is therefore judged by closing speed along the
                                    // normal rather than by world speed.
                                    Vector2 linearVelocity = this.WorldBody.GetLinearVelocity() - this.Contacts.Contacts[i].Fixture.GetBody().GetLinearVelocityFromWorldPoint(this.Contacts.Contacts[i].WorldPoint);
                                    SFDMath.ProjectUonV(ref linearVelocity, ref this.Contacts.Contacts[i].N, out linearVelocity);
                                    // Returns on the first matching contact, so crossContact only
                                    // reflects the contacts visited before that point.
                                    if (this.FallingTowardsGround(linearVelocity))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Fallback: a contact that has persisted past the 0.5 threshold counts as touching
            // ground, and the stored relative positions are reset when this happens.
            if (this.Contacts.CheckMinimumContactTimeExceeds(0.5f))
            {
                this.Contacts.ResetContactRelativePositions();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the body under the player's walk normal, but only if the relative-velocity check
        /// on that fixture passes with a limit of 2. It caches the player's position in that body's
        /// local frame and the body's velocity at that point; when there is no walkable contact, or
        /// the check fails, StandingOnBody becomes null.
        /// </summary>
        public void UpdateStandingOnBody()
        {
            if (this.Contacts.GetWalkNormal(ref this.CurrentSpeed, out Vector2 normal, out Fixture fixture) && this.CheckRelativeVelocitySpeedOnFixturePositive(fixture, normal, 2f))
            {
                this.StandingOnBody = fixture.GetBody();
                this.m_standingOnBodyRelativePosition = this.StandingOnBody.GetLocalPoint(this.WorldBody.GetPosition());
                this.m_standingOnBodyVelocity = this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
            }
            else
            {
                this.StandingOnBody = null;
            }
        }

        private void UpdateInAir()
        {
            // InAir only mirrors StandingOnGround, so it reflects whatever value
            // UpdateStandingOnGround last computed.
            this.InAir = !this.StandingOnGround;
        }

        /// <summary>
        /// Climbing with ClimbingDirection 1 always clears the ground flag. Otherwise a tracked
        /// body takes priority over the contact-time fallback.
        /// </summary>
        private void UpdateStandingOnGround()
        {
            if ((this.Climbing && this.ClimbingDirection == 1))
            {
                this.StandingOnGround = false;
            }
            else if (this.StandingOnBody != null)
            {
                // The player stays grounded on the body unless the player's Y velocity exceeds the
                // body's by 3 or more. For example, body Y velocity 0 and player Y velocity 5 give
                // -5, so the player is not grounded; player Y velocity 1 gives -1, so the player
                // stays grounded.
                if (((this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition()) - this.WorldBody.GetLinearVelocity()).Y > -3f))
                {
                    this.StandingOnGround = true;
                    // LastOnGroundPosition is updated only when standing on a tracked body, not in
                    // the contact-time branch below.
                    this.LastOnGroundPosition = this.WorldBody.GetPosition();
                }
                else
                {
                    this.StandingOnGround = false;
                }
            }
            else if (this.Contacts.CheckMinimumContactTimeExceeds(0.5f))
            {
                this.Contacts.ResetContactRelativePositions();
                this.StandingOnGround = true;
            }
            else
            {
                this.StandingOnGround = false;
            }
        }

        /// <summary>
        /// Only the three melee attack actions and Block drop back to Idle. Every other action is
        /// left unchanged.
        /// </summary>
        public void AbortMelee()
        {
            switch (this.CurrentAction)
            {
                case PlayerAction.MeleeAttack1:
                case PlayerAction.MeleeAttack2:
                case PlayerAction.MeleeAttack3:
                case PlayerAction.Block:
                    this.CurrentAction = PlayerAction.Idle;
                    break;
            }
        }

        /// <summary>
        /// Stamps both players with the same time in each other's overlap map, keeping the two maps
        /// symmetric.
        /// </summary>
        internal void SetOverlappingPlayers(Player otherPlayer)
        {
            var now = NetTime.Now;
            // Only the other player's map is checked. The two maps are expected to stay in step,
            // because Dictionary.Add throws if this player's map already holds the key.
            if (!otherPlayer.CurrentlyOverlappingPlayers.ContainsKey(this))
            {
                otherPlayer.CurrentlyOverlappingPlayers.Add(this, now);
                this.CurrentlyOverlappingPlayers.Add(otherPlayer, now);
            }
            else
            {
                otherPlayer.CurrentlyOverlappingPlayers[this] = now;
                this.CurrentlyOverlappingPlayers[otherPlayer] = now;
            }
        }

        /// <summary>
        /// Tries the armed-throwable drop first, then drops the drawn weapon in the attacker's
        /// facing direction. Each dropped object that has missile data is told to ignore the
        /// attacker.
        /// </summary>
        private void CheckDisarmByHit(Player hitBy)
        {
            ObjectData thrown = null;
            thrown = this.CheckThrowableDisarm();
            if ((thrown != null && thrown.MissileData != null))
            {
                thrown.MissileData.IgnorePlayer(hitBy);
            }
            thrown = this.CheckDisarmByHit(hitBy.LastDirectionX);
            if ((thrown != null && thrown.MissileData != null))
            {
                thrown.MissileData.IgnorePlayer(hitBy);
            }
        }

        public void HitByKick(Player hitBy)
        {
            // Registers the overlap before anything else, so the pair is recorded even when the
            // kick is blocked.
            this.SetOverlappingPlayers(hitBy);
            Shake.Start(OVERKILL_DAMAGE_AMOUNT);
            Vector2 currentVelocity = hitBy.CurrentVelocity - this.CurrentVelocity;
            float powderOnPlayerPower = 2f;
            bool throughBlock = false;
            // A jump kick breaks through a block when the attacker's Y velocity relative to the
            // victim is below 2.
            throughBlock = hitBy.CurrentAction == PlayerAction.JumpKick && (currentVelocity.Y < powderOnPlayerPower);
            // A grounded attacker whose Y position exceeds the victim's by more than 8 also breaks
            // through a block.
            if (hitBy.StandingOnGround && (hitBy.Position - this.Position).Y > 8f)
            {
                throughBlock = true;
            }
            // Counts as facing the attacker when the two players face different ways, or when they
            // are within 4 units horizontally whatever their facing.
            bool enemyIsLookingAtMe = this.LastDirectionX != hitBy.LastDirectionX || Math.Abs(this.Position.X - hitBy.Position.X) < 4f;
            // A facing block plays the block sound, drains 12 energy and returns without damage.
            // The victim is staggered for 250 only when throughBlock is set.
            if (enemyIsLookingAtMe && this.CurrentAction == PlayerAction.Block)
            {
                this.TimeSequence.TimeBlock = 75f;
                SoundHandler.PlaySound("MeleeBlock", this.Position, this.GameWorld);
                if (throughBlock)
                {
                    this.LastDirectionX = -hitBy.LastDirectionX;
                    this.StartStaggering(250f);
                }
                this.DrainEnergyOnBlock(12f);
                this.ForceServerMovementState(5);
                return;
            }
            // Unblocked kicks first try to disarm the victim, then clear rolling and death
            // kneeling before damage is applied. Rolling is read beforehand because the rolling
            // branch below depends on it.
            this.CheckDisarmByHit(hitBy);
            var currentlyRolling = this.Rolling;
            this.Rolling = false;
            this.DeathKneeling = false;
            SoundHandler.PlaySound("MeleeKick", this.Position, this.GameWorld);
            // A player lying on the ground keeps their facing. Anyone else turns toward the
            // attacker.
            if (!LayingOnGround)
            {
                this.LastDirectionX = -hitBy.LastDirectionX;
            }
            this.TakeMeleeDamage(3f);
            this.AirControlBaseVelocity = Vector2.Zero;
            // A victim who is standing, not airborne, alive and not caught by throughBlock is only
            // staggered for 250 and is not knocked down.
            if ((!this.LayingOnGround & !this.InAir & !this.IsDead & !throughBlock))
            {
                this.LastDirectionX = -hitBy.LastDirectionX;
                this.StartStaggering(250f);
                this.ImportantUpdate = true;
                return;
            }
            // A victim who was rolling when hit gets the longer 520 stagger instead of being
            // knocked over.
            if (currentlyRolling)
            {
                this.LastDirectionX = -hitBy.LastDirectionX;
                this.StartStaggering(520f);
                this.ImportantUpdate = true;
                return;
            }
            // Otherwise the victim is knocked into a fall. The horizontal push is 3 in the air or
            // 3.3 on the ground, in the attacker's direction, and the current Y velocity is raised
            // by 2 or 3.
            Vector2 linearForce = Vector2.Zero;
            if (this.InAir)
            {
                linearForce = new Vector2(hitBy.LastDirectionX * 3f, 2f + this.WorldBody.GetLinearVelocity().Y);
            }
            else
            {
                linearForce = new Vector2(hitBy.LastDirectionX * 3.3f, 3f + this.WorldBody.GetLinearVelocity().Y);
            }
            // When the victim already moves in the push direction, that speed is added. For
            // example, an attacker facing 1 against a grounded victim moving at 2 gives 3.3 + 2 =
            // 5.3.
            if (((linearForce.X > 0.0f && this.WorldBody.GetLinearVelocity().X > 0.0f) ||
                (linearForce.X < 0.0f && this.WorldBody.GetLinearVelocity().X < 0.0f)))
            {
                linearForce.X = linearForce.X + this.WorldBody.GetLinearVelocity().X;
            }
            this.FallWithSpeed(linearForce);
            this.ForceServerPositionState();
            return;
        }

        /// <summary>
        /// Replays a throwable drop that CheckThrowableDisarm queued while the world was locked. It
        /// runs only when a drop is queued, the player is not removed and the world is unlocked;
        /// otherwise the queue is kept for a later call.
        /// </summary>
        internal void CheckThrowableDisarmQueued()
        {
            if (!this.IsRemoved && (this.m_checkThrowableDisarmIsQueued & !this.GameWorld.GetActiveWorld.IsLocked))
            {
                // Landing flag, landing timer and current action are saved so the drop's side
                // effects on them can be undone.
                bool fullLanding = this.FullLanding;
                float timeFullLanding = this.TimeSequence.TimeFullLanding;
                PlayerAction current = this.CurrentAction;
                this.m_states[18] = this.m_checkThrowableDisarmThrowableIsActivated;
                Vector2 linearVelocity = this.WorldBody.GetLinearVelocity();
                // Adds a small random amount to the Y velocity the throwable is dropped with.
                linearVelocity.Y = linearVelocity.Y + Constants.RANDOM.NextFloat(0.2f);
                this.DropThrowable(linearVelocity);
                // The queue is cleared only after the drop, so a later lock can queue the next
                // one.
                this.m_checkThrowableDisarmIsQueued = false;
                // A Disabled action is put back after the drop, so a stunned or staggered player
                // stays disabled. Any other action keeps whatever the drop set.
                if (current == PlayerAction.Disabled)
                {
                    this.CurrentAction = current;
                }
                this.FullLanding = fullLanding;
                this.TimeSequence.TimeFullLanding = timeFullLanding;
            }
        }

        /// <summary>
        /// Disarms only a drawn thrown weapon that is being aimed, or one that is activated but not
        /// yet fully thrown. It returns the dropped object, or null when nothing was dropped or the
        /// drop was deferred.
        /// </summary>
        public ObjectData CheckThrowableDisarm()
        {
            if ((this.CurrentWeaponDrawn == WeaponItemType.Thrown && (this.CurrentAction == PlayerAction.ManualAim || (this.ThrowableIsActivated && !this.m_throwFullyPerformed))))
            {
                // In a locked world the drop is deferred. Only the first request is queued, and
                // the activation flag captured then is the one CheckThrowableDisarmQueued later
                // uses.
                if (this.GameWorld.GetActiveWorld.IsLocked)
                {
                    if ((!this.m_checkThrowableDisarmIsQueued))
                    {
                        this.m_checkThrowableDisarmIsQueued = true;
                        this.m_checkThrowableDisarmThrowableIsActivated = this.ThrowableIsActivated;
                    }
                    return null;
                }
                // The landing flag and landing timer are saved around DropThrowable and restored
                // afterwards, so a disarm does not change landing state.
                bool fullLanding = this.FullLanding;
                float timeFullLanding = this.TimeSequence.TimeFullLanding;
                Vector2 linearVelocity = this.WorldBody.GetLinearVelocity();
                linearVelocity.Y = linearVelocity.Y + Constants.RANDOM.NextFloat(0.2f);
                ObjectData result = this.DropThrowable(linearVelocity);
                this.FullLanding = fullLanding;
                this.TimeSequence.TimeFullLanding = timeFullLanding;
                if (result.MissileData != null)
                {
                    // The dropped throwable's hit cooldown is reset.
                    result.MissileData.ResetHitCooldown();
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Uses DISARM_POWER as the drop force.
        /// </summary>
        public ObjectWeaponItem CheckDisarmByHit(int directionToDrop)
        {
            return this.CheckDisarmByHit(directionToDrop, DISARM_POWER);
        }

        /// <summary>
        /// Drops the drawn weapon only while hip-firing, aiming, drawing, or disabled during a full
        /// landing. It returns the dropped world object, or null when nothing was dropped.
        /// </summary>
        public ObjectWeaponItem CheckDisarmByHit(int directionToDrop, Vector2 power)
        {
            if ((this.CurrentAction == PlayerAction.HipFire || this.CurrentAction == PlayerAction.ManualAim || this.CurrentAction == PlayerAction.DrawWeapon || (this.CurrentAction == PlayerAction.Disabled && this.FullLanding)))
            {
                if (this.CurrentAction == PlayerAction.DrawWeapon)
                {
                    // A draw interrupted while climbing or ledge-grabbing is simply cancelled: the
                    // action returns to Idle, the drawn and queued weapon types are cleared, and
                    // nothing is dropped.
                    if (this.Climbing || this.LedgeGrabbing)
                    {
                        this.CurrentAction = PlayerAction.Idle;
                        this.CurrentWeaponDrawn = WeaponItemType.NONE;
                        this.CurrentWeaponQueued = WeaponItemType.NONE;
                        return null;
                    }
                }
                // Throwing mode is cleared after the drop, and the dropped object's hit cooldown
                // is reset when it has missile data.
                ObjectWeaponItem wpnItemObject = this.DropWeaponItem(this.CurrentWeaponDrawn, directionToDrop, power, true);
                this.InThrowingMode = false;
                if (wpnItemObject != null && wpnItemObject.MissileData != null)
                {
                    wpnItemObject.MissileData.ResetHitCooldown();
                }
                return wpnItemObject;
            }
            return null;
        }

        /// <summary>
        /// Clears stagger, crouch and full-landing state before setting kneeling and forcing the
        /// action to Disabled.
        /// </summary>
        public void StartDeathKneel()
        {
            this.TimeSequence.TimeStagger = 0f;
            this.Staggering = false;
            this.Crouching = false;
            this.TimeSequence.TimeFullLanding = 0f;
            this.FullLanding = false;
            this.DeathKneeling = true;
            this.ForceServerMovementState(25);
            this.CurrentAction = PlayerAction.Disabled;
        }

        /// <summary>
        /// At the end of the kneel, the player pitches forward with (3 in the facing direction, 4)
        /// when CheckDeathLedge returns a positive value for a distance of 28; otherwise the player
        /// falls in place.
        /// </summary>
        public void OnDeathKneelOver()
        {
            if (this.CheckDeathLedge(this.LastDirectionX, 28f, Player.DeathType.DeathKneel) > 0f)
            {
                this.Fall(new Vector2((float)this.LastDirectionX * 3f, 4f));
            }
            else
            {
                this.Fall();
            }
        }

        /// <summary>
        /// Holds the duration passed to the last StartStaggering call that actually started a
        /// stagger.
        /// </summary>
        internal float LastStaggerTime { get; set; }

        /// <summary>
        /// Does nothing during a rocket ride. An airborne player falls instead, and a player lying
        /// on the ground is left alone.
        /// </summary>
        public void StartStaggering(float staggerTime)
        {
            if (this.RocketRideProjectileWorldID > 0)
            {
                return;
            }
            if (this.InAir)
            {
                this.Fall();
                this.ForceServerPositionState();
            }
            else if (!this.LayingOnGround)
            {
                // Resets the extended stagger check, so it can run again for this new stagger.
                this.m_staggeringExtendedCheckPerformed = false;

                this.LastStaggerTime = staggerTime;
                this.TimeSequence.TimeStagger = staggerTime;
                this.Staggering = true;
                // Clears the daze and melee-hit timers, so the stagger replaces any running stun.
                this.TimeSequence.TimeDazed = 0f;
                this.TimeSequence.TimeMeleeHit = 0f;
                this.MeleeHit = false;
                this.CurrentAction = PlayerAction.Disabled;
                this.ForceServerMovementState(25);
                this.ClientMustInitiateMovement(true);
            }
        }

        public Boolean InSameTeam(Player player)
        {
            // Returns false while this player is dead or on the Independent team. The other
            // player's death is not checked.
            return ((!this.IsDead) && (this.CurrentTeam != Team.Independent) && this.CurrentTeam == player.CurrentTeam);
        }

        /// <summary>
        /// Picks at random among kneel, stagger and fall. Kneel and stagger turn the player toward
        /// the attacker; any other result throws the player away from the attacker with (3 in the
        /// attacker's direction, 4).
        /// </summary>
        private void RandomizeDeathSequence(int hitByLastDirectionX)
        {
            switch (this.GetDeathType(Player.DeathType.DeathKneel | Player.DeathType.Stagger | Player.DeathType.Fall, Player.DeathTypeOrder.Random))
            {
                case Player.DeathType.DeathKneel:
                    this.LastDirectionX = -hitByLastDirectionX;
                    this.StartDeathKneel();
                    break;
                case Player.DeathType.Stagger:
                    this.LastDirectionX = -hitByLastDirectionX;
                    this.StartStaggering(1000f);
                    break;
                default:
                    this.Fall(new Vector2((float)hitByLastDirectionX * 3f, 4f));
                    this.ForceServerPositionState();
                    break;
            }
        }

        public void HitByMissile(ObjectData od, PlayerHitByMissileEventArgs e)
        {
            Shake.Start(OVERKILL_DAMAGE_AMOUNT);
            // The push direction follows the sign of the relative X velocity, and zero counts as
            // -1.
            var dir = e.RelativeVelocity.X > 0f ? 1 : -1;
            Vector2 originalVelocity = od.Body.GetLinearVelocity();
            // Disarm force is scaled from the missile's speed: a third of |X| and a quarter of
            // |Y|, each capped by DISARM_POWER. For example, a velocity of (-12, 8) gives (4, 2)
            // before the cap.
            originalVelocity.X = System.Math.Min(System.Math.Abs(originalVelocity.X * 0.3333f), Player.DISARM_POWER.X);
            originalVelocity.Y = System.Math.Min(System.Math.Abs(originalVelocity.Y * 0.25f), Player.DISARM_POWER.Y);
            this.CheckThrowableDisarm();
            this.CheckDisarmByHit(dir, originalVelocity);
            this.Rolling = false;
            this.AirControlBaseVelocity = Vector2.Zero;
            // Clears the same two queued key slots that HitByMelee clears.
            this.TimeSequence.QueuedKeys[4] = 0;
            this.TimeSequence.QueuedKeys[15] = 0;
            var newWorldPosition = Converter.Box2DToWorld(e.NewBox2DPosition);
            Vector2 effectPosition = newWorldPosition;
            // Clamps the effect position so it never lies past the player's center in the
            // missile's direction of travel.
            if (dir == 1 && effectPosition.X > this.Position.X)
            {
                effectPosition.X = this.Position.X;
            }
            else if (dir == -1 && effectPosition.X < this.Position.X)
            {
                effectPosition.X = this.Position.X;
            }
            WeaponItem wpnItem = null;
            ObjectWeaponItem wpnItemObject;
            if (od is ObjectWeaponItem)
            {
                wpnItemObject = (ObjectWeaponItem)od;
                wpnItem = wpnItemObject.GetWeaponItem();
            }
            // The facing test uses the missile's new position rather than the attacker's.
            bool looksAtEnemy = this.LastDirectionX != dir || Math.Abs(this.Position.X - newWorldPosition.X) < 4f;
            // A facing block resets the missile's hit cooldown, drains block energy, counts the
            // block and plays the block and material effects, then returns without damage.
            if (looksAtEnemy && this.CurrentAction == PlayerAction.Block)
            {
                od.MissileData.ResetHitCooldown();
                this.DrainEnergyOnBlock(ENERGY_BLOCK_AMOUNT);
                Statisticts.m_TotalBlockedAttacks++;
                this.ForceServerMovementState(25);
                this.ImportantUpdate = true;
                EffectHandler.PlayEffect("Block", effectPosition, GameWorld);
                Material.HandleMeleeVsMelee(od.Tile.Material, this.GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, PlayerHitAction.Punch, effectPosition, this.GameWorld);
                if (wpnItem != null)
                {
                    // An empty-handed blocker who does not already own the weapon catches it: the
                    // item is grabbed, the world object removed and the weapon drawn. Otherwise a
                    // blocked melee weapon loses its thrown-vs-blocking durability.
                    if (this.CurrentWeaponDrawn == WeaponItemType.NONE && !this.HaveWeaponItem(wpnItem))
                    {
                        GrabWeaponItem(wpnItem);
                        od.Remove();
                        this.CurrentWeaponDrawn = wpnItem.Type;
                        this.ImportantUpdate = true;
                    }
                    else
                    {
                        if (wpnItem.Type == WeaponItemType.Melee)
                        {
                            wpnItem.MWeaponData.Durability.CurrentValue = wpnItem.MWeaponData.Durability.CurrentValue - wpnItem.MWeaponData.Properties.ThrownDurabilityLossOnHitBlockingPlayers;
                            // The object's health fullness is set to the weapon's durability
                            // fullness, and the object is destroyed when it reaches empty.
                            od.Health.Fullness = wpnItem.MWeaponData.Durability.Fullness;
                            if (od.Health.IsEmpty)
                                od.Destroy();
                        }
                    }
                }
                return;
            }
            // An unblocked hit sets the hit cooldown. A melee weapon item also loses its
            // thrown-vs-player durability here.
            od.MissileData.SetHitCooldown();
            if (wpnItem != null)
            {
                if (wpnItem.Type == WeaponItemType.Melee)
                {
                    wpnItem.MWeaponData.Durability.CurrentValue = wpnItem.MWeaponData.Durability.CurrentValue - wpnItem.MWeaponData.Properties.ThrownDurabilityLossOnHitPlayers;
                    od.Health.Fullness = wpnItem.MWeaponData.Durability.Fullness;
                    if (od.Health.IsEmpty)
                        od.Destroy();
                }
            }
            // Without missile data the status counts as Normal. Thrown missiles use their thrown
            // hit sound and effect IDs; everything else uses the normal ones.
            ObjectMissileStatus status = od.MissileData != null ? od.MissileData.Status : ObjectMissileStatus.Normal;
            string thrownMissileSoundName = null;
            string thrownMissileParticleName = null;
            if (status == ObjectMissileStatus.Thrown)
            {
                thrownMissileSoundName = od.Tile.MissileInfo.ThrownHitSoundID;
                thrownMissileParticleName = od.Tile.MissileInfo.ThrownHitEffectID;
            }
            else
            {
                thrownMissileSoundName = od.Tile.MissileInfo.NormalHitSoundID;
                thrownMissileParticleName = od.Tile.MissileInfo.NormalHitEffectID;
            }
            // Set false when either a sound ID or an effect ID is present. The generic material
            // collision plays only when both are empty.
            var noThrownSpecificSound = true;
            if (!string.IsNullOrEmpty(thrownMissileSoundName))
            {
                SoundHandler.PlaySound(thrownMissileSoundName, effectPosition, this.GameWorld);
                noThrownSpecificSound = false;
            }
            if (!string.IsNullOrEmpty(thrownMissileParticleName))
            {
                EffectHandler.PlayEffect(thrownMissileParticleName, effectPosition, this.GameWorld);
                noThrownSpecificSound = false;
            }
            if (noThrownSpecificSound)
            {
                Material.HandleMeleeVsMelee(od.Tile.Material, this.ObjectData.Tile.Material, PlayerHitAction.Punch, effectPosition, this.GameWorld);
            }      
            EffectHandler.PlayEffect("Smack", effectPosition, this.GameWorld);

            // Remembering the dead flag before damage lets the code below tell a killing hit from
            // a hit on an already dead player.
            var lastIsDead = this.IsDead;
            this.TakeMeleeDamage(e.PlayerDamage);
            // Airborne victims turn away only on the killing hit, get a movement sync if already
            // falling, and are pushed with a small (1 in the hit direction, 1).
            if (this.InAir)
            {
                if (this.IsDead != lastIsDead)
                {
                    this.LastDirectionX = -dir;
                }
                if (this.Falling)
                {
                    this.ForceServerMovementState(25);
                }
                this.Fall(new Vector2((float)dir * 1f, 1f));
                this.ForceServerPositionState();
                return;
            }
            // A killing hit starts a random death sequence, and a kneeling corpse is left alone.
            // Otherwise a standing corpse either staggers or falls with (3, 4) on a coin flip; a
            // corpse lying down is not moved.
            if (this.IsDead)
            {
                if (IsDead != lastIsDead)
                {
                    this.RandomizeDeathSequence(dir);
                }
                else if (this.DeathKneeling)
                {
                    return;
                }
                else if (!this.LayingOnGround && Constants.RANDOM.NextDouble() > 0.5)
                {
                    this.StartStaggering(POST_FIRE_RELOAD_COOLDOWN);
                }
                else if (!this.LayingOnGround)
                {
                    this.Fall(new Vector2((float)dir * 3f, 4f));
                    this.ForceServerPositionState();
                }
            }
            else if (!this.LayingOnGround && !this.TimeSequence.ForceCrouchDuringRise)
            {
                if (e.HitType == MissileHitType.Knockdown)
                {
                    this.Fall(new Vector2((float)dir * 2f, 3f));
                    return;
                }
                this.LastDirectionX = -dir;
                this.GetHitAndStunned(Player.MULTIPLE_ANTI_KICKING_TIME);
            }
        }

        public void HitByMelee(Player hitBy)
        {
            Shake.Start(OVERKILL_DAMAGE_AMOUNT);
            this.CheckDisarmByHit(hitBy);
            var currentlyRolling = this.Rolling;
            this.Rolling = false;
            this.AirControlBaseVelocity = Vector2.Zero;
            this.TimeSequence.QueuedKeys[4] = 0;
            this.TimeSequence.QueuedKeys[15] = 0;
            // A power attack is MeleeAttack3, or a jump attack whose vertical speed differs from
            // the victim's by more than 11.55.
            bool hitWithPowerAttack = (hitBy.CurrentAction == PlayerAction.MeleeAttack3);
            hitWithPowerAttack = hitWithPowerAttack || (hitBy.CurrentAction == PlayerAction.JumpAttack && System.Math.Abs(hitBy.WorldBody.GetLinearVelocity().Y - this.WorldBody.GetLinearVelocity().Y) > 11.55f);
            Vector2 currentDistanceDiffVelocity = hitBy.CurrentVelocity - this.CurrentVelocity;
            float airAttackFixPower = 2f;
            // Effects are placed at the front edge of the attacker's melee box, at its vertical
            // center, and then clamped so they do not pass the victim's center.
            hitBy.GetAABBMelee(out AABB hitByAABB);
            Vector2 enemyPosition = Converter.Box2DToWorld(new Vector2(hitBy.LastDirectionX == 1 ? hitByAABB.upperBound.X : hitByAABB.lowerBound.X, hitByAABB.GetCenter().Y));
            if (hitBy.LastDirectionX == 1 && enemyPosition.X > this.Position.X)
            {
                enemyPosition.X = this.Position.X;
            }
            else if (hitBy.LastDirectionX == -1 && enemyPosition.X < this.Position.X)
            {
                enemyPosition.X = this.Position.X;
            }
            bool enemyIsLookingAtMe = this.LastDirectionX != hitBy.LastDirectionX || Math.Abs(this.Position.X - hitBy.Position.X) < 4f;
            bool blockSucceeded;
            if (enemyIsLookingAtMe && this.CurrentAction == PlayerAction.Block)
            {
                // On any facing block the attacker's MinimumMeleeHitFrameTime is set and block
                // energy is drained, even when a power attack then breaks the block.
                hitBy.MinimumMeleeHitFrameTime = OVERKILL_DAMAGE_AMOUNT;
                this.DrainEnergyOnBlock(ENERGY_BLOCK_AMOUNT);
                blockSucceeded = true;
                // A power jump attack breaks the block with a 250 stagger only when the attacker's
                // Y velocity relative to the victim is below 2. A MeleeAttack3 always breaks it
                // with a 520 stagger.
                if (hitWithPowerAttack)
                {
                    if (hitBy.CurrentAction == PlayerAction.JumpAttack)
                    {
                        if (currentDistanceDiffVelocity.Y < airAttackFixPower)
                        {
                            this.LastDirectionX = -hitBy.LastDirectionX;
                            this.StartStaggering(250f);
                            blockSucceeded = false;
                        }
                    }
                    else
                    {
                        this.LastDirectionX = -hitBy.LastDirectionX;
                        this.StartStaggering(520f);
                        blockSucceeded = false;
                    }
                }
                // Only a held block is counted and synced. A broken block plays Smack instead, and
                // both cases play the weapon-vs-weapon material effect.
                if (blockSucceeded)
                {
                    Statisticts.m_TotalBlockedAttacks++;
                    this.ForceServerMovementState(25);
                    this.ImportantUpdate = true;
                    EffectHandler.PlayEffect("Block", enemyPosition, GameWorld);
                }
                else
                {
                    EffectHandler.PlayEffect("Smack", enemyPosition, GameWorld);
                }
                Material.HandleMeleeVsMelee(hitBy.GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, this.GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, PlayerHitAction.Punch, enemyPosition, this.GameWorld);
                return;
            }
            // An unblocked hit plays the attacker's weapon-specific sound and effect plus the
            // generic Smack.
            SoundHandler.PlaySound(hitBy.GetCurrentMeleeWeaponInUse().Properties.PlayerHitSoundID, enemyPosition, this.GameWorld);
            EffectHandler.PlayEffect(hitBy.GetCurrentMeleeWeaponInUse().Properties.PlayerHitEffectID, enemyPosition, GameWorld);
            EffectHandler.PlayEffect("Smack", enemyPosition, this.GameWorld);

            var lastIsDead = this.IsDead;
            this.TakeMeleeDamage(hitBy.GetCurrentMeleeWeaponInUse().Properties.Damage);
            // Airborne victims turn away only on the killing hit. A MeleeAttack3 throws them with
            // (3, 4); any other attack uses (1, 1).
            if (this.InAir)
            {
                if (this.IsDead != lastIsDead)
                {
                    this.LastDirectionX = -hitBy.LastDirectionX;
                }
                if (this.Falling)
                {
                    this.ForceServerMovementState(25);
                }
                if (hitBy.CurrentAction == PlayerAction.MeleeAttack3)
                {
                    this.Fall(new Vector2((float)hitBy.LastDirectionX * 3f, 4f));
                }
                else
                {
                    this.Fall(new Vector2((float)hitBy.LastDirectionX * 1f, 1f));
                }
                this.ForceServerPositionState();
                return;
            }
            // A killing hit starts a random death sequence. A kneeling corpse is knocked over only
            // by MeleeAttack3.
            if (this.IsDead)
            {
                if (this.IsDead != lastIsDead)
                {
                    this.RandomizeDeathSequence(hitBy.LastDirectionX);
                    return;
                }
                if (this.DeathKneeling)
                {
                    if (hitBy.CurrentAction == PlayerAction.MeleeAttack3)
                    {
                        this.Fall(new Vector2((float)hitBy.LastDirectionX * 3f, 4f));
                        this.ForceServerPositionState();
                        return;
                    }
                }
                else
                {
                    // A standing corpse staggers or falls on a coin flip. A corpse lying down is
                    // moved only by MeleeAttack3.
                    if ((!this.LayingOnGround && Constants.RANDOM.NextDouble() > 0.5))
                    {
                        this.StartStaggering(POST_FIRE_RELOAD_COOLDOWN);
                        return;
                    }
                    if (!this.LayingOnGround)
                    {
                        this.Fall(new Vector2((float)hitBy.LastDirectionX * 3f, 4f));
                        this.ForceServerPositionState();
                        return;
                    }
                    if (hitBy.CurrentAction == PlayerAction.MeleeAttack3)
                    {
                        this.Fall(new Vector2((float)hitBy.LastDirectionX * 3f, 4f));
                        this.ForceServerPositionState();
                        return;
                    }
                }
            }
            else if ((!this.LayingOnGround && !this.TimeSequence.ForceCrouchDuringRise))
            {
                this.LastDirectionX = -hitBy.LastDirectionX;
                if (hitBy.CurrentAction == PlayerAction.MeleeAttack3)
                {
                    this.Fall(new Vector2((float)hitBy.LastDirectionX * 3f, 4f));
                    this.ForceServerPositionState();
                    return;
                }
                // A jump attack with low relative Y velocity staggers a rolling victim for 520.
                // Otherwise it knocks the victim over gently with (0.5, 1).
                if ((hitBy.CurrentAction == PlayerAction.JumpAttack && currentDistanceDiffVelocity.Y < airAttackFixPower))
                {
                    if (currentlyRolling)
                    {
                        this.LastDirectionX = -hitBy.LastDirectionX;
                        this.StartStaggering(520f);
                        this.ImportantUpdate = true;
                        return;
                    }
                    this.Fall(new Vector2((float)hitBy.LastDirectionX * 0.5f, 1f));
                    this.ForceServerPositionState();
                    return;
                }
                // All other hits stun the victim for a duration that MeleeTimes derives from the
                // attacker.
                this.GetHitAndStunned(Player.MeleeTimes.GetTimeMeleeHit(hitBy));
            }
        }

        /// <summary>
        /// Cancels every movement mode and landing state, and puts the player into the melee-hit
        /// stun. The daze lasts 110 longer than the hit timer; for example, a meleeHitTime of 300
        /// gives a TimeDazed of 410.
        /// </summary>
        internal void GetHitAndStunned(float meleeHitTime)
        {
            this.ClientMustInitiateMovement(true);
            this.CurrentAction = PlayerAction.Disabled;
            this.Movement = PlayerMovement.Idle;
            this.Dazed = true;
            this.MeleeHit = true;
            this.Staggering = false;
            this.Rolling = false;
            this.Diving = false;
            this.Sprinting = false;
            this.TimeSequence.TimeFullLanding = 0f;
            this.FullLanding = false;
            this.TimeSequence.TimeMeleeHit = meleeHitTime;
            this.TimeSequence.TimeBlockCooldown = 0f;
            this.TimeSequence.TimeDazed = this.TimeSequence.TimeMeleeHit + 110f;
            this.ImportantUpdate = true;
            this.ForceServerMovementState(25);
        }

        /// <summary>
        /// Every block sets the block timer to 100. With energy left, the block cooldown is capped
        /// at 200; with energy exhausted, the cooldown becomes 600 and the player is dazed for 200.
        /// </summary>
        private void DrainEnergyOnBlock(float energyBlockAmount)
        {
            this.DrainEnergy(energyBlockAmount);
            this.TimeSequence.TimeBlock = 100f;
            if (this.Energy.Fullness > 0f)
            {
                if (this.TimeSequence.TimeBlockCooldown > 200f)
                    this.TimeSequence.TimeBlockCooldown = 200f;
            }
            else
            {
                this.TimeSequence.TimeBlockCooldown = 600f;
                this.TimeSequence.TimeDazed = 200f;
            }
        }

        /// <summary>
        /// Equips the item on a player who has not been removed. On the server, clients are told
        /// about the new item. A makeshift item forces the action to Idle and redraws the melee
        /// slot.
        /// </summary>
        public void GiveStartWeaponItem(WeaponItem wpnItem)
        {
            if (this.IsRemoved)
            {
                return;
            }
            this.EquipWeaponItem(wpnItem);
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(this.GetID(), wpnItem, NetMessage.PlayerReceiveItem.ReceiveSourceType.Other));
            }
            if (wpnItem.BaseProperties.IsMakeshift)
            {
                this.CurrentAction = PlayerAction.Idle;
                this.RedrawWeaponItem(WeaponItemType.Melee);
            }
        }

        /// <summary>
        /// Drops the melee-slot weapon while keeping the current makeshift weapon and drawn type.
        /// Both are detached for the drop and restored afterwards.
        /// </summary>
        private void DropPrimaryMeleeWeapon()
        {
            WeaponItemType wpnItemType = this.CurrentWeaponDrawn;
            MWeapon mmWpn = this.CurrentMeleeMakeshiftWeapon;
            this.CurrentMeleeMakeshiftWeapon = null;
            this.DropWeaponItemShort(WeaponItemType.Melee, false);
            this.CurrentMeleeMakeshiftWeapon = mmWpn;
            this.CurrentWeaponDrawn = wpnItemType;
        }

        /// <summary>
        /// Drops the current weapon after switching when the new item is makeshift, or when it
        /// matches the drawn type and is not already owned. A real melee weapon picked up while a
        /// makeshift melee is in use never triggers the drop, so the makeshift weapon stays.
        /// </summary>
        public bool GrabWeaponItem(WeaponItem wpnItem)
        {
            bool dropCurrentAfterSwitch = (wpnItem.BaseProperties.IsMakeshift || (wpnItem.Type == this.CurrentWeaponDrawn && !this.HaveWeaponItem(wpnItem)));
            if ((this.CurrentWeaponDrawn == WeaponItemType.Melee && wpnItem.Type == WeaponItemType.Melee && !wpnItem.BaseProperties.IsMakeshift && this.GetCurrentMeleeWeaponInUse().Properties.IsMakeshift))
            {
                dropCurrentAfterSwitch = false;
            }
            return this.GrabWeaponItem(wpnItem, dropCurrentAfterSwitch);
        }
    }
}
