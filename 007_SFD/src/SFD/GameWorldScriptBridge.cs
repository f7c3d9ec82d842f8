/*
 * Adapts a GameWorld to the scripting IGame interface. Each call converts script-side types
 * (SFDGameScriptInterface vectors, areas, colors and flag enums) into engine types, then forwards
 * to the GameWorld or to a static handler. Results come back through each object's or player's
 * ScriptBridge. Objects that scripts pass in are looked up again by UniqueId as engine ObjectData,
 * so ids the world no longer knows are ignored. Dispose releases the world and the internal
 * bridge, after which IsDisposed reports true. Many lookups exist under two spellings (Id/ID) or
 * older names that forward to one shared implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SFD;
using Box2D.XNA;
using SFD.Objects;
using SFD.Weapons;
using SFD.Effects;
using SFD.Fire;
using Lidgren.Network;
using SFD.Tiles;
using SFDGameScriptInterface;

namespace SFD
{
    //Supress warning for access override - just makes it easier in interface this way
    #pragma warning disable 108
    
    public class GameWorldScriptBridge : IGame
    {
        /// <summary>
        /// The world every call forwards to; set to null by Dispose, which is what makes IsDisposed
        /// report true afterwards.
        /// </summary>
        private GameWorld m_gameWorld;
        /// <summary>
        /// Internal bridge built over the same GameWorld and exposed through GameInternal; this
        /// class owns it and disposes it in Dispose.
        /// </summary>
        private GameWorldInternalScriptBridge m_gameWorldInternal;
        /// <summary>
        /// Helpers object exposed through Helpers; it is constructed without the world, so it keeps
        /// no reference that Dispose would need to release.
        /// </summary>
        private GameWorldHelpersScriptBridge m_gameWorldHelpers;

        /// <summary>
        /// Both the bridge and its internal counterpart point at the same GameWorld instance, so
        /// they read and change shared world state.
        /// </summary>
        public GameWorldScriptBridge(GameWorld gameWorld) : base()
        {
            this.m_gameWorld = gameWorld;
            this.m_gameWorldInternal = new GameWorldInternalScriptBridge(gameWorld);
            this.m_gameWorldHelpers = new GameWorldHelpersScriptBridge();
        }

        ~GameWorldScriptBridge()
        {
        }

        /// <summary>
        /// Clears the world reference first, then disposes the internal bridge before dropping it,
        /// so IsDisposed turns true even if the internal Dispose throws; calling it twice is
        /// harmless because of the null check.
        /// </summary>
        public void Dispose()
        {
            this.m_gameWorld = null;

            if (this.m_gameWorldInternal != null)
            {
                this.m_gameWorldInternal.Dispose();
            }
            this.m_gameWorldInternal = null;

            this.m_gameWorldHelpers = null;
        }

        /// <summary>
        /// True either after Dispose has nulled the world, or while the world itself reports that
        /// its scripts may be disposed; scripts should stop calling into the bridge once this is
        /// true.
        /// </summary>
        public override bool IsDisposed
        {
            get
            {
                return this.m_gameWorld == null || this.m_gameWorld.AllowDisposeOfScripts;
            }
        }

        #region IGame

        public override IGameHelpers Helpers { get { return this.m_gameWorldHelpers; } }

        public override IGameInternal GameInternal { get { return this.m_gameWorldInternal; } }

        /// <summary>
        /// The script enum value is cast straight to the engine's short projectile id, so the two
        /// enums must keep matching numeric values.
        /// </summary>
        public override void SpawnProjectile(ProjectileItem projectileID, SFDGameScriptInterface.Vector2 worldPosition, SFDGameScriptInterface.Vector2 direction)
        {
            this.m_gameWorld.SpawnProjectile((short)projectileID, new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), new Microsoft.Xna.Framework.Vector2(direction.X, direction.Y));
        }

        /// <summary>
        /// The shorter CreateObject overloads all funnel into the five-argument version, defaulting
        /// to zero position, angle and velocities.
        /// </summary>
        public override IObject CreateObject(string objectID)
        {
            return this.CreateObject(objectID, SFDGameScriptInterface.Vector2.Zero, 0.0f, SFDGameScriptInterface.Vector2.Zero, 0.0f);
        }
        
        public override IObject CreateObject(string objectID, SFDGameScriptInterface.Vector2 worldPosition)
        {
            return this.CreateObject(objectID, worldPosition, 0.0f, SFDGameScriptInterface.Vector2.Zero, 0.0f);
        }

        public override IObject CreateObject(string objectID, SFDGameScriptInterface.Vector2 worldPosition, float angle)
        {
            return this.CreateObject(objectID, worldPosition, angle, SFDGameScriptInterface.Vector2.Zero, 0.0f);
        }

        /// <summary>
        /// Creates the object as a tile, then finalizes its properties before handing its script
        /// bridge back; if the world returns no body (for example for an id it cannot create), the
        /// script gets null.
        /// </summary>
        public override IObject CreateObject(string objectID, SFDGameScriptInterface.Vector2 worldPosition, float angle, SFDGameScriptInterface.Vector2 linearVelocity, float angularVelocity)
        {
            Body body = m_gameWorld.CreateTile(objectID, new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), angle, 1, new Microsoft.Xna.Framework.Vector2(linearVelocity.X, linearVelocity.Y), angularVelocity);
            if (body != null)
            {
                ObjectData objectData = BodyData.Read(body).Object;
                objectData.FinalizeProperties();
                return objectData.ScriptBridge;
            }
            return null;
        }

        /// <summary>
        /// Defaults to no physics and, through the next overload, a despawn time of 20000.
        /// </summary>
        public override IObjectWeaponItem SpawnWeaponItem(SFDGameScriptInterface.WeaponItem weaponItem, SFDGameScriptInterface.Vector2 worldPosition)
        {
            return this.SpawnWeaponItem(weaponItem, worldPosition, false);
        }

        public override IObjectWeaponItem SpawnWeaponItem(SFDGameScriptInterface.WeaponItem weaponItem, SFDGameScriptInterface.Vector2 worldPosition, bool enablePhysics)
        {
            return this.SpawnWeaponItem(weaponItem, worldPosition, enablePhysics, 20000);
        }

        /// <summary>
        /// Ids of zero or below, and ids the weapon database does not know, return null without
        /// spawning anything.
        /// </summary>
        public override IObjectWeaponItem SpawnWeaponItem(SFDGameScriptInterface.WeaponItem weaponItem, SFDGameScriptInterface.Vector2 worldPosition, bool enablePhysics, float despawnTime)
        {
            short weaponItemID = (short)weaponItem;
            if (weaponItemID > 0)
            {
                SFD.Weapons.WeaponItem spawnWeaponItem = SFD.Weapons.WeaponDatabase.GetWeapon(weaponItemID);
                if (spawnWeaponItem != null)
                {
                    // A fresh object id is drawn from the world's counter using the weapon's model
                    // id, and the item is spawned at rotation 0.
                    SpawnObjectInformation spawnInfo = new SpawnObjectInformation(this.m_gameWorld.IDCounter.NextObjectData(spawnWeaponItem.BaseProperties.ModelID), new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), 0.0f);

                    Body body = this.m_gameWorld.CreateWeaponItem(spawnInfo, spawnWeaponItem.BaseProperties.SpawnsInSheath, true, enablePhysics);
                    // The spawned item's ObjectData is read from the body's fixture list and
                    // tagged with the weapon definition so it knows which weapon it carries.
                    ObjectData objectData = ObjectData.Read(body.GetFixtureList());
                    objectData.InternalData = spawnWeaponItem;

                    // A despawn time of zero or below leaves the item without one, so it stays in
                    // the world until something else removes it.
                    if (despawnTime > 0)
                    {
                        (objectData as ObjectWeaponItem).SetDespawnTime(despawnTime);
                    }

                    return (IObjectWeaponItem)objectData.ScriptBridge;
                }
            }
            return null;
        }

        /// <summary>
        /// Every script-created player gets a new profile named "CPU" and the Independent team.
        /// </summary>
        public override IPlayer CreatePlayer(SFDGameScriptInterface.Vector2 worldPosition)
        {
            Profile profile = new Profile();
            profile.Name = "CPU";
            this.m_gameWorld.CreatePlayer(new SpawnObjectInformation(this.m_gameWorld.IDCounter.NextObjectData("PLAYER"), new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y)), profile, Team.Independent);
            // The new player is taken as the last entry in the Players list after CreatePlayer
            // returns.
            Player newPlayer = this.m_gameWorld.Players[this.m_gameWorld.Players.Count - 1];
            return newPlayer.ScriptBridge;
        }

        /// <summary>
        /// Inverts the world flag: true until the world's first update has been run.
        /// </summary>
        public override bool IsFirstUpdate
        {
            get
            {
                return !this.m_gameWorld.FirstUpdateIsRun;
            }
        }

        /// <summary>
        /// Session data is keyed by the currently active script instance id, so each script
        /// instance reads and writes its own string.
        /// </summary>
        public override string Data
        {
            get { return this.m_gameWorld.GetSessionData(this.m_gameWorld.CurrentActiveScriptInstanceID); }
            set { this.m_gameWorld.SetSessionData(this.m_gameWorld.CurrentActiveScriptInstanceID, value); }
        }

        /// <summary>
        /// Null, empty or whitespace-only effect ids are silently ignored in both PlayEffect
        /// overloads.
        /// </summary>
        public override void PlayEffect(string effectID, SFDGameScriptInterface.Vector2 worldPosition)
        {
            if (!String.IsNullOrWhiteSpace(effectID))
            {
                EffectHandler.PlayEffect(effectID, new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), this.m_gameWorld);
            }
        }

        public override void PlayEffect(string effectID, SFDGameScriptInterface.Vector2 worldPosition, params object[] args)
        {
            if (!String.IsNullOrWhiteSpace(effectID))
            {
                EffectHandler.PlayEffect(effectID, new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y),this.m_gameWorld, args);
            }
        }

        /// <summary>
        /// Volume is clamped to 0..1 before playing: 1.5 becomes 1.0 and -0.2 becomes 0.0; blank
        /// sound ids play nothing.
        /// </summary>
        public override void PlaySound(string soundID, SFDGameScriptInterface.Vector2 worldPosition, float volume)
        {
            if (!String.IsNullOrWhiteSpace(soundID))
            {
                SoundHandler.PlaySound(soundID, new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), Math.Max(0.0f, Math.Min(volume, 1.0f)),this.m_gameWorld);
            }
        }

        /// <summary>
        /// Blank commands are ignored; commands without a leading slash get one added, so "start"
        /// is run as "/start" while "/start" is passed unchanged.
        /// </summary>
        public override void RunCommand(string command)
        {
            if (!string.IsNullOrWhiteSpace(command))
            {
                if (!command.StartsWith("/", StringComparison.InvariantCultureIgnoreCase))
                {
                    command = "/" + command;
                }
                this.m_gameWorld.RunGameCommand(command);
            }
        }

        /// <summary>
        /// Builds a snapshot array of the players' script bridges in the world's list order; later
        /// changes to the world's list do not change the returned array.
        /// </summary>
        public override IPlayer[] GetPlayers()
        {
            IPlayer[] result = new IPlayer[this.m_gameWorld.Players.Count];
            for (int i = 0; i < this.m_gameWorld.Players.Count; i++)
            {
                result[i] = this.m_gameWorld.Players[i].ScriptBridge;
            }
            return result;
        }

        /// <summary>
        /// Unknown unique ids return null instead of throwing.
        /// </summary>
        public override IPlayer GetPlayer(int uniqueID)
        {
            Player player = this.m_gameWorld.GetPlayer(uniqueID);
            if (player == null)
            {
                return null;
            }
            return player.ScriptBridge;
        }

        /// <summary>
        /// Lower-case "Id" spelling kept as a straight forward to the "ID" implementation.
        /// </summary>
        public override IObject[] GetObjectsByCustomId(string customId)
        {
            return this.GetObjectsByCustomID(customId);
        }
        
        /// <summary>
        /// The false argument is passed to every custom id lookup in this class; the result keeps
        /// the world's order and is empty when nothing matches.
        /// </summary>
        public override IObject[] GetObjectsByCustomID(string customID)
        {
            List<ObjectData> obj = this.m_gameWorld.GetObjectDataByCustomID(customID, false);
            IObject[] result = new IObject[obj.Count];
            for (int i = 0; i < obj.Count; i++)
            {
                result[i] = obj[i].ScriptBridge;
            }
            return result;
        }

        public override IObject[] GetObjectsByCustomId(string[] customIds)
        {
            return this.GetObjectsByCustomID(customIds);
        }

        /// <summary>
        /// A null array yields an empty result. The results for each id are appended in order
        /// without removing duplicates, so a repeated id, or an object matching two of the ids,
        /// appears more than once.
        /// </summary>
        public override IObject[] GetObjectsByCustomID(string[] customIDs)
        {
            if (customIDs == null)
            {
                return new IObject[0];
            }

            List<ObjectData> data = new List<ObjectData>();
            for (int i = 0; i < customIDs.Length; i++)
            {
                data.AddRange(this.m_gameWorld.GetObjectDataByCustomID(customIDs[i], false));
            }

            IObject[] result = new IObject[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                result[i] = data[i].ScriptBridge;
            }
            return result;
        }

        /// <summary>
        /// Returns the world's single match for the custom id as a script bridge, or null when
        /// there is none.
        /// </summary>
        public override IObject GetSingleObjectByCustomId(string customId)
        {
            return this.GetSingleObjectByCustomID(customId);
        }

        public override IObject GetSingleObjectByCustomID(string customID)
        {
            ObjectData obj = this.m_gameWorld.GetSingleObjectDataByCustomId(customID);
            if (obj != null)
            {
                return obj.ScriptBridge;
            }
            return null;
        }

        /// <summary>
        /// Looks objects up by map object id; the names overload below concatenates per-name
        /// results the same way as the custom id array overload, and returns an empty array for
        /// null.
        /// </summary>
        public override IObject[] GetObjectsByName(string name)
        {
            List<ObjectData> obj = this.m_gameWorld.GetObjectDataByMapObjectID(name);
            IObject[] result = new IObject[obj.Count];
            for (int i = 0; i < obj.Count; i++)
            {
                result[i] = obj[i].ScriptBridge;
            }
            return result;
        }

        public override IObject[] GetObjectsByName(string[] names)
        {
            if (names == null)
            {
                return new IObject[0];
            }

            List<ObjectData> datas = new List<ObjectData>();
            for (int i = 0; i < names.Length; i++)
            {
                datas.AddRange(this.m_gameWorld.GetObjectDataByMapObjectID(names[i]));
            }

            IObject[] result = new IObject[datas.Count];
            for (int i = 0; i < datas.Count; i++)
            {
                result[i] = datas[i].ScriptBridge;
            }
            return result;
        }

        /// <summary>
        /// The script area is converted to a Box2D AABB and the matches are converted to script
        /// objects by the sanitizer utility.
        /// </summary>
        public override IObject[] GetObjectsByArea(SFDGameScriptInterface.Area area)
        {
            List<ObjectData> obj = this.m_gameWorld.GetObjectDataByArea(area.ToBox2DAABB(), false);
            return ScriptSanitazierUtil.ObjectToIObject(obj);
        }
       
        /// <summary>
        /// Unlike GetObjectsByArea, this passes true to the area query, then takes only the first
        /// entry, returning null when the area contains nothing.
        /// </summary>
        public override IObject GetSingleObjectByArea(SFDGameScriptInterface.Area area)
        {
            List<ObjectData> obj = this.m_gameWorld.GetObjectDataByArea(area.ToBox2DAABB(), true);
            if (obj.Count == 0)
            {
                return null;
            }
            return ScriptSanitazierUtil.ObjectToIObject(obj[0]);
        }

        /// <summary>
        /// GetFirstObject and GetObjects are alternate names that forward to the area and custom id
        /// lookups above.
        /// </summary>
        public override IObject GetFirstObject(SFDGameScriptInterface.Area area)
        {
            return this.GetSingleObjectByArea(area);
        }

        public override IObject GetFirstObject(string customID)
        {
            return this.GetSingleObjectByCustomID(customID);
        }

        public override IObject[] GetObjects(SFDGameScriptInterface.Area area)
        {
            return this.GetObjectsByArea(area);
        }

        public override IObject[] GetObjects(string customID)
        {
            return this.GetObjectsByCustomID(customID);
        }

        /// <summary>
        /// Unknown unique ids return null.
        /// </summary>
        public override IObject GetObject(int uniqueID)
        {
            ObjectData objectData = this.m_gameWorld.GetObjectDataByID(uniqueID);
            if (objectData == null)
            {
                return null;
            }
            return objectData.ScriptBridge;
        }

        public override IObject[] GetMissileObjects()
        {
            List<ObjectData> obj = this.m_gameWorld.GetMissileUpdateObjects();
            return ScriptSanitazierUtil.ObjectToIObject(obj);
        }

        /// <summary>
        /// Translates the script flag enum to the engine flag enum bit by bit, starting from NONE:
        /// Static|Dynamic maps to both engine flags, and any other script bits are dropped.
        /// </summary>
        public override void SetAllowedCameraModes(SFDGameScriptInterface.CameraMode cameraModes)
        {
            SFD.CameraMode allowedCameraModes = SFD.CameraMode.NONE;

            if ((cameraModes & SFDGameScriptInterface.CameraMode.Static) == SFDGameScriptInterface.CameraMode.Static)
            {
                allowedCameraModes |= SFD.CameraMode.Static;
            }
            if ((cameraModes & SFDGameScriptInterface.CameraMode.Dynamic) == SFDGameScriptInterface.CameraMode.Dynamic)
            {
                allowedCameraModes |= SFD.CameraMode.Dynamic;
            }

            this.m_gameWorld.SetAllowedCameraModes(allowedCameraModes);
        }
        
        /// <summary>
        /// Reverse translation of the allowed modes: starts from None and sets each script flag
        /// whose engine counterpart is present.
        /// </summary>
        public override SFDGameScriptInterface.CameraMode GetAllowedCameraModes()
        {
            SFDGameScriptInterface.CameraMode result = SFDGameScriptInterface.CameraMode.None;

            if ((this.m_gameWorld.GetAllowedCameraModes() & SFD.CameraMode.Static) == SFD.CameraMode.Static)
            {
                result |= SFDGameScriptInterface.CameraMode.Static;
            }
            if ((this.m_gameWorld.GetAllowedCameraModes() & SFD.CameraMode.Dynamic) == SFD.CameraMode.Dynamic)
            {
                result |= SFDGameScriptInterface.CameraMode.Dynamic;
            }

            return result;
        }

        /// <summary>
        /// Only one mode can be applied: if both flags are set Static wins, and if neither is set
        /// no player's camera mode is changed.
        /// </summary>
        public override void SetCurrentCameraMode(SFDGameScriptInterface.CameraMode cameraMode)
        {
            if ((cameraMode & SFDGameScriptInterface.CameraMode.Static) == SFDGameScriptInterface.CameraMode.Static)
            {
                this.m_gameWorld.SetCameraModeForPlayers(SFD.CameraMode.Static);
            }
            else if ((cameraMode & SFDGameScriptInterface.CameraMode.Dynamic) == SFDGameScriptInterface.CameraMode.Dynamic)
            {
                this.m_gameWorld.SetCameraModeForPlayers(SFD.CameraMode.Dynamic);
            }
        }

        #region FireNodes

        /// <summary>
        /// Maps script fire node types to engine ones; any value without a case throws
        /// NotImplementedException, so new FireNodeType members need a case here.
        /// </summary>
        private SFD.Fire.FireNodeTypeEnum GetFireNodeType(FireNodeType fireNodeType)
        {
            SFD.Fire.FireNodeTypeEnum result = SFD.Fire.FireNodeTypeEnum.Default;
            switch (fireNodeType)
            {
                case FireNodeType.Normal:           result = SFD.Fire.FireNodeTypeEnum.Default; break;
                case FireNodeType.Flamethrower:     result = SFD.Fire.FireNodeTypeEnum.Flamethrower; break;

                default:
                    throw new NotImplementedException("Unimplemented fireNodeType in GameWorld.ScriptBridge.GetFireNodeType() " + fireNodeType.ToString());
            }
            return result;
        }

        /// <summary>
        /// The radius defaults to 10 world units when the script leaves it out.
        /// </summary>
        public override void TriggerFireplosion(SFDGameScriptInterface.Vector2 worldPosition, float worldRadius = 10F)
        {
            this.m_gameWorld.TriggerFireplosion(worldPosition.ToXNAVector2(), worldRadius);
        }

        public override void SpawnFireNode(SFDGameScriptInterface.Vector2 worldPosition, SFDGameScriptInterface.Vector2 velocity, FireNodeType fireNodeType = FireNodeType.Normal)
        {
            this.m_gameWorld.FireGrid.AddFireNode(Converter.WorldToBox2D(worldPosition.ToXNAVector2()), Converter.WorldToBox2D(worldPosition.ToXNAVector2()), velocity.ToXNAVector2(), GetFireNodeType(fireNodeType));
        }

        /// <summary>
        /// Position is converted from world to Box2D units, while the velocities are passed through
        /// without conversion.
        /// </summary>
        public override void SpawnFireNodes(SFDGameScriptInterface.Vector2 worldPosition, int totalNodeCount, SFDGameScriptInterface.Vector2 baseVelocity, float expandVelocity, float randomVelocity, FireNodeType fireNodeType = FireNodeType.Normal)
        {
            this.m_gameWorld.FireGrid.AddFireNodes(Converter.WorldToBox2D(worldPosition.ToXNAVector2()), expandVelocity, randomVelocity, totalNodeCount, GetFireNodeType(fireNodeType), baseVelocity.ToXNAVector2());
        }

        /// <summary>
        /// Same as the overload above, with no random velocity and a zero base velocity.
        /// </summary>
        public override void SpawnFireNodes(SFDGameScriptInterface.Vector2 worldPosition, int totalNodeCount, float expandVelocity, FireNodeType fireNodeType = FireNodeType.Normal)
        {
            this.m_gameWorld.FireGrid.AddFireNodes(Converter.WorldToBox2D(worldPosition.ToXNAVector2()), expandVelocity, 0, totalNodeCount, GetFireNodeType(fireNodeType), Microsoft.Xna.Framework.Vector2.Zero);
        }

        #endregion FireNodes

        /// <summary>
        /// The script object is looked up again by UniqueId; null, unknown or disposed objects
        /// leave the camera area unchanged.
        /// </summary>
        public override void SetCameraArea(IObject obj)
        {
            if (obj == null)
            {
                return;
            }

            ObjectData objData = this.m_gameWorld.GetObjectDataByID(obj.UniqueId);

            if (objData != null && !objData.IsDisposed)
            {
                Microsoft.Xna.Framework.Rectangle areaRect = objData.GetOccupyingWorldArea();
                // The object's occupied world rectangle is passed in the top, left, bottom, right
                // order that SetCameraArea takes.
                this.m_gameWorld.SetCameraArea(areaRect.Top, areaRect.Left, areaRect.Bottom, areaRect.Right);
            }
        }

        public override void SetCameraArea(SFDGameScriptInterface.Area area)
        {
            //Always normalize so .Left < .Right && .Top < .Bottom
            area.Normalize();

            // Edges are rounded with Math.Round's default midpoint-to-even rule, so 10.5 becomes
            // 10 and 11.5 becomes 12.
            this.m_gameWorld.SetCameraArea((int)Math.Round(area.Top), (int)Math.Round(area.Left), (int)Math.Round(area.Bottom), (int)Math.Round(area.Right));
        }

        /// <summary>
        /// Copies the world's camera bounds into a new script Area; when the world has no camera
        /// bounds a default Area is returned instead of null.
        /// </summary>
        public override SFDGameScriptInterface.Area GetCameraArea()
        {
            Area camArea = this.m_gameWorld.BoundsCamera;

            if (camArea != null)
            {
                return new SFDGameScriptInterface.Area(camArea.Top, camArea.Left, camArea.Bottom, camArea.Right);
            }

            return new SFDGameScriptInterface.Area();
        }

        /// <summary>
        /// Same as GetCameraArea, but for the world's border bounds.
        /// </summary>
        public override SFDGameScriptInterface.Area GetBorderArea()
        {
            Area camBorder = this.m_gameWorld.BoundsBorders;

            if (camBorder != null)
            {
                return new SFDGameScriptInterface.Area(camBorder.Top, camBorder.Left, camBorder.Bottom, camBorder.Right);
            }

            return new SFDGameScriptInterface.Area();
        }

        /// <summary>
        /// Integer overloads pass the edges straight through, without the normalization the Area
        /// overloads apply.
        /// </summary>
        public override void SetCameraArea(int top, int left, int bottom, int right)
        {
            this.m_gameWorld.SetCameraArea(top, left, bottom, right);
        }

        public override void SetBorderArea(int top, int left, int bottom, int right)
        {
            this.m_gameWorld.SetBorderArea(top, left, bottom, right);
        }

        /// <summary>
        /// Normalized first, so an area given with swapped edges still yields top &lt; bottom and
        /// left &lt; right; edges are then rounded as in SetCameraArea.
        /// </summary>
        public override void SetBorderArea(SFDGameScriptInterface.Area area)
        {
            area.Normalize();

            this.m_gameWorld.SetBorderArea((int)Math.Round(area.Top), (int)Math.Round(area.Left), (int)Math.Round(area.Bottom), (int)Math.Round(area.Right));
        }

        /// <summary>
        /// Like SetCameraArea(IObject), null, unknown or disposed objects leave the border
        /// unchanged.
        /// </summary>
        public override void SetBorderArea(IObject obj)
        {
            if (obj == null)
            {
                return;
            }

            ObjectData objData = this.m_gameWorld.GetObjectDataByID(obj.UniqueId);

            if (objData != null && !objData.IsDisposed)
            {
                Microsoft.Xna.Framework.Rectangle areaRect = objData.GetOccupyingWorldArea();
                this.m_gameWorld.SetBorderArea(areaRect.Top, areaRect.Left, areaRect.Bottom, areaRect.Right);
            }
        }

        /// <summary>
        /// The world bottom is stored as a string property; "-120" parses to -120, while unparsable
        /// text such as "abc" returns 0.
        /// </summary>
        public override int GetWorldBottom()
        {
            string bottomString = (string)this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_Bottom).Value;

            int bottomAsInt = 0;

            if (Int32.TryParse(bottomString, out bottomAsInt))
            {
                return bottomAsInt;
            }

            return 0;
        }

        /// <summary>
        /// Stores the height back as its decimal string so GetWorldBottom can parse it again.
        /// </summary>
        public override void SetWorldBottom(int height){
            this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_Bottom).Value = height.ToString();
        }

        #region Camera Focus
        /// <summary>
        /// The script object is looked up again by UniqueId; null input and ids the world no longer
        /// knows are ignored.
        /// </summary>
        public override void AddCameraFocus(IObject objectToFocus)
        {
            if (objectToFocus == null)
            {
                return;
            }

            int uniqueId = objectToFocus.UniqueId;
            ObjectData objToFocus = this.m_gameWorld.GetObjectDataByID(uniqueId);
            if (objToFocus != null)
            {
                this.m_gameWorld.AddCameraFocus(objToFocus);
            }
        }

        public override void RemoveCameraFocus(IObject objectToUnfocus)
        {
            if (objectToUnfocus == null)
            {
                return;
            }

            int uniqueId = objectToUnfocus.UniqueId;
            ObjectData objToUnfocus = this.m_gameWorld.GetObjectDataByID(uniqueId);
            if (objToUnfocus != null)
            {
                this.m_gameWorld.RemoveCameraFocus(objToUnfocus);
            }
        }

        /// <summary>
        /// Players are resolved through the same object-id lookup as plain objects, because their
        /// UniqueId identifies their ObjectData.
        /// </summary>
        public override void AddCameraFocus(IPlayer playerToFocus)
        {
            if (playerToFocus == null)
            {
                return;
            }

            int uniqueId = playerToFocus.UniqueId;
            ObjectData objToFocus = this.m_gameWorld.GetObjectDataByID(uniqueId);
            if (objToFocus != null)
            {
                this.m_gameWorld.AddCameraFocus(objToFocus);
            }
        }

        public override void RemoveCameraFocus(IPlayer playerToUnfocus)
        {
            if (playerToUnfocus == null)
            {
                return;
            }

            int uniqueId = playerToUnfocus.UniqueId;
            ObjectData objToUnfocus = this.m_gameWorld.GetObjectDataByID(uniqueId);
            if (objToUnfocus != null)
            {
                this.m_gameWorld.RemoveCameraFocus(objToUnfocus);
            }
        }

        /// <summary>
        /// The list is sized to the focus count up front; disposed focus objects are skipped, so
        /// the result can be shorter than the world's list.
        /// </summary>
        public override BaseObject[] GetFocusedCameraObjects()
        {
            List<BaseObject> focusedCameraObjects = new List<BaseObject>(this.m_gameWorld.CameraFocusObjects.Count);
            for (int i = 0; i < this.m_gameWorld.CameraFocusObjects.Count; i++)
            {
                //Only send objects which scripters can handle
                if (!this.m_gameWorld.CameraFocusObjects[i].IsDisposed)
                {
                    focusedCameraObjects.Add(this.m_gameWorld.CameraFocusObjects[i].GetScriptBridge());
                }
            }
            return focusedCameraObjects.ToArray();
        }

        public override void ClearCameraFocusObjects()
        {
            this.m_gameWorld.ClearAllCameraFocus();
        } 
        #endregion

        /// <summary>
        /// Null or whitespace text is printed as an empty message; every line gets the "Script: "
        /// prefix.
        /// </summary>
        public override void WriteToConsole(string text)
        {
            if(string.IsNullOrWhiteSpace(text) )
            {
                text = "";
            }

            ConsoleOutput.ShowMessage(ConsoleOutputType.Script, string.Format("Script: {0}", text));
        }

        /// <summary>
        /// On a server the message is sent as a network PopupMessage; otherwise it is shown locally
        /// in the current popup color, and is visible only when the message is non-empty.
        /// </summary>
        public override void ShowPopupMessage(string message)
        {
            if (GameSFD.Handle.Server != null)
            {
                //server-side only so send to client(s)
                NetMessage.PopupMessage.Data data = new NetMessage.PopupMessage.Data(message);
                GameSFD.Handle.Server.SendMessage(MessageType.PopupMessage, data);
            }
            else
            {
                PopupMessage.SetText(message, PopupMessage.Color);
                PopupMessage.Visible = !String.IsNullOrEmpty(message);
            }
        }

        /// <summary>
        /// Same routing as the single-argument overload, with the script color converted channel by
        /// channel to an XNA Color.
        /// </summary>
        public override void ShowPopupMessage(string message, SFDGameScriptInterface.Color color)
        {
            if (GameSFD.Handle.Server != null)
            {
                //server-side only so send to client(s)
                NetMessage.PopupMessage.Data data = new NetMessage.PopupMessage.Data(message, new Microsoft.Xna.Framework.Color((int)color.R, (int)color.G, (int)color.B, (int)color.A));
                GameSFD.Handle.Server.SendMessage(MessageType.PopupMessage, data);
            }
            else
            {
                PopupMessage.SetText(message, new Microsoft.Xna.Framework.Color((int)color.R, (int)color.G, (int)color.B, (int)color.A));
                PopupMessage.Visible = !String.IsNullOrEmpty(message);
            }
        }

        /// <summary>
        /// Showing an empty string hides the popup locally, because Visible is set only for
        /// non-empty messages; on a server the empty message is sent on to clients.
        /// </summary>
        public override void HidePopupMessage()
        {
            this.ShowPopupMessage("");
        }

        /// <summary>
        /// Walks the game's user list and keeps only users for which the world returns a script
        /// bridge, so the result can be shorter than the user list.
        /// </summary>
        public override IUser[] GetActiveUsers()
        {
            List<IUser> users = new List<IUser>();

            for (int i = 0; i < this.m_gameWorld.GameInfo.GameUsers.Count; i++)
            {
                UserScriptBridge userSB = this.m_gameWorld.GetUserScriptBridge(this.m_gameWorld.GameInfo.GameUsers[i].UserIdentifier);
                if (userSB != null)
                {
                    users.Add(userSB);
                }
            }
            return users.ToArray();
        }

        /// <summary>
        /// Returns whatever the world returns for the identifier, including null when it has no
        /// script bridge for it.
        /// </summary>
        public override IUser GetActiveUser(int userIdentifier)
        {
            return this.m_gameWorld.GetUserScriptBridge(userIdentifier);
        }

        public override void TriggerExplosion(SFDGameScriptInterface.Vector2 worldPosition)
        {
            this.m_gameWorld.TriggerExplosion(new Microsoft.Xna.Framework.Vector2(worldPosition.X, worldPosition.Y), 100, true);
        }

        /// <summary>
        /// Read-only view of the world's total elapsed time.
        /// </summary>
        public override float TotalElapsedGameTime
        {
            get { return this.m_gameWorld.ElapsedTotalTime; }
        }

        /// <summary>
        /// The custom text and the Custom text type are set before SetGameOver runs, so the
        /// game-over handling can read them.
        /// </summary>
        public override void SetGameOver(string gameOverText)
        {
            this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_MapType).Value = (int)GameWorld.WorldMapType.Editor;
            this.m_gameWorld.GameOverData.GameOverTextType = GameWorld.GameOverTextType.Custom;
            this.m_gameWorld.GameOverData.Text = gameOverText;

            this.m_gameWorld.SetGameOver(GameWorld.GameOverReason.Custom);
        }

        public override MapType GetMapType()
        {
            switch ((int)this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_MapType).Value)
            {
                case (int)GameWorld.WorldMapType.Editor: return MapType.Map;
                case (int)GameWorld.WorldMapType.Map: return MapType.Editor;
                default:    return MapType.Editor;
            }
        }

        public override void SetMapType(MapType gameType)
        {
            switch (gameType)
            {
                case MapType.Map: this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_MapType).Value = (int)GameWorld.WorldMapType.Editor; break;
                case MapType.Editor: this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_MapType).Value = (int)GameWorld.WorldMapType.Map; break;
            }
        }

        /// <summary>
        /// Read-only view of the world's game-over flag.
        /// </summary>
        public override bool IsGameOver
        {
            get { return this.m_gameWorld.GameOverData.IsOver; }
        }

        /// <summary>
        /// Map name and author come from world properties and are cast to string, so a property
        /// holding null yields null.
        /// </summary>
        public override string MapName
        {
            get { return (string)this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value; }
        }

        public override string MapAuthor
        {
            get { return (string)this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_Author).Value; }
        }

        /// <summary>
        /// The world property holds a boxed bool; the getter unboxes it and the setter stores the
        /// value directly.
        /// </summary>
        public override bool StartupSequenceEnabled
        {
            get
            {
                return (bool)this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_StartupSequenceEnabled).Value;
            }
            set
            {
                this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_StartupSequenceEnabled).Value = value;
            }
        }

        /// <summary>
        /// Same boxed-bool property pattern as StartupSequenceEnabled, for the death sequence flag.
        /// </summary>
        public override bool DeathSequenceEnabled
        {
            get
            {
                return (bool)this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_DeathSequenceEnabled).Value;
            }
            set
            {
                this.m_gameWorld.PropertiesWorld.Get(ObjectPropertyID.World_DeathSequenceEnabled).Value = value;
            }
        }
        #endregion IGame
    }
}
