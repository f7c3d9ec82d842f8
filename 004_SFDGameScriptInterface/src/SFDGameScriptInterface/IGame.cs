/*
 * Abstract game that scripts reach by reference across application domains (MarshalByRefObject),
 * declaring the calls they make: spawning objects, items, projectiles and fire, finding objects by
 * id, name or area, steering camera and border areas, messages, users and game-over state. The
 * Events callback classes reach it through GameScriptInterface.Game and its GameInternal member.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class IGame : MarshalByRefObject
    {
        public abstract bool IsDisposed { get; }

        public abstract IGameHelpers Helpers { get; }

        /// <summary>
        /// Events.UpdateCallback and Events.PlayerDeathCallback add and remove themselves through
        /// this object, by way of GameScriptInterface.Game.
        /// </summary>
        public abstract IGameInternal GameInternal { get; }

        /// <summary>
        /// ProjectileItem values are short ids with gaps (SNIPER is 9, UZI is 12), so a number cast
        /// to the enum that matches no name still compiles and is passed on as it is.
        /// </summary>
        public abstract void SpawnProjectile(ProjectileItem projectileID, Vector2 worldPosition, Vector2 direction);

        /// <summary>
        /// The overloads add, in order, a world position, an angle, and then linear and angular
        /// velocity; objectID is a plain string id.
        /// </summary>
        public abstract IObject CreateObject(string objectID);

        public abstract IObject CreateObject(string objectID, Vector2 worldPosition);

        public abstract IObject CreateObject(string objectID, Vector2 worldPosition, float angle);

        public abstract IObject CreateObject(string objectID, Vector2 worldPosition, float angle, Vector2 linearVelocity, float angularVelocity);

        /// <summary>
        /// The longer forms add enablePhysics and then despawnTime; what the shorter forms use in
        /// their place is up to the implementation.
        /// </summary>
        public abstract IObjectWeaponItem SpawnWeaponItem(WeaponItem weaponItem, Vector2 worldPosition);

        public abstract IObjectWeaponItem SpawnWeaponItem(WeaponItem weaponItem, Vector2 worldPosition, bool enablePhysics);

        public abstract IObjectWeaponItem SpawnWeaponItem(WeaponItem weaponItem, Vector2 worldPosition, bool enablePhysics, float despawnTime);

        public abstract IPlayer CreatePlayer(Vector2 worldPosition);

        public abstract bool IsFirstUpdate { get; }

        /// <summary>
        /// A string that scripts can read and write; this type fixes no format for it.
        /// </summary>
        public abstract string Data { get; set; }

        public abstract void PlayEffect(string effectID, Vector2 worldPosition);

        /// <summary>
        /// args is a params array, so any number of extra values of any type can follow the
        /// position.
        /// </summary>
        public abstract void PlayEffect(string effectID, Vector2 worldPosition, params object[] args);

        public abstract void PlaySound(string soundID, Vector2 worldPosition, float volume);

        public abstract void RunCommand(string command);

        public abstract IPlayer[] GetPlayers();

        public abstract IPlayer GetPlayer(int uniqueID);

        /// <summary>
        /// Each lookup by custom id is declared under both spellings, Id and ID, with the same
        /// parameter lists.
        /// </summary>
        public abstract IObject[] GetObjectsByCustomId(string customId);

        public abstract IObject[] GetObjectsByCustomID(string customID);

        public abstract IObject[] GetObjectsByCustomId(string[] customIds);

        public abstract IObject[] GetObjectsByCustomID(string[] customIDs);

        public abstract IObject GetSingleObjectByCustomId(string customId);

        public abstract IObject GetSingleObjectByCustomID(string customID);

        public abstract IObject[] GetObjectsByName(string name);

        public abstract IObject[] GetObjectsByName(string[] names);

        /// <summary>
        /// Area is in world coordinates with Y pointing up, so Top should be the larger value;
        /// Area.Normalize swaps the sides into that order.
        /// </summary>
        public abstract IObject[] GetObjectsByArea(Area area);

        public abstract IObject GetSingleObjectByArea(Area area);

        public abstract IObject GetFirstObject(Area area);

        public abstract IObject GetFirstObject(string customID);

        public abstract IObject[] GetObjects(Area area);

        public abstract IObject[] GetObjects(string customID);

        /// <summary>
        /// Takes an int id of the same kind that IObject exposes as UniqueId and UniqueID.
        /// </summary>
        public abstract IObject GetObject(int uniqueID);

        public abstract IObject[] GetMissileObjects();

        /// <summary>
        /// CameraMode is a flags enum, so several modes can be allowed at once, for example Static
        /// | Dynamic, which is 3.
        /// </summary>
        public abstract void SetAllowedCameraModes(CameraMode cameraModes);

        public abstract CameraMode GetAllowedCameraModes();

        public abstract void SetCurrentCameraMode(CameraMode cameraMode);

        /// <summary>
        /// C# takes default arguments from the declaration the call goes through, so a script
        /// calling via IGame that omits worldRadius always passes 10, whatever an override
        /// declares.
        /// </summary>
        public abstract void TriggerFireplosion(Vector2 worldPosition, float worldRadius = 10F);

        /// <summary>
        /// FireNodeType.Normal equals Default, which is 0, so leaving out the argument passes 0.
        /// </summary>
        public abstract void SpawnFireNode(Vector2 worldPosition, Vector2 velocity, FireNodeType fireNodeType = FireNodeType.Normal);

        public abstract void SpawnFireNodes(Vector2 worldPosition, int totalNodeCount, Vector2 baseVelocity, float expandVelocity, float randomVelocity, FireNodeType fireNodeType = FireNodeType.Normal);

        public abstract void SpawnFireNodes(Vector2 worldPosition, int totalNodeCount, float expandVelocity, FireNodeType fireNodeType = FireNodeType.Normal);

        public abstract void SetCameraArea(IObject obj);

        public abstract void SetCameraArea(Area area);

        public abstract Area GetCameraArea();

        public abstract Area GetBorderArea();

        /// <summary>
        /// The integer sides come in the same order as the Area constructor, top, left, bottom,
        /// right; SetBorderArea below uses that order too.
        /// </summary>
        public abstract void SetCameraArea(int top, int left, int bottom, int right);

        public abstract void SetBorderArea(int top, int left, int bottom, int right);

        public abstract void SetBorderArea(Area area);

        public abstract void SetBorderArea(IObject obj);

        public abstract int GetWorldBottom();

        public abstract void SetWorldBottom(int height);

        public abstract void AddCameraFocus(IObject objectToFocus);

        public abstract void RemoveCameraFocus(IObject objectToUnfocus);

        public abstract void AddCameraFocus(IPlayer playerToFocus);

        public abstract void RemoveCameraFocus(IPlayer playerToUnfocus);

        /// <summary>
        /// Returns BaseObject, the common base of IObject, so each element may need a type check or
        /// cast before use.
        /// </summary>
        public abstract BaseObject[] GetFocusedCameraObjects();

        public abstract void ClearCameraFocusObjects();

        public abstract void WriteToConsole(string text);

        public abstract void ShowPopupMessage(string message);

        /// <summary>
        /// Color here is the script interface's own struct; Color.White gives 255,255,255 with
        /// alpha 255.
        /// </summary>
        public abstract void ShowPopupMessage(string message, Color color);

        public abstract void HidePopupMessage();

        public abstract IUser[] GetActiveUsers();

        public abstract IUser GetActiveUser(int userIdentifier);

        public abstract void TriggerExplosion(Vector2 worldPosition);

        public abstract float TotalElapsedGameTime { get; }

        public abstract void SetGameOver(string gameOverText);

        public abstract MapType GetMapType();

        public abstract void SetMapType(MapType gameType);

        public abstract bool IsGameOver { get; }

        public abstract string MapName { get; }

        public abstract string MapAuthor { get; }

        public abstract bool StartupSequenceEnabled { get; set; }

        public abstract bool DeathSequenceEnabled { get; set; }
    }
}
