/*
 * Manages a player's weapon slots and several per-frame helpers that depend on them. The helpers
 * cover equipping, unequipping, ownership queries, applying server item messages, effect spawning,
 * syncing the drawn position to the Box2D body, manual-aim snapping, energy, weapon muzzle
 * geometry, carrying a caught player and dive reach. The slots are shared fields: handgun, rifle,
 * regular melee, makeshift melee, powerup and thrown. Makeshift melee is checked before regular
 * melee on removal. ReceiveItem ties most of it together: it grabs a missing item via
 * HaveWeaponItem and GrabWeaponItem, then overwrites ammo or durability from the message, or
 * removes a slot through RemoveWeaponItem. Box2D positions are turned into world units through
 * Converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Weapons;
using Box2D.XNA;
using SFD.Effects;
using SFD.States;
using SFD.Tiles;
using SFD.Code;

namespace SFD{
    public partial class Player
    {
        /// <summary>
        /// Accumulates elapsed ms in m_nextMolotovSpawnTime and plays an "FNDTRA" effect each time
        /// the total passes 150 ms. This happens only while a drawn thrown weapon with ID 25 is
        /// activated and not being aimed. With 16 ms frames starting from 0, the counter passes 150
        /// on the 10th call (160) and resets to 0.
        /// </summary>
        private void CheckSpawnMolotovEffect(float ms)
        {
            // Outside this state (another type drawn, or in throwing mode) the counter is left
            // untouched rather than primed.
            if (this.CurrentWeaponDrawn == WeaponItemType.Thrown && !this.InThrowingMode)
            {
                if (this.CurrentThrownWeapon != null && this.CurrentThrownWeapon.Properties.WeaponID == 25 && this.ThrowableIsActivated)
                {
                    this.m_nextMolotovSpawnTime += ms;
                    if (this.m_nextMolotovSpawnTime > 150f)
                    {
                        // The effect sits 10 units opposite the visual facing and 13 units along Y
                        // from Position, with up to ±1 random jitter on each axis.
                        EffectHandler.PlayEffect("FNDTRA", this.Position + new Vector2((float)-(float)this.LastDirectionXVisual * 10f + Constants.RANDOM.NextFloat(-1f, 1f), 13f + Constants.RANDOM.NextFloat(-1f, 1f)), this.GameWorld);
                        this.m_nextMolotovSpawnTime = 0f;
                        return;
                    }
                }
                else
                {
                    // Priming to 150 means the next call with any ms above 0 exceeds the
                    // threshold, so the effect appears on the first frame the weapon counts as
                    // activated.
                    this.m_nextMolotovSpawnTime = 150f;
                }
            }
        }

        /// <summary>
        /// Runs only when GameOwner is not Server, and keeps at most one "FBG" effect referenced
        /// while BurningInferno holds. A finished effect is dropped first, so a replacement can be
        /// created in the same call.
        /// </summary>
        private void CheckFireBigEffect()
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                if (this.m_fireBigEffect != null && this.m_fireBigEffect.Finished)
                {
                    this.m_fireBigEffect = null;
                }
                if (this.BurningInferno && this.m_fireBigEffect == null)
                {
                    // The player's ID is the only creation argument, and the position passed is
                    // Vector2.Zero.
                    BaseEffect[] createdEffects = EffectHandler.CreateEffect("FBG", Vector2.Zero, this.GameWorld, new object[]
				{
					this.GetID()
				});
                    // If creation returns null or an empty array, the field stays null and
                    // creation is tried again on the next call.
                    if (createdEffects != null && createdEffects.Length > 0)
                    {
                        this.m_fireBigEffect = createdEffects[0];
                        this.GameWorld.GameEffects.Add(this.m_fireBigEffect);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the slot for one weapon type and logs the call. It returns true for every type
        /// the switch names, including NONE, which clears nothing. It returns false with an error
        /// log for any other type, such as InstantPickup.
        /// </summary>
        private bool UnequipWeaponItem(WeaponItemType weaponToRemove, bool removeMakeshift = true)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, this.GameOwner + ": Player '" + this.Name + "' unequipped weapon of type '" + weaponToRemove.ToString() + "'");
            bool result;
            switch (weaponToRemove)
            {
                case WeaponItemType.Handgun:
                    this.CurrentHandgunWeapon = null;
                    result = true;
                    break;
                case WeaponItemType.Rifle:
                    this.CurrentRifleWeapon = null;
                    result = true;
                    break;
                case WeaponItemType.Melee:
                    // With removeMakeshift true and a makeshift weapon held, only the makeshift
                    // slot is cleared. Otherwise the regular melee slot is cleared and the
                    // makeshift slot is kept.
                    if (this.CurrentMeleeMakeshiftWeapon != null && removeMakeshift)
                    {
                        this.CurrentMeleeMakeshiftWeapon = null;
                        result = true;
                        break;
                    }
                    this.CurrentMeleeWeapon = null;
                    // When a makeshift weapon survives the removal of the regular one, the drawn
                    // type is forced to Melee.
                    if (this.CurrentMeleeMakeshiftWeapon != null)
                    {
                        this.CurrentWeaponDrawn = WeaponItemType.Melee;
                    }
                    result = true;
                    break;
                case WeaponItemType.Powerup:
                    this.CurrentPowerupItem = null;
                    result = true;
                    break;
                case WeaponItemType.Thrown:
                    this.CurrentThrownWeapon = null;
                    result = true;
                    break;
                case WeaponItemType.NONE:
                    result = true;
                    break;
                default:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.UnequipWeaponItem of type" + weaponToRemove.ToString());
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reports only whether the slot for the item's type is occupied, whatever weapon is in it;
        /// HaveWeaponItem also compares WeaponID. For InstantPickup the answer is the negation of
        /// CheckDoPickup, so "having" it means the pickup would not be taken.
        /// </summary>
        public bool HaveWeaponType(WeaponItem weaponItem)
        {
            bool result;
            switch (weaponItem.Type)
            {
                case WeaponItemType.Handgun:
                    result = (this.CurrentHandgunWeapon != null);
                    break;
                case WeaponItemType.Rifle:
                    result = (this.CurrentRifleWeapon != null);
                    break;
                case WeaponItemType.Melee:
                    // Only the regular melee slot is consulted here, so a player holding just a
                    // makeshift weapon gets false.
                    result = (this.CurrentMeleeWeapon != null);
                    break;
                case WeaponItemType.Powerup:
                    result = (this.CurrentPowerupItem != null);
                    break;
                case WeaponItemType.InstantPickup:
                    result = !weaponItem.HItemData.CheckDoPickup(this, weaponItem.HItemData);
                    break;
                case WeaponItemType.Thrown:
                    result = (this.CurrentThrownWeapon != null);
                    break;
                default:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.HaveWeaponType." + weaponItem.Type.ToString());
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Like HaveWeaponType, but the occupied slot must also hold the same WeaponID as the item.
        /// For example, holding a handgun with ID 3 and asking about a handgun with ID 5 gives
        /// false.
        /// </summary>
        public bool HaveWeaponItem(WeaponItem weaponItem)
        {
            bool result;
            switch (weaponItem.Type)
            {
                case WeaponItemType.Handgun:
                    result = (this.CurrentHandgunWeapon != null && this.CurrentHandgunWeapon.Properties.WeaponID == weaponItem.RWeaponData.Properties.WeaponID);
                    break;
                case WeaponItemType.Rifle:
                    result = (this.CurrentRifleWeapon != null && this.CurrentRifleWeapon.Properties.WeaponID == weaponItem.RWeaponData.Properties.WeaponID);
                    break;
                case WeaponItemType.Melee:
                    // Makeshift items are matched against the makeshift slot and other melee items
                    // against the regular one, so each slot answers independently.
                    if (weaponItem.BaseProperties.IsMakeshift)
                    {
                        result = (this.CurrentMeleeMakeshiftWeapon != null && this.CurrentMeleeMakeshiftWeapon.Properties.WeaponID == weaponItem.MWeaponData.Properties.WeaponID);
                    }
                    else
                    {
                        result = (this.CurrentMeleeWeapon != null && this.CurrentMeleeWeapon.Properties.WeaponID == weaponItem.MWeaponData.Properties.WeaponID);
                    }
                    break;
                case WeaponItemType.Powerup:
                    result = (this.CurrentPowerupItem != null && this.CurrentPowerupItem.Properties.WeaponID == weaponItem.PItemData.Properties.WeaponID);
                    break;
                case WeaponItemType.InstantPickup:
                    result = !weaponItem.HItemData.CheckDoPickup(this, weaponItem.HItemData);
                    break;
                case WeaponItemType.Thrown:
                    result = (this.CurrentThrownWeapon != null && this.CurrentThrownWeapon.Properties.WeaponID == weaponItem.TWeaponData.Properties.WeaponID);
                    break;
                default:
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.HaveWeaponItem." + weaponItem.Type.ToString());
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Applies one PlayerReceiveItem message to this player. When WeaponToRemove is NONE, the
        /// message adds or refreshes item WeaponItemId and overwrites its state from Fields or
        /// MeleeDurability. Any other value removes that slot instead.
        /// </summary>
        internal void ReceiveItem(NetMessage.PlayerReceiveItem.Data itemData)
        {
            Player player = this;
            if (itemData.WeaponToRemove == WeaponItemType.NONE)
            {
                // An ID not found in WeaponDatabase ends the call with no change.
                WeaponItem weapon = WeaponDatabase.GetWeapon(itemData.WeaponItemId);
                if (weapon == null)
                {
                    return;
                }
                // Grabbing only when the exact item is missing means an already-held weapon keeps
                // its current slot object, and only its fields are overwritten below.
                if (!player.HaveWeaponItem(weapon))
                {
                    player.GrabWeaponItem(weapon);
                }
                switch (weapon.Type)
                {
                    case WeaponItemType.Handgun:
                        {
                            RWeapon handgunWeapon = player.CurrentHandgunWeapon;
                            // The Fields layout for ranged weapons is: [0] mags in weapon, [1]
                            // rounds in the active mag, [2] spare mags, [3] lazer upgrade. The
                            // rifle branch uses the same layout.
                            handgunWeapon.CurrentMagsInWeapon = itemData.Fields[0];
                            handgunWeapon.CurrentRoundsInActiveMag = itemData.Fields[1];
                            handgunWeapon.CurrentSpareMags = itemData.Fields[2];
                            handgunWeapon.LazerUpgrade = itemData.Fields[3];
                            // After the counts are applied, the source type picks the local
                            // follow-up. ConsumeAmmo runs ConsumeAmmoFromFire and raises the kick
                            // delay; ConsumeAmmoInfinite only raises the delay. Reload and
                            // GrabWeaponAmmo call Reload and GrabAmmo; any other source just keeps
                            // the copied counts.
                            NetMessage.PlayerReceiveItem.ReceiveSourceType sourceType = itemData.SourceType;
                            if (sourceType != NetMessage.PlayerReceiveItem.ReceiveSourceType.ConsumeAmmo)
                            {
                                if (sourceType != NetMessage.PlayerReceiveItem.ReceiveSourceType.ConsumeAmmoInfinite)
                                {
                                    if (sourceType == NetMessage.PlayerReceiveItem.ReceiveSourceType.Reload)
                                    {
                                        handgunWeapon.Reload(player);
                                    }
                                    else
                                    {
                                        if (sourceType == NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo)
                                        {
                                            handgunWeapon.GrabAmmo(player);
                                        }
                                    }
                                }
                                else
                                {
                                    // The kick delay is raised to at least 500 ms minus average
                                    // latency and never lowered. With 120 ms latency the floor is
                                    // 380, so a timer at 450 stays 450 and one at 200 becomes 380.
                                    player.FireSequence.FireKickDelayTimer = Math.Max(player.FireSequence.FireKickDelayTimer, 500f - player.GetAverageLatencyTime());
                                }
                            }
                            else
                            {
                                handgunWeapon.ConsumeAmmoFromFire(player);
                                player.FireSequence.FireKickDelayTimer = Math.Max(player.FireSequence.FireKickDelayTimer, 500f - player.GetAverageLatencyTime());
                            }
                            break;
                        }
                    case WeaponItemType.Rifle:
                        {
                            // Same sequence as the handgun branch, applied to the rifle slot.
                            RWeapon rifleWeapon = player.CurrentRifleWeapon;
                            rifleWeapon.CurrentMagsInWeapon = itemData.Fields[0];
                            rifleWeapon.CurrentRoundsInActiveMag = itemData.Fields[1];
                            rifleWeapon.CurrentSpareMags = itemData.Fields[2];
                            rifleWeapon.LazerUpgrade = itemData.Fields[3];
                            NetMessage.PlayerReceiveItem.ReceiveSourceType sourceType = itemData.SourceType;
                            if (sourceType != NetMessage.PlayerReceiveItem.ReceiveSourceType.ConsumeAmmo)
                            {
                                if (sourceType != NetMessage.PlayerReceiveItem.ReceiveSourceType.ConsumeAmmoInfinite)
                                {
                                    if (sourceType == NetMessage.PlayerReceiveItem.ReceiveSourceType.Reload)
                                    {
                                        rifleWeapon.Reload(player);
                                    }
                                    else
                                    {
                                        if (sourceType == NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo)
                                        {
                                            rifleWeapon.GrabAmmo(player);
                                        }
                                    }
                                }
                                else
                                {
                                    player.FireSequence.FireKickDelayTimer = Math.Max(player.FireSequence.FireKickDelayTimer, 500f - player.GetAverageLatencyTime());
                                }
                            }
                            else
                            {
                                rifleWeapon.ConsumeAmmoFromFire(player);
                                player.FireSequence.FireKickDelayTimer = Math.Max(player.FireSequence.FireKickDelayTimer, 500f - player.GetAverageLatencyTime());
                            }
                            break;
                        }
                    case WeaponItemType.Melee:
                        {
                            MWeapon mWeapon;
                            // Melee messages carry only durability. It is written only when the
                            // matching slot holds a weapon with the message's ID; a different ID
                            // is ignored without a log.
                            if (weapon.BaseProperties.IsMakeshift)
                            {
                                mWeapon = player.CurrentMeleeMakeshiftWeapon;
                            }
                            else
                            {
                                mWeapon = player.CurrentMeleeWeapon;
                            }
                            if (mWeapon != null)
                            {
                                if (mWeapon.Properties.WeaponID != itemData.WeaponItemId)
                                {
                                    return;
                                }
                                mWeapon.Durability.CurrentValue = itemData.MeleeDurability;
                                return;
                            }
                            else
                            {
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Player.ReceiveItem- null melee weapon when updating " + weapon.BaseProperties.WeaponNameID);
                                return;
                            }
                        }
                    case WeaponItemType.Thrown:
                        {
                            // For thrown weapons, Fields[0] is the number of throwables left.
                            TWeapon thrownWeapon = player.CurrentThrownWeapon;
                            thrownWeapon.NumberOfThrowablesLeft = itemData.Fields[0];
                            break;
                        }
                }
            }
            else
            {
                // Melee removals first check that the matching regular or makeshift slot is
                // occupied. If it is empty, an error is logged and nothing changes, including
                // MeleeWeaponBroken.
                if (itemData.WeaponToRemove == WeaponItemType.Melee)
                {
                    if (itemData.WeaponToRemoveIsMakeshift)
                    {
                        if (player.CurrentMeleeMakeshiftWeapon != null)
                        {
                            // MeleeWeaponBroken is copied from the message ahead of the removal
                            // call.
                            player.MeleeWeaponBroken = itemData.MeleeWeaponBroken;
                            player.RemoveWeaponItem(itemData.WeaponToRemove, itemData.WeaponToRemoveIsMakeshift);
                            return;
                        }
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Client.HandleDataMessages.PlayerReceiveItem - RemoveWeaponItem makeshift but client doesn't have a makeshift weapon yet");
                        return;
                    }
                    else
                    {
                        if (player.CurrentMeleeWeapon != null)
                        {
                            player.MeleeWeaponBroken = itemData.MeleeWeaponBroken;
                            player.RemoveWeaponItem(itemData.WeaponToRemove, itemData.WeaponToRemoveIsMakeshift);
                            return;
                        }
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Client.HandleDataMessages.PlayerReceiveItem - RemoveWeaponItem but client doesn't have a weapon yet");
                        return;
                    }
                }
                else
                {
                    // All non-melee types are removed directly, with removeMakeshift passed as
                    // true.
                    player.RemoveWeaponItem(itemData.WeaponToRemove, true);
                    return;
                }
            }

        }

        /// <summary>
        /// Stores the Copy() of the item's template data in the slot for its type. Any exception
        /// raised inside is rethrown as a new Exception whose message prefixes the original's text.
        /// </summary>
        private void EquipWeaponItem(WeaponItem weaponToEquip)
        {
            try
            {
                // Equipping a weapon of the same type that is currently being drawn hard-resets
                // the animation before the slot is replaced.
                if (this.CurrentAction == PlayerAction.DrawWeapon && weaponToEquip.Type == this.CurrentWeaponDrawn)
                {
                    this.ForceHardAnimationReset(true);
                }
                if (weaponToEquip.BaseProperties.IsMakeshift)
                {
                    WeaponItemType type = weaponToEquip.Type;
                    if (type == WeaponItemType.Melee)
                    {
                        this.CurrentMeleeMakeshiftWeapon = weaponToEquip.MWeaponData.Copy();
                        // A makeshift melee weapon sets the drawn type to NONE, except when
                        // MeleeWeaponBroken is set, in which case Melee is drawn. Makeshift items
                        // of any other type are only logged.
                        this.CurrentWeaponDrawn = WeaponItemType.NONE;
                        if (this.MeleeWeaponBroken)
                        {
                            this.CurrentWeaponDrawn = WeaponItemType.Melee;
                        }
                    }
                    else
                    {
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.EquipWeaponItem." + weaponToEquip.Type.ToString() + " MAKESHIFT");
                    }
                }
                else
                {
                    switch (weaponToEquip.Type)
                    {
                        case WeaponItemType.Handgun:
                            this.CurrentHandgunWeapon = weaponToEquip.RWeaponData.Copy();
                            // The new handgun is passed to CheckLazerUpgradeQueued right after
                            // being stored; the rifle case does the same.
                            this.CheckLazerUpgradeQueued(this.CurrentHandgunWeapon);
                            return;
                        case WeaponItemType.Rifle:
                            this.CurrentRifleWeapon = weaponToEquip.RWeaponData.Copy();
                            this.CheckLazerUpgradeQueued(this.CurrentRifleWeapon);
                            return;
                        case WeaponItemType.Melee:
                            this.CurrentMeleeWeapon = weaponToEquip.MWeaponData.Copy();
                            // For a regular melee weapon, the drawn type changes only when
                            // MeleeWeaponBroken is set; otherwise it is left as it was.
                            if (this.MeleeWeaponBroken)
                            {
                                this.CurrentWeaponDrawn = WeaponItemType.Melee;
                                return;
                            }
                            return;
                        case WeaponItemType.Powerup:
                            this.CurrentPowerupItem = weaponToEquip.PItemData.Copy();
                            return;
                        case WeaponItemType.Thrown:
                            this.CurrentThrownWeapon = weaponToEquip.TWeaponData.Copy();
                            return;
                        // InstantPickup items occupy no slot; OnPickup applies them at once, and a
                        // null HItemData makes this a no-op.
                        case WeaponItemType.InstantPickup:
                            if (weaponToEquip.HItemData != null)
                            {
                                weaponToEquip.HItemData.OnPickup(this, weaponToEquip.HItemData);
                            }
                            return;
                    }
                    // Reached only for non-makeshift types that no case above handles; every
                    // handled case returns earlier.
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.EquipWeaponItem." + weaponToEquip.Type.ToString());
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Error: Player.EquipWeaponItem failed\r\n" + exception);
            }
        }

        /// <summary>
        /// Sets the drawn Position from the Box2D body, then adjusts it for standing, falling or
        /// ledge grabbing. The whole update is skipped while RocketRideProjectileWorldID is
        /// positive.
        /// </summary>
        private void UpdatePlayerPositionToBox2DPosition(float msf)
        {
            if (this.RocketRideProjectileWorldID > 0)
            {
                return;
            }
            // The body position is extrapolated by DrawingBox2DSimulationTimestepOver times the
            // average velocity. For example, position (1,2), velocity (3,0) and a factor of 0.01
            // give (1.03,2) before conversion to world units.
            this.Position = Converter.Box2DToWorld(this.WorldBody.GetPosition() + this.GameWorld.DrawingBox2DSimulationTimestepOver * this.WorldBody.GetAverageLinearVelocity());
            if (this.StandingOnGround)
            {
                // On the ground, when the supporting body is known and EFFECT_LEVEL exceeds 1, a
                // vertical ray runs from one body radius above the body center to one radius below
                // it. It is cast against that body's fixtures that collide under the player's
                // filter, and the nearest hit becomes Position.
                if (this.StandingOnBody != null && Constants.EFFECT_LEVEL > 1)
                {
                    Filter filter;
                    RayCastInput rayCastInput = default(RayCastInput);
                    // Starting at 0.99 discards hits in the last 1% of the ray. A fraction of 0.5
                    // lands on the body center; 0.75 lands half a radius below it.
                    float closestHitFraction = 0.99f;
                    rayCastInput.maxFraction = 1f;
                    rayCastInput.p1 = this.WorldBody.GetPosition() + new Vector2(0f, Player.BODY_CIRCLE_RADIUS_BOX2D);
                    rayCastInput.p2 = this.WorldBody.GetPosition() - new Vector2(0f, Player.BODY_CIRCLE_RADIUS_BOX2D);
                    for (Fixture fixture = this.StandingOnBody.GetFixtureList(); fixture != null; fixture = fixture.GetNext())
                    {
                        fixture.GetFilterData(out filter);
                        if (Settings.b2ShouldCollide(this.m_playerFilterCollision, filter))
                        {
                            RayCastOutput rayCastOutput;
                            if (fixture.RayCast(out rayCastOutput, ref rayCastInput) && rayCastOutput.fraction < closestHitFraction)
                            {
                                closestHitFraction = rayCastOutput.fraction;
                            }
                        }
                    }
                    if (closestHitFraction < 0.99f)
                    {
                        this.Position = Converter.Box2DToWorld(rayCastInput.GetHitPosition(closestHitFraction));
                    }
                    else
                    {
                        // With no hit, the fallback is the same fixed 4-unit shift used in the
                        // other non-raycast paths.
                        this.Position -= new Vector2(0f, 4f);
                    }
                }
                else
                {
                    this.Position -= new Vector2(0f, 4f);
                }
                // While grounded, rotation snaps to 0 unless the falling animation is still
                // playing.
                if (this.m_currentAnimation != Animation.Falling)
                {
                    this.Rotation = 0f;
                    return;
                }
            }
            else
            {
                // In free fall and not held by another player, the rotation grows by 0.01 ×
                // RotationDirection per ms. A 16 ms frame with direction 1 adds 0.16, and
                // LastFallingRotation follows it.
                if (this.Falling && this.CaughtByPlayerID == 0)
                {
                    this.UpdateRotationDirection(0);
                    this.Rotation += msf * this.RotationDirection * 0.01f;
                    this.LastFallingRotation = this.Rotation;
                    return;
                }
                // While ledge grabbing, Position is the grabbed vertex plus the ledge offset
                // rotated by the ledge angle, and Rotation is the negated angle.
                if (this.LedgeGrabbing)
                {
                    Vector2 ledgeGrabOffset = this.GetLedgeGrabOffset();
                    float ledgeGrabAngle = this.GetLedgeGrabAngle();
                    SFDMath.RotatePosition(ref ledgeGrabOffset, ledgeGrabAngle, out ledgeGrabOffset);
                    this.Position = Converter.Box2DToWorld(this.LedgeGrabData.WorldVertexPoint) + ledgeGrabOffset;
                    this.Rotation = -ledgeGrabAngle;
                    this.LastFallingRotation = this.Rotation;
                    return;
                }
                this.Position -= new Vector2(0f, 4f);
                if (this.m_currentAnimation != Animation.Falling)
                {
                    this.Rotation = 0f;
                }
            }
        }

        /// <summary>
        /// Client helper that moves the body onto a pending manual-aim target once the body has
        /// reached or passed it. It detects this when the dot product of the movement direction
        /// with the vector to the target drops to 0 or below. Moving (1,0) with the target 0.2
        /// ahead gives 0.2 and the body keeps going; an overshoot of 0.1 gives -0.1 and it snaps.
        /// </summary>
        private void UpdateSnapManualAimToPositionClient()
        {
            if (this.ManualAimBox2DTargetPosition.PositionEnabled)
            {
                if (this.CurrentAction == PlayerAction.ManualAim)
                {
                    Vector2 toTargetPosition = this.ManualAimBox2DTargetPosition.TargetPosition - this.WorldBody.GetPosition();
                    if (Vector2.Dot(this.ManualAimBox2DTargetPosition.MovementDirection, toTargetPosition) <= 0f)
                    {
                        // This uses the same pair of SetTransform calls as
                        // UpdateResyncBox2DContacts, 1 unit above and then exactly on the target.
                        // Velocity is zeroed and the body woken, and the target is disabled so the
                        // snap happens only once.
                        this.WorldBody.SetTransform(this.ManualAimBox2DTargetPosition.TargetPosition + new Vector2(0f, 1f), 0f);
                        this.WorldBody.SetTransform(this.ManualAimBox2DTargetPosition.TargetPosition, 0f);
                        this.WorldBody.SetAwake(true);
                        this.WorldBody.SetLinearVelocity(Vector2.Zero);
                        this.ManualAimBox2DTargetPosition.PositionEnabled = false;
                        return;
                    }
                }
                else
                {
                    // Leaving ManualAim discards the pending target without moving the body.
                    this.ManualAimBox2DTargetPosition.PositionEnabled = false;
                }
            }
        }

        /// <summary>
        /// Flags RefilterContacts and moves the body 1 Box2D unit along Y and straight back. The
        /// body ends where it started, so only the transform updates take effect.
        /// </summary>
        internal void UpdateResyncBox2DContacts()
        {
            this.RefilterContacts = true;
            Vector2 position = this.WorldBody.GetPosition();
            this.WorldBody.SetTransform(position + new Vector2(0f, 1f), 0f);
            this.WorldBody.SetTransform(position, 0f);
        }

        /// <summary>
        /// Sprinting on the ground while moving drains a full energy bar in 3400 ms, and sprinting
        /// ends once energy reaches 0. When not sprinting, energy recharges if CanRechargeEnergy
        /// allows. Energy and Armor are updated on every call. With MaxValue 100 the drain is about
        /// 0.0294 per ms, or 0.47 for a 16 ms frame.
        /// </summary>
        private void UpdateBars(float msf)
        {
            if (this.Sprinting)
            {
                // While sprinting in the air or standing still, energy neither drains nor
                // recharges.
                if (!this.InAir && this.Movement != PlayerMovement.Standing)
                {
                    float energyDrainPerMs = this.Energy.MaxValue / 3400f;
                    this.DrainEnergy(energyDrainPerMs * msf);
                    if (this.Energy.CurrentValue <= 0f)
                    {
                        this.Sprinting = false;
                    }
                }
            }
            else
            {
                if (this.CanRechargeEnergy())
                {
                    this.Energy.CurrentValue += this.GetRechargeEnergyPerMs() * msf;
                }
            }
            this.Energy.Update(msf);
            this.Armor.Update(msf);
        }

        /// <summary>
        /// Returns the supporting body's velocity at the player's body center, so the result
        /// includes any rotation of that body; it is zero when standing on no body.
        /// </summary>
        internal Vector2 GetLinearVelocityFromStandinOnBody()
        {
            if (this.StandingOnBody == null)
            {
                return Vector2.Zero;
            }
            return this.StandingOnBody.GetLinearVelocityFromWorldPoint(this.WorldBody.GetPosition());
        }

        /// <summary>
        /// Computes a world position and a direction for the drawn weapon, from either the weapon
        /// geometry or the throwing aim, and returns true in those two cases. It returns false with
        /// a fallback of body center + (7 × facing, 6) pointing horizontally. Exceptions are
        /// rethrown wrapped in a new Exception.
        /// </summary>
        public bool GetWeaponInformation(Player.WeaponInformationType weaponInformation, out Vector2 worldPosition, out Vector2 direction)
        {
            bool result;
            try
            {
                float directionX = (float)this.LastDirectionXVisual;
                if (!this.InThrowingMode && (this.CurrentWeaponDrawn == WeaponItemType.Handgun || this.CurrentWeaponDrawn == WeaponItemType.Rifle))
                {
                    // For any information type other than MuzzlePosition or LazerPosition, the
                    // weapon point offset stays zero, so the result is the item marker position
                    // itself.
                    Vector2 weaponPointOffset = Vector2.Zero;
                    RWeapon currentRangedWeaponInUse = this.GetCurrentRangedWeaponInUse();
                    if (currentRangedWeaponInUse == null)
                    {
                        worldPosition = ((this.WorldBody != null) ? Converter.Box2DToWorld(this.WorldBody.GetPosition()) : this.Position) + new Vector2(directionX * 7f, 6f);
                        direction = new Vector2(directionX, 0f);
                        result = false;
                    }
                    else
                    {
                        if (weaponInformation != Player.WeaponInformationType.MuzzlePosition)
                        {
                            if (weaponInformation == Player.WeaponInformationType.LazerPosition)
                            {
                                weaponPointOffset = currentRangedWeaponInUse.Properties.LazerPosition;
                            }
                        }
                        else
                        {
                            weaponPointOffset = currentRangedWeaponInUse.Properties.MuzzlePosition;
                        }
                        // Marker [0] is rotated by sub-animation 1's rotation (mirrored by facing)
                        // and added to marker [1]. Then X is mirrored and Y negated to reach world
                        // axes. With fewer than two markers, the fallback is used and false is
                        // returned.
                        List<AnimationPartData> subItemMarkerInfo = this.GetSubItemMarkerInfo(6);
                        if (subItemMarkerInfo.Count > 1)
                        {
                            float weaponRotation = 0f;
                            Vector2 itemMarkerPosition = Vector2.Zero;
                            itemMarkerPosition = new Vector2(subItemMarkerInfo[0].X, subItemMarkerInfo[0].Y);
                            SFDMath.RotatePosition(ref itemMarkerPosition, this.m_subAnimations[1].Rotation * directionX, out itemMarkerPosition);
                            itemMarkerPosition += new Vector2(subItemMarkerInfo[1].X, subItemMarkerInfo[1].Y);
                            // The weapon angle sums the body rotation, sub-animation 1's rotation
                            // and marker [0]'s rotation mirrored by facing.
                            weaponRotation = this.Rotation + this.m_subAnimations[1].Rotation + subItemMarkerInfo[0].Rotation * directionX;
                            itemMarkerPosition.X *= directionX;
                            itemMarkerPosition.Y *= -1f;
                            worldPosition = this.Position + itemMarkerPosition;
                            float directionAngle = weaponRotation;
                            // Facing left adds π, and the negated sine flips Y. Angle 0 facing
                            // left gives direction (-1,0); π/2 facing right gives (0,-1).
                            if (this.LastDirectionXVisual == -1)
                            {
                                directionAngle += 3.14159274f;
                            }
                            direction = new Vector2((float)Math.Cos((double)directionAngle), -(float)Math.Sin((double)directionAngle));
                            // The muzzle or lazer offset goes through the same rotation, X mirror
                            // and Y flip before it is added to the marker position.
                            SFDMath.RotatePosition(ref weaponPointOffset, weaponRotation * directionX, out weaponPointOffset);
                            weaponPointOffset.X *= directionX;
                            weaponPointOffset.Y *= -1f;
                            worldPosition += weaponPointOffset;
                            result = true;
                        }
                        else
                        {
                            worldPosition = ((this.WorldBody != null) ? Converter.Box2DToWorld(this.WorldBody.GetPosition()) : this.Position) + new Vector2(directionX * 7f, 6f);
                            direction = new Vector2(directionX, 0f);
                            result = false;
                        }
                    }
                }
                else
                {
                    // For throwing, the start point is 1 unit behind the facing and 10 units along
                    // Y from the body center. The direction is unit X, mirrored by the visual
                    // facing and then rotated by AimAngle. The sign of the rotation depends on
                    // LastDirectionX, so the same AimAngle turns opposite ways for the two
                    // facings.
                    if (this.InThrowingMode || this.CurrentWeaponDrawn == WeaponItemType.Thrown)
                    {
                        worldPosition = ((this.WorldBody != null) ? Converter.Box2DToWorld(this.WorldBody.GetPosition()) : this.Position) + new Vector2(directionX * -1f, 10f);
                        direction = Vector2.UnitX;
                        direction.X *= directionX;
                        if (this.LastDirectionX == 1)
                        {
                            SFDMath.RotatePosition(ref direction, -this.AimAngle, out direction);
                        }
                        else
                        {
                            SFDMath.RotatePosition(ref direction, this.AimAngle, out direction);
                        }
                        result = true;
                    }
                    else
                    {
                        worldPosition = ((this.WorldBody != null) ? Converter.Box2DToWorld(this.WorldBody.GetPosition()) : this.Position) + new Vector2(directionX * 7f, 6f);
                        direction = new Vector2(directionX, 0f);
                        result = false;
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Error: GetWeaponMuzzleInformation failed\r\n" + exception);
            }
            return result;
        }

        /// <summary>
        /// Positions a caught player's body beside this player and gives it this body's velocity.
        /// The base offset is 0.4 Box2D units in the facing direction plus 0.05 on Y, rotated by
        /// -DiveRotation. If either body is missing, both hold IDs are cleared instead. On
        /// finalUpdate the offset is first searched for support and then clipped against geometry.
        /// </summary>
        private void UpdateCaughtPlayerPosition(Player caughtPlayer, bool finalUpdate = false)
        {
            if (caughtPlayer == null)
            {
                return;
            }
            if (caughtPlayer.WorldBody == null || this.WorldBody == null)
            {
                caughtPlayer.CaughtByPlayerID = 0;
                this.HoldingPlayerID = 0;
                return;
            }
            Vector2 offset = new Vector2((float)this.LastDirectionX * 0.4f, 0.05f);
            if (!finalUpdate)
            {
                SFDMath.RotatePosition(ref offset, -this.DiveRotation, out offset);
            }
            else
            {
                SFDMath.RotatePosition(ref offset, -this.DiveRotation, out offset);
                // Front candidates run from 1.0 down to 0 times the base offset, and backup
                // candidates sit behind at -0.6, -0.4 and -0.2. The query box covers both bodies
                // expanded by 5 world units, with the caught player's lower bound raised 0.3.
                float aabbMargin = Converter.ConvertWorldToBox2D(5f);
                Vector2[] offsets = new Vector2[6];
                offsets[0] = offset * 1f;
                offsets[1] = offset * 0.8f;
                offsets[2] = offset * 0.6f;
                offsets[3] = offset * 0.4f;
                offsets[4] = offset * 0.2f;
                offsets[5] = offset * 0f;
                Vector2[] noffsets = new Vector2[3];
                noffsets[0] = offset * -0.6f;
                noffsets[1] = offset * -0.4f;
                noffsets[2] = offset * -0.2f;

                AABB queryAABB = default(AABB);
                AABB.Create(ref queryAABB, this.WorldBody.GetPosition(), this.WorldBody.GetPosition(), aabbMargin);
                AABB caughtPlayerAABB = default(AABB);
                AABB.Create(ref caughtPlayerAABB, caughtPlayer.WorldBody.GetPosition(), caughtPlayer.WorldBody.GetPosition(), aabbMargin);
                caughtPlayerAABB.lowerBound.Y += 0.3f;
                queryAABB.Combine(ref queryAABB, ref caughtPlayerAABB);
                bool foundPrimary = false;
                bool foundBackup = false;
                int backupOffsetToUse = 2;
                int lowestOffsetToUse = 5;
                // For each collidable fixture, front candidates from the current lowestOffsetToUse
                // down to index 0 are tested with a 0.7-unit downward ray or a point test. A hit
                // lowers the index, so the farthest supported candidate wins; hits at indices 3
                // and 1 leave 1, which is 0.8 times the offset. Reaching index 0 ends the query.
                this.GameWorld.GetActiveWorld.QueryAABB(delegate (Fixture fixture)
                {
                    ObjectData objectData;
                    if (this.CheckCollisionFixture(fixture, false, out objectData, 0f))
                    {
                        for (int j = lowestOffsetToUse; j >= 0; j--)
                        {
                            this.m_rayCastInputs[0].p1 = this.WorldBody.GetPosition() + offsets[j];
                            this.m_rayCastInputs[0].p2 = this.m_rayCastInputs[0].p1 - new Vector2(0f, 0.7f);
                            this.m_rayCastInputs[0].maxFraction = 1f;
                            RayCastOutput rayCastOutput;
                            if (fixture.RayCast(out rayCastOutput, ref this.m_rayCastInputs[0]) || fixture.TestPoint(this.m_rayCastInputs[0].p1))
                            {
                                foundPrimary = true;
                                lowestOffsetToUse = j;
                                if (lowestOffsetToUse == 0)
                                {
                                    return false;
                                }
                            }
                        }
                        // Backup candidates are probed the same way until index 0 (-0.6, the
                        // farthest behind) has been found, after which probing stops.
                        if (backupOffsetToUse > 0)
                        {
                            for (int i = backupOffsetToUse; i >= 0; i--)
                            {
                                this.m_rayCastInputs[0].p1 = this.WorldBody.GetPosition() + noffsets[i];
                                this.m_rayCastInputs[0].p2 = this.m_rayCastInputs[0].p1 - new Vector2(0f, 0.7f);
                                this.m_rayCastInputs[0].maxFraction = 1f;
                                RayCastOutput rayCastOutput;
                                if (fixture.RayCast(out rayCastOutput, ref this.m_rayCastInputs[0]) || fixture.TestPoint(this.m_rayCastInputs[0].p1))
                                {
                                    foundBackup = true;
                                    backupOffsetToUse = i;
                                }
                            }
                        }
                    }
                    return true;
                }, ref queryAABB);
                // The choice falls to the front candidate with support, then the backup behind. If
                // neither hit, lowestOffsetToUse is still 5, which is the zero offset.
                if (foundPrimary)
                {
                    offset = offsets[lowestOffsetToUse];
                }
                else
                {
                    if (foundBackup)
                    {
                        offset = noffsets[backupOffsetToUse];
                    }
                    else
                    {
                        offset = offsets[lowestOffsetToUse];
                    }
                }
                // A second query follows the segment from this body to the caught body. If this
                // body's center lies inside a collidable fixture, the offset becomes zero.
                // Otherwise the nearest hit on the segment replaces the offset with the vector
                // from this body to that hit.
                Filter filterB;
                float minFraction = 1f;
                this.m_rayCastInputs[0].p1 = this.WorldBody.GetPosition();
                this.m_rayCastInputs[0].p2 = caughtPlayer.WorldBody.GetPosition();
                this.m_rayCastInputs[0].maxFraction = 1f;
                AABB.Create(ref queryAABB, this.m_rayCastInputs[0].p1, this.m_rayCastInputs[0].p2, 0.1f);
                this.GameWorld.GetActiveWorld.QueryAABB(delegate (Fixture fixture)
                {
                    fixture.GetFilterData(out filterB);
                    if (Settings.b2ShouldCollide(this.m_playerFilterCollision, filterB))
                    {
                        if (fixture.TestPoint(this.m_rayCastInputs[0].p1))
                        {
                            minFraction = 0f;
                            offset = Vector2.Zero;
                            return false;
                        }
                        RayCastOutput rayCastOutput;
                        if (fixture.RayCast(out rayCastOutput, ref this.m_rayCastInputs[0]) && rayCastOutput.fraction < minFraction)
                        {
                            minFraction = rayCastOutput.fraction;
                            offset = this.m_rayCastInputs[0].GetHitPosition(rayCastOutput.fraction) - this.WorldBody.GetPosition();
                        }
                    }
                    return true;
                }, ref queryAABB);
            }
            // Both the placement and the copied velocity apply on every call, so between updates
            // the caught body moves with the holder.
            caughtPlayer.WorldBody.SetTransform(this.WorldBody.GetPosition() + offset, 0f);
            caughtPlayer.WorldBody.SetLinearVelocity(this.WorldBody.GetLinearVelocity());
        }

        /// <summary>
        /// Tells whether another player is inside this player's dive reach, and is always false for
        /// itself. Two players diving in the same direction more than 6 world units apart on X
        /// never reach each other. Otherwise a directional AABB overlap is enough. Failing that, an
        /// overlap of the whole AABBs counts only when the other player is ahead.
        /// </summary>
        public bool PlayerWithinDiveReach(Player player)
        {
            if (player == this)
            {
                return false;
            }
            float deltaX = player.WorldBody.GetPosition().X - this.WorldBody.GetPosition().X;
            if (this.Diving && player.Diving && player.LastDirectionX == this.LastDirectionX && Math.Abs(deltaX) > Converter.ConvertWorldToBox2D(6f))
            {
                return false;
            }
            AABB reachAABB;
            this.GetAABBDirection(out reachAABB, this.LastDirectionX);
            AABB playerAABB;
            player.GetAABBWhole(out playerAABB);
            if (AABB.TestOverlap(ref reachAABB, ref playerAABB))
            {
                return true;
            }
            // The 0.15 Box2D-unit nudge toward the facing lets slightly-behind players count as
            // ahead. Facing right with the other 0.1 behind gives 0.05 and counts; 0.2 behind
            // gives -0.05 and does not.
            deltaX += (float)this.LastDirectionX * 0.15f;
            if ((this.LastDirectionX == 1 && deltaX > 0f) || (this.LastDirectionX == -1 && deltaX < 0f))
            {
                AABB ownAABB;
                this.GetAABBWhole(out ownAABB);
                return AABB.TestOverlap(ref playerAABB, ref ownAABB);
            }
            return false;
        }
    }
}
