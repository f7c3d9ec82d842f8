/*
 * Runs a player's melee swing against the world, wears down the melee weapon it used, and handles
 * drawing, sheathing, dropping and removing weapon items, plus manual aim, blocking, kicks and
 * falling. HitObjectsInMelee makes up to three horizontal ray casts through the melee box and then
 * an AABB query over that box, raises the before-hit and hit events on each object it picks, and
 * passes the objects that reported a hit to UpdateMeleeWeaponDurabilityOnHitObjects. Weapon
 * changes read and write shared Player state: CurrentAction, CurrentWeaponDrawn, the queued
 * weapon, sheathe and throwing-mode flags, and ImportantUpdate. On the server, removing an item or
 * breaking a melee weapon sends a PlayerReceiveItem message so clients keep matching weapon state.
 * RemoveWeaponItem has to follow DropWeaponItem, because the drop reads the weapon data that
 * removal clears.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using SFD.States;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SFD.Weapons;
using SFD.Objects;
using Box2D.XNA;

namespace SFD
{
    public partial class Player
    {
		/// <summary>
		/// Returns whether the swing hit anything. Phase one casts a ray from the player's X at the
		/// melee box's vertical centre, up to three times, moving past or ignoring objects that
		/// don't stop it. Phase two queries the melee box for tiles, crates and static glass,
		/// tested with one straight and two slanted segments. With checkOnly set, no before-hit
		/// events fire and PlayerMeleeHit reaches only player objects. The method then returns true
		/// at the first uncancelled hit and leaves durability and material effects alone.
		/// </summary>
		public bool HitObjectsInMelee(bool checkOnly = false)
		{
            //NOTE: If any additional RayCast information is added here, be sure to update the duplicated RayCast version below as well.

            if (!checkOnly && this.InAir && this.m_havePerformedJumpAttack) { return false; } //If being used, is in air and have performed a jump melee attack
            
            // Set on every call, checkOnly calls included. Any later non-check call made while
            // still in air then returns false at the guard above.
            m_havePerformedJumpAttack = true;

            this.DiveAttackFrameWindowTime = 275; //Increases the window when performing a diving melee attack
            this.DeflectBulletFrameWindowTime = ENERGY_RECHARGE_COOLDOWN; //Affects the bullet deflect window when swinging a weapon back and forth
            this.DeflectBulletFirstAttackFrameWindow = true;

            bool hitSomething = false;
            
            Box2D.XNA.AABB meleeBox;
            // The melee box comes back in Box2D units. It is converted to world units wherever it
            // is used with world positions.
            this.GetAABBMelee(out meleeBox);

            List<ObjectData> objectsToIgnore = new List<ObjectData>();
            // Y stays fixed at the box's centre height for every cast. X can move forward when a
            // struck object is being removed.
            Vector2 meleeHitPosition = new Vector2(this.Position.X, Converter.ConvertBox2DToWorld(meleeBox.GetCenter().Y));

            // Keeps the first start point, because meleeHitPosition can move inside the loop. The
            // wall segments below are measured from here.
            Vector2 wallOrigin = meleeHitPosition;

            // A unit vector scaled by LastDirectionX, so the ray points the way the player last
            // faced.
            Vector2 wallVector = Vector2.UnitX * this.LastDirectionX;

            // Holds the last cast's result once the loop ends. The material effect and the wall
            // segments below read its EndFixture and EndPosition.
            GameWorld.RayCastResult rrRay = new GameWorld.RayCastResult();

            // Caps the casts at three. Each pass either stops the loop, moves the origin past a
            // removed object, or adds one object to the ignore list.
            int rayCastLimit = 0;
            // Collects the objects whose hit should cost weapon durability. It is a set, so an
            // object reached by both phases counts once.
            HashSet<ObjectData> hitPlayerOwnedObjects = new HashSet<ObjectData>();
            // Ray-cast phase: each pass looks for the next object along the swing.
            while (rayCastLimit < 3) //Perform X many ray casts, one for each possible hit object...
            {
                // Counted before the cast, so a pass that ends in break still uses up its slot.
                rayCastLimit++;

                // The ray length is the melee box width in world units. The first callback skips
                // the cover object's first fixture and every ignored object. The second returns
                // true only for fixtures whose body holds an ObjectPlayer.
                rrRay = this.GameWorld.RayCast(meleeHitPosition, wallVector, 0f, Converter.ConvertBox2DToWorld(meleeBox.upperBound.X - meleeBox.lowerBound.X), (fixture) =>
                {
                    if (this.CoverObject != null)
                    {
                        // Only the first fixture from GetFixtureList is compared. Other fixtures
                        // on the cover body are not skipped by this test.
                        if (fixture == this.CoverObject.WorldBody.GetFixtureList())
                        {
                            return false;
                        }
                    }
                    // Objects enter this list when they neither block melee nor are being removed,
                    // so the next cast looks past them.
                    if (objectsToIgnore.Contains(ObjectData.Read(fixture)))
                    {
                        return false;
                    }
                    return true;
                }, (fixture) =>
                {
                    return (fixture.GetBody().GetUserData() is ObjectPlayer);
                });

                //if not hit return out.           
                if (rrRay.EndFixture == null)
                {
                    // No fixture was hit, so EndFixture is null and the material effect after the
                    // loop is skipped.
                    break;
                }

                // Filter data is fetched for every hit, destructible or not.
                Filter filter;
                rrRay.EndFixture.GetFilterData(out filter);
                // The blockMelee flag decides whether this object stops the swing or lets the next
                // cast continue past it.
                bool punchingBlocksBullets = filter.blockMelee;

                // The ObjectData read here is what both branches below act on.
                ObjectData hitObject = ObjectData.Read(rrRay.EndFixture);
                // Destructible branch: the object gets the before-hit and hit events.
                if (hitObject.Destructable) //Check if ray hit a destructible object...
                {
                    // Called before either event is raised.
                    this.AddIgnoreObjectsImpacts(hitObject, rrRay.EndFixture);

                    // Damage comes from the melee weapon currently in use. The handler can set
                    // Cancel. In checkOnly mode the handler is never called, so Cancel keeps the
                    // value the constructor gives it.
                    PlayerBeforeHitEventArgs args = new PlayerBeforeHitEventArgs(PlayerHitAction.Punch, rrRay.EndFixture, rrRay.EndPosition, this.GetCurrentMeleeWeaponInUse().Properties.Damage);
                    // Handlers run only for real swings.
                    if (!checkOnly) { hitObject.BeforePlayerMeleeHit(this, args); }
                    // An uncancelled hit goes on to the hit event and the three outcomes below.
                    if (!args.Cancel) //Check if cancelled...
                    {
                        // A second args object carries the real hit. HitSomething and
                        // ShowDefaultEffects are read back from it afterwards.
                        PlayerHitEventArgs args2 = new PlayerHitEventArgs(PlayerHitAction.Punch, rrRay.EndFixture, rrRay.EndPosition, this.GetCurrentMeleeWeaponInUse().Properties.Damage);
                        // Only objects whose handler sets HitSomething are added to the durability
                        // set.
                        if (!checkOnly) { hitObject.PlayerMeleeHit(this, args2); 
                            // An object added here is struck again only if the AABB pass picks it
                            // up.
                            if (args2.HitSomething) { hitPlayerOwnedObjects.Add(hitObject); }
                        }

                        // Three outcomes follow. If the object is being removed, the next cast
                        // starts at the hit point, and the object is not put on the ignore list.
                        // If it blocks melee, the loop ends with the ray resting on it. Otherwise
                        // the object is ignored and the next cast starts from the same origin.
                        if (hitObject.TerminationInitiated) //Check if hit object is removed...
                        {
                            // Only X changes in practice, since the ray is horizontal.
                            meleeHitPosition = rrRay.EndPosition; //Update raycast origin point
                        }
                        else if (punchingBlocksBullets) //Check if hit object is hard...
                        {
                            // The loop ends here with EndFixture still set, so the material effect
                            // below applies to this object.
                            break; //Break loop
                        }
                        else
                        {
                            // The next cast starts from the same origin and skips this object.
                            objectsToIgnore.Add(hitObject); //Ignore this object in next raycast
                        }
                        // In checkOnly mode any uncancelled destructible counts as a hit, even
                        // though no hit event fired.
                        hitSomething |= args2.HitSomething || checkOnly; //Did we hit something with the attack?
                        // Returns before the material effect, the AABB phase and the durability
                        // update.
                        if (checkOnly) { return true; }
                    }
                    else
                    {
                        // A cancelled hit adds nothing to hitSomething but still takes the object
                        // out of later casts.
                        objectsToIgnore.Add(hitObject);
                    }
                }
                else //Hit something else (or a wall)...
                {
                    // For non-destructible fixtures only the blockMelee flag matters.
                    if (punchingBlocksBullets) //Check if solid object...
                    {
                        // Walls and other blocking objects still count toward durability even
                        // though no hit event is raised on them.
                        hitPlayerOwnedObjects.Add(hitObject);
                        // The loop stops here with EndFixture still set, so the material effect
                        // below applies to this fixture.
                        break; //Break loop
                    }
                    else
                    {
                        // A non-blocking, non-destructible object is ignored in the next cast and
                        // earns no hit.
                        objectsToIgnore.Add(hitObject); //Ignore this object in next raycast
                    }
                }
            }
            
            // True when the loop stopped on a blocking object or the third cast still hit
            // something. The material effect then plays on that last fixture.
            if (rrRay.EndFixture != null)
            {
                // Effects play only for real swings.
                if (!checkOnly)
                {
                    // The material response uses the weapon's material and the object's own
                    // material data.
                    ObjectData objectToHandle = ObjectData.Read(rrRay.EndFixture);
                    // Plays the effect at the point where the last cast ended.
                    SFD.Materials.Material.HandleMeleeVsObject(this.GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, objectToHandle, rrRay.EndFixture, PlayerHitAction.Punch, rrRay.EndPosition, this.GameWorld);
                }
                // Set in checkOnly mode too, so a check that reaches a wall returns true.
                hitSomething = true;
            }

            // rciStatic is the straight segment from the first origin to where the rays ended.
            // rciStaticDown and rciStaticUp share its start but end at the melee box's bottom and
            // top edges, so they slope across the box.
            RayCastInput rciStatic = new RayCastInput();
            // The down segment's end is set at the box's lower bound below.
            RayCastInput rciStaticDown = new RayCastInput();
            // The up segment's end is set at the box's upper bound below.
            RayCastInput rciStaticUp = new RayCastInput();
            // Built with the same endpoints as rciStatic.
            RayCastInput rciDynamic = new RayCastInput();
            // Shared output for every fixture ray cast below. Each call overwrites point and
            // fraction.
            RayCastOutput rco = new RayCastOutput();
            // The distance from the first origin to the ray end, with the vertical part halved, in
            // Box2D units. Example: an end 30 px ahead and 10 px up gives sqrt(30² + 5²) ≈ 30.4
            // world units before conversion.
            float wallDistance = Converter.ConvertWorldToBox2D((float)Math.Sqrt(Math.Pow((rrRay.EndPosition - wallOrigin).X, 2f) + Math.Pow((rrRay.EndPosition - wallOrigin).Y * 0.5f, 2f)));
            // Endpoints are converted to Box2D units, because fixture ray casts work in physics
            // space.
            rciStatic.p1 = Converter.ConvertWorldToBox2D(wallOrigin);
            // The straight segment ends where the last cast stopped, so it covers only the reach
            // the rays cleared.
            rciStatic.p2 = Converter.ConvertWorldToBox2D(rrRay.EndPosition);
            // A maxFraction of 1 limits hits to the segment itself. A fraction of exactly 1 is
            // then read below as a miss.
            rciStatic.maxFraction = 1f;
            // Start point matches rciStatic.
            rciDynamic.p1 = Converter.ConvertWorldToBox2D(wallOrigin);
            // End point matches rciStatic.
            rciDynamic.p2 = Converter.ConvertWorldToBox2D(rrRay.EndPosition);
            // Same segment limit as rciStatic.
            rciDynamic.maxFraction = 1f;
            // The slanted segments share the straight segment's start.
            rciStaticDown.p1 = rciStatic.p1;
            // X of the slanted end matches the straight segment. Only Y is changed below.
            rciStaticDown.p2 = rciStatic.p2;
            // Already in Box2D units, so no conversion is needed.
            rciStaticDown.p2.Y = meleeBox.lowerBound.Y;
            // Same segment limit, so a full miss reads as 1.
            rciStaticDown.maxFraction = 1f;
            // Same start as the other two segments.
            rciStaticUp.p1 = rciStatic.p1;
            // X of the up segment's end matches the straight segment.
            rciStaticUp.p2 = rciStatic.p2;
            // Ends at the top edge of the melee box.
            rciStaticUp.p2.Y = meleeBox.upperBound.Y;
            // Same segment limit, so a full miss reads as 1.
            rciStaticUp.maxFraction = 1f;
            // Keyed by ObjectData, so an object with several overlapping fixtures is recorded
            // once.
            Dictionary<ObjectData, HitObjectInMelee> hitObjects = new Dictionary<ObjectData, HitObjectInMelee>();
            // Box2D calls the callback for each fixture overlapping the melee box. Returning true
            // keeps the query going and false ends it.
            this.GameWorld.GetActiveWorld.QueryAABB(delegate(Fixture fixture)
            {
                // The cover check runs first, as in the ray-cast phase.
                if (this.CoverObject != null)
                {
                    // Again only the cover body's first fixture is matched.
                    if (fixture == this.CoverObject.WorldBody.GetFixtureList())
                    {
                        // Skipping a fixture returns true, so the query carries on to the others.
                        return true;
                    }
                }
                // Objects the ray loop already ignored are skipped here too, so they get no second
                // hit.
                if (objectsToIgnore.Contains(ObjectData.Read(fixture)))
                {
                    // Continues the query past this fixture.
                    return true;
                }
                // Read again to test tile, crate and glass types below.
                ObjectData objectData = ObjectData.Read(fixture);
                // Tile.Type values 2 and 3, compared as int, select the two special cases below.
                bool hasTile = objectData.Tile != null;
                // Type 2 is skipped unless the straight segment reaches it.
                bool filterIdIsTwo = objectData.Tile != null && (int)objectData.Tile.Type == 2;
                // Type 3 stops the query only when the straight hit is far enough along.
                bool filterIdIsThree = objectData.Tile != null && (int)objectData.Tile.Type == 3;
                // Among objects with no tile that are not crates, only static, living glass is
                // tested. All others are passed over without ending the query.
                if (!hasTile && !(objectData is Objects.ObjectCrate))
                {
                    // Glass is the only tileless object this pass can record.
                    if (objectData is Objects.ObjectGlass && objectData.Body.GetType() == BodyType.Static && !objectData.Dead)
                    {
                        // Glass counts if any of the three segments touches it. The test never
                        // ends the query.
                        float wMax2 = fixture.RayCast(out rco, ref rciStatic) ? rco.fraction : 1f;
                        float wMax3 = fixture.RayCast(out rco, ref rciStaticDown) ? rco.fraction : 1f;
                        float wMax4 = fixture.RayCast(out rco, ref rciStaticUp) ? rco.fraction : 1f;
                        // The ContainsKey check keeps a second fixture on the same object from
                        // adding it twice.
                        if ((wMax2 != 1f || wMax3 != 1f || wMax4 != 1f) && !hitObjects.ContainsKey(objectData))
                        {
                            // Reads the data through the body, whichever of its fixtures was hit.
                            ObjectData glassObject = ObjectData.Read(fixture.GetBody());
                            // The stored point is whatever the latest fixture ray cast left in
                            // rco.
                            hitObjects.Add(glassObject, new HitObjectInMelee(glassObject, fixture, rco.point));
                        }
                        // Glass never ends the query.
                        return true;
                    }
                    // Other tileless objects are passed over and the query continues.
                    return true;
                }
                // A value below 1 means the straight segment crosses this fixture.
                float wMax = fixture.RayCast(out rco, ref rciStatic) ? rco.fraction : 1f;
                // Starts true. A straight-segment hit can clear it below.
                bool continueQuery = true;
                // Handles a straight-segment hit.
                if (wMax != 1f)
                {
                    // Type 3 tiles crossed closer than 20 world units keep the query going.
                    // Farther ones end it once this fixture is handled. Example: on a level 60 px
                    // segment, a fraction of 0.5 puts the hit 30 px out, which is past 20.
                    if (filterIdIsThree)
                    {
                        // wallDistance is already in Box2D units, so the 20 world units are
                        // converted before comparing.
                        if ((wMax * wallDistance) > Converter.ConvertWorldToBox2D(20f))
                        {
                            // The query ends only after this fixture has had its own
                            // slanted-segment check.
                            continueQuery = false;
                        }
                    }
                    else
                    {
                        // Any other tile crossed by the straight segment ends the query after this
                        // fixture.
                        continueQuery = false;
                    }
                }
                else if (filterIdIsTwo)
                {
                    // Type 2 tiles that the straight segment misses are skipped entirely.
                    return true;
                }
                // A fixture is recorded only when a slanted segment touches it. A straight-segment
                // hit alone can end the query but adds nothing to hitObjects.
                float downFraction = fixture.RayCast(out rco, ref rciStaticDown) ? rco.fraction : 1f;
                // The up segment runs last, so rco.point comes from it when it hits.
                float upFraction = fixture.RayCast(out rco, ref rciStaticUp) ? rco.fraction : 1f;
                // Either slanted segment touching the fixture is enough.
                if ((downFraction != 1f || upFraction != 1f) && !hitObjects.ContainsKey(objectData))
                {
                    // Reads the data through the body, as for glass.
                    ObjectData tileObject = ObjectData.Read(fixture.GetBody());
                    // Stores the fixture and the latest ray point for the hit pass below.
                    hitObjects.Add(tileObject, new HitObjectInMelee(tileObject, fixture, rco.point));
                }
                // Crates never end the query. Every other fixture that gets here returns
                // continueQuery.
                return continueQuery && !(objectData is Objects.ObjectCrate);
            }, ref meleeBox);
            // Hit pass: each collected object goes through the same before-hit and hit sequence as
            // in the ray loop, in dictionary order.
            foreach (KeyValuePair<ObjectData, HitObjectInMelee> kvp in hitObjects)
            {
                // The stored point is in Box2D units and is converted to world units for the
                // events.
                Vector2 hitPosition = Converter.ConvertBox2DToWorld(kvp.Value.HitPos);
                // The fixture whose slanted-segment test recorded the object.
                Fixture hitFixture = kvp.Value.Fixture;
                // The same ObjectData that keys this entry.
                ObjectData objectData = kvp.Value.ObjectData;
                // Called before the events, as in the ray loop.
                AddIgnoreObjectsImpacts(objectData, hitFixture);
                // Damage again comes from the melee weapon in use.
                PlayerBeforeHitEventArgs args = new PlayerBeforeHitEventArgs(PlayerHitAction.Punch, hitFixture, hitPosition, GetCurrentMeleeWeaponInUse().Properties.Damage);
                // Skipped in checkOnly mode, so Cancel keeps its initial value.
                if (!checkOnly) { kvp.Value.ObjectData.BeforePlayerMeleeHit(this, args); }
                // An uncancelled hit goes on to the hit event.
                if (!args.Cancel)
                {
                    // Built in check mode too, because player objects still receive it there.
                    PlayerHitEventArgs args2 = new PlayerHitEventArgs(PlayerHitAction.Punch, hitFixture, hitPosition, GetCurrentMeleeWeaponInUse().Properties.Damage);
                    // The hit event for real swings.
                    if (!checkOnly) { kvp.Value.ObjectData.PlayerMeleeHit(this, args2); }

                    // Real swings go on to network sync, durability and effects.
                    if (!checkOnly)
                    {
                        // Only a confirmed hit syncs, counts for durability and becomes a missile.
                        if (args2.HitSomething)
                        {
                            // A forced position update is sent only from the server.
                            if (objectData.GameOwner == GameOwnerEnum.Server)
                            {
                                //Server should fix a serverside position after executing a kick (Fixes issue with glass never despawning since it wasnt updated on client)
                                objectData.GameWorld.AddForcedPositionUpdate(objectData.BodyData);
                            }
                            // The object counts toward durability.
                            hitPlayerOwnedObjects.Add(kvp.Value.ObjectData);
                            //We want to add the missile in order to be able to break thin glass -> set hitTestMissileStatus to allow missile status,
                            this.AddMissileObjectAndIgnoreTeammates(objectData, ObjectMissileStatus.Dropped, true); 
                        }

                        // The handler decides through ShowDefaultEffects whether the standard
                        // material effect plays.
                        if (args2.ShowDefaultEffects)
                        {
                            // Uses the same material call as the ray loop, at this object's own
                            // hit point.
                            SFD.Materials.Material.HandleMeleeVsObject(this.GetCurrentMeleeWeaponInUse().Properties.WeaponMaterial, kvp.Value.ObjectData, hitFixture, PlayerHitAction.Punch, hitPosition, this.GameWorld);
                        }
                    }
                    else
                    {
                        // In check mode, only player objects receive PlayerMeleeHit.
                        if (kvp.Value.ObjectData.IsPlayer) //Needed for countering
                        {
                            // Only a player handler can set HitSomething during a check.
                            kvp.Value.ObjectData.PlayerMeleeHit(this, args2);
                        }
                    }

                    // In check mode this is set only by a player handler.
                    hitSomething |= args2.HitSomething;
                    // Check mode stops at the first uncancelled object, whether or not it reported
                    // a hit.
                    if (checkOnly) { break; }
                }
            }
            // Both collections are captured by the lambdas above, and they are emptied once both
            // passes are done.
            objectsToIgnore.Clear(); objectsToIgnore = null;
            // hitObjects is not read after this point.
            hitObjects.Clear(); hitObjects = null;

            //Decrease durability...
            if(!checkOnly && hitPlayerOwnedObjects.Count > 0)
            {
                // Runs only for real swings where at least one object counted.
                UpdateMeleeWeaponDurabilityOnHitObjects(hitPlayerOwnedObjects);
            }

			// True if either phase found a hit.
			return hitSomething;
		}


        /// <summary>
        /// Updates the melee weapon durabilty on hit objects. If player has infinite ammo, no updates will be performed unless the weapon is makeshift
        /// </summary>
        /// <param name="objectsHitInMelee"></param>
        public void UpdateMeleeWeaponDurabilityOnHitObjects(IEnumerable<ObjectData> objectsHitInMelee)
        {
            // The weapon in use, which may be makeshift.
            MWeapon wpn = this.GetCurrentMeleeWeaponInUse();
            // Durability is worn unless infinite ammo is on. Makeshift weapons always wear.
            if (!Cheat.InfiniteAmmo || wpn.Properties.IsMakeshift)
            {
                // Wears the weapon for the objects passed in.
                wpn.DecreaseDurabilityOnHitTargets(this, objectsHitInMelee);
                // Runs right after wear, so a weapon that just hit zero is removed during the same
                // swing.
                this.CheckMeleeWeaponDestoryed();
            }
        }

        /// <summary>
        /// Checks if the melee weapon have been destroyed (durability is empty, regardless if its makeshift or not)
        /// </summary>
        private void CheckMeleeWeaponDestoryed()
        {
            // The weapon that just lost durability.
            MWeapon wpn = this.GetCurrentMeleeWeaponInUse();
            // An empty weapon is destroyed. Otherwise only its durability is synced.
            if (wpn.Durability.IsEmpty)
            {
                short replacementWeaponId = wpn.Properties.ReplacementWeaponID; //Save before RemoveItem
                // The order matters. MeleeWeaponBroken must be set before RemoveWeaponItem, which
                // puts that flag in the network message it sends on the server.
                wpn.Destroyed(this);
                this.MeleeWeaponBroken = true;
                // Removes the melee item, which also sends the message on the server.
                this.RemoveWeaponItem(WeaponItemType.Melee);

                // -1 marks a weapon with no replacement.
                if (replacementWeaponId != -1)
                {
                    // A lookup may return null, which the test below handles.
                    WeaponItem replacementWpn = WeaponDatabase.GetWeapon(replacementWeaponId);
                    if (replacementWpn != null && 
                        replacementWpn.BaseProperties.WeaponID != 7 && //Do not spawn replacement weapon if it is the official superfighters pistol (has clientside sound issues and needs clientside reload x many times)
                        replacementWpn.BaseProperties.WeaponID != 22) //NINJA_GLOVES //Do not spawn replacement weapon if it is the ninja gloves
                    {
                        // Equips the replacement in place of the broken weapon.
                        this.GrabWeaponItem(replacementWpn, false); //Spawn replacement weapon
                    }
                }

                this.ImportantUpdate = true; //Force important update when we destory our melee weapon
            }
            else if (wpn.Properties.WeaponID != 7) //Do not update durability for the official superfighters pistol
            {
                // Clients get the whole weapon object, so the durability they show follows the
                // server's.
                if (this.GameOwner == GameOwnerEnum.Server) //If we are a server. We need to update the client weapon durability
                {
                    //Update client weapon value
                    NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), wpn);
                    // Sent through the server to clients.
                    this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
                }
            }
        }

        //***** ***** ***** ***** *****
        //Special melee
        //***** ***** ***** ***** *****

        /// <summary>
        /// Activates the current powerup item
        /// </summary>
        public void ActivatePowerup()
        {
            // Does nothing when no powerup is held.
            if (this.CurrentPowerupItem != null)
            {
                // Activation gets the item before it is unequipped, while the player still holds
                // it.
                this.CurrentPowerupItem.OnActivation(this, this.CurrentPowerupItem);
                // Unequips the powerup slot once it is activated.
                this.UnequipWeaponItem(WeaponItemType.Powerup, true);
                // The server tells clients the powerup slot is now empty.
                if (this.GameOwner == GameOwnerEnum.Server) //If we are a server. We need to update the client weapon durability
                {
                    //Update client weapon value
                    NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), WeaponItemType.Powerup, false, this.MeleeWeaponBroken);
                    // The message carries the current MeleeWeaponBroken value.
                    this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
                }
            }
        }

        
        //***** ***** ***** ***** *****
        //DrawWeapon
        //***** ***** ***** ***** *****
        public void ActivateWeaponItem(WeaponItemType weaponToDraw, bool dropMakeshift = false)
        {
            // In any of these states the request is stored in CurrentWeaponQueued rather than
            // applied. Pending sheathe and throwing-mode toggles are cleared, so the draw request
            // wins.
            if (this.Rolling || this.Diving || this.Disabled || this.Climbing || this.ThrowCharging ||
                this.LedgeGrabbing || this.CurrentAction == PlayerAction.ThrowThrowing ||
                this.TimeSequence.DrawWeaponDisabled ||
                this.CurrentAction == PlayerAction.JumpKick ||
                this.CurrentAction == PlayerAction.JumpAttack ||
                (this.CurrentAction == PlayerAction.DrawWeapon && this.InThrowingMode))
            {
                // The queued weapon replaces any earlier queued one.
                this.CurrentWeaponQueued = weaponToDraw;
                // A pending sheathe is dropped.
                this.CurrentWeaponSheatheQueued = false;
                // A pending throwing-mode toggle is dropped.
                this.ThrowingModeToggleQueued = false;
                // Nothing else changes while the player is busy.
                return;
            }
            
            // Cleared even when a draw already in progress stops the switch below.
            this.InThrowingMode = false;
            // The request is being handled now, so the queue is emptied.
            this.CurrentWeaponQueued = WeaponItemType.NONE;

            // A draw already under way is never replaced.
            if (this.CurrentAction != PlayerAction.DrawWeapon)
            {
                // NONE and Powerup fall to the default branch and do nothing.
                switch (weaponToDraw)
                {
                    // Melee draw.
                    case WeaponItemType.Melee:
                        // Leaving manual aim lets the melee weapon be drawn from idle.
                        if (this.CurrentAction == PlayerAction.ManualAim)
                        {
                            // Drops manual aim before drawing.
                            this.CurrentAction = PlayerAction.Idle;
                        }
                        // The makeshift weapon is dropped only when a regular weapon of the
                        // requested slot is also held, so the player isn't left empty-handed.
                        if (this.CurrentMeleeMakeshiftWeapon != null && this.CurrentMeleeWeapon != null)
                        {
                            if (dropMakeshift)
                            {
                                // Drops the makeshift item.
                                this.DropWeaponItem(WeaponItemType.Melee, false);
                            }
                        }

                        // A makeshift weapon takes precedence over the regular melee weapon for
                        // drawing and the draw sound.
                        if (this.CurrentMeleeMakeshiftWeapon != null && this.CurrentWeaponDrawn != WeaponItemType.Melee)
                        {
                            // Reloading stops before the draw starts.
                            this.CancelReloading();
                            // Starts the draw of the makeshift weapon.
                            this.CurrentAction = PlayerAction.DrawWeapon;
                            this.CurrentWeaponDrawn = WeaponItemType.Melee;
                            // Plays the makeshift weapon's draw sound.
                            SoundHandler.PlaySound(this.CurrentMeleeMakeshiftWeapon.Properties.DrawSoundID, this.Position, this.GameWorld);
                            // Flags the change for sync.
                            this.ImportantUpdate = true;
                        }
                        else if (this.CurrentMeleeWeapon != null && this.CurrentWeaponDrawn != WeaponItemType.Melee)
                        {
                            // Reloading stops before the draw starts.
                            this.CancelReloading();
                            // Starts the draw of the regular melee weapon.
                            this.CurrentAction = PlayerAction.DrawWeapon;
                            this.CurrentWeaponDrawn = WeaponItemType.Melee;
                            // Plays the regular weapon's draw sound.
                            SoundHandler.PlaySound(this.CurrentMeleeWeapon.Properties.DrawSoundID, this.Position, this.GameWorld);
                            // Flags the change for sync.
                            this.ImportantUpdate = true;
                        }
                        else if (this.CurrentMeleeWeapon == null && 
                                 this.CurrentMeleeMakeshiftWeapon == null &&
                                 this.CurrentWeaponDrawn != WeaponItemType.NONE)
                        {
                            // Reloading stops before the sheathe.
                            this.CancelReloading();
                            // This call can queue rather than sheathe. The line after records
                            // whether a weapon is still out.
                            this.SheatheCurrentWeapon(false);
                            // Stays queued if the weapon is still drawn.
                            this.CurrentWeaponSheatheQueued = (this.CurrentWeaponDrawn != WeaponItemType.NONE);
                            // Flags the change for sync.
                            this.ImportantUpdate = true;
                        }
                        // Melee always clears the prepared reload. Other slots clear it only when
                        // a draw actually starts.
                        this.m_reloadPrepared = false;
                        // Ends the melee case.
                        break;


                    // Handgun and rifle draws play no sound here, unlike melee and thrown.
                    case WeaponItemType.Handgun:
                        // The same makeshift-drop rule as for melee.
                        if (this.CurrentMeleeMakeshiftWeapon != null && this.CurrentHandgunWeapon != null)
                        {
                            if (dropMakeshift)
                            {
                                // Drops the makeshift item.
                                this.DropWeaponItem(WeaponItemType.Melee, false);
                            }
                        }
                        // Only a held, not yet drawn handgun starts a draw.
                        if (this.CurrentHandgunWeapon != null && this.CurrentWeaponDrawn != WeaponItemType.Handgun)
                        {
                            // Reloading stops before the draw starts.
                            this.CancelReloading();
                            // Starts the handgun draw.
                            this.CurrentAction = PlayerAction.DrawWeapon;
                            this.CurrentWeaponDrawn = WeaponItemType.Handgun;
                            // Clears the prepared reload when the draw starts.
                            this.m_reloadPrepared = false;
                            // Flags the change for sync.
                            this.ImportantUpdate = true;
                        }
                        // Ends the handgun case.
                        break;

                    // Rifle draw.
                    case WeaponItemType.Rifle:
                        // The same makeshift-drop rule.
                        if (this.CurrentMeleeMakeshiftWeapon != null && this.CurrentRifleWeapon != null)
                        {
                            if (dropMakeshift)
                            {
                                // Drops the makeshift item.
                                this.DropWeaponItem(WeaponItemType.Melee, false);
                            }
                        }
                        // Only a held, not yet drawn rifle starts a draw.
                        if (this.CurrentRifleWeapon != null && this.CurrentWeaponDrawn != WeaponItemType.Rifle)
                        {
                            // Reloading stops before the draw starts.
                            this.CancelReloading();
                            // Starts the rifle draw.
                            this.CurrentAction = PlayerAction.DrawWeapon;
                            this.CurrentWeaponDrawn = WeaponItemType.Rifle;
                            // Clears the prepared reload when the draw starts.
                            this.m_reloadPrepared = false;
                            // Flags the change for sync.
                            this.ImportantUpdate = true;
                        }
                        // Ends the rifle case.
                        break;

                    // Thrown draw.
                    case WeaponItemType.Thrown:
                        // The same makeshift-drop rule.
                        if (this.CurrentMeleeMakeshiftWeapon != null && this.CurrentThrownWeapon != null)
                        {
                            if (dropMakeshift)
                            {
                                // Drops the makeshift item.
                                this.DropWeaponItem(WeaponItemType.Melee, false);
                            }
                        }
                        // Only a held, not yet drawn thrown item starts a draw.
                        if (this.CurrentThrownWeapon != null && this.CurrentWeaponDrawn != WeaponItemType.Thrown)
                        {
                            // Reloading stops before the draw starts.
                            this.CancelReloading();
                            // Starts the thrown draw.
                            this.CurrentAction = PlayerAction.DrawWeapon;
                            this.CurrentWeaponDrawn = WeaponItemType.Thrown;
                            // Plays the thrown item's draw sound.
                            SoundHandler.PlaySound(this.CurrentThrownWeapon.Properties.DrawSoundID, this.Position, this.GameWorld);
                            // Clears the prepared reload when the draw starts.
                            this.m_reloadPrepared = false;
                            // Flags the change for sync.
                            this.ImportantUpdate = true;
                        }
                        // Ends the thrown case.
                        break;

                    // NONE and Powerup do nothing.
                    default:
                        // Leaves the switch.
                        break;
                }
            }
        }

        /// <summary>
        /// Cancels any kick, and any melee attack unless the weapon just broke. It then sheathes
        /// with forceRedraw and draws wpnToRedraw again, keeping throwing mode if it was on.
        /// </summary>
        public void RedrawWeaponItem(WeaponItemType wpnToRedraw)
        {
            // Ends a kick, or a melee attack of an unbroken weapon.
            if (this.CurrentAction == PlayerAction.Kick || (!this.MeleeWeaponBroken && (this.CurrentAction == PlayerAction.MeleeAttack1 || this.CurrentAction == PlayerAction.MeleeAttack2 || this.CurrentAction == PlayerAction.MeleeAttack3)))
            {
                // Returns to idle.
                this.CurrentAction = PlayerAction.Idle;
                // Flags the change for sync.
                this.ImportantUpdate = true;
            }

            // Disabled players and a throwing-mode draw in progress are left alone.
            if (this.Disabled || (this.CurrentAction == PlayerAction.DrawWeapon && this.InThrowingMode))
            {
                // Nothing is redrawn.
                return;
            }

            // If throwing mode can't be left yet, the toggle is queued and no redraw happens.
            if (this.InThrowingMode && !this.CanExitThrowingMode())
            {
                // The toggle waits in the queue.
                this.ThrowingModeToggleQueued = true;
                // Returns before the sheathe.
                return;
            }
            // Saved first, because the forced sheathe clears InThrowingMode.
            bool redrawThrowingMode = this.InThrowingMode;

            // forceRedraw keeps a makeshift weapon in hand and overrides a disabled sheathe.
            this.SheatheCurrentWeapon(true);
            // Draws the requested slot again.
            this.ActivateWeaponItem(wpnToRedraw);

            // Restores throwing mode if it was on.
            if (redrawThrowingMode)
            {
                // ExitingThrowingMode is set along with it.
                this.InThrowingMode = true;
                // Marks throwing mode as being left.
                this.ExitingThrowingMode = true;
            }

            // Forces a hard reset of the animation.
            this.ForceHardAnimationReset(true);
        }

        /// <summary>
        /// Sheathes only from Idle, HipFire, ManualAim or Disabled. Otherwise the sheathe is queued
        /// or cancelled. forceRedraw cancels throwing, ignores a disabled sheathe and keeps a
        /// makeshift weapon.
        /// </summary>
        public void SheatheCurrentWeapon(bool forceRedraw = false)
        {
            // While a throw is charging or being thrown.
            if (this.ThrowCharging || this.CurrentAction == PlayerAction.ThrowThrowing)
            {
                // A forced redraw cancels the throw entirely.
                if (forceRedraw)
                {
                    // Leaves throwing mode.
                    this.InThrowingMode = false;
                    // Stops the charge.
                    this.ThrowCharging = false;
                    // Drops any pending toggle.
                    this.ThrowingModeToggleQueued = false;
                    // Returns to idle, then goes on to the checks below.
                    this.CurrentAction = PlayerAction.Idle;
                }
                else if (this.InThrowingMode && this.CurrentAction != PlayerAction.ThrowThrowing)
                {
                    // Charging in throwing mode: the charge is cancelled but throwing mode stays
                    // on, and nothing is sheathed.
                    this.ThrowCharging = false;
                    // Clears the pending sheathe.
                    this.CurrentWeaponSheatheQueued = false;
                    // Clears the pending toggle.
                    this.ThrowingModeToggleQueued = false;
                    // Aiming actions drop back to idle.
                    if (this.CurrentAction == PlayerAction.HipFire || this.CurrentAction == PlayerAction.ManualAim)
                    {
                        // Back to idle.
                        this.CurrentAction = PlayerAction.Idle;
                    }
                    // Returns without sheathing.
                    return;
                }
                else
                {
                    // A throw already in the air defers the sheathe until later.
                    this.CurrentWeaponSheatheQueued = true;
                    // Returns with the sheathe queued.
                    return;
                }
            }

            // When sheathing is disabled, a forced redraw goes ahead with the flag cleared, and a
            // normal call only queues.
            if (this.TimeSequence.SheatheWeaponDisabled)
            {
                // The forced case goes ahead.
                if (forceRedraw)
                {
                    // Clears the queue and carries on.
                    this.CurrentWeaponSheatheQueued = false;
                }
                else
                {
                    // The normal case only queues.
                    this.CurrentWeaponSheatheQueued = true;
                    // Returns with the sheathe queued.
                    return;
                }
            }

            //Valid actions when sheathing a weapon from idle, hipfire and disabled
            if (this.CurrentAction == PlayerAction.Idle ||
               this.CurrentAction == PlayerAction.HipFire ||
               this.CurrentAction == PlayerAction.ManualAim ||
               this.CurrentAction == PlayerAction.Disabled)
            {
                // Leaves throwing mode.
                this.InThrowingMode = false;
                // Makeshift weapons are dropped on a normal sheathe but kept when redrawing.
                if (this.CurrentMeleeMakeshiftWeapon != null && !forceRedraw)
                {
                    this.DropWeaponItem(WeaponItemType.Melee, false); //Drop makeshift weapon (But keep the fists!)
                }

                // Clears the pending sheathe.
                this.CurrentWeaponSheatheQueued = false;
                // Clears the pending toggle.
                this.ThrowingModeToggleQueued = false;
                // Stops any reload.
                this.CancelReloading();

                // Clears the queued weapon.
                this.CurrentWeaponQueued = WeaponItemType.NONE;
                // Nothing is drawn after this.
                this.CurrentWeaponDrawn = WeaponItemType.NONE;
                // Aiming actions drop back to idle.
                if (this.CurrentAction == PlayerAction.HipFire || this.CurrentAction == PlayerAction.ManualAim)
                {
                    // Back to idle.
                    this.CurrentAction = PlayerAction.Idle;
                }
            }
            else
            {
                // From any other action nothing is sheathed, and only a queued draw is dropped.
                if (this.CurrentWeaponQueued != WeaponItemType.NONE) { this.CurrentWeaponQueued = WeaponItemType.NONE; }
            }
        }

        /// <summary>
        /// Drops with both throw components scaled by OWN_SLOWMOTION_FACTOR, toward the facing
        /// direction.
        /// </summary>
        public ObjectWeaponItem DropWeaponItemShort(WeaponItemType wpnToDrop, bool ignoreHolsteredModel = false)
        {
            // Uses the facing direction and the scaled power.
            return this.DropWeaponItem(wpnToDrop, this.LastDirectionX, Vector2.One * OWN_SLOWMOTION_FACTOR, ignoreHolsteredModel);
        }

        /// <summary>
        /// Drops toward the facing direction with unscaled power.
        /// </summary>
        public ObjectWeaponItem DropWeaponItem(WeaponItemType wpnToDrop, bool ignoreHolsteredModel)
        {
            // Power is Vector2.One.
            return this.DropWeaponItem(wpnToDrop, this.LastDirectionX, Vector2.One, ignoreHolsteredModel);
        }

        /// <summary>
        /// Uses the default spawn offset of 10 world units on Y and no cover handling.
        /// </summary>
        public ObjectWeaponItem DropWeaponItem(WeaponItemType wpnToDrop, int directionToDrop, Vector2 power, bool ignoreHolsteredModel)
        {
            // Calls the full overload with those defaults.
            return DropWeaponItem(wpnToDrop, directionToDrop, power, ignoreHolsteredModel, new Vector2(0, 10), false);
        }

        /// <summary>
        /// Spawns a world object for the item in wpnToDrop, carries its state across, and removes
        /// it from the player. Returns the new object, or null when the slot is empty or the type
        /// is NONE or unknown.
        /// </summary>
        public ObjectWeaponItem DropWeaponItem(WeaponItemType wpnToDrop, int directionToDrop, Vector2 power, bool ignoreHolsteredModel, Vector2 dropOffset, bool handleCoverObject = false)
        {
            // Filled from the item's properties in the switch below.
            string model = "";
            // Set to true once an item is found.
            bool modelExist = false;
            // Decides whether the held model is spawned.
            bool modelInHolster = false;
            // Stays null when the slot is empty, and that is tested after the switch.
            WeaponItem wpnInfo = null;
            // Dropping the weapon being drawn cancels the draw. This runs even if the slot turns
            // out empty.
            if (CurrentAction == PlayerAction.DrawWeapon && CurrentWeaponDrawn == wpnToDrop)
            {
                // Back to idle.
                CurrentAction = PlayerAction.Idle;
                // Flags the change for sync.
                ImportantUpdate = true;
            }

            // Each case copies the item's model, holster flag and data into a new WeaponItem.
            switch (wpnToDrop)
            {
                case WeaponItemType.NONE:
                    // Nothing to drop.
                    return null;

                // A makeshift weapon is dropped before the regular melee weapon, the same order as
                // drawing.
                case WeaponItemType.Melee:
                    if (this.CurrentMeleeMakeshiftWeapon != null)
                    {
                        // Uses the makeshift weapon's model.
                        model = this.CurrentMeleeMakeshiftWeapon.Properties.ModelID;
                        modelExist = true;
                        // The holster flag comes from SpawnsInSheath.
                        modelInHolster = CurrentMeleeMakeshiftWeapon.Properties.SpawnsInSheath;
                        // Wraps the makeshift weapon.
                        wpnInfo = new WeaponItem(WeaponItemType.Melee, this.CurrentMeleeMakeshiftWeapon);
                    }
                    else if (this.CurrentMeleeWeapon != null)
                    {
                        // Uses the regular melee model.
                        model = this.CurrentMeleeWeapon.Properties.ModelID;
                        modelExist = true;
                        // The holster flag comes from SpawnsInSheath.
                        modelInHolster = CurrentMeleeWeapon.Properties.SpawnsInSheath;
                        // Wraps the regular weapon.
                        wpnInfo = new WeaponItem(WeaponItemType.Melee, this.CurrentMeleeWeapon);
                    }
                    // Ends the melee case.
                    break;

                case WeaponItemType.Handgun:
                    // Drops only a held handgun.
                    if (this.CurrentHandgunWeapon != null)
                    {
                        // Uses the handgun model.
                        model = this.CurrentHandgunWeapon.Properties.ModelID;
                        modelExist = true;
                        // Guns use the holstered model only when not empty and SpawnsInSheath is
                        // set.
                        modelInHolster = this.CurrentHandgunWeapon.IsEmpty || CurrentHandgunWeapon.Properties.SpawnsInSheath == false ? false : true;
                        // Wraps the handgun.
                        wpnInfo = new WeaponItem(WeaponItemType.Handgun, this.CurrentHandgunWeapon);
                    }
                    // Ends the handgun case.
                    break;

                case WeaponItemType.Rifle:
                    // Drops only a held rifle.
                    if (this.CurrentRifleWeapon != null)
                    {
                        // Uses the rifle model.
                        model = this.CurrentRifleWeapon.Properties.ModelID;
                        modelExist = true;
                        // The same rule as the handgun.
                        modelInHolster = this.CurrentRifleWeapon.IsEmpty || CurrentRifleWeapon.Properties.SpawnsInSheath == false ? false : true;
                        // Wraps the rifle.
                        wpnInfo = new WeaponItem(WeaponItemType.Rifle, this.CurrentRifleWeapon);
                    }
                    // Ends the rifle case.
                    break;

                case WeaponItemType.Thrown:
                    // Drops only a held thrown item.
                    if (this.CurrentThrownWeapon != null)
                    {
                        // Uses the thrown item's model.
                        model = this.CurrentThrownWeapon.Properties.ModelID;
                        modelExist = true;
                        // The holster flag comes from SpawnsInSheath.
                        modelInHolster = CurrentThrownWeapon.Properties.SpawnsInSheath;
                        // Wraps the thrown item.
                        wpnInfo = new WeaponItem(WeaponItemType.Thrown, this.CurrentThrownWeapon);
                    }
                    // Ends the thrown case.
                    break;

                case WeaponItemType.Powerup:
                    // Drops only a held powerup.
                    if (CurrentPowerupItem != null)
                    {
                        // Uses the powerup model.
                        model = CurrentPowerupItem.Properties.ModelID;
                        modelExist = true;
                        // The holster flag comes from SpawnsInSheath.
                        modelInHolster = CurrentPowerupItem.Properties.SpawnsInSheath;
                        // Wraps the powerup.
                        wpnInfo = new WeaponItem(WeaponItemType.Powerup, this.CurrentPowerupItem);
                    }
                    // Ends the powerup case.
                    break;

                default:
                    // Unknown types drop nothing.
                    return null;
            }

            // Every state change below happens only when an item was found.
            if (wpnInfo != null)
            {
                // Burst mode is ended before the item leaves.
                WeaponAbortBurstMode();
                // Clears the prepared reload.
                this.m_reloadPrepared = false;
                // Velocity is (direction × 3 × power.X, 4 × power.Y). Direction −1 with power One
                // gives (−3, 4). Weapon 36 is tilted π/4 against the facing, powerups always face
                // 1, and the last argument is random between −3.14 and 3.14.
                SpawnObjectInformation info = new SpawnObjectInformation(
                    this.GameWorld.IDCounter.NextObjectData(model),
                    this.Position + dropOffset,
                    (wpnInfo.BaseProperties.WeaponID == 36 /*SAI*/) ? 0.7853982f * (float)-LastDirectionX : 0,
                    wpnToDrop == WeaponItemType.Powerup ? (short)1 : (short)LastDirectionX,
                    new Vector2(((float)directionToDrop * 3f) * power.X, 4f * power.Y),
                    Constants.RANDOM.NextFloat(-3.14f, 3.14f));

                // On request, the new body ignores the cover object's body.
                if (handleCoverObject && this.CoverObject != null && this.CoverObject.Body != null)
                {
                    // Uses the cover body's ID.
                    info.IgnoreBodyID = this.CoverObject.Body.BodyID;
                }
                // Callers can force the plain model.
                modelInHolster = modelInHolster && !ignoreHolsteredModel;
                // Creates the physics body for the item.
                Box2D.XNA.Body body = this.m_gameWorld.CreateWeaponItem(info, modelInHolster, modelExist, true);
                // The data is read from the new body's first fixture and cast to ObjectWeaponItem.
                ObjectData objectData = ObjectData.Read(body.GetFixtureList());
                // The cast assumes the body is a weapon item.
                Objects.ObjectWeaponItem objectWpn = (Objects.ObjectWeaponItem)objectData;
                // The dropped object keeps the item's state.
                objectWpn.InternalData = wpnInfo;
                // Only non-makeshift items despawn.
                if (!wpnInfo.BaseProperties.IsMakeshift) //Only update for normal weapons
                {
                    // The despawn time falls randomly between 19000 and 21000.
                    objectWpn.SetDespawnTime(Constants.RANDOM.NextFloat(19000f, 21000f));

                    //Remove weapon from item if magazine is empty AND save primary/secondary magazine data which might be held in weapons own gun slot
                    if (wpnInfo.Type == WeaponItemType.Rifle || wpnInfo.Type == WeaponItemType.Handgun)
                    {
                        // An empty gun is dropped without its weapon.
                        if (wpnInfo.RWeaponData.IsEmpty)
                        {
                            // The weapon is removed from the dropped object.
                            objectWpn.RemoveWeapon();
                        }
                    }
                }
                // Melee durability becomes the dropped object's health, so a picked-up weapon
                // keeps its wear.
                if (wpnInfo.Type == WeaponItemType.Melee && (wpnInfo.MWeaponData != null))
                {
                    // Copies the fullness across.
                    objectWpn.Health.Fullness = wpnInfo.MWeaponData.Durability.Fullness;
                }

                //Tell WeaponSpawnManager to forget about dropped object
                GameWorld.WeaponSpawnManager.RemoveSupplyItemTracking(objectData);

                // Runs only after the data above has been copied to the world object.
                this.RemoveWeaponItem(wpnToDrop);

                // Items whose tile can be a missile are tracked as dropped missiles owned by this
                // player.
                if (objectData.Tile.CanBeMissile)
                {
                    // This player is set as the owner.
                    this.GameWorld.AddMissileObject(objectData, ObjectMissileStatus.Dropped, this);
                    // Missile data may be absent.
                    if (objectData.MissileData != null)
                    {
                        // Starts the missile's hit cooldown.
                        objectData.MissileData.SetHitCooldown(); //To help melee titled bullets which have high velocity
                    }
                }

                // Only the server syncs the new body.
                if (this.GameOwner == GameOwnerEnum.Server)
                {
                    // Adds the body to sync.
                    this.GameWorld.AddBodyToSync(objectData.BodyData);
                }

                // Returns the new world object.
                return objectWpn;
            }
            // Reached only when the slot was empty.
            return null;
        }

        /// <summary>
        /// Unequips the slot and, on the server, tells clients, including whether a makeshift melee
        /// item was the one removed.
        /// </summary>
        public void RemoveWeaponItem(WeaponItemType wpnToDrop, bool removeMakeshift = true)
        {
            //IMPORTANT! NEVER call this method before DropWeaponItem as MakeshiftWeaponData etc needs to be dropped

            //Update weapon drawn statuses and items
            bool updateMeleeMakeshift = (wpnToDrop == WeaponItemType.Melee && this.CurrentMeleeMakeshiftWeapon != null && removeMakeshift);
            // The flag above is computed first, because unequipping clears the makeshift weapon.
            this.UnequipWeaponItem(wpnToDrop, removeMakeshift); 

            // Only the server sends this.
            if (this.GameOwner == GameOwnerEnum.Server) //Server is responsible for dropping melee or thrown weapons at once
            {
                //Update client weapon values
                NetMessage.PlayerReceiveItem.Data data = new NetMessage.PlayerReceiveItem.Data(this.GetID(), wpnToDrop, updateMeleeMakeshift, this.MeleeWeaponBroken);
                // Sent through the server to clients.
                this.m_game.Server.SendMessage(MessageType.PlayerReceiveItem, data);
            }
        }

        //***** ***** ***** ***** *****
        //Manual aiming
        //***** ***** ***** ***** *****
        public void EnterManualAim(bool resetAim = true)
        {
            // Only the move into ManualAim resets state. A repeated call does nothing.
            if (this.CurrentAction != PlayerAction.ManualAim)
            {
                // Reset only when asked.
                if (resetAim) //Reset the aim angle?
                {
                    // Aim starts level.
                    this.AimAngle = 0f;
                }
                // Switches to manual aim.
                this.CurrentAction = PlayerAction.ManualAim; 

                FireSequence.MinimumManualAimTime = 250f; //Don't allow a player to block directly after entering manual aim (ANTI MULTIPLE_ANTI_KICK_EXPLOIT)
                // Movement state is forced on both server and client.
                this.ForceServerMovementState(1);
                // The client state goes with the server state.
                this.ForceClientMovementState(1);
            }
        }

        //***** ***** ***** ***** *****
        //Blocking
        //***** ***** ***** ***** *****
        public void Block() 
        {
            // Blocking ends a sprint.
            this.Sprinting = false;
            // Switches to blocking.
            this.CurrentAction = PlayerAction.Block; 
            // On a client the block time includes the average round trip, so the timing holds
            // across latency.
            this.TimeSequence.TimeBlock = MULTIPLE_ANTI_KICKING_TIME + (this.GameOwner == GameOwnerEnum.Client ? this.GetAverageRoundtripTime() : 0); //Add some wait time when player blocks so player cannot spam block/kick
            // The cooldown is 600 plus network jitter on a client.
            this.TimeSequence.TimeBlockCooldown = 600f + (this.GameOwner == GameOwnerEnum.Client ? GetNetworkJitter() : 0);

            this.TimeSequence.QueuedKeys[5] = 0; //Reset if attack key was activated
            this.TimeSequence.SyncServerTimeBlockCooldown = false; //Reset, sync when next update arrives

            // Marks the first frame of the block for bullet deflection.
            this.DeflectBulletFirstBlockFrameWindow = true;
            // Flags the change for sync.
            this.ImportantUpdate = true;
            // Ground and air blocks force different movement states.
            if (this.StandingOnGround)
            {
                // Ground block, client state.
                this.ForceClientMovementState(2);
                // Ground block, server state.
                this.ForceServerMovementState(5);
            }
            else
            {
                // Air block changes only the client state.
                this.ForceClientMovementState(10);
            }
            // Only a client freezes the animation.
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                // The freeze holds on the block action.
                this.FreezeAnimationOnAction = this.CurrentAction;
            }
        }

        //***** ***** ***** ***** *****
        //Ground and jump kick
        //***** ***** ***** ***** *****
        /// <summary>
        /// Server or local client may call this method
        /// </summary>
        internal void GroundKick()
        {
            // Returns if already kicking, so the states aren't forced again.
            if (this.CurrentAction == PlayerAction.Kick) { return; }

            // Kicking leaves cover.
            this.TakingCover = false;
            // Kicking ends a sprint.
            this.Sprinting = false;
            // Switches to a ground kick.
            this.CurrentAction = PlayerAction.Kick;
            // Flags the change for sync.
            this.ImportantUpdate = true;
            // Client movement state for the kick.
            this.ForceClientMovementState(1);
            // Only a client freezes the animation.
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                // The freeze holds on the kick.
                this.FreezeAnimationOnAction = this.CurrentAction;
            }
            // The server state is forced after the client-only freeze.
            this.ForceServerMovementState(5);
        }
        /// <summary>
        /// The kick event lives in sub-animation 0. The animation is refreshed first, so the
        /// sub-animation list matches the current action.
        /// </summary>
        internal void SetKickHitFrame(bool withEvents)
        {
            // Refreshes the animation first.
            this.UpdateAnimation();
            // Jumps to the kick frame.
            this.GetSubAnimations()[0].SetFrameWithEvent("KICK", withEvents);
        }

        /// <summary>
        /// Checks if any frame in the animation has reached the "Kick" event and then returns true
        /// </summary>
        /// <returns></returns>
        internal bool PerformedKickHitFrame()
        {
            // Searches sub-animation 0.
            return this.PastFrameEvent("KICK", 0);
        }

        /// <summary>
        /// The hit event lives in sub-animation 1.
        /// </summary>
        internal void SetMeleeHitFrame(bool withEvents)
        {
            // Refreshes the animation first.
            this.UpdateAnimation();
            // Jumps to the hit frame.
            this.GetSubAnimations()[0].SetFrameWithEvent("HIT", withEvents);
        }

        /// <summary>
        /// Checks if any frame in the animation has reached the "Hit" event and then returns true
        /// </summary>
        /// <returns></returns>
        internal bool PerformedMeleeHitFrame()
        {
            // Searches sub-animation 1.
            return this.PastFrameEvent("HIT", 1);
        }

        /// <summary>
        /// Check if current animation have reached the specified event
        /// </summary>
        /// <param name="frameEvent"></param>
        /// <returns></returns>
        internal bool PastFrameEvent(string frameEvent, int subAnimIndex)
        {
            this.UpdateAnimation(); //Called explicietly, must call this before GetSubAnimations()
            // Used as a countdown, so only frames up to and including the current one are checked.
            int currentAnimIndex = this.GetSubAnimations()[subAnimIndex].GetCurrentFrameIndex();

            // Frames are scanned from the first one.
            foreach (AnimationFrameData afd in this.GetSubAnimations()[subAnimIndex].GetAllFrames())
            {
                // A substring match, so an event string that merely contains frameEvent also
                // counts.
                if (afd.Event.Contains(frameEvent))
                {
                    // Found at or before the current frame.
                    return true;
                }

                // With the current index at 2, frames 0, 1 and 2 are checked, then the count drops
                // below 0. An event on frame 3 is therefore not reported.
                currentAnimIndex--;
                // Stops after the current frame.
                if (currentAnimIndex < 0){ break; }
            }
            // No frame so far carries the event.
            return false;
        }

        internal void JumpKick()
        {
            // Returns if already jump kicking.
            if (this.CurrentAction == PlayerAction.JumpKick) { return; }

            // Kicking leaves cover.
            this.TakingCover = false;
            // Kicking ends a sprint.
            this.Sprinting = false;
            // Switches to a jump kick.
            this.CurrentAction = PlayerAction.JumpKick;
            // Flags the change for sync.
            this.ImportantUpdate = true;
            // Unlike GroundKick, only the client movement state is forced, and no animation is
            // frozen.
            this.ForceClientMovementState(10);
        }

        /// <summary>
        /// Perform a kick from ground or a jump kick if in air (Local player only)
        /// </summary>
        public void Kick()
        {
            // A client can kick only for its own local player. Other client-side players only let
            // go of sprint.
            if (this.GameOwner == GameOwnerEnum.Client
                && this.IsLocal == false) 
            {
                // Releases the sprint.
                this.Sprinting = false; //Release sprint
                // Returns without kicking.
                return; 
            } //Return if trying to execute a kick as a client which is not local

            // Airborne players jump kick.
            if (this.InAir)
            {
                // Starts the jump kick.
                this.JumpKick();
                // Skips the ground kick.
                return;
            }
            // Grounded players kick from the ground.
            this.GroundKick();
        }

        /// <summary>
        /// True while climbing or ledge grabbing.
        /// </summary>
        public bool IgnoreSolvingStuckContacts
        {
            get
            {
                // Either state makes this true.
                return this.Climbing || this.LedgeGrabbing;
            }
        }

        //***** ***** ***** ***** *****
        //Falling
        //***** ***** ***** ***** *****
        
        /// <summary>
        /// Make the player fall down (local client only)
        /// </summary>
        public void Fall()
        {
            // Falls with the current velocity unchanged.
            this.Fall(Vector2.Zero);
        }

        /// <summary>
        /// Make the player fall down and apply new velocity (local client only)
        /// </summary>
        /// <param name="newVelocity">The new velocity to "set" on the linear velocity (In pixels/120th of a second)</param>
        public void FallWithSpeed(Vector2 newVelocity)
        {
            // Turns the target velocity into a difference, so Fall ends at exactly newVelocity.
            // Example: current (2, −1) and target (0, 5) give an addition of (−2, 6).
            this.Fall(newVelocity - this.WorldBody.GetLinearVelocity());
        }
        
        /// <summary>
        /// Make the player fall down and apply new velocity (local client only)
        /// </summary>
        /// <param name="addVelocity">The new velocity to "add" on the linear velocity (In pixels/120th of a second)</param>
        public void Fall(Vector2 addVelocity)
        {
            // Riding a rocket projectile blocks falling.
            if (this.RocketRideProjectileWorldID > 0) //No need for melee animation update, its stuck...
            {
                // Returns without changes.
                return;
            }
            // A removed player is left untouched.
            if (this.IsRemoved) //No need for melee animation update, its disposed...
            {
                // Returns without changes.
                return;
            }

            // Captured before Falling is set, so movement states are forced only on the move into
            // falling.
            bool forceServerState = !this.Falling;

            // The new velocity is the current one plus addVelocity.
            Vector2 linearVelocity = this.WorldBody.GetLinearVelocity() + addVelocity;

            // Falling leaves cover.
            this.TakingCover = false;

            // Both the stored pre-step velocity and the body get the new value, so the two stay
            // equal.
            this.m_preBox2DLinearVelocity = linearVelocity;
            // Sets the body velocity.
            this.WorldBody.SetLinearVelocity(linearVelocity);
            // Only non-client instances check for a throwable disarm.
            if(this.GameOwner != GameOwnerEnum.Client)
            {
                // Runs the disarm check.
                CheckThrowableDisarm();
            }
            // Jumping is locked for ENERGY_RECHARGE_COOLDOWN, and a pending jump trigger is
            // cleared.
            this.TimeSequence.TimeJumpTimeout = ENERGY_RECHARGE_COOLDOWN;
            // Clears the jump trigger.
            this.TimeSequence.TimeTriggerJump = 0;
            // Falling puts the player in Disabled and clears the other movement and melee-hit
            // states below.
            this.CurrentAction = PlayerAction.Disabled;
            // Clears full landing.
            this.FullLanding = false;
            // Resets the full-landing timer.
            this.TimeSequence.TimeFullLanding = 0;
            // Stops climbing.
            this.Climbing = false;
            // Stops rolling.
            this.Rolling = false;
            // Stops diving.
            this.Diving = false;
            // Stops crouching.
            this.Crouching = false;
            // No longer laying on the ground.
            this.LayingOnGround = false;
            // No longer standing on ground.
            this.StandingOnGround = false;
            // Clears death kneeling.
            this.DeathKneeling = false;
            // Marks the player as falling.
            this.Falling = true;
            // Marks the player as airborne.
            this.InAir = true;
            // Resets the melee-hit timer.
            this.TimeSequence.TimeMeleeHit = 0;
            // Clears the melee hit.
            this.MeleeHit = false;
            // Stops staggering.
            this.Staggering = false;
            // Cleared until the player lands again.
            this.m_haveTouchedGroundSinceLastInAir = false;
            // Contacts are refiltered.
            this.RefilterContacts = true;

            // Forced only on the first fall, per the flag above.
            if (forceServerState)
            {
                // Server state 25.
                this.ForceServerMovementState(25);
                // Client state 25.
                this.ForceClientMovementState(25);
            }
        }
        
        /// <summary>
        /// Simulates the falling action on local player and send to client/server even though it wasn't performed (Used to bypass broken StateMachineUpdate logic on ServerPlayers)
        /// </summary>
        public void SimulateFall()
        {
            // Simulates a fall with no velocity change.
            SimulateFall(Vector2.Zero);
        }

        /// <summary>
        /// Simulates the falling action on local player and send to client/server even though it wasn't performed (Used to bypass broken StateMachineUpdate logic on ServerPlayers)
        /// </summary>
        /// <param name="addVelocity">The new velocity to "add" on the linear velocity (In pixels/120th of a second)</param>
        public void SimulateFall(Vector2 addVelocity)
        {
            // Riding a rocket projectile blocks the simulated fall.
            if (this.RocketRideProjectileWorldID > 0) //No need for melee animation update, its stuck...
            {
                // Returns without changes.
                return;
            }
            // A removed player is left untouched.
            if (this.IsRemoved) //No need for melee animation update, its disposed...
            {
                // Returns without changes.
                return;
            }
            // Velocity changes only when addVelocity is nonzero, while Fall always sets it.
            if (addVelocity != Vector2.Zero)
            {
                // The same velocity sum as in Fall.
                Vector2 linearVelocity = this.WorldBody.GetLinearVelocity() + addVelocity;
                // Keeps the stored pre-step velocity equal to the body's.
                this.m_preBox2DLinearVelocity = linearVelocity;
                // Sets the body velocity.
                this.WorldBody.SetLinearVelocity(linearVelocity);
            }

            // Unlike Fall, cover, death kneeling, jump timers, the landing timer and the disarm
            // check are untouched. Client state 3 is always forced and no server state is.
            this.CurrentAction = PlayerAction.Disabled;
            // Clears full landing.
            this.FullLanding = false;
            // Stops climbing.
            this.Climbing = false;
            // Stops rolling.
            this.Rolling = false;
            // Stops diving.
            this.Diving = false;
            // Stops crouching.
            this.Crouching = false;
            // No longer laying on the ground.
            this.LayingOnGround = false;
            // No longer standing on ground.
            this.StandingOnGround = false;
            // Marks the player as falling.
            this.Falling = true;
            // Marks the player as airborne.
            this.InAir = true;
            // Resets the melee-hit timer.
            this.TimeSequence.TimeMeleeHit = 0;
            // Clears the melee hit.
            this.MeleeHit = false;
            // Stops staggering.
            this.Staggering = false;
            // Cleared until the player lands again.
            this.m_haveTouchedGroundSinceLastInAir = false;
            // Forced on every call, not only the first.
            this.ForceClientMovementState(3);
            // Contacts are refiltered.
            this.RefilterContacts = true;
        }
		
    }
}
