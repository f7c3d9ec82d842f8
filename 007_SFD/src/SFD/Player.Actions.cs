/*
 * Turns virtual key events into player behaviour, splitting each reaction by authority.
 * serverAction holds whenever the game owner is not a client and covers weapon slots, firing,
 * reloading, object activation and dropping. playerAction holds for a local user on a non-server
 * owner, or a bot on a non-client owner, and covers jumping, rolling, diving, crouching, cover and
 * sprint. HandlePlayerKeyPressedEvent gets both flags from GetPlayerKeyActions, then dispatches on
 * the key code and the current action, and sends the attack key into CheckAttackKey. Branches
 * share state through TimeSequence timers and QueuedKeys, the virtual keyboard, ImportantUpdate
 * and the direction fields. Team, network, fall-damage and accessor helpers follow.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lidgren.Network;
using SFD.Weapons;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Handles one key event for this player. The weapon-slot block needs server authority and
        /// a PRESSED event. In the Disabled action only a recovery roll is tried, read from
        /// currently held keys whatever the event type. In every other action only PRESSED events
        /// are dispatched, and each key case checks its own authority flag. Key codes are the ones
        /// labelled in the case comments.
        /// </summary>
        internal void HandlePlayerKeyPressedEvent(int virtualKey, VIRTUAL_KEY_EVENT keyEvent)
        {
            Player p = this;

            bool playerAction, serverAction;
            p.GetPlayerKeyActions(out playerAction, out serverAction);
            // With neither flag there is nothing to do: for example a client-owned game handling a
            // player whose user is not local and which is not a bot gets false for both.
            if (!playerAction && !serverAction) return;


            // Slot keys are handled before the movement switch below, so a single press of a code
            // that also appears there is processed by both; the codes used here (8 to 13) do not
            // overlap with the later cases.
            if (serverAction && keyEvent == VIRTUAL_KEY_EVENT.PRESSED)
            {
                // In throwing mode, pressing the slot key of the weapon already drawn calls
                // RedrawWeaponItem, while any other slot activates. Outside throwing mode the else
                // branch always activates.
                if (this.InThrowingMode)
                {
                    switch (virtualKey)
                    {
                        case 12: //Powerup key
                            {
                                p.ActivatePowerup();
                                break;
                            }
                        case 13: //Sheathe weapon key
                            {
                                p.SheatheCurrentWeapon(false);
                                break;
                            }
                        case 10: //Rifle key
                            {
                                if (this.CurrentWeaponDrawn == WeaponItemType.Rifle)
                                {
                                    p.RedrawWeaponItem(WeaponItemType.Rifle);
                                }
                                else
                                {
                                    p.ActivateWeaponItem(WeaponItemType.Rifle, true);
                                }
                                break;
                            }
                        case 9: //Handgun key
                            {
                                if (this.CurrentWeaponDrawn == WeaponItemType.Handgun)
                                {
                                    p.RedrawWeaponItem(WeaponItemType.Handgun);
                                }
                                else
                                {
                                    p.ActivateWeaponItem(WeaponItemType.Handgun, true);
                                }
                                break;
                            }
                        case 8: //Melee key
                            {
                                // Without a melee weapon the melee key is ignored in throwing
                                // mode; the non-throwing branch below has no such check.
                                if (this.CurrentMeleeWeapon == null) break;

                                // A makeshift melee weapon that is drawn is activated again rather
                                // than redrawn, so only a non-makeshift drawn melee weapon takes
                                // the redraw path.
                                if (this.CurrentWeaponDrawn == WeaponItemType.Melee && !this.GetCurrentMeleeWeaponInUse().Properties.IsMakeshift)
                                {
                                    p.RedrawWeaponItem(WeaponItemType.Melee);
                                }
                                else
                                {
                                    p.ActivateWeaponItem(WeaponItemType.Melee, true);
                                }
                                break;
                            }
                        case 11: //Throwable key
                            {
                                if (this.CurrentWeaponDrawn == WeaponItemType.Thrown)
                                {
                                    p.RedrawWeaponItem(WeaponItemType.Thrown);
                                }
                                else
                                {
                                    p.ActivateWeaponItem(WeaponItemType.Thrown, true);
                                }
                                break;
                            }
                    }
                }
                else
                {
                    // Same keys as above but each one always calls ActivateWeaponItem, even for
                    // the slot already drawn.
                    switch (virtualKey)
                    {
                        case 12:
                            {
                                p.ActivatePowerup(); break;
                            }
                        case 13:
                            {
                                p.SheatheCurrentWeapon(false); break;
                            }
                        case 10:
                            {
                                p.ActivateWeaponItem(WeaponItemType.Rifle, true); break;
                            }
                        case 9:
                            {
                                p.ActivateWeaponItem(WeaponItemType.Handgun, true); break;
                            }
                        case 8:
                            {
                                p.ActivateWeaponItem(WeaponItemType.Melee, true); break;
                            }
                        case 11:
                            {
                                p.ActivateWeaponItem(WeaponItemType.Thrown, true); break;
                            }
                    }
                }
            }


            if (p.CurrentAction == PlayerAction.Disabled) //The player only needs to input natural movement keys, not the rest.
            {
                if (playerAction && !p.IsDead)
                {
                    // A recovery roll needs a held direction plus the down key (20).
                    if (p.VirtualKeyboard.PressingKey(2, true) || p.VirtualKeyboard.PressingKey(3, true))
                    {
                        if (p.VirtualKeyboard.PressingKey(20, true))
                        {
                            if (p.CanRecoveryRoll())
                            {
                                // If both left (2) and right (3) are held, left wins and the roll
                                // goes to -1.
                                if (p.VirtualKeyboard.PressingKey(2, true)) p.LastDirectionX = -1;
                                else p.LastDirectionX = 1;

                                p.RecoveryRoll();
                            }
                        }
                    }
                }
            }
            else
            {
                // From here on only PRESSED events matter; release or other event kinds fall
                // through untouched.
                if (keyEvent == VIRTUAL_KEY_EVENT.PRESSED)
                {
                    switch (virtualKey)
                    {
                        case 18: //Sprint key
                            {
                                if (!playerAction) break;

                                if (p.CanActivateSprint()) //Check if activate sprint
                                {
                                    // The stop-sprint timer is set together with Sprinting; the
                                    // double-tap path in the move keys uses the same pair of
                                    // assignments.
                                    p.TimeSequence.TimeTriggerStopSprint = 100;
                                    p.Sprinting = true;
                                }

                                break;
                            }
                        case 19: //Up key
                            {
                                if (!playerAction) break;

                                // Clearing DisableJumpWhileHoldingUpKey on a fresh press lets a
                                // new jump be attempted. Ledge grabbing allows Jump even when
                                // CanJump is false.
                                p.DisableJumpWhileHoldingUpKey = false;

                                if (p.LedgeGrabbing || p.CanJump()) //Can jump?
                                {
                                    p.Jump();
                                }
                                break;
                            }
                        case 20: //Down key
                            {
                                if (!playerAction) break;
                                // Down with a direction input means dive or roll. When CanDive is
                                // true but CheckDiveVelocityReached is false nothing happens,
                                // because the roll branch is only reached when CanDive is false.
                                if (p.VirtualKeyboardLastMovement != PlayerMovement.Idle) //Player pushed a direction key, roll.
                                {
                                    if (p.CanDive())
                                    {
                                        if (CheckDiveVelocityReached())
                                        {
                                            p.Dive();
                                        }
                                    }
                                    else
                                    {
                                        if (p.CanRoll())
                                        {
                                            p.Roll(false);
                                        }
                                    }
                                }
                                else
                                {
                                    if (p.LedgeGrabbing)
                                    {
                                        // The ledges currently held are made ungrabbable before
                                        // the grab is cleared, and the change is flagged for sync
                                        // through ImportantUpdate.
                                        p.LedgeGrabDisableGrabbingCurrentLedges();
                                        p.ClearLedgeGrab();
                                        p.ImportantUpdate = true;
                                    }

                                    if (p.CanGoDownThroughCloud())
                                    {
                                        // Down pressed twice: the first press sets
                                        // TimeTriggerDownThroughCloudsDelay to 200 and may crouch.
                                        // A second press while that value is still positive makes
                                        // the small jump, sets CloudsDisabled and
                                        // TimeDisableDownThroughCloud to 250, and zeroes the delay
                                        // and jump trigger so a third press starts a fresh
                                        // sequence.
                                        if (p.TimeSequence.TimeTriggerDownThroughCloudsDelay > 0)
                                        {
                                            p.Jump(0.5f, true);
                                            p.TimeSequence.TimeDisableDownThroughCloud = 250;
                                            p.TimeSequence.TimeTriggerDownThroughCloudsDelay = 0;
                                            p.TimeSequence.TimeTriggerJump = 0;
                                            p.CloudsDisabled = true;
                                            p.ImportantUpdate = true;
                                        }
                                        else
                                        {
                                            p.TimeSequence.TimeTriggerDownThroughCloudsDelay = 200;

                                            if (p.CanCrouch())
                                            {
                                                // The crouch, the cover attempt and ImportantUpdate
                                                // happen only on the press that begins crouching;
                                                // pressing down while already crouched only
                                                // refreshes the delay.
                                                if (p.Crouching == false)
                                                {
                                                    p.Crouching = true;
                                                    // moveDirection is -1 with only left held, 1 with
                                                    // only right, and 0 with neither or both. Cover is
                                                    // tried only for a single direction; for example,
                                                    // left alone with cover possible turns the player to
                                                    // -1 and takes cover.
                                                    int moveDirection = 0;

                                                    if (p.VirtualKeyboard.PressingKey(2, true) && !p.VirtualKeyboard.PressingKey(3, true))
                                                    {
                                                        moveDirection = -1;
                                                    }
                                                    else if (!p.VirtualKeyboard.PressingKey(2, true) && p.VirtualKeyboard.PressingKey(3, true))
                                                    {
                                                        moveDirection = 1;
                                                    }

                                                    if (moveDirection != 0 && p.CheckCanTakeCover(moveDirection))
                                                    {
                                                        p.LastDirectionX = moveDirection;
                                                        p.TakeCover();
                                                    }
                                                    p.ImportantUpdate = true;
                                                }
                                            }
                                        }
                                    }

                                    if ((p.VirtualKeyboard.PressingKey(2, true) ^ p.VirtualKeyboard.PressingKey(3, true))) //Useless to handle rolling during NO direction input
                                    {
                                        // Rolling out of a melee attack sets both Movement and
                                        // LastDirectionX from the held key before Roll, and flags
                                        // the change for sync.
                                        if (p.PerformingMelee && p.CanRoll()) //Attempt to roll during movement, during melee
                                        {
                                            if (p.VirtualKeyboard.PressingKey(2, true))
                                            {
                                                p.LastDirectionX = -1;
                                                p.Movement = PlayerMovement.Left;
                                            }
                                            else
                                            {
                                                p.LastDirectionX = 1;
                                                p.Movement = PlayerMovement.Right;
                                            }
                                            p.Roll(false);
                                            p.ImportantUpdate = true;
                                        }
                                    }
                                }

                                break;
                            }
                        case 1: //Climb down key
                            {
                                if (!playerAction) break;
                                // Both climb keys only delegate; any checks happen inside
                                // CheckClimbDown and CheckClimbJump.
                                p.CheckClimbDown();

                                break;
                            }
                        case 0: //Climb jump key
                            {
                                if (!playerAction) break;
                                p.CheckClimbJump();

                                break;
                            }
                        case 2: //Move left
                        case 3: //Move right
                            {
                                // Direction tracking is skipped while ledge grabbing, diving or
                                // rolling; the sprint and crouch-roll logic below still runs.
                                if (!p.LedgeGrabbing && !p.Diving & !p.Rolling) //Perform regular movement, this key is not important while diving / rolling or performing ledge grab
                                {
                                    // Movement is accepted unless the player is climbing with
                                    // ClimbingDirection -1.
                                    if (p.Climbing == false || (p.Climbing == true && p.ClimbingDirection != -1))
                                    {
                                        if (virtualKey == 3) //To right
                                        {
                                            // VirtualKeyboardLastMovement and LastDirectionX are
                                            // updated even without playerAction, so a server-side
                                            // player of a remote user still tracks its facing.
                                            // Only the cover and roll choices need local control.
                                            this.VirtualKeyboardLastMovement = PlayerMovement.Right;
                                            p.LastDirectionX = 1;

                                            if (playerAction)
                                            {
                                                // Order of choice: take cover when idle and cover is
                                                // possible in the new direction; else roll if down
                                                // is held, the player is not in manual aim and
                                                // CanRoll allows it; otherwise cover is dropped.
                                                if (p.Movement == PlayerMovement.Idle && p.CheckCanTakeCover(p.LastDirectionX)) //Are we taking cover?
                                                {
                                                    p.TakeCover();
                                                }
                                                else if (this.VirtualKeyboard.PressingKey(20, true) && p.CurrentAction != PlayerAction.ManualAim && p.CanRoll()) //Player is rolling to the right
                                                {
                                                    p.Roll(false);
                                                }
                                                else //Not taking cover
                                                {
                                                    p.TakingCover = false;
                                                }
                                            }
                                        }
                                        else //To left
                                        {
                                            this.VirtualKeyboardLastMovement = PlayerMovement.Left;
                                            p.LastDirectionX = -1;

                                            if (playerAction)
                                            {
                                                if (p.Movement == PlayerMovement.Idle && p.CheckCanTakeCover(p.LastDirectionX)) //Are we taking cover?
                                                {
                                                    p.TakeCover();
                                                }
                                                else if (this.VirtualKeyboard.PressingKey(20, true) && p.CurrentAction != PlayerAction.ManualAim && p.CanRoll()) //Player is rolling to the left
                                                {
                                                    p.Roll(false);
                                                }
                                                else //Not taking cover
                                                {
                                                    p.TakingCover = false;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Everything after this needs local control, including the
                                // double-tap sprint window.
                                if (!playerAction) break; //No local control

                                if (!p.TakingCover)
                                {
                                    // A direction pressed while crouching turns into a roll; the
                                    // sprint timer below is still updated afterwards.
                                    if (p.Crouching && p.CanRoll()) //Movement key pressed while crouching, roll.
                                    {
                                        p.Roll(false);
                                    }

                                    if (p.TimeSequence.TimeTriggerSprint > 0)
                                    {
                                        // directionChanged is true when the direction recorded on
                                        // the previous press equals the current one. Right, then
                                        // right again while TimeTriggerSprint is still positive,
                                        // starts sprint. Right then left does not, but the timer
                                        // is reset and left is recorded.
                                        bool directionChanged = this.VirtualKeyboardPreviouslyDirectionTriggerSprintMovement == this.VirtualKeyboardLastMovement;

                                        if (p.CanActivateSprint() && directionChanged) //Activate sprint
                                        {
                                            p.TimeSequence.TimeTriggerStopSprint = 100;
                                            p.Sprinting = true;
                                        }
                                    }

                                    // Each move press while not in cover reopens the double-tap
                                    // window at 180, whether or not sprint started.
                                    p.TimeSequence.TimeTriggerSprint = 180;
                                }
                                else
                                {
                                    // While in cover, an idle player holding key 1 rolls away, but
                                    // only when cover is not possible in the current direction.
                                    if (this.CurrentAction == PlayerAction.Idle && p.VirtualKeyboard.PressingKey(1, true) && p.CanRoll() && !p.CheckCanTakeCover(p.LastDirectionX))
                                    {
                                        p.Roll(false);
                                    }
                                }

                                // Recorded at the end of every locally controlled move press and
                                // compared on the next one.
                                this.VirtualKeyboardPreviouslyDirectionTriggerSprintMovement = (virtualKey == 3) ? PlayerMovement.Right : PlayerMovement.Left;

                                break;
                            }
                        case 5: //Block/Aim key
                            {
                                if (p.Climbing || p.LedgeGrabbing)
                                {
                                    if (playerAction)
                                    {
                                        // While climbing or ledge grabbing, block/aim drops the
                                        // ladder or ledge unless the climb jump cooldown is
                                        // active, and suppresses key 5 on the virtual keyboard.
                                        // The queued key 5 is cleared even during the cooldown.
                                        if (!p.TimeSequence.ClimbJumpOnCooldown)
                                        {
                                            p.DropLadderAndLedge();
                                            p.VirtualKeyboard.SuppressKey(5);
                                        }
                                        p.TimeSequence.QueuedKeys[5] = 0;
                                    }
                                    break;
                                }

                                /************************************************************************/
                                /* Block                                                                */
                                /************************************************************************/
                                if (p.CanBlock())
                                {
                                    // Block has priority over aim, and aim over reload cancel;
                                    // each breaks out, so one press does at most one of the three.
                                    p.Block();
                                    break;
                                }

                                /************************************************************************/
                                /* Aim                                                                  */
                                /************************************************************************/
                                if (p.CanAim())
                                {
                                    p.EnterManualAim(true);
                                    break;
                                }

                                /************************************************************************/
                                /* Cancel weapon reload                                                 */
                                /************************************************************************/
                                if (p.Reloading && serverAction)
                                {
                                    // Only rifle and handgun reloads are cancelled here; other
                                    // weapon types keep reloading.
                                    switch(p.CurrentWeaponDrawn)
                                    {
                                        case WeaponItemType.Rifle:
                                        case WeaponItemType.Handgun:
                                            p.StopReloadWeapon();
                                            break;
                                    }
                                }

                                break;
                            }
                        case 15: //Kick key
                            {
                                if (p.Climbing || p.LedgeGrabbing)
                                {
                                    if (playerAction)
                                    {
                                        // While climbing or ledge grabbing, kick becomes a jump
                                        // when off cooldown. Queued kick, attack and block keys
                                        // (15, 4, 5) are cleared whatever the authority or
                                        // cooldown.
                                        if (!p.TimeSequence.ClimbJumpOnCooldown)
                                        {
                                            p.Jump();
                                            p.VirtualKeyboard.SuppressKey(15);
                                        }
                                    }
                                    p.TimeSequence.QueuedKeys[15] = 0;
                                    p.TimeSequence.QueuedKeys[4] = 0;
                                    p.TimeSequence.QueuedKeys[5] = 0;
                                    break;
                                }

                                // Kick needs CanKick to pass; no authority flag is checked in this
                                // case.
                                if (!p.CanKick(0)) break;
                                p.Kick();

                                break;
                            }
                        case 4: //Attack key
                            {
                                if (p.Climbing || p.LedgeGrabbing)
                                {
                                    if (playerAction)
                                    {
                                        if (!p.TimeSequence.ClimbJumpOnCooldown)
                                        {
                                            p.Jump();
                                            p.VirtualKeyboard.SuppressKey(4);
                                        }
                                    }

                                    // After an attack press while climbing,
                                    // DisableFireWhileHoldingAttackKey stays set and the same
                                    // three queued keys are cleared; the normal path below clears
                                    // the flag on the next press.
                                    p.DisableFireWhileHoldingAttackKey = true;
                                    p.TimeSequence.QueuedKeys[15] = 0;
                                    p.TimeSequence.QueuedKeys[4] = 0;
                                    p.TimeSequence.QueuedKeys[5] = 0;
                                    break;
                                }

                                p.DisableFireWhileHoldingAttackKey = false;
                                // A fresh attack press clears the fire block and zeroes the
                                // auto-fire minimum timer before CheckAttackKey runs.
                                p.FireSequence.MinAutoFireTimer = 0;

                                // The queued attack key is cleared only when CheckAttackKey
                                // reports the press as used. A false result, for example after a
                                // cancelled reload, leaves it queued.
                                if (p.CheckAttackKey(true))
                                {
                                    p.TimeSequence.QueuedKeys[4] = 0;
                                }

                                break;
                            }
                        case 14: //Reload key
                            {
                                // Reload, activate and drop need server authority; a pure client
                                // ignores them here.
                                if (!serverAction) break;
                                p.StartReloadWeapon();
                                break;
                            }
                        case 16: //Activate object key
                            {
                                if (!serverAction) break;
                                p.ActivateObject();
                                break;
                            }

                        case 17: //Drop key
                            {
                                if (!serverAction) break;
                                // Only the press time and a tracking flag are stored here; no item
                                // is dropped inside this method.
                                this.m_pressTimeKeyInput_K_DROP = NetTime.Now;
                                this.m_trackTimeKeyInput_K_DROP = true;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Decides what the attack key does and returns true when the press was used. Rolling,
        /// diving or climbing, on either side, always gives false. Throwing mode is handled first.
        /// Otherwise a hip-fire delay is prepared for the local controller, then either server
        /// logic runs, which can change actions and fire, or local logic, which mostly only stops
        /// sprint. With onKeyEvent false no melee attack is started.
        /// </summary>
        internal bool CheckAttackKey(bool onKeyEvent)
        {
            Player p = this;
            if (p.Rolling || p.Diving || p.Climbing || p.ClimbingClient) return false;
            
            bool playerAction, serverAction;
            p.GetPlayerKeyActions(out playerAction, out serverAction);

            if (this.InThrowingMode)
            {
                // With server authority a throw charge is actually begun. The client branch only
                // sets the flags, and both return true when a throwable is already activated.
                if (serverAction)
                {
                    if (p.CanStartThrowCharge())
                    {
                        p.DisableFireWhileHoldingAttackKey = true;
                        p.BeginChargeThrow();
                        p.TimeSequence.QueuedKeys[4] = 0;
                        return true;
                    }
                    else if (p.ThrowableIsActivated)
                    {
                        return true;
                    }
                }
                else
                {
                    if (p.CanStartThrowCharge())
                    {
                        p.DisableFireWhileHoldingAttackKey = true;

                        p.TimeSequence.QueuedKeys[4] = 0;

                        // Both cases stop sprint only on the ground; sprint is kept for throws in
                        // the air and in any other action.
                        switch (p.CurrentAction)
                        {
                            case PlayerAction.Idle:
                                if (!this.InAir) p.Sprinting = false;
                                break;
                            case PlayerAction.ManualAim:
                                if (!this.InAir) p.Sprinting = false;
                                break;
                        }

                        p.TimeSequence.QueuedKeys[4] = 0;
                        return true;
                    }
                    else if (p.ThrowableIsActivated)
                    {
                        return true;
                    }
                }
            }
            else
            {
                /************************************************************************/
                /* Player action                                                        */
                /************************************************************************/
                if (playerAction)
                {
                    switch (p.CurrentWeaponDrawn)
                    {
                        case WeaponItemType.Handgun:
                        case WeaponItemType.Rifle:

                            // Hip-fire preparation needs a firearm that is not reloading and an
                            // Idle action.
                            if (!p.Reloading)
                            {
                                switch (p.CurrentAction)
                                {
                                    case PlayerAction.Idle:
                                        // For example, an average latency of 30 gives
                                        // PreparingHipFire = 80.
                                        p.PreparingHipFire = p.GetAverageLatencyTime() + 50; //Enforce a bit of latency before allowed to fire from hip. This is to make animations a bit more fluent
                                        break;
                                }
                            }
                            break;
                    }
                }


                /************************************************************************/
                /* Server action                                                        */
                /************************************************************************/
                if (serverAction)
                {
                    switch (p.CurrentWeaponDrawn)
                    {
                        case WeaponItemType.Handgun:
                        case WeaponItemType.Rifle:

                            // Attacking during a reload cancels it and reports the press as
                            // unused, so the queued attack key survives.
                            if (p.Reloading) //Procedure cancel current weapon reload
                            {
                                p.StopReloadWeapon();
                                return false;
                            }

                            switch (p.CurrentAction)
                            {
                                // The first press from Idle only switches to HipFire; shooting
                                // happens on a later call once the action is HipFire or ManualAim.
                                case PlayerAction.Idle:
                                    if (!this.InAir) p.Sprinting = false;
                                    p.CurrentAction = PlayerAction.HipFire;
                                    return true;
                                case PlayerAction.HipFire:
                                case PlayerAction.ManualAim:
                                    if (!this.InAir) p.Sprinting = false;
                                    // When the weapon cannot shoot yet, HipFireAimTime is set to
                                    // 250 instead, and the press still counts as used.
                                    if (p.FireSequence.CanShootInHipFire && p.CanFireWeapon())
                                    {
                                        p.FireWeapon();
                                    }
                                    else
                                    {
                                        p.FireSequence.HipFireAimTime = 250;
                                    }
                                    return true;
                            }
                            break;

                        case WeaponItemType.NONE:
                        case WeaponItemType.Melee:

                            // Melee attacks start only from a real key event; a call with
                            // onKeyEvent false breaks and returns false.
                            if (!onKeyEvent) break;

                            switch (p.CurrentAction)
                            {
                                case PlayerAction.Idle:
                                    {
                                        if (p.InAir)
                                        {
                                            // In the air a jump attack is tried, but true is
                                            // returned even when the post-drop cooldown blocks it.
                                            if (!p.TimeSequence.PostDropClimbAttackCooldown)
                                            {
                                                p.JumpAttack(false);
                                            }
                                        }
                                        else
                                        {
                                            // On the ground the first melee hit halts horizontal
                                            // movement and target speed and flags the state for
                                            // sync.
                                            p.MeleeAttack1();
                                            p.Movement = PlayerMovement.Idle;
                                            p.CurrentTargetSpeed.X = 0;

                                            p.ImportantUpdate = true;
                                        }

                                        return true;
                                    }
                                case PlayerAction.MeleeAttack1:
                                    {
                                        // A combo step needs sub-animation 1 on its last frame for
                                        // longer than MinimumMeleeHitFrameTime. Each step sets
                                        // that minimum to 85 for the next one.
                                        if (p.GetSubAnimations()[1].IsLastFrame() && p.GetSubAnimations()[1].GetFrameActiveTime() > p.MinimumMeleeHitFrameTime)
                                        {
                                            p.Sprinting = false;
                                            p.CurrentAction = PlayerAction.MeleeAttack2;
                                            p.MinimumMeleeHitFrameTime = 85f;
                                            p.Movement = PlayerMovement.Idle;
                                            p.CurrentTargetSpeed.X = 0;
                                            p.ImportantUpdate = true;
                                            p.ClientMustInitiateMovement(false);

                                            return true;
                                        }
                                        break;
                                    }
                                // MeleeAttack2 chains into MeleeAttack3; no case handles
                                // MeleeAttack3, so a further press returns false.
                                case PlayerAction.MeleeAttack2:
                                    {
                                        if (p.GetSubAnimations()[1].IsLastFrame() && p.GetSubAnimations()[1].GetFrameActiveTime() > p.MinimumMeleeHitFrameTime)
                                        {
                                            p.Sprinting = false;
                                            p.CurrentAction = PlayerAction.MeleeAttack3;
                                            p.MinimumMeleeHitFrameTime = 85f;
                                            p.Movement = PlayerMovement.Idle;
                                            p.CurrentTargetSpeed.X = 0;
                                            p.ImportantUpdate = true;
                                            p.ClientMustInitiateMovement(false);

                                            return true;
                                        }
                                        break;
                                    }
                            }

                            break;

                        case WeaponItemType.Thrown:

                            // Drawn throwables outside throwing mode follow the same server steps
                            // as the throwing-mode server branch.
                            if (p.CanStartThrowCharge())
                            {
                                p.DisableFireWhileHoldingAttackKey = true;
                                p.BeginChargeThrow();
                                p.TimeSequence.QueuedKeys[4] = 0;
                                return true;
                            }
                            else if (p.ThrowableIsActivated)
                            {
                                return true;
                            }

                            break;
                    }
                }
                else //Local action
                {
                    // Without server authority the firearm cases never fire or change
                    // CurrentAction; they only stop sprint on the ground and report the press as
                    // used.
                    switch (p.CurrentWeaponDrawn)
                    {
                        case WeaponItemType.Handgun:
                        case WeaponItemType.Rifle:

                            if (!p.Reloading)
                            {
                                switch (p.CurrentAction)
                                {
                                    case PlayerAction.Idle:
                                        if (!this.InAir) p.Sprinting = false;
                                        return true;
                                    case PlayerAction.HipFire:
                                    case PlayerAction.ManualAim:
                                        if (!this.InAir) p.Sprinting = false;
                                        return true;
                                }
                            }
                            break;

                        case WeaponItemType.NONE:
                        case WeaponItemType.Melee:

                            // Unlike the server path this returns false directly, and only Idle
                            // can start a melee attack; combo chaining is not done here.
                            if (!onKeyEvent) return false;

                            switch (p.CurrentAction)
                            {
                                case PlayerAction.Idle:
                                    {
                                        if (p.InAir)
                                        {
                                            if (!p.TimeSequence.PostDropClimbAttackCooldown)
                                            {
                                                p.JumpAttack(false);
                                            }
                                        }
                                        else
                                        {
                                            // Local melee start does not reset Movement or target
                                            // speed as the server path does.
                                            p.MeleeAttack1();
                                        }

                                        return true;
                                    }
                            }
                            return false;

                        case WeaponItemType.Thrown:

                            // Same flag-only steps as the client throwing-mode branch.
                            if (p.CanStartThrowCharge())
                            {
                                p.DisableFireWhileHoldingAttackKey = true;

                                p.TimeSequence.QueuedKeys[4] = 0;

                                switch (p.CurrentAction)
                                {
                                    case PlayerAction.Idle:
                                        if (!this.InAir) p.Sprinting = false;
                                        break;
                                    case PlayerAction.ManualAim:
                                        if (!this.InAir) p.Sprinting = false;
                                        break;
                                }

                                p.TimeSequence.QueuedKeys[4] = 0;
                                return true;
                            }
                            else if (p.ThrowableIsActivated)
                            {
                                return true;
                            }

                            break;
                    }
                }
            }
            // Reached when no branch used the press, such as a firearm in an action other than
            // Idle, HipFire or ManualAim.
            return false;
        }

        /// <summary>
        /// Server authority is computed before player authority; neither call depends on the other.
        /// </summary>
        internal void GetPlayerKeyActions(out bool playerAction, out bool serverAction)
        {
            serverAction = this.CanDoServerAction();
            playerAction = this.CanDoPlayerAction();
        }

        internal bool CanDoServerAction()
        {
            // True for Server and Local owners, false only for Client.
            return this.GameOwner != GameOwnerEnum.Client;
        }

        internal bool CanDoPlayerAction()
        {
            // With a Local owner a local user gets both flags. A client's local user gets
            // playerAction only. On a server only bots get playerAction, while a human's player
            // gets serverAction alone.
            return (this.GameOwner != GameOwnerEnum.Server && this.IsLocal) || (this.GameOwner != GameOwnerEnum.Client && this.IsBot);
        }

        internal static float CalculateFallDamage(float relativeVelocityLength)
        {
            // Damage grows with the square of the relative speed times 0.12; a speed of 10 gives
            // 12, and a speed of -10 gives the same. Max clamps the result at zero.
            return System.Math.Max((float)System.Math.Pow(relativeVelocityLength, 2) * 0.12f, 0);
        }

        internal bool RollLockMovement { get; set; }

        internal float GetNetworkJitter()
        {
            // A Local-owned game reports no jitter.
            if (this.GameOwner == GameOwnerEnum.Local) return 0;

            float dValue = this.GetAverageRoundtripTime();
            // Thirty percent of the average round trip, clamped to 10..50. For example 100 gives
            // 30, 20 gives 6 then 10, and 300 gives 90 then 50.
            dValue = System.Math.Max(10, System.Math.Min(50f, dValue * 0.3f));

            return dValue;
        }

        internal ManualAimTargetPosition ManualAimBox2DTargetPosition { get; set; }
        internal float RemovedTime { get; set; }
        internal float DeadTime { get; set; }
        internal Vector2 LastServerPosition { get; set; }
        internal Vector2 CalcServerPositionDifference()
        {
            // The gap between the body and the last server position is measured only for a local,
            // not-removed player on a client; every other case returns zero.
            if (this.IsLocal && !this.IsRemoved && GameOwner == GameOwnerEnum.Client)
            {
                return this.WorldBody.GetPosition() - this.LastServerPosition;
            }
            return Vector2.Zero;
        }

        public PlayerStatistics Statisticts { get; private set; }
        public PlayerVirtualKeyboard VirtualKeyboard { get; set; }
        public Body WorldBody { get; set; }
        public ObjectData ObjectData { get; set; }
        public Body StandingOnBody { get; set; }

        public Team CurrentTeam
        {
            get { return m_currentTeam; }
        }
        /// <summary>
        /// Does nothing when the team is unchanged. Otherwise it updates the team colour and syncs
        /// player metadata. On a server it also copies the team into the player's game slot and
        /// syncs that slot when a server object exists.
        /// </summary>
        public void SetCurrentTeam(Team value)
        {
            if (m_currentTeam == value) return;

            m_currentTeam = value;
            this.CurrentTeamColor = Constants.COLORS.GetTeamColor(value, Constants.COLORS.TeamColorType.Default);
            this.SyncPlayerMetaData();

            if (this.GameOwner == GameOwnerEnum.Server)
            {
                GameSlot slot = this.GetGameSlot();
                if (slot != null)
                {
                    slot.CurrentTeam = value;
                    if (m_game.Server != null) m_game.Server.SyncGameSlotInfo(slot, null);
                }
            }
        }

        internal void InitCurrentTeam(Team value)
        {
            // Sets team and colour without the equality check, metadata sync or slot update that
            // SetCurrentTeam performs.
            m_currentTeam = value;
            this.CurrentTeamColor = Constants.COLORS.GetTeamColor(value, Constants.COLORS.TeamColorType.Default);
        }

        public Color CurrentTeamColor { get { return m_currentTeamColor; } private set { m_currentTeamColor = value; } }
        /// <summary>
        /// A removed player reports 1, and WorldBody is not read in that case.
        /// </summary>
        public float VelocityNetworkFactor { get { return this.IsRemoved ? 1 : this.WorldBody.VelocityNetworkFactor; } }
        public float AimAngle { get; set; }
        public bool ResetAimAngle { get; set; }
        public float AimSpeed { get; set; }
        public NetMessageCount AimMessageCount { get; set; }
        public NetMessageCount ClientDataNetMessageCount { get; set; }
        /// <summary>
        /// Read through ObjectData.BodyData, so ObjectData must be set before this is used.
        /// </summary>
        public short ClientPositionDataMoveSequence { get { return this.ObjectData.BodyData.MoveSequence; } }

        public int UserIdentifier
        {
            get { return m_userIdentifier; }
            set
            {
                // The local-player check runs only when the value really changes and only on
                // non-server owners.
                if (m_userIdentifier != value)
                {
                    m_userIdentifier = value;

                    if (this.GameOwner != GameOwnerEnum.Server)
                    {
                        this.CheckIfThisIsMyLocalPlayer();
                    }
                }
            }
        }
        public bool IsLocal
        {
            get
            {
                GameUser user = this.GetGameUser();
                // A player without a game user never counts as local.
                if (user == null) return false;

                return user.IsLocal;
            }
        }
        public GameOwnerEnum GameOwner { get; private set; }

        public GameWorld GameWorld
        {
            get { return m_gameWorld; }
        }
        internal PlayerScriptBridge ScriptBridge { get; set; }

        /// <summary>
        /// Comes from the global GameSFD.Handle instance rather than from this player.
        /// </summary>
        private SpriteBatch m_spriteBatch { get { return GameSFD.Handle.m_spriteBatch; } }

        public Filter CollisionFilter
        {
            get { return m_playerFilterCollision; }
        }
        public PlayerContacts Contacts { get; private set; }

        /// <summary>
        /// Fixture getters expose the stored fields directly; GetFixturePolygonEnabled returns the
        /// stored flag.
        /// </summary>
        internal Fixture GetFixtureCircle() { return m_playerFixtureCircle; }
        internal Fixture GetFixturePolygon() { return m_playerFixturePolygon; }
        internal bool GetFixturePolygonEnabled() { return m_polygonFixtureEnabled; }

        /// <summary>
        /// Static, so one visuals value is shared by all players.
        /// </summary>
        internal static TWeaponVisuals ThrowingModeVisuals { get; set; }
    }
}
