/*
 * Handles how a player picks up weapons and items, deflects or absorbs incoming missiles and
 * projectiles, and takes projectile, melee, fall and explosion damage. The damage methods share
 * one pattern: while alive, they lower health and, once it is empty, set IsDead, force movement
 * and position sync, run the death triggers and sometimes pick a death animation. Once dead,
 * further damage goes to TakeOverkillDamage, which gibs the body past a threshold, or, for
 * explosions, gibs directly. CheckRocketRideDeath runs inside each death path so that a player
 * riding a rocket explodes instead of playing a death animation. CheckDeathLedge and GetDeathType
 * decide which death animation the surrounding floor allows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;
using SFD.Effects;
using SFD.Projectiles;
using SFD.Weapons;
using SFD.Materials;

namespace SFD
{
    public partial class Player
    {
        /// <summary>
        /// Returns false when the pickup is refused, true otherwise. On a client it only equips the
        /// item. Elsewhere it resolves conflicts with the item already held in the same slot, plays
        /// sounds, broadcasts the result from a server and shows the pickup effect.
        /// </summary>
        public bool GrabWeaponItem(WeaponItem wpnItem, bool doRedrawItem)
        {
            //Exit current throwing mode (force update)
            if (GameOwner != GameOwnerEnum.Client)
            {
                // A throw already in its release phase, or a draw started from throwing mode,
                // cannot be interrupted by a pickup.
                if (CurrentAction == PlayerAction.ThrowThrowing)
                    return false;
                else if (CurrentAction == PlayerAction.DrawWeapon && InThrowingMode)
                    return false;
                else if (ThrowCharging && CurrentAction != PlayerAction.ThrowThrowing)
                {
                    // When the player is charging a throw and a redraw is requested while in
                    // throwing mode, the throw is cancelled and the player returns to idle so the
                    // new item can be drawn.
                    if (doRedrawItem && InThrowingMode)
                    {
                        ExitThrowingMode();
                        InThrowingMode = false;
                        ThrowCharging = false;
                        CurrentActionToIdle();
                    }
                }

                // A throw still charging outside throwing mode blocks picking up an item of the
                // same type as the drawn weapon, so the weapon in hand is not swapped mid-charge.
                if (!InThrowingMode && ThrowCharging && wpnItem.Type == CurrentWeaponDrawn)
                    return false;
            }

            //Redraw and take item to "hand"
            if (GameOwner == GameOwnerEnum.Client)
            {
                // Clients apply the pickup with no checks or sounds; the server's
                // PlayerReceiveItem message carries the authoritative result.
                EquipWeaponItem(wpnItem);
                return true;
            }
            else
            {
                //In this case, take now
                if (IsRemoved)
                    return false;
                // A weapon marked for automatic dropping is dropped, with sound, before the new
                // item is taken, and the mark is cleared.
                if (AutoDropWeapon != WeaponItemType.NONE)
                {
                    DropWeaponItemShort(AutoDropWeapon, true);
                    AutoDropWeapon = WeaponItemType.NONE;
                }

                // Makeshift items get an empty identifier, which later suppresses the "PWT" pickup
                // effect; other items use their weapon ID, with "_ammo" appended when only
                // ammunition is taken.
                string soundIdentifier = wpnItem.BaseProperties.IsMakeshift ? "" : wpnItem.BaseProperties.WeaponID.ToString();

                switch(wpnItem.Type)
                {
                    // Handguns follow three cases: an empty slot equips the item; a different
                    // weapon, or a weapon that carries no spare magazines, leads to a swap or an
                    // ammo transfer plus a draw; the same weapon with spare magazines only adds
                    // ammo.
                    case WeaponItemType.Handgun:
                        // The draw sound is read from CurrentHandgunWeapon after EquipWeaponItem,
                        // so equipping must have filled the slot first.
                        if (CurrentHandgunWeapon == null)
                        {
                            EquipWeaponItem(wpnItem);
                            if (doRedrawItem)
                                RedrawWeaponItem(wpnItem.Type);
                            else
                                SoundHandler.PlaySound(CurrentHandgunWeapon.Properties.DrawSoundID, Position, GameWorld);
                        }
                        else if (CurrentHandgunWeapon.Properties.WeaponID != wpnItem.RWeaponData.Properties.WeaponID ||
                            wpnItem.RWeaponData.Properties.MaxCarriedSpareMags == 0)
                        {
                            // A matching ID here means the item's MaxCarriedSpareMags is 0, so its
                            // ammo is merged into the held gun rather than swapping guns.
                            if (CurrentHandgunWeapon.Properties.WeaponID == wpnItem.RWeaponData.Properties.WeaponID)
                                CurrentHandgunWeapon.TakeSpareAmmo(this, wpnItem.RWeaponData);
                            else
                            {
                                //Drop the old handgun without sound
                                this.DropWeaponItemShort(WeaponItemType.Handgun, false);
                                this.EquipWeaponItem(wpnItem);
                            }

                            // Redrawing puts the gun in hand; otherwise only its draw sound plays
                            // and the currently drawn weapon stays.
                            if (doRedrawItem)
                                RedrawWeaponItem(wpnItem.Type);
                            else
                                SoundHandler.PlaySound(CurrentHandgunWeapon.Properties.DrawSoundID, Position, GameWorld);
                        }
                        else
                        {
                            // Same handgun with spare magazines: only the ammunition is taken, and
                            // the item's weapon is not equipped.
                            CurrentHandgunWeapon.TakeSpareAmmo(this, wpnItem.RWeaponData);
                            SoundHandler.PlaySound(CurrentHandgunWeapon.Properties.GrabAmmoSoundID, Position, GameWorld);
                            soundIdentifier += "_ammo";
                        }
                        // The server always sends the handgun now in the slot, whichever branch
                        // ran, so clients mirror either the new gun or the refilled one.
                        if (GameOwner == GameOwnerEnum.Server)
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(GetID(), CurrentHandgunWeapon, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo));
                        break;

                    // Rifles use the same three-way logic as handguns: empty slot, swap or merge,
                    // or ammo only.
                    case WeaponItemType.Rifle:
                        // The draw sound is read after equipping, so EquipWeaponItem must have
                        // filled CurrentRifleWeapon.
                        if (CurrentRifleWeapon == null)
                        {
                            EquipWeaponItem(wpnItem);
                            if (doRedrawItem)
                                RedrawWeaponItem(wpnItem.Type);
                            else
                                SoundHandler.PlaySound(CurrentRifleWeapon.Properties.DrawSoundID, Position, GameWorld);
                        }
                        else if (CurrentRifleWeapon.Properties.WeaponID != wpnItem.RWeaponData.Properties.WeaponID ||
                            wpnItem.RWeaponData.Properties.MaxCarriedSpareMags == 0)
                        {
                            // An equal ID means the item carries no spare magazines, so its ammo
                            // merges into the held rifle.
                            if (CurrentRifleWeapon.Properties.WeaponID == wpnItem.RWeaponData.Properties.WeaponID)
                                CurrentRifleWeapon.TakeSpareAmmo(this, wpnItem.RWeaponData);
                            else
                            {
                                //Drop the old rifle without sound
                                this.DropWeaponItemShort(WeaponItemType.Rifle, false);
                                this.EquipWeaponItem(wpnItem);
                            }

                            // Redraw or play the draw sound, matching the handgun branch.
                            if (doRedrawItem)
                                RedrawWeaponItem(wpnItem.Type);
                            else
                                SoundHandler.PlaySound(CurrentRifleWeapon.Properties.DrawSoundID, Position, GameWorld);
                        }
                        else
                        {
                            // Same rifle with spare magazines: only ammo is transferred and the
                            // grab-ammo sound plays.
                            CurrentRifleWeapon.TakeSpareAmmo(this, wpnItem.RWeaponData);
                            SoundHandler.PlaySound(CurrentRifleWeapon.Properties.GrabAmmoSoundID, Position, GameWorld);
                            soundIdentifier += "_ammo";
                        }
                        // The rifle now in the slot is broadcast, covering new, swapped or
                        // refilled rifles.
                        if (GameOwner == GameOwnerEnum.Server)
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(GetID(), CurrentRifleWeapon, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo));
                        break;

                    // A makeshift pickup replaces any makeshift weapon already held. A
                    // non-makeshift pickup with a different ID replaces the primary melee weapon.
                    // A makeshift pickup leaves the primary in place.
                    case WeaponItemType.Melee:
                        //Drop makeshift if applicable
                        if (wpnItem.BaseProperties.IsMakeshift && CurrentMeleeMakeshiftWeapon != null)
                            DropWeaponItemShort(WeaponItemType.Melee, false);

                        //Check if the current melee weapon has the same settings
                        if (CurrentMeleeWeapon != null)
                        {
                            // For the same weapon ID, the new item inherits the higher durability.
                            // Example: held 30 and picked 80 keeps 80; held 90 and picked 40
                            // becomes 90.
                            if (CurrentMeleeWeapon.Properties.WeaponID == wpnItem.BaseProperties.WeaponID)
                            {
                                wpnItem.MWeaponData.Durability.CurrentValue = Math.Max(this.CurrentMeleeWeapon.Durability.CurrentValue, wpnItem.MWeaponData.Durability.CurrentValue);
                            }
                            //Only drop and replace if the picked up one isn't makeshift
                            else if (!wpnItem.BaseProperties.IsMakeshift)
                            {
                                // A different, non-makeshift weapon drops the current primary
                                // melee weapon before the new one is equipped.
                                DropPrimaryMeleeWeapon();
                            }
                        }

                        // The item is equipped in every melee case; the checks above only decide
                        // what is dropped or merged first.
                        EquipWeaponItem(wpnItem);
                        // A redraw happens for makeshift items, when no makeshift weapon is held,
                        // or when melee is not the drawn category. In practice a new primary does
                        // not replace a makeshift weapon the player is currently holding out.
                        if (doRedrawItem &&
                            (wpnItem.BaseProperties.IsMakeshift ||
                            CurrentMeleeMakeshiftWeapon == null ||
                            CurrentWeaponDrawn != WeaponItemType.Melee))
                        {
                            // Clearing a DrawWeapon action before redrawing a makeshift item lets
                            // the redraw start even if a draw was in progress.
                            if (wpnItem.BaseProperties.IsMakeshift && CurrentAction == PlayerAction.DrawWeapon)
                                CurrentAction = PlayerAction.Idle;
                            // Throwing mode is cleared so the redrawn melee weapon is not treated
                            // as a throw.
                            InThrowingMode = false;
                            RedrawWeaponItem(wpnItem.Type);
                        }
                        else if (!MeleeWeaponBroken & !wpnItem.BaseProperties.IsMakeshift)
                        {
                            // Without a redraw, only the draw sound plays, and only when the melee
                            // weapon is not broken and the item is not makeshift.
                            SoundHandler.PlaySound(wpnItem.MWeaponData.Properties.DrawSoundID, Position, GameWorld);
                        }
                        // Melee broadcasts the picked item itself rather than a slot value.
                        if (GameOwner == GameOwnerEnum.Server)
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(GetID(), wpnItem, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo));
                        break;

                    // Instant pickups apply their effect through OnPickup and are never equipped.
                    // With a non-makeshift item, the identifier still triggers the pickup effect
                    // below.
                    case WeaponItemType.InstantPickup:
                        // The item's own data object is passed back to OnPickup as the second
                        // argument.
                        wpnItem.HItemData.OnPickup(this, wpnItem.HItemData);
                        break;

                    // Only one powerup is held: any existing one is dropped silently before the
                    // new one is equipped and its pickup sound plays.
                    case WeaponItemType.Powerup:
                        //Force drop, no sound
                        DropWeaponItemShort(WeaponItemType.Powerup, false);
                        //Take power up
                        EquipWeaponItem(wpnItem);
                        //Play pickup sound
                        SoundHandler.PlaySound(wpnItem.PItemData.Properties.PickupSoundID, Position, GameWorld);
                        //Send to clients
                        if (GameOwner == GameOwnerEnum.Server)
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(GetID(), wpnItem, NetMessage.PlayerReceiveItem.ReceiveSourceType.GrabWeaponAmmo));
                        break;

                    // Thrown weapons follow three cases: an empty slot equips the item, a
                    // different thrown weapon replaces the old one, and the same weapon adds ammo.
                    case WeaponItemType.Thrown:
                        // The draw sound is read from CurrentThrownWeapon, which EquipWeaponItem
                        // must have filled.
                        if (CurrentThrownWeapon == null)
                        {
                            EquipWeaponItem(wpnItem);
                            if (doRedrawItem)
                                RedrawWeaponItem(wpnItem.Type);
                            else
                                SoundHandler.PlaySound(CurrentThrownWeapon.Properties.DrawSoundID, Position, GameWorld);
                        }
                        else if (CurrentThrownWeapon.Properties.WeaponID != wpnItem.TWeaponData.Properties.WeaponID)
                        {
                            // The old thrown weapon is dropped silently. When no redraw is
                            // requested, no draw sound plays here, unlike the gun branches.
                            DropWeaponItemShort(WeaponItemType.Thrown, false);
                            EquipWeaponItem(wpnItem);

                            if (doRedrawItem)
                                RedrawWeaponItem(wpnItem.Type);
                        }
                        else
                        {
                            // Same thrown weapon: its count is increased from the item, and the
                            // item is not equipped.
                            CurrentThrownWeapon.TakeSpareAmmo(wpnItem.TWeaponData);
                            SoundHandler.PlaySound(CurrentThrownWeapon.Properties.GrabAmmoSoundID, Position, GameWorld);
                            soundIdentifier += "_ammo";
                        }
                        // This message uses the constructor without a receive source type, unlike
                        // the other branches.
                        if (GameOwner == GameOwnerEnum.Server)
                            m_game.Server.SendMessage(MessageType.PlayerReceiveItem, new NetMessage.PlayerReceiveItem.Data(GetID(), CurrentThrownWeapon));
                        break;

                    // Other item types are only reported to the console. The method still
                    // continues to the effect check and returns true.
                    default:
                        ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "TODO: Player.GrabWeapon() WeaponItemType." + wpnItem.Type);
                        break;
                }

                //Play sound and show text when a weapon is equipped (except for health items and powerups)
                if (soundIdentifier != "" && !MeleeWeaponBroken)
                {
                    // The effect receives the identifier built above, for example a weapon ID
                    // followed by "_ammo" for an ammo-only pickup.
                    EffectHandler.PlayEffect("PWT", Position, GameWorld, soundIdentifier);
                }

                return true;
            }
        }

        /// <summary>
        /// Returns true only when the player was riding a rocket. In that case the rider is gibbed,
        /// an explosion of strength 100 goes off at the rocket's position, and the rocket is
        /// detached and removed. Callers use the result to skip the normal death animation.
        /// </summary>
        private bool CheckRocketRideDeath()
        {
            // Both the world ID and the projectile reference must be set to count as riding.
            if (RocketRideProjectileWorldID > 0 && RocketRideProjectile != null)
            {
                // The ride projectile is cast to the bazooka type to reach its detach and removal
                // methods.
                SFD.Projectiles.ProjectileBazooka projectileBazooka = (SFD.Projectiles.ProjectileBazooka)RocketRideProjectile;
                this.Gib();
                // The world ID is cleared before the explosion so the riding state is already gone
                // while it is handled.
                RocketRideProjectileWorldID = 0;
                this.GameWorld.TriggerExplosion(projectileBazooka.Position, 100f, true);
                projectileBazooka.RemoveRocketRidePlayer();
                projectileBazooka.Remove();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accumulates damage taken after death, and gibs the body once the total reaches
        /// OVERKILL_DAMAGE_AMOUNT. With infinite life on, nothing accumulates, but the threshold is
        /// still compared against the existing total.
        /// </summary>
        private void TakeOverkillDamage(float amount)
        {
            // Removed bodies are ignored so a gibbed player cannot be gibbed again.
            if (IsDead && !IsRemoved)
            {
                if (!Cheat.InfiniteLife)
                {
                    this.m_overkillDamageTaken += amount;
                    Statisticts.m_TotalFallDamageTaken += amount;
                }
                if (m_overkillDamageTaken >= OVERKILL_DAMAGE_AMOUNT)
                    Gib();
            }
        }

        /// <summary>
        /// Returns true when the player's attack knocks a missile object away. It casts the
        /// missile's last movement segment against the kick or attack box and redirects the
        /// missile's body.
        /// </summary>
        public bool CheckMissileDeflection(ObjectData od)
        {
            AABB aabb;
            RayCastInput rci;
            RayCastOutput rco = new RayCastOutput();

            // Only inside the deflect frame window, and only for missiles that have not already
            // hit this player.
            if (IsInDeflectMissileFrameWindow && !od.MissileData.HitPlayers.ContainsKey(this))
            {
                // A jump kick uses the kick box; any other attack uses the attack deflection box.
                if (CurrentAction == PlayerAction.JumpKick)
                    GetAABBKick(out aabb);
                else
                    GetAABBBulletDeflectOnAttack(out aabb);

                //Check for extra first frame window
                if (DeflectBulletFirstAttackFrameWindow)
                {
                    //Grow aabb
                    if (LastDirectionX == -1)
                        aabb.lowerBound.X -= 0.32f;
                    else
                        aabb.upperBound.X += 0.32f;
                }

                // The segment runs from the missile's previous position to its current body
                // position, so a fast missile that passed through the box during the step is still
                // caught.
                rci = new RayCastInput();
                rci.p1 = od.MissileData.PrevPosition;
                rci.p2 = od.Body.GetPosition();
                rci.maxFraction = 1f;

                // A hit yields the entry fraction and normal, from which the Box2D hit point is
                // rebuilt for the event data.
                if (aabb.RayCast(ref rco, ref rci, true))
                {
                    // The default missile-hit event data supplies the new position, angle and
                    // velocities applied below.
                    MissileHitEventArgs megData = new MissileHitEventArgs();
                    megData.HitBox2DPosition = rci.GetHitPosition(rco.fraction);
                    megData.HitNormal = rco.normal;

                    PlayerHitByMissileEventArgs meb = ObjectDataMethods.CreateDefaultMissileHitPlayerEventArgs(od, this, megData);

                    // A thrown missile becomes dropped once deflected.
                    if (od.MissileData.Status == ObjectMissileStatus.Thrown)
                        od.MissileData.Status = ObjectMissileStatus.Dropped;

                    //Apply forces
                    od.MissileData.IgnorePlayer(this);
                    // Ignoring this player and resetting the hit cooldown keep the deflected
                    // missile from immediately counting as hitting the deflector.
                    od.MissileData.ResetHitCooldown();

                    //Make sure the new velocity atleast changes the missile flyting direction if the player hits hard enough
                    float diffVelBonus = Math.Abs(this.WorldBody.GetLinearVelocity().X - meb.NewLinearVelocity.X);
                    // This guarantees at least 3 units of horizontal speed difference, pushed in
                    // the player's facing direction. Example: player X velocity 2, new missile X
                    // velocity 4, difference 2, so 1 is added in the facing direction, giving 5
                    // when facing right.
                    if (diffVelBonus < 3f)
                        meb.NewLinearVelocity.X += this.LastDirectionX * (3f - diffVelBonus);

                    // The body is teleported and its velocities replaced outright, not blended
                    // with the old motion.
                    od.Body.SetTransform(meb.NewBox2DPosition, meb.NewAngle);
                    od.Body.SetLinearVelocity(meb.NewLinearVelocity);
                    od.Body.SetAngularVelocity(meb.NewAngularVelocity);

                    // The server forces a position update because the missile's body was moved
                    // directly.
                    if (GameOwner == GameOwnerEnum.Server)
                        this.GameWorld.AddForcedPositionUpdate(od.BodyData);

                    // Effects are played in world coordinates, so the Box2D hit point is
                    // converted.
                    Vector2 meleeHitPosition = Converter.ConvertBox2DToWorld(megData.HitBox2DPosition);
                    Statisticts.m_TotalBlockedAttacks++;
                    EffectHandler.PlayEffect("Block", meleeHitPosition, GameWorld);

                    //Show added effects depending on material meleeWeapon vs tile material
                    Material.HandleMeleeVsMelee(od.Tile.Material, GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, PlayerHitAction.Punch, meleeHitPosition, GameWorld);

                    // Returning true tells the caller the missile was deflected by this player.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if a bullet is near enough the player to have a chance to be deflected/absorbed.
        /// </summary>
        public bool CheckProjectileDeflection(Projectile projectile, Vector2 oldPosition)
        {
            //Can the projectile be deflected?
            if (IsRemoved || !projectile.Properties.CanBeAbsorbedOrBlocked)
                return false;
            //No need to check bullets fired that will soon hit
            if (projectile.LastDirectionX == this.LastDirectionX)
                return false;

            // Blocking and the attack deflect window are the two ways to stop a bullet; with
            // neither, no check is made.
            bool attempBlockingBullet = CurrentAction == PlayerAction.Block;
            bool attempBulletDeflectionOnAttack = IsInDeflectBulletFrameWindow;
            if ((attempBlockingBullet || attempBulletDeflectionOnAttack) == false)
                return false;

            DeflectBulletType deflectType = DeflectBulletType.None;
            //Determine the deflection method to use
            MWeapon meleeWeapon = GetCurrentMeleeWeaponInUse();
            // The attack window reads the weapon's on-attack deflection settings; otherwise its
            // during-block settings apply. A type of None means this weapon cannot stop bullets in
            // that mode.
            if (attempBulletDeflectionOnAttack)
                deflectType = meleeWeapon.Properties.DeflectionOnAttack.DeflectType;
            else
                deflectType = meleeWeapon.Properties.DeflectionDuringBlock.DeflectType;

            if (deflectType == DeflectBulletType.None)
                return false;

            SFD.Weapons.MWeapon.PlayerBulletDeflectionAction deflectAction =
                (attempBlockingBullet ? SFD.Weapons.MWeapon.PlayerBulletDeflectionAction.DuringBlock : SFD.Weapons.MWeapon.PlayerBulletDeflectionAction.OnAttack);

            //Get aabbs
            AABB aabb, aabbMelee, aabbBullet;
            aabbMelee = new AABB();
            aabbBullet = new AABB();

            // Blocking uses the deflect box. On the first block frame it is widened by one body
            // radius in the facing direction.
            if (attempBlockingBullet)
            {
                GetAABBBulletDeflect(out aabb);
                if (DeflectBulletFirstBlockFrameWindow)
                {
                    if (LastDirectionX == -1)
                        aabb.lowerBound.X -= BODY_CIRCLE_RADIUS_BOX2D;
                    else
                        aabb.upperBound.X += BODY_CIRCLE_RADIUS_BOX2D;
                }
            }
            else
            {
                // Attack deflection also tests the melee box. On the first attack frame the
                // deflect box is widened by 0.48 in the facing direction, more than the 0.32 used
                // for missiles.
                GetAABBBulletDeflectOnAttack(out aabb);
                GetAABBMelee(out aabbMelee);

                if (DeflectBulletFirstAttackFrameWindow)
                {
                    //Grow aabb
                    if (LastDirectionX == -1)
                        aabb.lowerBound.X -= 0.48f;
                    else
                        aabb.upperBound.X += 0.48f;
                }
            }
            //Get whole aabbs
            if (projectile.CheckTunneling)
                GetAABBWhole(out aabbBullet);

            // The bullet's movement this step runs from oldPosition to its current position,
            // converted to Box2D, and is cast against the boxes.
            RayCastInput rci = new RayCastInput();
            rci.p1 = Converter.ConvertWorldToBox2D(oldPosition);
            rci.p2 = Converter.ConvertWorldToBox2D(projectile.Position);
            rci.maxFraction = 1f;

            // A hit is any of three cases: the segment crosses the deflect box; during the attack
            // window, it crosses the melee box; or, for projectiles with tunneling checks, the new
            // position lies inside the whole-body box.
            RayCastOutput rco = new RayCastOutput();

            //Check partial aabb for deflection
            if (aabb.RayCast(ref rco, ref rci, true) ||
                (attempBulletDeflectionOnAttack && aabbMelee.RayCast(ref rco, ref rci, true)) ||
                (projectile.CheckTunneling && aabbBullet.Contains(ref rci.p2)))
            {
                // Deflection reverses the bullet, rotates it by an angle the weapon derives from
                // the projectile's stored random value, and gives ownership to this player so it
                // can hit others.
                if (deflectType == DeflectBulletType.Deflect)
                {
                    projectile.ObjectIDToIgnore = 0;
                    projectile.PlayerOwnerID = GetID();
                    projectile.ImportantUpdate = true;

                    // NextDeflectionValue is used here and then replaced, so each deflection of
                    // the same projectile can pick a different angle.
                    float deflectAngle = meleeWeapon.Properties.GetDeflectionAngle(deflectAction, projectile.NextDeflectionValue);

                    //Change weapon direction
                    Vector2 updatedVelocity = projectile.Velocity * -1; //Inverse direction
                    SFDMath.RotatePosition(ref updatedVelocity, deflectAngle, out updatedVelocity);

                    projectile.Velocity = updatedVelocity;
                    // Travelled distance restarts at zero, so range is measured from the
                    // deflection point.
                    projectile.DistanceTraveled = 0f;
                    projectile.NextDeflectionValue = Constants.RANDOM.NextFloat();

                    //Reset old collision data
                    projectile.HitObjectID = 0;
                    projectile.HitNormal = Vector2.UnitY;
                    projectile.HitFixtureID = "";
                    projectile.HitFixtureIndex = 0;
                }
                else
                {
                    // Absorbing marks the projectile as hit instead of redirecting it, and still
                    // transfers ownership and clears the old collision data.
                    projectile.HitFlag = true;
                    projectile.ObjectIDToIgnore = 0;
                    projectile.PlayerOwnerID = GetID();
                    projectile.ImportantUpdate = true;

                    //Reset old collision data
                    projectile.HitObjectID = 0;
                    projectile.HitNormal = Vector2.UnitY;
                    projectile.HitFixtureID = "";
                    projectile.HitFixtureIndex = 0;
                }

                // Effects and durability loss run only where the game is not a client.
                if (GameWorld.GameOwner != GameOwnerEnum.Client)
                {
                    //Effect (must be here, since nothing is instanced when deflecting/absorbing on pre-time effects)
                    meleeWeapon.PlayDeflectBulletEffects(this, projectile, deflectAction);

                    //Decrease durability when deflecting/absorbing
                    if (meleeWeapon.Properties.WeaponID != 7)
                    {
                        // The infinite ammo cheat spares non-makeshift weapons; makeshift weapons
                        // always wear down.
                        if (Cheat.InfiniteAmmo == false || meleeWeapon.Properties.IsMakeshift == true)
                        {
                            meleeWeapon.DecreaseDurabilityDuringProjectileDeflection(this, projectile, deflectAction);
                            // After the durability loss, the weapon is checked for destruction.
                            CheckMeleeWeaponDestoryed();
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies damage to the player
        /// </summary>
        public void TakeProjectileDamage(Projectile projectile)
        {
            // The shake runs for every hit, even on dead players.
            Shake.Start(OVERKILL_DAMAGE_AMOUNT); //Always shake, even if crit

            // Crit roll: with CritChance 0.25, about a quarter of hits crit, dealing CritDamage
            // instead of PlayerDamage and also staggering the player.
            bool staggerPlayer = (projectile.Properties.CritChance >= Constants.RANDOM.NextDouble());
            bool forceMovementUpdate = false;
            // Hits on a player who is not removed are counted, whether alive or dead.
            if (!IsRemoved)
                Statisticts.m_TotalProjectilesHitBy++;
            if (!IsDead)
            {
                if (!Cheat.InfiniteLife)
                {
                    float appliedDamage = staggerPlayer ? projectile.Properties.CritDamage : projectile.Properties.PlayerDamage;
                    // Health is lowered through the health bar in m_bars, and death is then judged
                    // from Health.Fullness.
                    m_bars[(int)BarType.Health].CurrentValue -= appliedDamage;
                    Statisticts.m_TotalProjectileDamageTaken += appliedDamage;
                }

                // Death on this hit: the drawn weapon is dropped, and the player either dies on
                // the rocket or plays one of three death animations.
                if (Health.Fullness <= 0.0f)
                {
                    forceMovementUpdate = true;
                    IsDead = true;
                    ForceServerMovementState(40);
                    ActivatePlayerDeathSlowmotion();
                    // Dying can disarm a throwable the player was holding.
                    CheckThrowableDisarm();

                    DropWeaponItem(CurrentWeaponDrawn, LastDirectionX, new Vector2(1, 1), true);

                    // A rocket-ride death has already gibbed the player, so no animation is
                    // chosen.
                    if (CheckRocketRideDeath() == false)
                    {
                        //Choose between death animations
                        Player.DeathType possibleDeathTypes = DeathType.DeathKneel | DeathType.Stagger | DeathType.Fall;
                        // Kneeling is removed from the options when the player is sprinting in the
                        // same direction the bullet travels.
                        if (Sprinting && projectile.LastDirectionX == LastDirectionX)
                            possibleDeathTypes = possibleDeathTypes & ~DeathType.DeathKneel; //Cannot kneel when running in same direciton as bullet hits
                        // The prioritized order prefers stagger, then kneel, then fall, subject to
                        // what the surroundings allow.
                        switch (GetDeathType(possibleDeathTypes, DeathTypeOrder.Prioritized))
                        {
                            case DeathType.DeathKneel:
                                StartDeathKneel();
                                break;

                            case DeathType.Stagger:
                                // The player turns to face against the bullet's travel: a bullet
                                // moving right, X > 0, makes the player face left (-1).
                                LastDirectionX = projectile.Direction.X > 0 ? -1 : 1;
                                StartStaggering(POST_FIRE_RELOAD_COOLDOWN);
                                break;

                            //Launch "flying"
                            default:
                                // The fall launches the body along the bullet's direction times 3,
                                // plus 3 upward, with air control cleared first.
                                AirControlBaseVelocity = Vector2.Zero;
                                Fall(projectile.Direction * 3f + new Vector2(0f, 3f));
                                ForceServerPositionState();
                                break;
                        }
                    }

                    // About one death in a hundred plays a scream.
                    if (Constants.RANDOM.NextDouble() <= 0.01f)
                        PlayScream();

                    RunOnDeathPlayerTriggers();

                    // The death state is marked as an important update.
                    ImportantUpdate = true;
                }
            }
            else
            {
                // A dead player takes the normal PlayerDamage toward overkill, never the crit
                // damage.
                if (!IsRemoved)
                    Statisticts.m_TotalProjectileDamageTaken += projectile.Properties.PlayerDamage;
                TakeOverkillDamage(projectile.Properties.PlayerDamage);
            }

            // Knockback accumulates over hits. Reaching ENERGY_RECHARGE_COOLDOWN staggers the
            // player and subtracts that amount, keeping the remainder. Example: with a threshold
            // of 10 and 4 per bullet, the third bullet reaches 12, staggers, and leaves 2.
            TimeSequence.CurrentKnockbackForce += projectile.Properties.PlayerForce;
            if (TimeSequence.CurrentKnockbackForce >= ENERGY_RECHARGE_COOLDOWN)
            {
                TimeSequence.CurrentKnockbackForce -= ENERGY_RECHARGE_COOLDOWN;
                staggerPlayer = true; //Also stagger the player if the player has been hit with a sequi of bullets
            }

            // A stagger, from a crit or from knockback, adds the bullet direction times 3 and 3
            // upward to the current velocity. It then switches the player to falling with that
            // speed and forces a sync.
            if (staggerPlayer)
            {
                LastDirectionX = projectile.Direction.X > 0 ? -1 : 1;
                Vector2 velocity = WorldBody.GetLinearVelocity();
                velocity += projectile.Direction * 3f;
                velocity.Y += 3f;
                AirControlBaseVelocity = Vector2.Zero;
                FallWithSpeed(velocity);
                ForceServerMovementState(5);
                ForceServerPositionState();

                forceMovementUpdate = true;
            }

            // The effect is played for both death and stagger, as both set this flag.
            if (forceMovementUpdate)
            {
                EffectHandler.PlayEffect("TR_SPR", Vector2.Zero, GameWorld, GetID(), "TR_D", 2f);
            }
        }

        /// <summary>
        /// Scans a horizontal line 0.32 beneath/above the player the following 'maxWorldDistance' using this.Direction for a ledge.
        /// On success, returns the world distance from player's side edge to the ledge position.
        /// Else, if the scan is obstructed on min 'scanlinedDistance' meters, -1 is returned.
        /// </summary>
        internal float CheckDeathLedge(float direction, float maxWorldDistance, DeathType checkDeathType)
        {
            //Box2D
            float maxDistance = Converter.ConvertWorldToBox2D(maxWorldDistance + 4f);
            // One sample is taken per 4 world units. Example: maxWorldDistance 40 gives 10
            // samples, while the query box reaches 44 units converted to Box2D. Each sample starts
            // as NaN, meaning nothing was hit below it.
            int scanLineLength = (int)(maxWorldDistance / 4);
            float[] scanLineResults = new float[scanLineLength];
            for (int i = 0; i < scanLineLength; i++)
                scanLineResults[i] = float.NaN;

            float scanStartX = 0f;

            // The query box is the body circle's bounds, extended 0.32 further down and stretched
            // maxDistance in the scan direction.
            AABB aabbLocal = new AABB();
            aabbLocal.lowerBound = WorldBody.GetPosition();
            aabbLocal.upperBound = aabbLocal.lowerBound;
            aabbLocal.Grow(BODY_CIRCLE_RADIUS_BOX2D);
            aabbLocal.lowerBound.Y -= 0.32f;
            // The scan starts just inside the edge of the box on the side opposite the scan
            // direction, 0.08 inward, and advances in the scan direction.
            if (direction == -1) //Left
            {
                aabbLocal.lowerBound.X -= maxDistance;
                scanStartX = aabbLocal.upperBound.X + direction * 0.08f;
            }
            else //Right
            {
                aabbLocal.upperBound.X += maxDistance;
                scanStartX = aabbLocal.lowerBound.X + direction * 0.08f;
            }

            //RayCast forward
            RayCastInput rciHorizontal = new RayCastInput();
            rciHorizontal.maxFraction = 1f;
            rciHorizontal.p1 = WorldBody.GetPosition();
            rciHorizontal.p2 = rciHorizontal.p1 + new Vector2(direction * maxDistance, 0f);
            float maxHorizontalFraction = 1.0f;

            //RayCast down
            RayCastInput rci = new RayCastInput();
            rci.maxFraction = 1f;
            rci.p1 = aabbLocal.upperBound;
            rci.p2 = aabbLocal.lowerBound;

            RayCastOutput rco;
            ObjectData od = null;
            Filter playerFilter = CollisionFilter;
            // Each overlapping fixture is tested. Sensors, fixtures without user data, and
            // fixtures that would not collide with the player are skipped. Objects that break on
            // stagger are also skipped when checking a stagger death.
            GameWorld.GetActiveWorld.QueryAABB((fixture) =>
            {
                if (fixture != null && fixture.GetUserData() != null && fixture.IsSensor() == false)
                {
                    od = ObjectData.Read(fixture);

                    Filter objFilter;
                    fixture.GetFilterData(out objFilter);
                    bool ignoreStaggerCheck = od.BreakOnStagger && checkDeathType == DeathType.Stagger;
                    if (Box2D.XNA.Settings.b2ShouldCollide(playerFilter, objFilter) && ignoreStaggerCheck == false)
                    {
                        // The nearest horizontal hit among fixtures processed so far also stops
                        // this fixture's sample loop early.
                        if (fixture.RayCast(out rco, ref rciHorizontal))
                            maxHorizontalFraction = Math.Min(rco.fraction, maxHorizontalFraction);

                        for (int i = 0; i < scanLineLength; i++)
                        {
                            float currentFraction = (float)i / (float)scanLineLength;
                            if (currentFraction > maxHorizontalFraction)
                                break;

                            // Samples are 0.16 apart in Box2D units, in the scan direction.
                            rci.p1.X = scanStartX + direction * i * 4f * 0.04f;
                            rci.p2.X = rci.p1.X;
                            if (fixture.RayCast(out rco, ref rci))
                            {
                                float hp = rci.GetHitPosition(rco.fraction).Y;
                                // Each sample keeps the largest hit Y over all fixtures.
                                if (float.IsNaN(scanLineResults[i]) || scanLineResults[i] < hp)
                                    scanLineResults[i] = hp;
                            }
                        }
                    }
                }
                return true;
            }, ref aabbLocal);

            //Analyze
            int maxScanFractionBasedOnMaterial = (int)(scanLineLength * maxHorizontalFraction + 0.001f);
            float previousResult = scanLineResults[0];
            int wallCount = 0;
            for (int i = 0; i < maxScanFractionBasedOnMaterial; i++)
            {
                // A sample counts as a gap when nothing was hit, or when its height jumps by more
                // than 0.32 from the last floor height. The gap count is never reset, so any floor
                // sample after a gap returns -1, and only 3 gaps in a row count as a ledge.
                if (float.IsNaN(scanLineResults[i]) || Math.Abs(scanLineResults[i] - previousResult) > 0.32f)
                {
                    int TILE_CONNECT_LIMIT = 3; //How many blocks wide should we accept before considering it being a wall
                    wallCount++;
                    if (wallCount >= TILE_CONNECT_LIMIT)
                    {
                        //Converts fraction withds to world distance
                        float ledgeDistance = ((i + 1f - wallCount) / scanLineLength);
                        return Math.Abs(ledgeDistance * maxWorldDistance);
                    }
                }
                else
                {
                    if (wallCount > 0)
                        return -1;
                    else
                        previousResult = scanLineResults[i];
                }
            }

            // -1 is also returned when no ledge is found before the obstruction or the end of the
            // scan.
            return -1;
        }

        /// <summary>
        /// Gets a collections of possible death types by priiority.
        /// </summary>
        internal Player.DeathType GetDeathType(DeathType possibleDeaths, DeathTypeOrder order)
        {
            // Each flag is set only for death types that were requested and that the surroundings
            // allow. Fall is always allowed when requested.
            bool canDeathKneel = false;
            bool canStagger = false;
            bool canFall = false;

            if ((possibleDeaths & DeathType.DeathKneel) == DeathType.DeathKneel)
            {
                canDeathKneel = this.CanDeathKneel();
            }
            if ((possibleDeaths & DeathType.Stagger) == DeathType.Stagger)
            {
                canStagger = this.CanStagger();
            }
            if ((possibleDeaths & DeathType.Fall) == DeathType.Fall)
            {
                canFall = true; //if none, default
            }

            // Prioritized order: when both stagger and kneel are possible, a coin flip removes one
            // of them. The remaining choice prefers stagger, then kneel, then fall.
            if (order == DeathTypeOrder.Prioritized)
            {
                //For now, randomly exclude either deathkneel or stagger, we don't want both when stuff can randomly fall off the ledge
                if (canStagger && canDeathKneel)
                {
                    //50% chance for either stagger or kneel
                    if (Constants.RANDOM.NextBool())
                        canStagger = false;
                    else
                        canDeathKneel = false;
                }

                if (canStagger)
                    return Player.DeathType.Stagger;
                else if (canDeathKneel)
                    return Player.DeathType.DeathKneel;
                else if (canFall)
                    return Player.DeathType.Fall;
            }
            else
            {
                // Otherwise, one of the possible types is picked uniformly at random.
                List<Player.DeathType> deathsToChooseFrom = new List<Player.DeathType>();
                if (canStagger)
                    deathsToChooseFrom.Add(Player.DeathType.Stagger);
                if (canDeathKneel)
                    deathsToChooseFrom.Add(Player.DeathType.DeathKneel);
                if (canFall)
                    deathsToChooseFrom.Add(Player.DeathType.Fall);

                if (deathsToChooseFrom.Count > 0)
                {
                    if (deathsToChooseFrom.Count == 1)
                        return deathsToChooseFrom[0];
                    return deathsToChooseFrom[Constants.RANDOM.Next(0, deathsToChooseFrom.Count)];
                }
            }

            // NONE is returned when no requested type is possible. Callers switching on the result
            // must handle it; TakeProjectileDamage sends it to its default fall branch.
            return Player.DeathType.NONE;
        }

        /// <summary>
        /// Same health and death flow as melee damage, but a fall death does not start the death
        /// slow motion and ignores the rocket-ride check's result.
        /// </summary>
        public void TakeFallDamage(float fallDamage)
        {
            if (!IsDead)
            {
                if (!Cheat.InfiniteLife)
                {
                    Health.CurrentValue -= fallDamage;
                    Statisticts.m_TotalFallDamageTaken += fallDamage;
                }
                // On death the method returns at once. Triggers run after the rocket check, so a
                // rocket rider is already gibbed when they fire.
                if (Health.Fullness <= 0.0f)
                {
                    IsDead = true;
                    ForceServerMovementState(40);
                    ForceServerPositionState();

                    if (Constants.RANDOM.NextDouble() <= 0.01f)
                        PlayScream();

                    CheckRocketRideDeath();

                    RunOnDeathPlayerTriggers();

                    return;
                }
            }
            else //If dead, allow damage and possibly gibbing
            {
                // Damage on a dead player feeds overkill and may gib the body.
                if (!IsRemoved)
                    Statisticts.m_TotalFallDamageTaken += fallDamage;
                TakeOverkillDamage(fallDamage);
            }
        }

        /// <summary>
        /// The scream sound depends only on the current profile's gender: female profiles use
        /// "CartoonScream" and all others use "Wilhelm".
        /// </summary>
        public void PlayScream()
        {
            if (m_currentProfile.Gender == Player.GenderType.Female)
                SoundHandler.PlaySound("CartoonScream", Position, GameWorld);
            else
                SoundHandler.PlaySound("Wilhelm", Position, GameWorld);
        }

        /// <summary>
        /// Melee death also starts the death slow motion; unlike projectile deaths, no weapon is
        /// dropped and no death animation is chosen here.
        /// </summary>
        public void TakeMeleeDamage(float meleeDamage)
        {
            if (!IsDead)
            {
                if (!Cheat.InfiniteLife)
                {
                    Health.CurrentValue -= meleeDamage;
                    Statisticts.m_TotalMeleeDamageTaken += meleeDamage;
                }

                if (Health.Fullness <= 0.0f)
                {
                    IsDead = true;
                    ForceServerMovementState(40);
                    ForceServerPositionState();
                    ActivatePlayerDeathSlowmotion();

                    CheckRocketRideDeath();

                    if (Constants.RANDOM.NextDouble() <= 0.01f)
                        PlayScream();

                    RunOnDeathPlayerTriggers();

                    return;
                }
            }
            else //If dead, allow damage and possibly gibbing
            {
                if (!IsRemoved)
                    Statisticts.m_TotalMeleeDamageTaken += meleeDamage;
                // Melee hits on a corpse count toward overkill, as fall damage does.
                TakeOverkillDamage(meleeDamage);
            }
        }

        public void TakeExplosionDamage(Explosion explosionData)
        {
            // Damage is half the source damage scaled by impact. Example: impact 0.8 and source
            // 100 give 0.8 * 100 * 0.5 = 40.
            float damage = (explosionData.ExplosionImpactPercentage * explosionData.SourceExplosionDamage) * 0.5f;
            if (!IsDead)
            {
                if (!Cheat.InfiniteLife)
                {
                    Health.CurrentValue -= damage;
                    Statisticts.m_TotalExplosionDamageTaken += damage;
                }
                // An explosion death disarms throwables as a projectile death does, but chooses no
                // animation.
                if (Health.Fullness <= 0.0f)
                {
                    IsDead = true;
                    ForceServerMovementState(40);
                    ForceServerPositionState();
                    ActivatePlayerDeathSlowmotion();
                    CheckThrowableDisarm();

                    if (Constants.RANDOM.NextDouble() <= 0.01f)
                        PlayScream();

                    CheckRocketRideDeath();

                    RunOnDeathPlayerTriggers();

                    return;
                }
            }
            else if (explosionData.ExplosionImpactPercentage > 0.6f) //Only if the explosion is close enough, we gib the player
            {
                if (!IsRemoved)
                    Statisticts.m_TotalExplosionDamageTaken += damage;
                Gib();
            }
        }

        /// <summary>
        /// Lowers the fire rank by one step, at most once per K_DROP_HOLD_TIME of game time. Calls
        /// inside that window do nothing.
        /// </summary>
        internal void LowerFireRank()
        {
            if (this.GameWorld.ElapsedTotalTime - this.m_lastLowerFireRankGameTime >= K_DROP_HOLD_TIME)
            {
                this.m_lastLowerFireRankGameTime = this.GameWorld.ElapsedTotalTime;
                // An inferno drops to rank 1 by setting ignition to the rank 1 threshold. Any
                // lower rank is fully extinguished: ignition and burn time are cleared and 3000 of
                // smoke time remains.
                if (this.BurningInferno)
                {
                    this.BurningInferno = false;
                    this.ObjectData.Fire.IgnitionValue = FIRE_RANK1_TRESHOLD;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Player lower fire rank to 1");
                }
                else
                {
                    this.ObjectData.Fire.IgnitionValue = 0f;
                    this.ObjectData.Fire.BurnTime = 0f;
                    this.ObjectData.Fire.SmokeTime = 3000f;
                    ConsoleOutput.ShowMessage(ConsoleOutputType.PlayerAction, "Player lower fire rank to 0");
                }
            }
        }
    }
}
