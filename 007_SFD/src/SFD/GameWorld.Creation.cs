/*
 * Builds physics bodies and game objects for players and map tiles in the Box2D worlds, and holds
 * the world-level state that these builders and other code read. On a server, each creation is
 * also serialized into a NewObjectData entry queued on NewObjectsCollection, and that entry's
 * OriginalObjectData is set once the object is initialized. CreateTile sets up a body, its
 * fixtures, the object registries, render layers and fire state. It then runs its follow-up steps
 * in a fixed order: explosion check, joint-target remapping, replay of synced methods stored for
 * the object, startup-trigger scheduling and, on a client, grouping for later property
 * finalization. Session data, stored synced methods and timestamp bookkeeping live in dictionaries
 * that are created on first use.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SFD.Materials;
using SFD.Objects;
using SFD.Tiles;

namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// These three read through GameSFD.Handle on every access, so they always reflect the
        /// handle's current content manager, sprite batch and graphics device; nothing is cached
        /// here.
        /// </summary>
        private ContentManager m_content { get { return GameSFD.Handle.Content; } }
        private SpriteBatch m_spriteBatch { get { return GameSFD.Handle.m_spriteBatch; } }
        private GraphicsDevice m_graphicsDevice { get { return GameSFD.Handle.GraphicsDeviceManager.GraphicsDevice; } }

        /// <summary>
        /// Creates a fixed-rotation dynamic body with two fixtures that share one ObjectData, wraps
        /// it in a Player that is added to Players, and returns the body. Player objects are placed
        /// on render layer 0 of the player tile's draw category.
        /// </summary>
        public Body CreatePlayer(SpawnObjectInformation spawnObject, Profile playerProfile, Team playerTeam)
        {
            // Stays null off the server, and the later assignment of OriginalObjectData is guarded
            // by this null check.
            NewObjectData newObject = null;

            // Only the server records the creation, writing the spawn information, the profile and
            // the team as an int, in that order.
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                newObject = new NewObjectData(NewObjectType.CreatePlayer);
                newObject.Write(spawnObject);
                newObject.Write(playerProfile);
                newObject.Write((int)playerTeam);

                this.NewObjectsCollection.AddNewObject(newObject);
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, string.Format("{0}: Creating '{1}' with id {2}", this.GameOwner.ToString(), spawnObject.ObjectData.MapObjectID, spawnObject.ObjectData.ObjectID));

            // Marks the spawn information's ObjectData as consumed before the body is built around
            // it.
            spawnObject.ObjectDataUsed = true;

            ObjectData data = spawnObject.ObjectData;
            BodyData bodyData = this.GetBodyDataFromObjectData(data);

            // Every player uses the 's_plr' tile, and its first fixture supplies the collision
            // filter for both player fixtures.
            Tile tile = TileDatabase.Get("s_plr");

            World world = this.b2_world_active;
            Vector2 worldPosition = spawnObject.WorldPosition;

            // One definition is reused for both fixtures, so density 1, zero friction, zero
            // restitution and the filter apply to each; only the shape is swapped before the
            // second CreateFixture.
            FixtureDef fd = new FixtureDef();
            fd.density = 1f;
            fd.friction = 0.0f;
            fd.restitution = 0.0f;
            fd.filter = tile.TileFixtures[0].Filter.box2DFilter;

            BodyDef bd = new BodyDef();
            // The spawn position is converted from world units to Box2D units here and again at
            // SetTransform below.
            bd.position = Converter.WorldToBox2D(worldPosition);
            bd.type = BodyType.Dynamic;

            CircleShape cs = new CircleShape();
            cs._p = Vector2.Zero;
            cs._radius = 0.16f;

            fd.shape = cs;

            PolygonShape head = new PolygonShape();

            // Worked through: SetAsBox gives half-extents of 3.5 by 6 world units around the
            // origin, so Y spans -6 to 6. Adding 6 to each of the four box vertices moves it to 0
            // to 12, which places the box wholly on the positive Y side of the circle's centre.
            float width = Converter.WorldToBox2D(6f);
            float modifier = Converter.WorldToBox2D(6f);

            head.SetAsBox(Converter.WorldToBox2D(3.5f), width);

            for (int i = 0; i < 4; i++)
            {
                head._vertices[i] = new Vector2(head._vertices[i].X, head._vertices[i].Y + modifier);
            }

            // The body and its BodyData are linked both ways before any fixture is added.
            Body body = world.CreateBody(bd);
            body.SetBullet(true);
            //Connect the body to the spawned body data
            body.SetUserData(bodyData);
            bodyData.SetOwner(body);

            /* Add circle shape for sensor check */
            Fixture fixture = body.CreateFixture(fd);
            fixture.SetUserData(data);
            fixture.ID = "cicle";
            fixture.TileFixtureIndex = 0;
            // Both player fixtures get the same special values and the same 5 kg mass converted to
            // Box2D units; they differ only in shape, ID and TileFixtureIndex.
            fixture.SetSpecialValues(true, true, 0.0f);
            fixture.SetMass(Converter.ConvertMassKGToBox2D(5f));
            data.AddOwner(fixture);

            /* Add head to player rect shape for block detection while running */
            fd.shape = head;

            fixture = body.CreateFixture(fd);
            fixture.SetUserData(data);
            fixture.ID = "rectangle";
            fixture.TileFixtureIndex = 1;
            fixture.SetSpecialValues(true, true, 0.0f);
            fixture.SetMass(Converter.ConvertMassKGToBox2D(5f));
            data.AddOwner(fixture);

            // The tile is attached only after both fixtures exist.
            data.SetTile(tile);

            // Recomputes the body's mass data once both fixtures have been added.
            body.ResetMassData();

            // Player bodies never sleep, unlike tile bodies, which are allowed to.
            body.AllowSleeping(false);
            body.SetFixedRotation(true);
            body.SetBullet(true);

            Player newPlayer = new Player(this.m_game, body, this, this.GameOwner);

            newPlayer.ApplyProfile(playerProfile, true);
            newPlayer.InitCurrentTeam(playerTeam);
            newPlayer.SetAnimation(Animation.Idle);
            this.Players.Add(newPlayer);

            // GameType follows the player count after this add: the first player sets
            // SinglePlayer, and any later one, such as the second with Count 2, sets MultiPlayer.
            if (this.Players.Count == 1)
            {
                this.GameType = GameWorld.GameTypeEnum.SinglePlayer;
            }
            else
            {
                this.GameType = GameWorld.GameTypeEnum.MultiPlayer;
            }
            // Places the body back at the spawn position with angle 0 after the Player has been
            // constructed around it.
            body.SetTransform(Converter.WorldToBox2D(worldPosition), 0);
            data.SetGameWorld(this);
            // Layer 0 of the draw category is created and configured on demand when the category
            // has no layers yet, so the call to AddToRenderLayer(0) has a layer to join.
            if (this.RenderCategories[tile.DrawCategory].TotalLayers == 0)
            {
                this.RenderCategories[tile.DrawCategory].AddLayer(0);
                SetLayerPropertiesData(tile.DrawCategory, 0);
            }
            data.AddToRenderLayer(0);

            // Base initialization runs before the object-specific Initialize, and drawing is
            // enabled only after both have run.
            data.InitializeBase();
            data.Initialize();
            data.DrawFlag = true;

            ObjectData.CreateNewCompleted(data);

            if (newObject != null)
            {
                newObject.OriginalObjectData = data;
            }

            // The new player becomes a camera focus target only after its data is fully
            // initialized.
            this.AddCameraFocus(data);

            CheckQueuedPlayerUpdates(newPlayer);

            body.SetFixedRotation(true);
            body.SetBullet(true);

            return body;
        }

        /// <summary>
        /// Builds the body for a map object from its tile definition: one fixture per TileFixtures
        /// entry, registration as dynamic or static, render layer placement, initialization from
        /// the spawn information, and optional fire state. Any exception thrown inside is rethrown
        /// wrapped with the spawn information's text and the inner exception's text.
        /// </summary>
        public Body CreateTile(SpawnObjectInformation spawnObject)
        {
            try
            {
                NewObjectData newObject = null;

                // On a server only the spawn information is written; the tile is read back from
                // its ObjectData.
                if (this.GameOwner == GameOwnerEnum.Server)
                {
                    newObject = new NewObjectData(NewObjectType.CreateTile);
                    newObject.Write(spawnObject);

                    this.NewObjectsCollection.AddNewObject(newObject);
                }

                Tile tile = spawnObject.ObjectData.Tile;

                World world = this.b2_world_active;

                // Tiles in draw category 0 go to the background world, and every other category
                // goes to the active world.
                if (tile.DrawCategory == 0)
                {
                    world = this.b2_world_background;
                }

                // The BodyDef and FixtureDef are fields reused across calls; each call overwrites
                // the type, position, angle and damping set below rather than starting from a
                // fresh definition.
                if (this.m_bd == null)
                {
                    this.m_bd = new BodyDef();
                }

                // Set up the body type
                switch (tile.Type)
                {
                    case SFD.Tiles.Tile.TYPE.Dynamic:
                        this.m_bd.type = BodyType.Dynamic;
                        break;
                    case SFD.Tiles.Tile.TYPE.Static:
                        this.m_bd.type = BodyType.Static;
                        break;
                }

                // Position is converted from world to Box2D units, while the spawn rotation is
                // passed through unchanged.
                this.m_bd.position = Converter.WorldToBox2D(spawnObject.WorldPosition);
                this.m_bd.angle = spawnObject.Rotation;

                this.m_bd.angularDamping = 0.3f;
                this.m_bd.linearDamping = 0.01f;

                spawnObject.ObjectDataUsed = true;

                Shape shape;
                ObjectData data = spawnObject.ObjectData;
                BodyData bodyData = this.GetBodyDataFromObjectData(data);

                // Create the body
                Body body = world.CreateBody(this.m_bd);
                // Links body and BodyData both ways before fixtures are added, as CreatePlayer
                // does.
                body.SetUserData(bodyData);
                bodyData.SetOwner(body);

                // Fixture i is built from TileFixtures[i] and records i as its TileFixtureIndex. A
                // null CirclePoint selects a polygon built from the indices for the object's
                // FaceDirection; otherwise a circle shape for that direction is used.
                for (int i = 0; i < tile.TileFixtures.Count; i++)
                {
                    if (tile.TileFixtures[i].CirclePoint == null)
                    {
                        try
                        {
                            shape = new PolygonShape();
                            ((PolygonShape)shape).Set(tile.TileFixtures[i].GetIndices(data.FaceDirection), tile.TileFixtures[i].Indices.Length);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Error: Could not create tile " + tile.ToString() + " make sure the vertices is in a CCW order\r\n" + ex.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            shape = tile.TileFixtures[i].GetCircleShape(data.FaceDirection);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Error: Could not create tile " + tile.ToString() + " make sure the vertices is in a CCW order\r\n" + ex.ToString());
                        }
                    }

                    if (this.m_fd == null)
                    {
                        this.m_fd = new FixtureDef();
                    }

                    // Fixture definition
                    Material material = tile.TileFixtures[i].Material != null ? tile.TileFixtures[i].Material : tile.Material;
                    // A fixture-level material takes precedence over the tile's material when one
                    // is set.
                    this.m_fd.restitution = material.Restitution;
                    this.m_fd.friction = material.Friction;
                    this.m_fd.density = material.Density;

                    // Resetting the filter to its default clears every field left by the previous
                    // fixture or call, including any bodyIDToIgnore dictionary, before the values
                    // below are copied in.
                    this.m_fd.filter = default(Box2D.XNA.Filter);
                    this.m_fd.filter.categoryBits = tile.TileFixtures[i].Filter.box2DFilter.categoryBits;
                    this.m_fd.filter.maskBits = tile.TileFixtures[i].Filter.box2DFilter.maskBits;
                    
                    // cloudRotation is kept as is when FaceDirection is 1 and negated otherwise;
                    // for example, 0.5 becomes -0.5 for a tile facing the other way.
                    this.m_fd.filter.cloudRotation = data.FaceDirection == 1 ? tile.TileFixtures[i].Filter.box2DFilter.cloudRotation : tile.TileFixtures[i].Filter.box2DFilter.cloudRotation * -1;
                    this.m_fd.filter.groupIndex = tile.TileFixtures[i].Filter.box2DFilter.groupIndex;
                    this.m_fd.filter.aboveBits = tile.TileFixtures[i].Filter.box2DFilter.aboveBits;

                    this.m_fd.filter.isCloud = tile.TileFixtures[i].Filter.box2DFilter.isCloud;

                    // kickable, kickableTop and punchable are set only when the tile-level flag of
                    // the same name and the fixture's own flag are both true; blockMelee is gated
                    // by the tile's Punchable flag.
                    this.m_fd.filter.kickable = tile.Kickable && tile.TileFixtures[i].Filter.box2DFilter.kickable;
                    this.m_fd.filter.kickableTop = tile.KickableTop && tile.TileFixtures[i].Filter.box2DFilter.kickableTop;
                    this.m_fd.filter.punchable = tile.Punchable && tile.TileFixtures[i].Filter.box2DFilter.punchable;
                    this.m_fd.filter.blockMelee = tile.Punchable && tile.TileFixtures[i].Filter.box2DFilter.blockMelee;

                    this.m_fd.filter.blockFire = tile.TileFixtures[i].Filter.box2DFilter.blockFire;

                    // A nonzero IgnoreBodyID gives this fixture a new one-entry dictionary mapping
                    // that body ID to 1. Zero leaves the dictionary cleared by the reset above.
                    if (spawnObject.IgnoreBodyID != 0)
                    {
                        this.m_fd.filter.bodyIDToIgnore = new Dictionary<int, ushort>();
                        this.m_fd.filter.bodyIDToIgnore.Add(spawnObject.IgnoreBodyID, 1);
                    }

                    this.m_fd.shape = shape;

                    // Create fixture
                    Fixture fixture = body.CreateFixture(this.m_fd);
                    // A nonzero mass in the fixture's filter is applied to the fixture, and the
                    // body's mass data is recomputed immediately inside the loop.
                    if (tile.TileFixtures[i].Filter.mass != 0.0f)
                    {
                        fixture.SetMass(tile.TileFixtures[i].Filter.mass);
                        body.ResetMassData();
                    }

                    fixture.ID = tile.TileFixtures[i].ID;
                    fixture.TileFixtureIndex = (byte)i;
                    fixture.SetSpecialValues(tile.TileFixtures[i].ProjectileHit, tile.TileFixtures[i].AbsorbProjectile, tile.TileFixtures[i].ObjectStrength);

                    fixture.SetUserData(data);

                    data.AddOwner(fixture);
                }

                // The tile and its decal are attached only after all fixtures exist.
                data.SetTile(tile);
                data.AddDecal(new ObjectDecal(data));

                body.AllowSleeping(true);

                // Dynamic objects are registered by ObjectID and BodyID and queued for body
                // syncing, where Dictionary.Add throws on a duplicate key. Static objects are
                // checked explicitly, so a duplicate produces a message naming both map object
                // IDs. Any other tile type throws, and the outer catch wraps that as well.
                switch (tile.Type)
                {
                    case SFD.Tiles.Tile.TYPE.Dynamic:
                        this.DynamicObjects.Add(data.ObjectID, data);
                        this.DynamicBodies.Add(bodyData.BodyID, bodyData);
                        this.AddBodyToSync(bodyData);
                        break;

                    case SFD.Tiles.Tile.TYPE.Static:
                        if (this.StaticObjects.ContainsKey(data.ObjectID))
                        {
                            throw new Exception(string.Format("Error: Duplicate object ID key '{0}'. Object to create {1} - existing object {2}", data.ObjectID, data.MapObjectID, (this.StaticObjects[data.ObjectID] == null ? "null" : this.StaticObjects[data.ObjectID].MapObjectID)));
                        }
                        else
                        {
                            this.StaticObjects.Add(data.ObjectID, data);
                        }

                        if (this.StaticBodies.ContainsKey(bodyData.BodyID))
                        {
                            throw new Exception(string.Format("Error: Duplicate body ID key '{0}'", bodyData.BodyID));
                        }
                        else
                        {
                            this.StaticBodies.Add(bodyData.BodyID, bodyData);
                        }
                        break;

                    default:
                        throw new Exception("TODO: GameWorld.CreateTile.Tile.Type " + tile.Type.ToString());
                }

                // The initial velocities are applied after registration, taken straight from the
                // spawn information.
                body.SetLinearVelocity(spawnObject.InitialLinearVelocity);
                body.SetAngularVelocity(spawnObject.InitialAngularVelocity);

                data.SetGameWorld(this);

                // Adds layers one at a time until index spawnObject.Layer exists, configuring each
                // one; for example, with 1 existing layer and Layer 3, layers 1, 2 and 3 are
                // added. A Layer already below TotalLayers adds none.
                while (this.RenderCategories[data.Tile.DrawCategory].TotalLayers <= spawnObject.Layer)
                {
                    int newLayerIndex = this.RenderCategories[data.Tile.DrawCategory].TotalLayers;
                    this.RenderCategories[data.Tile.DrawCategory].AddLayer(newLayerIndex);
                    SetLayerPropertiesData(data.Tile.DrawCategory, newLayerIndex);
                }

                data.AddToRenderLayer(spawnObject.Layer);

                // Base and object-specific initialization come first, and the spawn colors and
                // stored property values are loaded onto the initialized object afterwards.
                data.InitializeBase();
                data.Initialize();
                data.SetColors(spawnObject.Colors);
                data.Properties.Load(spawnObject.PropertyValues);
                data.SetInitialBodyType(SpawnObjectInformation.SpawnTypeValue.Default);
                data.InitializeCustomID(); 
                data.DrawFlag = true;
                data.SetGroupID(spawnObject.GroupID);

                // Weather collision is registered only when weather exists and the tile is a
                // static tile with MainLayer 1.
                if (this.Weather != null && tile.MainLayer == 1 && tile.Type == SFD.Tiles.Tile.TYPE.Static)
                {
                    this.WeatherSetCollisionAgainstBody(body);
                }

                if (newObject != null)
                {
                    newObject.OriginalObjectData = data;
                }

                // A burning spawn that can burn starts at the material's fire threshold with burn
                // time 5000 and smoke time 3000. Otherwise, a smoking spawn gets smoke time 3000
                // and an ignition value capped at 5: threshold 20 gives 5, and threshold 3 gives
                // 3. A burning spawn that cannot burn falls through to the smoking check.
                if (spawnObject.FireBurning && data.CanBurn)
                {
                    data.Fire.IgnitionValue = data.Tile.Material.Resistance.Fire.Threshold;
                    data.Fire.BurnTime = 5000.0f;
                    data.Fire.SmokeTime = 3000.0f;
                    data.StartTrackingFireValues();
                }
                else if (spawnObject.FireSmoking)
                {
                    data.Fire.IgnitionValue = Math.Min(data.Tile.Material.Resistance.Fire.Threshold, 5.0f);
                    data.Fire.SmokeTime = 3000.0f;
                    data.StartTrackingFireValues();
                }

                // These run after registration in StaticObjects or DynamicObjects and after
                // initialization. As a result, PreserveJoints also scans the new object itself,
                // and stored synced methods are replayed on a fully set up object.
                TriggerExplosionCheckNewCreatedObject(data);
                PreserveJoints(spawnObject);
                CheckStoredObjectDataSyncedMethods(data);

                if(this.GameOwner != GameOwnerEnum.Client && !this.EditMode && data is ObjectTriggerBase)
                {
                    //This check has to be deffered because we want objects that have been properly finalized to trigger on creation
                    this.CheckActivateOnStartupObjects.Add(data);
                }
                ObjectData.CreateNewCompleted(data);

                // Clients collect grouped objects here so that GroupSyncFinilize can later
                // finalize their properties in one pass.
                if (this.GameOwner == GameOwnerEnum.Client)
                {
                    this.GroupSyncPrepareFinalization(data);
                }
                return body;
            }
            catch (Exception ex)
            {
                throw new Exception("Error: Could not create tile of " + spawnObject.ToString() + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Adds the object to the list for its group, creating the list on first use; objects with
        /// GroupID 0 are not collected.
        /// </summary>
        private void GroupSyncPrepareFinalization(ObjectData objectData)
        {
            if (objectData.GroupID > 0)
            {
                List<ObjectData> objectDatas = null;
                if (!this.m_groupSyncCreatedObjects.TryGetValue(objectData.GroupID, out objectDatas))
                {
                    objectDatas = new List<ObjectData>();
                    this.m_groupSyncCreatedObjects.Add(objectData.GroupID, objectDatas);
                }

                objectDatas.Add(objectData);
            }
        }

        /// <summary>
        /// Calls FinalizeProperties on every object collected for the group, then removes the
        /// group's entry so a later call with the same ID finds nothing. An unknown group ID does
        /// nothing.
        /// </summary>
        private void GroupSyncFinilize(ushort groupID)
        {
            List<ObjectData> objectDatas = null;
            if (this.m_groupSyncCreatedObjects.TryGetValue(groupID, out objectDatas))
            {
                foreach (var objectData in objectDatas)
                {
                    objectData.FinalizeProperties();
                }

                objectDatas.Clear();
                this.m_groupSyncCreatedObjects.Remove(groupID);
            }
        }
        /// <summary>
        /// Always stores the source object ID on the new object. On a non-client owner with a
        /// nonzero ID, it also rewrites every object property that targets that source ID so that
        /// it targets the new object instead.
        /// </summary>
        private void PreserveJoints(SpawnObjectInformation spawnObject)
        {
            ObjectData objectData = spawnObject.ObjectData;
            objectData.PreservedJointsFromObjectID = spawnObject.PreserveJointsFromObjectID;

            if (this.GameOwner != GameOwnerEnum.Client && spawnObject.PreserveJointsFromObjectID != 0)
            {
                // Both registries are scanned, including the newly created object, since
                // CreateTile registers it before calling this.
                Dictionary<int, ObjectData>[] objectList = { this.StaticObjects, this.DynamicObjects };

                foreach (var objects in objectList)
                {
                    foreach (var objectEntry in objects)
                    {
                        ObjectData originalObjectData = objectEntry.Value;

                        bool changed = false;

                        foreach (ObjectPropertyInstance propertyInstance in originalObjectData.Properties.Items)
                        {
                            if (propertyInstance.Base.PropertyClass == ObjectPropertyClass.TargetObjectData)
                            {
                                // A single-target property holds the ID as an int, and a match is
                                // replaced with the new ObjectID.
                                int objectID = (int)propertyInstance.Value;

                                if (objectID == spawnObject.PreserveJointsFromObjectID)
                                {
                                    propertyInstance.Value = objectData.ObjectID;
                                    changed = true;
                                }
                            }
                            else if (propertyInstance.Base.PropertyClass == ObjectPropertyClass.TargetObjectDataMultiple)
                            {
                                // A multiple-target property holds its IDs as a string: it is
                                // parsed, every matching entry is replaced, and the string is
                                // rebuilt only when something changed. For example, with source ID
                                // 40 and new ID 57, the IDs 12 and 40 become 12 and 57.
                                int[] objectIDs = Converter.StringToIntArray((string)propertyInstance.Value);
                                bool internalChange = false;

                                for (int i = 0; i < objectIDs.Length; i++)
                                {
                                    if (objectIDs[i] == spawnObject.PreserveJointsFromObjectID)
                                    {
                                        objectIDs[i] = objectData.ObjectID;
                                        internalChange = true;
                                        changed = true;
                                    }
                                }

                                if (internalChange)
                                {
                                    propertyInstance.Value = Converter.IntArrayToString(objectIDs);
                                }
                            }
                        }

                        // FinalizeProperties runs once per changed object, after all of its
                        // properties have been rewritten.
                        if (changed)
                        {
                            originalObjectData.FinalizeProperties();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On a client, replays every synced method stored for this object's ID in the order they
        /// were stored. The loop stops when GetStoredObjectDataSyncedMethod returns null, which
        /// happens once the ID's queue has been removed. Methods stored for the same ID while the
        /// loop runs are replayed too.
        /// </summary>
        private void CheckStoredObjectDataSyncedMethods(ObjectData objectData)
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                ObjectDataSyncedMethod syncMethod = this.GetStoredObjectDataSyncedMethod(objectData.ObjectID);

                while (syncMethod != null)
                {
                    objectData.SyncedMethod(syncMethod);
                    syncMethod = this.GetStoredObjectDataSyncedMethod(objectData.ObjectID);
                }
            }
        }

        /// <summary>
        /// Queues a synced method for an object ID, first in first out, creating the dictionary and
        /// the per-ID queue on first use. The queue is replayed by
        /// CheckStoredObjectDataSyncedMethods when CreateTile creates an object with this ID on a
        /// client.
        /// </summary>
        public void StoreObjectDataSyncedMethod(int objectID, ObjectDataSyncedMethod syncedMethod)
        {
            if (this.m_storedObjectDataSyncedMethods == null)
            {
                this.m_storedObjectDataSyncedMethods = new Dictionary<int, Queue<ObjectDataSyncedMethod>>();
            }

            if (!this.m_storedObjectDataSyncedMethods.ContainsKey(objectID))
            {
                this.m_storedObjectDataSyncedMethods.Add(objectID, new Queue<ObjectDataSyncedMethod>());
            }

            this.m_storedObjectDataSyncedMethods[objectID].Enqueue(syncedMethod);
        }

        /// <summary>
        /// Returns the next stored method for the ID, or null if there is none, so each stored
        /// method is handed out exactly once.
        /// </summary>
        private ObjectDataSyncedMethod GetStoredObjectDataSyncedMethod(int objectID)
        {
            if (this.m_storedObjectDataSyncedMethods == null)
            {
                return null;
            }

            if (!this.m_storedObjectDataSyncedMethods.ContainsKey(objectID))
            {
                return null;
            }

            ObjectDataSyncedMethod syncedMethod = null;

            if (this.m_storedObjectDataSyncedMethods[objectID].Count > 0)
            {
                syncedMethod = this.m_storedObjectDataSyncedMethods[objectID].Dequeue();
            }

            // Removing the emptied queue makes the next call return null, which ends the replay
            // loop and leaves no empty queues behind.
            if (this.m_storedObjectDataSyncedMethods[objectID].Count == 0)
            {
                this.m_storedObjectDataSyncedMethods.Remove(objectID);
            }

            return syncedMethod;
        }

        /// <summary>
        /// Creates the item as an ordinary tile, then applies the weapon-item settings through the
        /// object's synced method. The call is stamped with the current ElapsedTotalTime and passes
        /// the three flags in the order holstered model, pickupable, physics.
        /// </summary>
        public Body CreateWeaponItem(SpawnObjectInformation spawnObject, bool useHolsteredModel, bool pickupable, bool enablePhysics)
        {
            Body body = this.CreateTile(spawnObject);
            ObjectData objectData = ObjectData.Read(body);
            objectData.SyncedMethod(new ObjectDataSyncedMethod(ObjectDataSyncedMethod.Methods.SetWeaponItemProperties, this.ElapsedTotalTime, new object[] { useHolsteredModel, pickupable, enablePhysics }));
            return body;
        }
        
        /// <summary>
        /// Gets the <see cref="SFD.GameInfo"/> of the game.
        /// </summary>
        /// <value>A <see cref="SFD.GameInfo"/> object containing information about the game.</value>
        public SFD.GameInfo GameInfo { get; private set; }

        /// <summary>
        /// Gets or sets the number of the current game (1, 2, 3, 4...).
        /// </summary>
        /// <value>The number of the current game.</value>
        internal int GameNumber { get; set; }

        internal Dictionary<string, string> SessionDataEntries
        {
            get
            {
                return this.m_sessionDataEntries;
            }
            set
            {
                this.m_sessionDataEntries = value;
            }
        }

        /// <summary>
        /// Returns an empty string both when no session data exists and when the key is absent, so
        /// the caller cannot tell a missing key from a stored empty value.
        /// </summary>
        public string GetSessionData(string key)
        {
            if (this.m_sessionDataEntries == null || !this.m_sessionDataEntries.ContainsKey(key))
            {
                return "";
            }
            return this.m_sessionDataEntries[key];
        }

        /// <summary>
        /// Creates the dictionary on first use, and overwrites an existing key instead of throwing
        /// as Add would.
        /// </summary>
        public void SetSessionData(string key, string value)
        {
            if (this.m_sessionDataEntries == null)
            {
                this.m_sessionDataEntries = new Dictionary<string, string>();
            }

            if (this.m_sessionDataEntries.ContainsKey(key))
            {
                this.m_sessionDataEntries[key] = value;
            }
            else
            {
                this.m_sessionDataEntries.Add(key, value);
            }
        }

        /// <summary>
        /// Does nothing when either the dictionary or the key is absent.
        /// </summary>
        public void ClearSessionData(string key)
        {
            if (this.m_sessionDataEntries != null && this.m_sessionDataEntries.ContainsKey(key))
            {
                this.m_sessionDataEntries.Remove(key);
            }
        }

        /// <summary>
        /// Sets the <see cref="SFD.GameInfo"/> of the game.
        /// </summary>
        /// <param name="gameInfo">A <see cref="SFD.GameInfo"/> object containing information about the game.</param>
        public void SetGameInfo(SFD.GameInfo gameInfo)
        {
            this.GameInfo = gameInfo;
        }

        public bool MuteSounds { get; set; }

        /// <summary>
        /// Gets the <see cref="SFD.MapInfo"/> of the current game world / map.
        /// </summary>
        /// <value>A <see cref="SFD.MapInfo"/> object containing information about the current game world / map.</value>
        public MapInfo MapInfo { get; private set; }

        public Dictionary<string, int> CustomIDTableLookup { get; set; }
        public SFD.Effects.GameEffects GameEffects { get; set; }
        public SFD.Weather.Weather Weather { get; set; }

        public WeaponSpawnManagerOLD WeaponSpawnManagerOLD { get; set; }
        public WeaponSpawnManager WeaponSpawnManager { get; private set; } = new WeaponSpawnManager();
        public GameTypeEnum GameType { get; set; }
        
        /// <summary>
        /// Gets all players in the game world
        /// </summary>
        public List<Player> Players { get; set; }
        
        /// <summary>
        /// Gets the number of alive players in the game world
        /// </summary>
        /// <returns>The number of alive player</returns>
        public int GetAlivePlayerCount()
        {
            // Counts players whose IsDead is false; a null Players list throws here.
            int i = 0;

            for (int j = 0; j < this.Players.Count; j++)
            {
                if (this.Players[j].IsDead == false)
                {
                    i++;
                }
            }

            return i;
        }

        /// <summary>
        /// Gets the user id for each alive player in the game world
        /// </summary>
        /// <returns></returns>
        public List<int> GetAlivePlayerUserIdentifiers()
        {
            // Uses the same alive test as GetAlivePlayerCount and keeps Players order, so at the
            // same moment its count matches that method's result.
            List<int> result = new List<int>();

            for (int i = 0; i < this.Players.Count; i++)
            {
                if (this.Players[i].IsDead == false)
                {
                    result.Add(this.Players[i].UserIdentifier);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets/sets the player spawn points as defined in the map editor.
        /// </summary>
        /// <value>Returns/sets a <see cref="Vector2"/> list defining the spawn points of the players.</value>
        public List<Vector2> PlayerSpawnPoints { get; set; }

        /// <summary>
        /// Gets the actual player spawn position that have been adjusted based on circumstances.
        /// </summary>
        /// <param name="spawnPoint">The intended player spawn point.</param>
        /// <returns>The intended spawn point unless the space is occupied, in which case the a suitable spawn point above the intended will be returned.</returns>
        public Vector2 GetPlayerSpawnPoint(Vector2 spawnPoint)
        {
            // Throws when the 's_plr' tile is missing, because its first fixture filter decides
            // which fixtures the ray can hit.
            SFD.Tiles.Tile tile = TileDatabase.Get("s_plr");

            if (tile == null)
            {
                throw new Exception("Missing required tile s_plr");
            }

            Box2D.XNA.Filter fixtureFilter;

            Box2D.XNA.Filter plrFilter = tile.TileFixtures[0].Filter.box2DFilter;

            Vector2 pos = spawnPoint;

            // Casts from the spawn point along negative Y with the values 0 and 32, counting only
            // fixtures that the player filter would collide with under b2ShouldCollide.
            RayCastResult result = this.RayCast(pos, -Vector2.UnitY, 0.0f, 32.0f, delegate (Box2D.XNA.Fixture fixture) 
            {
                fixture.GetFilterData(out fixtureFilter);
                return Box2D.XNA.Settings.b2ShouldCollide(plrFilter, fixtureFilter);
            }, delegate (Player player) 
            {
                return false;
            });

            // On a hit, the result is the hit position moved 4 world units along positive Y; for
            // example, a hit at (100, 20) yields (100, 24). Without a hit, the input point is
            // returned unchanged.
            if (result.EndFixture != null)
            {
                pos = result.EndPosition + Vector2.UnitY * 4f;
            }

            return pos;
        }

        /// <summary>
        /// Gets the dynamic objects in the game world
        /// </summary>
        public Dictionary<int, ObjectData> DynamicObjects { get; set; }
        /// <summary>
        /// Gets the dynamic bodies in the game world
        /// </summary>
        public Dictionary<int, BodyData> DynamicBodies { get; set; }
        public List<BodyData> BodiesToSync { get; set; } = new List<BodyData>();
        /// <summary>
        /// Gets the static objects in the game world
        /// </summary>
        public Dictionary<int, ObjectData> StaticObjects { get; set; }
        /// <summary>
        /// Gets the static bodies in the game world
        /// </summary>
        public Dictionary<int, BodyData> StaticBodies { get; set; }

        /// <summary>
        /// Gets the render categories in the game world
        /// </summary>
        public SFDRenderCategories<ObjectData> RenderCategories { get; set; }

        /// <summary>
        /// Gets the IDCounter used to generate unique IDs for elements in the game world
        /// </summary>
        public IDCounter IDCounter { get; set; }

        /// <summary>
        /// Gets or sets the read only map mode
        /// </summary> 
        public bool EditReadOnly { get; set; }

        /// <summary>
        /// Gets the boolean value indicating if the game world is still loading
        /// </summary>
        public bool InLoading { get; set; }

        /// <summary>
        /// Gets the game running time
        /// </summary>
        public float ElapsedTotalTime { get; private set; }

        /// <summary>
        /// Gets the elapsed time time stamped from a <see cref="GameWorld"/> object that's still updating.
        /// </summary>
        /// <param name="timestamp">The time stamp value you'll like to get elapsed time from.</param>
        /// <returns>Returns the time elapsed since the provided time stamp. Returns 0 if the time stamp is unknown.</returns>
        public float GetElapsedLocalTimeSinceTimestamp(float timestamp)
        {
            // The first call for a timestamp records the current ElapsedTotalTime against it and
            // returns 0, and later calls return the time elapsed since that first call. For
            // example, a first call at 1000 returns 0, and a call at 1500 returns 500.
            if (this.m_elapsedTotalTimeTimestamps == null)
            {
                this.m_elapsedTotalTimeTimestamps = new Dictionary<float, float>();
            }
            if (!this.m_elapsedTotalTimeTimestamps.ContainsKey(timestamp))
            {
                this.m_elapsedTotalTimeTimestamps.Add(timestamp, this.ElapsedTotalTime);
            }
            return this.ElapsedTotalTime - this.m_elapsedTotalTimeTimestamps[timestamp];
        }


        internal float SkyBackgroundMovementFactor { get; set; }

        /// <summary>
        /// Gets a list of the currently active tile animations in the world
        /// </summary>
        public Dictionary<string, SFD.Tiles.TileAnimation> SyncedTileAnimations { get; private set; }
        /// <summary>
        /// Gets whether the world is a template world or not
        /// </summary>
        public bool IsTemplate { get; set; }

        /// <summary>
        /// All three overloads throw on a client. This one takes a new object from IDCounter, while
        /// the others build one directly with the given objectID.
        /// </summary>
        public ObjectData CreateObjectData(string mapObjectID)
        {
            if(this.GameOwner == GameOwnerEnum.Client)
            {
                throw new Exception("Error: Only the server / local can call GameWorld.CreateObjectData()");
            }

            return this.IDCounter.NextObjectData(mapObjectID);
        }

        public ObjectData CreateObjectData(string mapObjectID, int objectID)
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                throw new Exception("Error: Only the server / local can call GameWorld.CreateObjectData()");
            }

            return ObjectData.CreateNew(new ObjectDataStartParams(objectID, 0, 0, mapObjectID, this.GameOwner));
        }

        /// <summary>
        /// Same as the two-argument overload but with an explicit customID, which that overload
        /// sets to 0.
        /// </summary>
        public ObjectData CreateObjectData(string mapObjectID, int customID, int objectID)
        {
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                throw new Exception("Error: Only the server / local can call GameWorld.CreateObjectData()");
            }

            return ObjectData.CreateNew(new ObjectDataStartParams(objectID, customID, 0, mapObjectID, this.GameOwner));
        }

        /// <summary>
        /// Gets the active World of the game world
        /// </summary>
        public World GetActiveWorld
        {
            get
            {
                return this.b2_world_active;
            }
        }
        /// <summary>
        /// Gets the background World of the game world, mostly used for rendering
        /// </summary>
        public World GetBackgroundWorld
        {
            get
            {
                return this.b2_world_background;
            }
        }
        
        /// <summary>
        /// Gets the <see cref="SFD.GameOwnerEnum"/> of the game world
        /// </summary>
        public GameOwnerEnum GameOwner { get; private set; }


        public SlowmotionHandler SlowmotionHandler { get; private set; }

        /// <summary>
        /// Gets the boolean value indicating the game world contains a <see cref="SFD.EditMap"/> object by indicating if the game is in edit mode
        /// </summary>
        public bool EditMode { get; private set; }

        /// <summary>
        /// Gets the <see cref="ObjectProperties"/> of the game world
        /// </summary>
        public ObjectProperties PropertiesWorld { get; private set; }

        /// <summary>
        /// Gets or sets the bring player to front list
        /// </summary>
        public List<Player> BringPlayerToFront { get; set; }

        /// <summary>
        /// Gets or sets the world bounds area
        /// </summary>
        public Area BoundsWorld { get; set; }
        /// <summary>
        /// Gets or sets the camera bounds area
        /// </summary>
        public Area BoundsCamera { get; set; }
        /// <summary>
        /// Gets or sets the border bounds area
        /// </summary>
        public Area BoundsBorders { get; set; }
        
        /// <summary>
        /// Gets the area that is visible from the camera inside the world bounds
        /// </summary>
        /// <returns>The <see cref="Area"/> visible from the camera</returns>
        public Area GetScreenWorldBounds()
        {
            // Delegates to the camera, so the result changes as the camera moves.
            return Camera.GetScreenWorldBounds();
        }

        /// <summary>
        /// Gets the world id of the game world
        /// </summary>
        public string WorldID { get; private set; }
        /// <summary>
        /// Gets the number of the current world in the current game
        /// </summary>
        public int WorldNr { get; private set; }

        public GameWorldScriptBridge ScriptBridge { get; private set; }

        /// <summary>
        /// The top of the stack is the current calling script instance; both ID properties below
        /// read it and return an empty string when the stack is empty.
        /// </summary>
        internal Stack<SandboxInstance> CallingScriptInstance { get; private set; } = new Stack<SandboxInstance>();
        internal string CurrentActiveScriptInstanceUniqueID => this.CallingScriptInstance.Count > 0 ? this.CallingScriptInstance.Peek().UniqueScriptInstanceID : "";
        internal string CurrentActiveScriptInstanceID => this.CallingScriptInstance.Count > 0 ? this.CallingScriptInstance.Peek().ScriptInstanceID : "";
        private SandboxInstance DefaultScript { get; set; }
        internal bool AllowDisposeOfScripts { get; private set; }
        internal List<ObjectData> TriggerMineObjectsToKeepTrackOf { get; set; } = new List<ObjectData>();
        internal Dictionary<string, SandboxInstance> ExtensionScripts { get; private set; } = new Dictionary<string, SandboxInstance>();
        internal Dictionary<string, string> ExtensionScriptsUniqueID { get; private set; } = new Dictionary<string, string>();
    }
}
