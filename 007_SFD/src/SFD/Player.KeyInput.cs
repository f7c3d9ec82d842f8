/*
 * Turns virtual key state into player actions. Presses and releases enter through
 * HandlePlayerKeyUpdate, which records the new state in VirtualKeyboard and, on a change of state,
 * forwards a Pressed or Released event through HandlePlayerKeyEvent. Held keys are processed each
 * tick in two passes: HandlePlayerKeyHoldingPreUpdateEvent handles movement, climbing intent,
 * queued key replays, drop holds, aiming and attack or throw release, and
 * HandlePlayerKeyHoldingPostUpdateEvent starts rolls. PressAllVirtualKeys and
 * ReleaseAllVirtualKeys resync the keys and then run both passes once. The remaining methods are
 * predicates that gate these handlers, plus the cover probe that stores the object it finds in
 * m_coverObject. While the world is still inside its startup key-disabled time, key events and
 * both holding passes do nothing beyond stopping horizontal target speed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;
using SFD.Weapons;
using System.Xml.Serialization;
using SFDGameScriptInterface;
using WeaponItemType = SFD.Weapons.WeaponItemType;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Lidgren.Network;
using SFD.Effects;
using SFD.Objects;
using SFD.States;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Leaving throwing mode needs four things: the player is in that mode, the toggle cooldown
        /// has run out, no roll, climb, ledge grab, dive or throw charge is in progress, and the
        /// current action is Idle or ManualAim.
        /// </summary>
        public bool CanExitThrowingMode()
        {
            if (InThrowingMode)
            {
                if (TimeSequence.ToggleThrowingModeCooldown == true)
                {
                    return false;
                }
                else if (Rolling == true || Climbing == true || LedgeGrabbing == true || Diving == true || ThrowCharging == true)
                {
                    return false;
                }

                return (CurrentAction == PlayerAction.Idle || CurrentAction == PlayerAction.ManualAim);
            }
            return false;
        }

        /// <summary>
        /// Checks and returns true if the player is moving sufficiently enough to start diving
        /// </summary>
        public bool CheckDiveVelocityReached()
        {
            // When the player stands on a body, velocity is measured relative to that body's
            // surface under the player, so riding a moving platform alone does not count as
            // running fast enough. When the player stands on no body, the check passes at once.
            if (this.StandingOnBody != null)
            {
                Vector2 relativeVelocity = this.WorldBody.GetLinearVelocity() - this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
                // The relative motion must point the way the player faces; moving backwards never
                // qualifies.
                if ((LastDirectionX == -1 && relativeVelocity.X < 0) || (LastDirectionX == 1 && relativeVelocity.X > 0))
                {
                    // && binds tighter than ||, so this reads: speed above 3, or horizontal speed
                    // above 2 together with vertical speed above 0.5. For example, (2.5, 0.6)
                    // passes by the second rule even though its length is only about 2.57, while
                    // (2.5, 0) fails both rules.
                    if (relativeVelocity.Length() > 3 || Math.Abs(relativeVelocity.X) > 2 && Math.Abs(relativeVelocity.Y) > 0.5f)
                    {
                        return true;
                    }
                }
                return false;
            }

            return true;
        }

        public bool CanDropWeaponItem()
        {
            // Dropping is refused during blocking, manual aim, any melee or kick attack, a
            // disabled state, throw charging or throwing, and while either forced lay-on-ground or
            // forced crouch timer is still running. The single | operators evaluate every operand,
            // which changes nothing here because each one is a plain read.
            if (this.CurrentAction == PlayerAction.Block | this.CurrentAction == PlayerAction.ManualAim | this.CurrentAction == PlayerAction.MeleeAttack1 
                | this.CurrentAction == PlayerAction.MeleeAttack2 | this.CurrentAction == PlayerAction.MeleeAttack3 | this.CurrentAction == PlayerAction.Kick 
                | this.CurrentAction == PlayerAction.JumpAttack | this.CurrentAction == PlayerAction.JumpKick | this.CurrentAction == PlayerAction.Disabled
                | this.ThrowCharging == true | this.CurrentAction == PlayerAction.ThrowThrowing | this.TimeSequence.TimeForceLayOnGroundTimer > 0 | this.TimeSequence.TimeForceCrouchDuringRiseTimer > 0)
            {
                return false;
            }
            // A second group of states also blocks the drop: being staggered, just hit by melee,
            // climbing, or kneeling while dying.
            if ((this.Staggering == true | this.MeleeHit == true)
                | this.Climbing == true | this.DeathKneeling)
            {
                return false;
            }

            return true;
        }

        public bool CanGoDownThroughCloud()
        {
            // Dropping through a cloud platform needs the player on the ground and free to act, so
            // it is refused when airborne, disabled, manually aiming, climbing, staggered,
            // melee-hit or death-kneeling.
            if (this.StandingOnGround == false | this.CurrentAction == PlayerAction.Disabled | this.CurrentAction == PlayerAction.ManualAim | this.Climbing == true)
            {
                return false;
            }
            if (this.Staggering == true | this.MeleeHit == true | this.DeathKneeling == true)
            {
                return false;
            }

            return true;
        }

        public bool IsInCoverPosition()
        {
            // A player taking cover still counts as covered while charging a throw in HipFire.
            // Otherwise the cover pose only holds when the player is not throwing, hip-firing or
            // manually aiming.
            if (TakingCover)
            {
                if (ThrowCharging && CurrentAction == PlayerAction.HipFire)
                {
                    return true;
                }
                else if (CurrentAction != PlayerAction.ThrowThrowing && CurrentAction != PlayerAction.HipFire && CurrentAction != PlayerAction.ManualAim)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes in the given direction (-1 or 1) for an object low enough to hide behind and high
        /// enough to aim over. It stores the result in m_coverObject, and clears that field on
        /// every path that returns false.
        /// </summary>
        public bool CheckCanTakeCover(int direction)
        {
            if (InAir)
            {
                m_coverObject = null;

                return false;
            }

            // Cover is only looked for from calm states: Idle, HipFire, DrawWeapon or ManualAim.
            bool checkForCover = CurrentAction == PlayerAction.Idle || CurrentAction == PlayerAction.HipFire || CurrentAction == PlayerAction.DrawWeapon || m_currentAction == PlayerAction.ManualAim;

            if (TakingCover)
            {
                // A player already in cover keeps being checked during ThrowThrowing as well, so
                // the cover object stays up to date while throwing.
                checkForCover = (checkForCover == true || m_currentAction == PlayerAction.DrawWeapon || m_currentAction == PlayerAction.HipFire || CurrentAction == PlayerAction.ThrowThrowing);
            };

            if (checkForCover)
            {
                ObjectData coverObject = null;

                Box2D.XNA.AABB aabb;
                GetAABBWhole(out aabb);
                // The query box is the whole player box grown by one world unit, so fixtures just
                // past the player's edges are still visited.
                aabb.Grow(Converter.ConvertWorldToBox2D(1));

                bool coverExist = false;

                // Low ray: from 10 units above the player's position, reaching 7 units toward the
                // direction. A hit here means there is something to crouch behind.
                this.m_rayCastInputs[0].p1 = Converter.WorldToBox2D(this.Position + new Vector2(0, 10));
                this.m_rayCastInputs[0].p2 = Converter.WorldToBox2D(this.Position + new Vector2(direction * 7, 10));

                bool freeAim = true;

                // High ray: from 18 units up, reaching 9 units out. A hit here means the object is
                // too tall to aim over, so it does not count as cover.
                this.m_rayCastInputs[1].p1 = Converter.WorldToBox2D(this.Position + new Vector2(0, 18));
                this.m_rayCastInputs[1].p2 = Converter.WorldToBox2D(this.Position + new Vector2(direction * (9), 18));

                // Box2D stops the AABB query when the callback returns false. Returning freeAim
                // therefore ends the search as soon as the high ray is blocked. Only the first
                // fixture the low ray hits becomes the cover object.
                this.WorldBody.GetWorld().QueryAABB(delegate(Fixture fixture)
                {
                    ObjectData objectData;
                    if (this.CheckCollisionFixture(fixture, true, out objectData, 0))
                    {
                        Box2D.XNA.RayCastOutput rco;

                        if (!coverExist)
                        {
                            if (fixture.RayCast(out rco, ref this.m_rayCastInputs[0]))
                            {
                                coverObject = objectData;
                                coverExist = true;
                            }
                        }

                        if (fixture.RayCast(out rco, ref this.m_rayCastInputs[1]))
                        {
                            freeAim = false;
                        }
                    }
                    return freeAim;
                }, ref aabb);

                // Objects whose MapObjectID is in m_invalidCovers are rejected as cover even when
                // both rays agree.
                if (coverObject != null)
                {
                    for (int i = 0; i < m_invalidCovers.Length; i++)
                    {
                        if (m_invalidCovers[i] == coverObject.MapObjectID)
                        {
                            m_coverObject = null;
                            return false;
                        }
                    }
                }

                if (freeAim == false)
                {
                    this.m_coverObject = null;
                    return false;
                }

                this.m_coverObject = coverObject;
                // The result is true only when the low ray hit something and the high ray stayed
                // clear.
                return (coverExist == true && freeAim != false);
            }
            else
            {
                this.m_coverObject = null;
            }

            return false;
        }

        public ObjectData CoverObject
        {
            get { return this.m_coverObject; }
        }

        /// <summary>
        /// Syncs the cover object from an object ID. An ID of 0 clears it. A different ID is looked
        /// up in GameWorld, and the same ID keeps the current reference. Outside cover the field is
        /// always cleared.
        /// </summary>
        public void UpdateCoverObject(int objectID)
        {
            if (TakingCover)
            {
                if (objectID == 0)
                {
                    m_coverObject = null;
                }
                else
                {
                    if (m_coverObject == null || m_coverObject.ObjectID != objectID)
                    {
                        m_coverObject = this.GameWorld.GetObjectDataByID(objectID);
                    }
                }
            }
            else
            {
                m_coverObject = null;
            }
        }

        /// <summary>
        /// Any faceDirection other than 1 is stored as -1. For example, 0 faces left.
        /// </summary>
        public void RunToPosition(Vector2 worldPosition, int faceDirection)
        {
            RunToPositionData.WorldLocation = worldPosition;
            RunToPositionData.FacingDirection = faceDirection != 1 ? -1 : 1;
            RunToPositionData.Enabled = true;
        }

        /// <summary>
        /// Last horizontal direction held on the virtual keyboard.
        /// UpdateVirtualKeyboardLastMovement writes it, and the holding pass copies it into
        /// Movement.
        /// </summary>
        public PlayerMovement VirtualKeyboardLastMovement { get; set; }
        public PlayerMovement VirtualKeyboardPreviouslyDirectionTriggerSprintMovement { get; set; }


        /// <summary>
        /// Re-applies every player virtual key whose first mapped physical key is physically down,
        /// as a Forced press so that input rules do not block it. Only a local player does this. On
        /// a client each re-applied press is also sent on through the client so that the other side
        /// sees the same key state.
        /// </summary>
        public void PressAllVirtualKeys()
        {
            AimAngle = 0;

            if (this.IsLocal)
            {
                foreach (int keyIndex in VIRTUAL_KEY.PLAYER_VIRTUAL_KEYS)
                {
                    Keys physicalKey = (Keys)this.VirtualKeyboard.GetFirstVirtualKeyFor(keyIndex).PhysicalKeyValue;
                    if (physicalKey != Keys.None && SFD.Input.Keyboard.IsKeyDown(physicalKey))
                    {
                        this.HandlePlayerKeyUpdate(keyIndex, true, PlayerInputType.Forced, false);
                        if (this.GameOwner == GameOwnerEnum.Client)
                        {
                            m_game.Client.SendKeyEvent(keyIndex, VIRTUAL_KEY_EVENT.Pressed, this.VirtualKeyboard.KeysSuppressed[keyIndex]);
                        }
                    }
                }
            }
            
            // Both holding passes run right away, so movement and aim react in this same call
            // rather than waiting for the next tick.
            this.HandlePlayerKeyHoldingPreUpdateEvent();
            this.HandlePlayerKeyHoldingPostUpdateEvent();
        }

        /// <summary>
        /// Releases all keys and empties the replay queue. On the server, or for a local player,
        /// each key goes through HandlePlayerKeyUpdate as a Forced release, so Released handlers
        /// such as throw release and sprint stop still run. A remote player on a client only has
        /// its flags cleared, with no events.
        /// </summary>
        public void ReleaseAllVirtualKeys()
        {
            AimAngle = 0;

            if (this.GameOwner != GameOwnerEnum.Client || this.IsLocal)
            {
                for (int virtualKey = 0; virtualKey < this.VirtualKeyboard.KeysPressed.Length; virtualKey++)
                {
                    this.HandlePlayerKeyUpdate(virtualKey, false, PlayerInputType.Forced);
                    this.TimeSequence.QueuedKeys[virtualKey] = 0;
                }
            }
            else
            {
                for (int virtualKey = 0; virtualKey < this.VirtualKeyboard.KeysPressed.Length; virtualKey++)
                {
                    if (this.VirtualKeyboard.KeysPressed[virtualKey] == true)
                    {
                        this.VirtualKeyboard.KeysPressed[virtualKey] = false;
                        this.TimeSequence.QueuedKeys[virtualKey] = 0;
                    }
                }
            }

            this.HandlePlayerKeyHoldingPreUpdateEvent();
            this.HandlePlayerKeyHoldingPostUpdateEvent();
        }

        private void UpdateVirtualKeyboardLastMovement()
        {
            // The stored direction is updated only on a non-client owner, or for a local player
            // whose input is enabled.
            if (this.GameOwner != GameOwnerEnum.Client || (this.IsLocal && this.IsInputEnabled))
            {
                // Neither key held gives Idle, and exactly one gives that direction. With both
                // held, no branch matches and the previous direction is kept.
                if (this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT) == false && this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVERIGHT) == false)
                {
                    this.VirtualKeyboardLastMovement = PlayerMovement.Idle;
                }
                else if (this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT) == true && this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVERIGHT) == false)
                {
                    this.VirtualKeyboardLastMovement = PlayerMovement.Left;
                }
                else if (this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT) == false && this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVERIGHT) == true)
                {
                    this.VirtualKeyboardLastMovement = PlayerMovement.Right;
                }
            }
        }

        /// <summary>
        /// Main entry point for a key changing state. It records the pressed and suppressed flags
        /// and turns an edge into a Pressed or Released event. With ByRules input, a player whose
        /// input is disabled is ignored entirely, while Forced input goes through.
        /// </summary>
        public void HandlePlayerKeyUpdate(int virtualKey, bool keyIsPressed, PlayerInputType playerInputType = PlayerInputType.ByRules, bool keyIsSuppressed = false)
        {
            Player player = this;
            if (player.IsRemoved == false)
            {
                if (playerInputType == PlayerInputType.ByRules && !player.IsInputEnabled)
                {
                    return;
                }

                // When set, swingHorizontal blocks the Pressed and Released events but not the
                // flag update below. That happens for left/right keys while movement is flipped,
                // and for any key marked suppressed.
                bool swingHorizontal = false;
                if (player.VirtualKeyboard.MovementFlipped == true)
                {
                    if (virtualKey == VIRTUAL_KEY.MOVELEFT || virtualKey == VIRTUAL_KEY.MOVERIGHT)
                    {
                        swingHorizontal = true;
                    }
                }

                swingHorizontal |= keyIsSuppressed;

                // Any real press by a living player counts as activity for the owning user's AFK
                // tracking and resets its timer.
                if (keyIsPressed == true && player.IsDead == false)
                {
                    GameUser gameUser = this.GetGameUser();
                    if (gameUser != null && gameUser.AFKHasMadeAction == false)
                    {
                        gameUser.AFKHasMadeAction = true;
                        gameUser.AFKTotalTime = 0;
                    }
                }
            
                // The old state must be read before KeysPressed is overwritten, because it is what
                // turns a raw update into a press or release edge.
                bool wasPressed = player.VirtualKeyboard.PressingKey(virtualKey, false);

                player.VirtualKeyboard.KeysPressed[virtualKey] = keyIsPressed;
                player.VirtualKeyboard.KeysSuppressed[virtualKey] = keyIsSuppressed;

                if (wasPressed == false && keyIsPressed == true && swingHorizontal == false)
                {
                    if (virtualKey == VIRTUAL_KEY.AIM || virtualKey == VIRTUAL_KEY.ATTACK)
                    {
                        // During the startup input lockout, AIM and ATTACK presses are not queued.
                        if (CheckStartupInputDisabled() == false)
                        {
                            // A fresh AIM or ATTACK press is queued for 8 replays.
                            // HandlePlayerKeyHoldingPreUpdateEvent re-sends a Pressed event for
                            // each queued key every pass and counts the queue down, so a press
                            // that arrives while the action cannot start yet can still take effect
                            // shortly after.
                            player.TimeSequence.QueuedKeys[virtualKey] = 8;
                            if (virtualKey == VIRTUAL_KEY.AIM)
                            {
                                // Pressing AIM with a melee weapon or nothing drawn cancels any
                                // queued ATTACK and queues AIM for 16 replays, twice the usual
                                // count, so the aim is tried for longer.
                                if (player.CurrentWeaponDrawn == WeaponItemType.Melee || player.CurrentWeaponDrawn == WeaponItemType.NONE)
                                {
                                    player.TimeSequence.QueuedKeys[VIRTUAL_KEY.ATTACK] = 0;
                                    player.TimeSequence.QueuedKeys[virtualKey] = 16;
                                }
                            }
                        }
                    }

                    this.HandlePlayerKeyEvent(virtualKey, VIRTUAL_KEY_EVENT.Pressed, playerInputType);
                }
                else if (wasPressed == true && keyIsPressed == false && swingHorizontal == false)
                {
                    this.HandlePlayerKeyEvent(virtualKey, VIRTUAL_KEY_EVENT.Released, playerInputType);
                }
            }
        }

        /// <summary>
        /// The startup lockout blocks every input type, Forced included. The IsInputEnabled flag
        /// only blocks ByRules input.
        /// </summary>
        public bool CheckInputEnabled(PlayerInputType playerInputType)
        {
            if(CheckStartupInputDisabled())
            {
                return false;
            }
            else if(playerInputType == PlayerInputType.ByRules && this.IsInputEnabled == false)
            {
                return false;
            }

            return true;
        }

        public bool CheckStartupInputDisabled()
        {
            // Input stays locked until the world's elapsed time reaches the startup key-disabled
            // time.
            return this.GameWorld.ElapsedTotalTime < this.GameWorld.GetStartupKeyInputDisabledTime();
        }

        public void HandlePlayerKeyEvent(int virtualKey, VIRTUAL_KEY_EVENT keyEvent, PlayerInputType playerInputType)
        {
            Player player = this;
            // On a client, events for players that are not local are dropped here. Removed players
            // are dropped too.
            if ((player.GameOwner == GameOwnerEnum.Client && !player.IsLocal) || player.IsRemoved)
            {
                return;
            }

            if (CheckInputEnabled(playerInputType) == false)
            {
                return;
            }

            if (keyEvent == VIRTUAL_KEY_EVENT.Pressed)
            {
                this.HandlePlayerKeyPressedEvent(virtualKey, keyEvent);
            }
            // A Holding event ignores virtualKey and runs the whole holding pre-update pass.
            if (keyEvent == VIRTUAL_KEY_EVENT.Holding)
            {
                this.HandlePlayerKeyHoldingPreUpdateEvent();
            }
            if (keyEvent == VIRTUAL_KEY_EVENT.Released)
            {
                this.HandlePlayerKeyReleasedEvent(virtualKey, keyEvent);
            }
        }

        internal void HandlePlayerKeyReleasedEvent(int virtualKey, VIRTUAL_KEY_EVENT keyEvent)
        {
            Player player = this;
            if (player.GameOwner == GameOwnerEnum.Client && !player.IsLocal)
            {
                this.UpdateVirtualKeyboardLastMovement();
                return;
            }


            // A disabled player does not react to releases.
            if (player.CurrentAction == PlayerAction.Disabled)
            {
                return;
            }

            if (player.IsRemoved == false)
            {
                bool moveKeysActive;
                bool attackKeysActive;
                // GetPlayerKeyActions reports whether movement keys and attack keys are currently
                // allowed to act. Each release case below checks the flag that governs its own
                // key.
                this.GetPlayerKeyActions(out moveKeysActive, out attackKeysActive);
                if (moveKeysActive == false && attackKeysActive == false)
                {
                    return;
                }

                if (keyEvent == VIRTUAL_KEY_EVENT.Released)     //Key released
                {
                    switch (virtualKey)
                    {
                        case VIRTUAL_KEY.SPRINT:
                            {
                                if (moveKeysActive == false)
                                {
                                    return;
                                }
                                // Releasing sprint clears the sprint trigger timer and stops
                                // sprinting at once.
                                player.TimeSequence.TimeTriggerSprint = 0;
                                player.Sprinting = false;
                                break;
                            }
                        case VIRTUAL_KEY.ATTACK:
                            {
                                if (attackKeysActive == false)
                                {
                                    return;
                                }
                                #region Release Attack
                                // Releasing attack starts an automatic reload, unless firing was
                                // disabled while the key was held.
                                if (player.DisableFireWhileHoldingAttackKey == false)
                                {
                                    if (player.AutoReloadWeapon)
                                    {
                                        player.StartReloadWeapon();
                                    }
                                }
                                // The hold-disable is cleared so the next press can fire again.
                                // Any charged throw is then released.
                                player.DisableFireWhileHoldingAttackKey = false;

                                if (player.ThrowCharging)
                                {
                                    player.BeginThrow();
                                }

                                break;
                                #endregion
                            }
                        case VIRTUAL_KEY.MOVELEFT:
                        case VIRTUAL_KEY.MOVERIGHT:
                            {
                                if (moveKeysActive == false)
                                {
                                    return;
                                }
                                // Releasing a direction key while moving sets the sprint trigger
                                // timer to 180.
                                if (player.Movement != PlayerMovement.Idle)
                                {
                                    player.TimeSequence.TimeTriggerSprint = 180f;
                                }
                                this.UpdateVirtualKeyboardLastMovement();
                                break;
                            }

                        case VIRTUAL_KEY.DROP:
                            {
                                if (attackKeysActive == false)
                                {
                                    return;
                                }
                                // NetTime.Now is in seconds, so the difference is scaled by 1000
                                // to milliseconds before it is compared with K_DROP_HOLD_TIME.
                                float timeSince_K_DROP = (float)((Lidgren.Network.NetTime.Now - m_pressTimeKeyInput_K_DROP) * 1000);

                                // A release that comes before the hold time counts as a tap and
                                // toggles throwing mode. A longer hold is handled in
                                // HandlePlayerKeyDropHold during the holding pass instead.
                                if (timeSince_K_DROP < K_DROP_HOLD_TIME)
                                {
                                    this.HandlePlayerKeyDropTapped();
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the drawn weapon with a short drop and leaves throwing mode, when dropping is
        /// allowed. It returns true in every case, so its caller stops tracking the drop hold after
        /// the first attempt.
        /// </summary>
        private bool HandlePlayerKeyDropHold()
        {
            Player player = this;

            if (player.CanDropWeaponItem())
            {
                player.DropWeaponItemShort(player.CurrentWeaponDrawn, false);
                player.InThrowingMode = false;
            }
            
            return true;
        }

        /// <summary>
        /// A tap switches throwing mode on or off. When the switch is not possible yet but can be
        /// queued, ThrowingModeToggleQueued is set instead. It returns true only when the mode
        /// actually changed.
        /// </summary>
        private bool HandlePlayerKeyDropTapped()
        {
            Player player = this;

            if (!player.InThrowingMode)
            {
                //make sure the player can enter throwing mode
                if (player.CanEnterThrowingMode())
                {
                    player.EnterThrowingMode();

                    return true;
                }
                else if (player.CanQueueThrowingMode())
                {
                    player.ThrowingModeToggleQueued = true;
                }
            }
            else
            {
                if (this.CanExitThrowingMode())
                {
                    this.ExitThrowingMode();

                    return true;
                }
                else if (player.CanQueueThrowingMode())
                {
                    player.ThrowingModeToggleQueued = true;
                }
            }

            return false;
        }

        /// <summary>
        /// First per-tick pass over held keys. It turns keyboard state into target speed, movement,
        /// climbing intent, crouch, cover, aim and attack. The early returns matter: each one skips
        /// every later step for this tick.
        /// </summary>
        internal void HandlePlayerKeyHoldingPreUpdateEvent()
        {
            this.UpdateVirtualKeyboardLastMovement();

            Player player = this;
            if (player.IsRemoved)
            {
                return;
            }

            if (this.CheckStartupInputDisabled())
            {
                // During the startup lockout, horizontal target speed is zeroed so the player
                // cannot drift.
                this.CurrentTargetSpeed.X = 0;
                return;
            }

            bool moveKeysActive;
            bool attackKeysActive;
            this.GetPlayerKeyActions(out moveKeysActive, out attackKeysActive);
            if (moveKeysActive == false && attackKeysActive == false)
            {
                return;
            }

            // Vertical target speed is reset every tick. Only horizontal target speed is driven
            // from the keys below.
            this.CurrentTargetSpeed.Y = 0;

            // The roll movement lock lasts only while crouch and a direction are both held and the
            // player is not disabled. Letting go of either clears it.
            if (this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH) == false || (this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT) == false && this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVERIGHT) == false) || this.CurrentAction == PlayerAction.Disabled)
            {
                this.RollLockMovement = false;
            }

            // For a remote player on a client, the pass ends here after refreshing the stored
            // direction. Only the owner runs the gameplay steps below.
            if (player.GameOwner == GameOwnerEnum.Client && !player.IsLocal)
            {
                this.UpdateVirtualKeyboardLastMovement();
                return;
            }
            else
            {
                // While the lock is still on after a roll has ended, the player is held at Idle,
                // so holding crouch and a direction does not turn into running.
                if (player.Rolling == false && this.RollLockMovement == true)
                {
                    player.Movement = PlayerMovement.Idle;
                    this.VirtualKeyboardLastMovement = PlayerMovement.Idle;
                }
            }

            if (attackKeysActive)
            {
                bool handledQueuedKeys = false;
                // Queued counts drop by at most one per 0.01 seconds of network time, so the queue
                // time does not depend on how often this pass runs. For example, a count of 8
                // lasts for at least eight such intervals of replays.
                if (NetTime.Now - m_lastHandledQueuedKeys > 0.01d)
                {
                    handledQueuedKeys = true;
                    m_lastHandledQueuedKeys = NetTime.Now;
                }

                for (int i = 0; i < player.TimeSequence.QueuedKeys.Length; i++)
                {
                    if (player.TimeSequence.QueuedKeys[i] > 0)
                    {
                        // Each queued key is replayed as a ByRules Pressed event, so it keeps
                        // trying until the action accepts it or the count reaches 0.
                        HandlePlayerKeyEvent(i, VIRTUAL_KEY_EVENT.Pressed, PlayerInputType.ByRules);

                        if (handledQueuedKeys)
                        {
                            player.TimeSequence.QueuedKeys[i] -= 1;
                        }
                    }
                }
                // While DROP stays held past K_DROP_HOLD_TIME milliseconds, the hold action fires
                // once. Releasing DROP earlier simply stops tracking here, and the tap itself is
                // handled by the release handler.
                if (this.m_trackTimeKeyInput_K_DROP == true)
                {
                    if (this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.DROP))
                    {
						float timeSince_K_DROP = (float)((NetTime.Now - m_pressTimeKeyInput_K_DROP) * 1000);
                        if (timeSince_K_DROP >= K_DROP_HOLD_TIME)
                        {
                            if (this.HandlePlayerKeyDropHold() == true)
                            {
                                this.m_trackTimeKeyInput_K_DROP = false;
                            }
                        }
                    }
                    else
                    {
                        this.m_trackTimeKeyInput_K_DROP = false;
                    }
                }
            }

            // Walking always cancels sprinting.
            if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.WALK))
            {
                player.Walking = true;
                player.Sprinting = false;
            }
            else
            {
                player.Walking = false;
            }

            // Crouching while hanging from a ledge lets go, and the current ledges are disabled so
            // the player does not grab them again at once.
            if ((player.LedgeGrabbing) && player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH))
            {
                player.LedgeGrabDisableGrabbingCurrentLedges();
                player.ClearLedgeGrab();
            }

            // A disabled player does not read the direction keys. An existing Movement is turned
            // into target speed, a falling player is set to Idle, and the pass ends here.
            if (player.CurrentAction == PlayerAction.Disabled)
            {
                if (player.Falling == true)
                {
                    player.Movement = PlayerMovement.Idle;
                }
                else
                {
                    switch (player.Movement)
                    {
                        case PlayerMovement.Idle:
                            {
                                if (player.StandingOnGround)
                                    this.CurrentTargetSpeed.X = 0;
                                else
                                    this.CurrentTargetSpeed.X = 0;
                                break;
                            }
                        case PlayerMovement.Left:
                            {
                                this.CurrentTargetSpeed.X = -player.GetTopSpeed();
                                break;
                            }
                        case PlayerMovement.Right:
                            {
                                this.CurrentTargetSpeed.X = player.GetTopSpeed();
                                break;
                            }
                    }
                }
                return;
            }

            // Crouching is re-derived each tick from ForceKneel, except during manual aim. Holding
            // the crouch key can set it again further down.
            player.Crouching = (player.ForceKneel == true && !(CurrentAction==PlayerAction.ManualAim));

            CheckAimingKeyHolding(player);

            // Movement is processed when movement keys are active, or when input is disabled. With
            // only attack keys active, it also runs once the player is moving or climbing, or once
            // m_clientMustInitiateMovement has been cleared. The flag is cleared as soon as the
            // block runs.
            if ( (moveKeysActive || (attackKeysActive && (!m_clientMustInitiateMovement || player.Movement != PlayerMovement.Idle || player.Climbing == true))) || this.IsInputEnabled == false )
            {
                m_clientMustInitiateMovement = false;

                bool canMove = false;
                // Jumping needs the jump key, CanJump and movement keys. A jump attempt that fails
                // because movement keys are inactive still skips the roll and dive branch.
                if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.JUMP) && player.CanJump() == true)
                {
                    if (moveKeysActive)
                    {
                        player.Jump();
                    }
                }
                else if ((player.Rolling == true && player.StandingOnGround == true) || player.Diving == true)
                {
                    // Rolling on the ground, or diving, keeps the player moving the way it faces
                    // whatever keys are held.
                    canMove = true;
                    player.Movement = (PlayerMovement)(player.LastDirectionX == 1 ? 1 : -1);
                }

                // This parses as (VirtualKeyboardLastMovement == Idle) == false, so it means a
                // direction is held. That direction still turns the player through LastDirectionX
                // while MustStandStill or ForceKneel stop the actual move.
                if (canMove == false && this.VirtualKeyboardLastMovement == PlayerMovement.Idle == false && player.TakingCover == false && player.Diving == false && player.LedgeGrabbing == false)
                {
                    if (player.MustStandStill == false && player.ForceKneel == false)
                    {
                        canMove = true;
                    }
                    if (this.VirtualKeyboardLastMovement == PlayerMovement.Left)
                    {
                        player.LastDirectionX = -1;
                    }
                    else
                    {
                        player.LastDirectionX = 1;
                    }
                }


                float horizontalSpeed = 0;
                // Exactly one of UP or DOWN must be held to set a climbing intent. Both or neither
                // gives 0.
                if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.UP) ^ player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.DOWN))
                {
                    bool up = player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.UP);
                    if (up)
                    {
                        player.WantedClimbingDirection = 1;
                    }
                    else
                    {
                        // DOWN with WALK while not yet climbing gives no climbing intent, so
                        // walking while holding down does not start a downward climb.
                        if (player.Climbing == false && player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.WALK))
                        {
                            player.WantedClimbingDirection = 0;
                        }
                        else
                        {
                            player.WantedClimbingDirection = -1;
                        }
                    }
                }
                else
                {
                    player.WantedClimbingDirection = 0;
                }

                if (player.Climbing == true)
                {
                    // While climbing downward the player cannot run. The current horizontal
                    // velocity is kept as the target so the climb is not cut short sideways.
                    if (player.ClimbingDirection == -1)
                    {
                        canMove = false;
                        horizontalSpeed = player.WorldBody.GetLinearVelocity().X;
                    }
                }

                if (canMove == true)
                {
                    int contactCount = 0;
                    // A contact on the facing side blocks the move, so the player does not push
                    // into a wall.
                    if (player.LastDirectionX == -1)
                    {
                        contactCount = player.Contacts.LeftCollisionContactsCount;
                        PlayerContact[] leftCollisionContacts = player.Contacts.LeftCollisionContacts;
                    }
                    else
                    {
                        contactCount = player.Contacts.RightCollisionContactsCount;
                        PlayerContact[] rightCollisionContacts = player.Contacts.RightCollisionContacts;
                    }

                    if (contactCount > 0)
                    {
                        canMove = false;
                    }
                }

                if (canMove == false)
                {
                    // A melee attack on the ground carries the player forward at top speed. For
                    // example, a top speed of 3 facing -1 gives a target of -3.
                    if (TimeSequence.MeleeMovement == true && player.InAir == false)
                    {
                        horizontalSpeed = player.GetTopSpeed() * player.LastDirectionX;

                    }
                    this.CurrentTargetSpeed.X = horizontalSpeed;

                    // ImportantUpdate is set only when Movement actually changes.
                    if (player.Movement != PlayerMovement.Idle)
                    {
                        player.ImportantUpdate = true;
                    }
                    player.Movement = PlayerMovement.Idle;

                    // Standing still with crouch held crouches the player when CanCrouch allows
                    // it.
                    if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH))
                    {
                        if (player.CanCrouch() == true)
                        {
                            player.Crouching = true;
                        }
                    }

                    if (moveKeysActive)
                    {
                        this.CheckTakeCover(player);
                    }
                }
                else
                {
                    if (player.Movement != this.VirtualKeyboardLastMovement)
                    {
                        player.ImportantUpdate = true;
                    }
                    player.Movement = this.VirtualKeyboardLastMovement;
                    // Each tick of real movement resets the stop-sprint timer to
                    // ENERGY_RECHARGE_COOLDOWN.
                    player.TimeSequence.TimeTriggerStopSprint = ENERGY_RECHARGE_COOLDOWN;
                    if (moveKeysActive)
                    {
                        if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.SPRINT))
                        {
                            if (player.CanActivateSprint() == true)
                            {
                                player.Sprinting = true;
                            }
                        }
                    }

                    // Target speed takes its sign from LastDirectionX, which was set from the held
                    // direction above.
                    this.CurrentTargetSpeed.X = player.GetTopSpeed() * player.LastDirectionX;

                    if (moveKeysActive)
                    {
                        this.CheckTakeCover(player);
                    }
                }
            }
            else if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH))
            {
                if (player.CanCrouch() == true)
                {
                    player.Crouching = true;
                }
            }

            // In manual aim, UP or DOWN alone moves the aim, and neither or both stop it. Aiming
            // up also blocks jumping while UP stays held.
            if (player.CurrentAction == PlayerAction.ManualAim)
            {
                bool pressing_up = player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.UP);
                bool pressing_down = player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.DOWN);
                if (pressing_up ^ pressing_down)
                {
                    if (pressing_up == true)
                    {
                        player.DisableJumpWhileHoldingUpKey = true;
                        player.AimUp();
                    }
                    else
                    {
                        player.AimDown();
                    }
                }
                else
                {
                    player.AimStop();
                }
            }

            // Holding attack keeps calling CheckAttackKey each tick, unless firing was disabled
            // for this hold.
            if ( !player.DisableFireWhileHoldingAttackKey )
            {
                if ( player.VirtualKeyboard.PressingKey( VIRTUAL_KEY.ATTACK ) )
                {
                    player.CheckAttackKey( false );
                }
            }

            // A charged throw is also released here once attack is no longer held, which catches
            // releases that no Released event handled.
            if (attackKeysActive && player.ThrowCharging == true && player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.ATTACK) == false)
            {
                player.DisableFireWhileHoldingAttackKey = false;
                if (player.ThrowCharging)
                {
                    player.BeginThrow();
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. Cover is tried either while rolling with a direction
        /// held, or from Idle or DrawWeapon while not in cover and holding crouch.
        /// </summary>
        private void CheckTakeCover(Player player)
        {
            if (player.Rolling && this.VirtualKeyboardLastMovement != PlayerMovement.Idle ||
                player.TakingCover == false &&
                (player.CurrentAction == PlayerAction.Idle ||
                player.CurrentAction == PlayerAction.DrawWeapon) &&
                this.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH) == true)
            {
                // The held direction must match the facing direction, so the probe always looks
                // the way the player is moving.
                if (player.LastDirectionX == 1 && this.VirtualKeyboardLastMovement == PlayerMovement.Right ||
                    player.LastDirectionX == -1 && this.VirtualKeyboardLastMovement == PlayerMovement.Left)
                {
                    if (player.CheckCanTakeCover(player.LastDirectionX) == true)
                    {
                        player.TakeCover();
                    }
                }
            }
        }

        /// <summary>
        /// Second holding pass, run after the first. It starts rolls from crouch plus a direction
        /// and shares the same removal, lockout and key-activity gates.
        /// </summary>
        internal void HandlePlayerKeyHoldingPostUpdateEvent()
        {
            Player player = this;
            if (player.IsRemoved == true)
            {
                return;
            }

            if (this.CheckStartupInputDisabled())
            {
                return;
            }

            bool moveKeysActive;
            bool attackKeysActive;
            this.GetPlayerKeyActions(out moveKeysActive, out attackKeysActive);
            if (moveKeysActive == false && attackKeysActive == false)
            {
                return;
            }

            CheckAimingKeyHolding(player);

            if (moveKeysActive)
            {
                if (player.CurrentAction == PlayerAction.Idle && player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH))
                {
                    if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT) || player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVERIGHT))
                    {
                        if (player.CanRoll() == true)
                        {
                            // When both direction keys are held, left wins.
                            if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT))
                            {
                                player.LastDirectionX =  -1 ;
                            }
                            else
                            {
                                player.LastDirectionX =  1 ;
                            }
                            // The cover probe runs first and also stores the cover object. The
                            // roll starts only when no cover is found that way.
                            if (player.CheckCanTakeCover(player.LastDirectionX) == false)
                            {
                                player.Roll(false);
                            }
                        }
                    }
                }
                // A disabled, living player holding crouch and a direction can recover with a
                // roll, when CanRecoveryRoll allows it.
                if (player.CurrentAction == PlayerAction.Disabled && player.IsDead == false && player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.CROUCH))
                {
                    if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT) || player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVERIGHT))
                    {
                        if (player.CanRecoveryRoll() == true)
                        {
                            if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.MOVELEFT))
                            {
                                player.LastDirectionX =  -1 ;
                            }
                            else
                            {
                                player.LastDirectionX =  1 ;
                            }
                            player.RecoveryRoll();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the ManualAim action in step with the AIM key. The minimum manual aim time holds
        /// the player in aim after AIM is released, and ResetAimAngle is set whenever aim is left
        /// or no longer held.
        /// </summary>
        private void CheckAimingKeyHolding(Player player)
        {
            if (!player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.AIM) && (player.FireSequence.MinimumManualAimTime <= 0))
            {
                player.ResetAimAngle = true;
            }

            if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.AIM))
            {

                // Aim is entered whenever AIM is held and CanAim allows it.
                if (player.CurrentAction != PlayerAction.ManualAim && player.CanAim() == true)
                {
                    player.EnterManualAim(false);
                }
                else if (player.TimeSequence.TimeInAir > 250 && player.CurrentAction == PlayerAction.ManualAim && player.CanAim() == false)
                {
                    if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.ATTACK) || player.FireSequence.WeaponBurstMode)
                    {
                        player.CurrentAction = PlayerAction.HipFire;
                        player.ForceClientMovementState(1);

                        player.ResetAimAngle = true;
                    }
                    else if(player.FireSequence.MinimumManualAimTime <= 0)
                    {
                        player.CurrentAction = PlayerAction.Idle;
                        player.ForceClientMovementState(1);

                        player.ResetAimAngle = true;
                    }
                }
            }
            else
            {
                // With AIM released, manual aim ends only after the minimum aim time. It falls
                // back to HipFire while attack is held or a burst is running, and to Idle
                // otherwise.
                if (player.CurrentAction == PlayerAction.ManualAim && player.FireSequence.MinimumManualAimTime <= 0)
                {
                    if (player.VirtualKeyboard.PressingKey(VIRTUAL_KEY.ATTACK) || player.FireSequence.WeaponBurstMode)
                    {
                        player.CurrentAction = PlayerAction.HipFire;
                        player.ForceClientMovementState(1);
                    }
                    else
                    {
                        player.CurrentAction = PlayerAction.Idle;
                        player.ForceClientMovementState(1);
                    }
                }
            }
        }
    }
}
