/*
 * Advances a player's fire, reload, kick, throw and hip-fire timers by the frame time ms on each
 * call. The post-fire delay runs in two stages. WeaponBeforePostFireCooldown counts down first.
 * When it expires, the current ranged weapon's post-fire action is triggered. Any overshoot is
 * then carried into WeaponAfterPostFireCooldown, which counts down next. MinAutoFireTimer only
 * drops once both stages are done. Throw-deadline and hip-fire handling run only on the server or
 * a local player, and actions that change game state are further limited to non-client owners.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;

using SFD.States;
using SFD.Effects;
using SFD.Weapons;
using SFD.Tiles;
using SFD.Projectiles;
using SFD.Materials;

namespace SFD
{
    /// <summary>
    /// Player class
    /// </summary>
    public partial class Player
    {
        /// <summary>
        /// Contains values used for the fire / melee sequence and other important stuff regarding a player.
        /// </summary>
        public partial class FireSequenceValues
        {
            public void Update(float ms, float realMs)
            {
                // Setting PerformPostFireAction with a cooldown already at or below zero makes the
                // check below pass in this same frame, so the post-fire action fires at once.
                if (this.WeaponBeforePostFireCooldown > 0 || this.PerformPostFireAction)
                {
                    this.WeaponBeforePostFireCooldown -= ms;
                    if (this.WeaponBeforePostFireCooldown <= 0)
                    {
                        if (m_player.AnimationUpperOverride == null)
                        {
                            if (!m_player.InThrowingMode)
                            {
                                RWeapon currentRW = m_player.GetCurrentRangedWeaponInUse();
                                // The action is skipped if the player switched weapons during the
                                // delay, because the stored weapon ID no longer matches the weapon
                                // in use.
                                if (currentRW != null && this.WeaponBeforePostFireCooldownID == currentRW.Properties.WeaponID)
                                {
                                    currentRW.OnSetPostFireAction(m_player);
                                }
                            }
                        }

                        this.PerformPostFireAction = false;

                        // The before-cooldown is zero or negative here, so the overshoot shortens
                        // the after-cooldown. For example, 10 ms left with ms = 16 gives -6, and 6
                        // ms is taken off the after-cooldown.
                        this.WeaponAfterPostFireCooldown += this.WeaponBeforePostFireCooldown;
                    }
                }
                else if (this.WeaponAfterPostFireCooldown > 0)
                {
                    this.WeaponAfterPostFireCooldown -= ms;
                }
                else
                {
                    //Negative values so we don't ever have to worry about knowing if the timer is on
                    this.MinAutoFireTimer -= ms;
                }

                // The burst cooldown keeps counting down past zero with no clamp, unlike the
                // reload and kick cooldowns below.
                WeaponBurstCooldown -= ms;

                if (this.WeaponReloadCooldown > 0)
                {
                    this.WeaponReloadCooldown -= ms;
                    if (this.WeaponReloadCooldown < 0)
                    {
                        this.WeaponReloadCooldown = 0;
                    }
                }

                this.FireKickDelayTimer -= ms;

                // The kick cooldown is frozen while a kick or jump kick is in progress. It only
                // starts counting once the kick action has ended.
                if (this.KickCooldownTimer > 0 && m_player.CurrentAction != PlayerAction.Kick && m_player.CurrentAction != PlayerAction.JumpKick)
                {
                    this.KickCooldownTimer -= ms;
                    if (this.KickCooldownTimer < 0)
                    {
                        this.KickCooldownTimer = 0;
                    }
                }

                // Remote copies of players on a client skip this whole block, so their deadline
                // and hip-fire timers do not advance here.
                if ((m_player.GameOwner != GameOwnerEnum.Client || m_player.IsLocal))
                {
                    if (this.ThrowableDeadlineTimer > 0)
                    {
                        this.ThrowableDeadlineTimer -= ms;
                        if (this.ThrowableDeadlineTimer <= 0)
                        {
                            //Only allow the server or a client that's playing locally to invoke the deadline - clients shouldn't be able to throw things on there own with this timer
                            //the server shall sync the player but the deadline should've already occured so therefore only the server should trigger the timer
                            //if for some odd reason the packets are late a client/server could have had issues spawning the deadline on the remote clients
                            if (m_player.GameOwner != GameOwnerEnum.Client)
                            {
                                // A local client counts the deadline down too, but only a
                                // non-client owner calls ThrowDeadlineOver.
                                m_player.ThrowDeadlineOver();
                            }
                        }
                    }

                    if (m_player.CurrentAction == PlayerAction.HipFire || m_player.CurrentAction == PlayerAction.ManualAim)
                    {
                        if (!this.CanShootInHipFire)
                        {
                            this.HipFireActivateTimer += ms;
                            // After 150 ms in hip fire or manual aim, shooting is enabled. In hip
                            // fire only, a non-client owner fires at once if the weapon can fire.
                            if (this.HipFireActivateTimer >= 150)
                            {
                                this.CanShootInHipFire = true;
                                if (m_player.CurrentAction != PlayerAction.ManualAim)
                                {
                                    if (m_player.CanFireWeapon() && m_player.GameOwner != GameOwnerEnum.Client)
                                    {
                                        m_player.FireWeapon();
                                    }
                                }
                            }
                        }
                    }


                    if (!this.WeaponOnCooldown)
                    {
                        // This timer builds up while the weapon is off cooldown. It is never reset
                        // here.
                        this.HipFireEndTimer += ms;
                        // After 300 ms, a non-client owner returns the player to Idle from hip
                        // fire, provided virtual key 4 is not held.
                        if (this.HipFireEndTimer >= 300 && m_player.CurrentAction == PlayerAction.HipFire && !m_player.VirtualKeyboard.PressingKey(4, false) && m_player.GameOwner != GameOwnerEnum.Client)
                        {
                            m_player.CurrentAction = PlayerAction.Idle;
                        }
                    }

                    if (this.MinimumManualAimTime > 0)
                    {
                        this.MinimumManualAimTime -= ms;
                        if (this.MinimumManualAimTime <= 0)
                        {
                            // The timer is clamped at zero so a large ms cannot leave it negative.
                            this.MinimumManualAimTime = 0;
                        }
                    }

                    if (this.HipFireAimTime > 0)
                    {
                        this.HipFireAimTime -= ms;
                        // A player taking cover is allowed instant cover only when the aim time
                        // crosses zero on a non-client owner.
                        if (this.HipFireAimTime <= 0 && m_player.TakingCover && m_player.GameOwner != GameOwnerEnum.Client)
                        {
                            m_player.AllowInstantCoverFromHipFire();
                        }
                    }

                }
            }
        }
    }
}
