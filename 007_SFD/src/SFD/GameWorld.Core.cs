/*
 * Builds a game world and runs it. The world has two Box2D worlds, collections of objects, bodies,
 * players and timers, and lookups over them. The static UpdateGameWorld turns elapsed time into
 * whole fixed-size chunks, caps them at five, and adapts the chunk rate between 30 and 60 per
 * second. Update advances the world by one chunk, and its isFirst and isLast flags let per-cycle
 * work run once. Several steps depend on the owner: some run only on the server or a local game,
 * others only where something is drawn. Dispose tears everything down once and marks the world
 * disposed, after which Update does nothing.
 */
using System;
using System.Collections.Generic;
using Box2D.XNA;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Fire;
using SFD.Gibbing;
using SFD.Objects;
using SFD.Projectiles;
using SFD.Tiles;

namespace SFD
{
    /// <summary>
    /// Represents the physical game world: construction, the update cycle and the world's lookups.
    /// </summary>
    public partial class GameWorld
    {
        #region Constants
        /// <summary>
        /// Explosion radius in world units
        /// </summary>
        public const float EXPLOSION_WORLD_RADIUS = 40f;
        /// <summary>
        /// Time in ms an explosion keeps affecting newly created objects
        /// </summary>
        public const float RECENT_EXPLOSION_LIFETIME = 50f;
        /// <summary>
        /// Fixed update rate of the world (updates per second)
        /// </summary>
        public const float UPDATE_FPS = 60f;
        /// <summary>
        /// At most five chunks run per call; time beyond that is dropped rather than caught up.
        /// </summary>
        private const int MAX_UPDATE_ITERATIONS = 5;
        /// <summary>
        /// Number of render categories given to SFDRenderCategories in the constructor.
        /// </summary>
        private const int TOTAL_RENDER_CATEGORIES = 30;
        /// <summary>
        /// Gravity of both Box2D worlds, acting along negative y.
        /// </summary>
        private static readonly Vector2 GRAVITY = new Vector2(0f, -26f);
        #endregion

        #region Nested types
        /// <summary>
        /// The map type stored in the world property World_MapType.
        /// </summary>
        public enum WorldMapType
        {
            /// <summary>
            /// The values are MapType's own, so casts between the two enums keep their meaning.
            /// </summary>
            Map = MapType.Versus,
            Editor = MapType.Custom
        }

        /// <summary>
        /// Settings of a Box2D step and of the debug drawing.
        /// </summary>
        public class Box2DSettings
        {
            /// <summary>
            /// One 60th of a second by default. Update overwrites it before each step with that
            /// update's slowed time in seconds.
            /// </summary>
            public float timeStep = 1f / UPDATE_FPS;
            public int velocityIterations = 8;
            public int positionIterations = 3;
            /// <summary>
            /// ToggleDrawShapes changes drawShapes and clears b2_flagsSet so the new value is
            /// applied again.
            /// </summary>
            public uint drawShapes = 1;
            public uint drawJoints = 1;
            public uint drawAABBs = 0;
            public uint drawPairs = 0;
            public uint drawCOMs = 0;
        }

        /// <summary>
        /// Debug drawing of the Box2D world (shapes and strings are collected and drawn at the end).
        /// </summary>
        public class Box2DDebugDraw : DebugDraw
        {
            /// <summary>
            /// A string held by DrawString until FinishDrawString draws it.
            /// </summary>
            private struct DebugString
            {
                public int X;
                public int Y;
                public Color Color;
                public string Text;
            }

            private List<DebugString> m_strings = new List<DebugString>();
            /// <summary>
            /// Endpoints stored in pairs: segment i runs from entry 2i to entry 2i+1, and its
            /// colour is m_segmentColors[i].
            /// </summary>
            private List<Vector2> m_segments = new List<Vector2>();
            private List<Color> m_segmentColors = new List<Color>();

            public override void DrawSegment(Vector2 p1, Vector2 p2, Color color)
            {
                m_segments.Add(p1);
                m_segments.Add(p2);
                m_segmentColors.Add(color);
            }

            public override void DrawPolygon(Vector2[] vertices, int count, Color color)
            {
                for (int i = 0; i < count; i++)
                {
                    // The modulo closes the outline by linking the last vertex back to vertex 0;
                    // with 4 vertices, segment 3 runs from vertex 3 to vertex 0.
                    this.DrawSegment(vertices[i], vertices[(i + 1) % count], color);
                }
            }

            public override void DrawSolidPolygon(Vector2[] vertices, int count, Color color)
            {
                // Filled polygons are drawn as outlines only.
                this.DrawPolygon(vertices, count, color);
            }

            public override void DrawCircle(Vector2 center, float radius, Color color)
            {
                // Circles are drawn as a 12-sided polygon, each side spanning 30 degrees.
                const int SEGMENTS = 12;
                for (int i = 0; i < SEGMENTS; i++)
                {
                    float a1 = MathHelper.TwoPi * i / SEGMENTS;
                    float a2 = MathHelper.TwoPi * (i + 1) / SEGMENTS;
                    this.DrawSegment(center + radius * new Vector2((float)Math.Cos(a1), (float)Math.Sin(a1)), center + radius * new Vector2((float)Math.Cos(a2), (float)Math.Sin(a2)), color);
                }
            }

            public override void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color)
            {
                this.DrawCircle(center, radius, color);
                // Adds a line from the centre along axis, one radius long.
                this.DrawSegment(center, center + radius * axis, color);
            }

            public void DrawString(int x, int y, Color color, string text)
            {
                m_strings.Add(new DebugString() { X = x, Y = y, Color = color, Text = text });
            }

            /// <summary>
            /// Draws the collected segments (Box2D coordinates) as lines on the screen.
            /// </summary>
            public void FinishDrawShapes()
            {
                // Nothing is drawn without the game's sprite batch or the white pixel, but the
                // lists are cleared either way, so segments never pile up across frames.
                SpriteBatch spriteBatch = GameSFD.Handle.m_spriteBatch;
                if (m_segments.Count > 0 && spriteBatch != null && Constants.WhitePixel != null)
                {
                    // Opens and closes its own batch, whereas FinishDrawString needs one already
                    // open.
                    spriteBatch.Begin();
                    for (int i = 0; i < m_segmentColors.Count; i++)
                    {
                        Vector2 a = Camera.ConvertBox2DToScreen(m_segments[i * 2]);
                        Vector2 b = Camera.ConvertBox2DToScreen(m_segments[i * 2 + 1]);
                        Vector2 d = b - a;
                        // Each segment is the white pixel rotated to the segment's screen angle
                        // and stretched along x to its screen length, giving a line one pixel
                        // thick.
                        spriteBatch.Draw(Constants.WhitePixel, a, null, m_segmentColors[i], (float)Math.Atan2(d.Y, d.X), Vector2.Zero, new Vector2(d.Length(), 1f), SpriteEffects.None, 0f);
                    }
                    spriteBatch.End();
                }
                m_segments.Clear();
                m_segmentColors.Clear();
            }

            /// <summary>
            /// Draws the collected strings (call inside a SpriteBatch Begin/End).
            /// </summary>
            public void FinishDrawString()
            {
                SpriteBatch spriteBatch = GameSFD.Handle.m_spriteBatch;
                if (spriteBatch != null)
                {
                    foreach (DebugString s in m_strings)
                    {
                        Constants.DrawString(spriteBatch, Constants.Font1, s.Text, new Vector2(s.X, s.Y), s.Color);
                    }
                }
                // Cleared even when nothing could be drawn.
                m_strings.Clear();
            }
        }
        #endregion

        #region Fields
        private GameSFD m_game;
        private Player m_me;
        private ObjectWorld m_objectWorldData;

        /// <summary>
        /// Only the active world gets the contact listener in the constructor; both worlds are
        /// stepped together and can be queried by area.
        /// </summary>
        internal World b2_world_active;
        internal World b2_world_background;
        internal Box2DSettings b2_settings;
        internal Box2DDebugDraw b2_debugDraw;
        /// <summary>
        /// False means the debug draw flags have to be applied again.
        /// </summary>
        internal bool b2_flagsSet;
        private WorldContactListener m_contactListener;
        private FixtureDef m_fd;
        private BodyDef m_bd;

        /// <summary>
        /// Created by ClearMultiPacket, which the constructor calls only for a server or client
        /// with a network connection.
        /// </summary>
        private NetOutgoingMessage m_multiPacket;
        private List<Player> m_kickPlayersList = new List<Player>();
        private List<Player> m_meleePlayersList = new List<Player>();
        /// <summary>
        /// Maps a kicked object's ID to the object ID of the player who kicked it last.
        /// </summary>
        private Dictionary<int, int> m_kickedObjects = new Dictionary<int, int>();
        /// <summary>
        /// Objects flying as missiles; UpdateMissileObjects checks them every update until they
        /// rest or are removed.
        /// </summary>
        private List<ObjectData> m_missileUpdateObjects = new List<ObjectData>();
        private List<ObjectData> m_clientHeathChecks = new List<ObjectData>();
        private int m_projectileWorldId = 0;

        private List<ExplosionData> m_recentExplosions = new List<ExplosionData>();
        private Queue<Tuple<Vector2, float, bool>> m_queuedExplosions = new Queue<Tuple<Vector2, float, bool>>();
        /// <summary>
        /// Reset to zero at the first update of each cycle.
        /// </summary>
        private int m_explosionsTriggeredThisCycle = 0;

        private Dictionary<int, HashSet<SFDGameScriptInterface.BaseObject>> m_activatedTriggers = new Dictionary<int, HashSet<SFDGameScriptInterface.BaseObject>>();
        private Dictionary<int, HashSet<SFDGameScriptInterface.BaseObject>> m_queuedTriggersWithSenders = new Dictionary<int, HashSet<SFDGameScriptInterface.BaseObject>>();
        /// <summary>
        /// Triggers waiting, each with its sender, until the first update of the next cycle runs
        /// them.
        /// </summary>
        private Queue<Pair<ObjectTriggerBase, SFDGameScriptInterface.BaseObject>> m_queuedTriggers = new Queue<Pair<ObjectTriggerBase, SFDGameScriptInterface.BaseObject>>();

        private List<int> m_createdFireNodes;
        private HashSet<int> m_removedFireNodes;

        private List<ObjectImpulsePoints> m_objectImpulsePointsList;
        private Dictionary<ObjectData, ObjectImpulsePoints> m_objectImpulsePointsDictionary;
        private GenericClassPool<ObjectImpulsePoints> m_objectImpulsePointsPool;
        private ObjectGibbGroups m_gibbingObjectGroups;
        private Dictionary<Fixture, float> m_gibForces = new Dictionary<Fixture, float>();
        private int m_gibbingCurrentFrameCounter = 0;
        private float m_gibbingImpulseSlowmotionModifier = 1f;

        private Dictionary<int, NetMessage.PlayerUpdateMetaData.Data> m_queuedPlayerMetaDataUpdates = new Dictionary<int, NetMessage.PlayerUpdateMetaData.Data>();
        private Dictionary<int, Queue<NetMessage.PlayerReceiveItem.Data>> m_queuedPlayerReceiveItemUpdates = new Dictionary<int, Queue<NetMessage.PlayerReceiveItem.Data>>();
        private PlayerSyncTransformData m_positionUpdatePlayerSyncTransformData;

        private Dictionary<ushort, List<ObjectData>> m_groupSyncCreatedObjects = new Dictionary<ushort, List<ObjectData>>();
        private Dictionary<int, Queue<ObjectDataSyncedMethod>> m_storedObjectDataSyncedMethods;
        private Dictionary<string, string> m_sessionDataEntries;
        private Dictionary<float, float> m_elapsedTotalTimeTimestamps;

        private string m_script = "";
        private static string m_scriptFooter = "\r\n}\r\n}\r\n";
        private bool m_failedScriptCompilation = false;
        private HashSet<string> m_failedScriptMethods;
        private List<ScriptCallbackEvent> m_scriptRegisteredUpdateCallbacks;

        private CameraMode m_allowedCameraModes = CameraMode.Static | CameraMode.Dynamic;
        private AABB m_cameraAABB;
        private AABB m_currDynamicArea;
        private AABB m_currDynamicTargetArea;
        private Vector2 m_currDynamicLowerBoundChange;
        private Vector2 m_currDynamicUpperBoundChange;
        private float m_currDynamicTimeLeft = 0f;
        private float m_currDynamicTargetSpeed = 0f;
        private DateTime m_lastCalculatedCameraAreaTime = DateTime.MinValue;

        private AABB m_worldCurrentDrawZone;
        private AABB m_worldRedrawZoneInner;
        private AABB m_worldRedrawZoneOuter;
        private AABB m_worldCurrentFarBGDrawZone;
        private double m_drawingBox2DSimulationTimestepOver = 0.0;
        private double m_drawingBox2DSimulationTimestepOverBase = 0.0;
        private double m_drawingBox2DSimulationTimestepOverModifier = 1.0;
        private double m_drawingBox2DSimulationTimestepOverLastNetTime = 0.0;
        private double m_lastUpdateTime = 0.0;
        private Color m_fogColor = Color.Transparent;

        private GUIElements m_userGUIElements;
        private VictoryText m_victoryText;
        private VoteCounter m_voteCounter;
        private StartupSequence m_startupText;
        private bool m_startupSequenceEnabled = true;
        private bool m_deathSequenceEnabled = true;
        private string m_deathText = "";
        private bool m_deathTextBlink = false;
        private float m_deathTextBlinkTimer = 0f;
        private bool m_suddenDeathBlink = false;
        private float m_suddenDeathBlinkTimer = 0f;
        /// <summary>
        /// Countdown in ms to the next one-second step of the game-over time.
        /// </summary>
        private float m_nextTimeUpdate = 0f;
        private int m_timerTickLastSecond = -1;
        private float m_timerTickPitch = 0f;
        private Texture2D m_transitionCircle;
        private bool m_showTransition = false;
        private float m_transitionRadius = 0f;
        private Point m_transitionScreenCenter;
        /// <summary>
        /// When set, the next UpdateGameOver call after its countdown ends the game-over wait.
        /// </summary>
        private bool m_restartInstant = false;

        private GameTimerMain m_mainTimer;
        private GameTimerSuddenDeath m_suddenDeathTimer;
        #endregion

        #region Properties
        internal GameOverResultData GameOverData { get; private set; }
        public bool GameOverSignalSent { get; set; }
        public bool FirstUpdateIsRun { get; private set; }
        public Dictionary<int, GameTimer> Timers { get; private set; }
        public List<UserScriptBridge> UserScriptBridges { get; private set; }
        public ushort EditGroupID { get; set; }

        /// <summary>
        /// Gets the time in seconds the drawing is ahead of the last Box2D step (used to extrapolate drawn positions).
        /// </summary>
        public float DrawingBox2DSimulationTimestepOver
        {
            // Kept as a double and returned as a float.
            get { return (float)m_drawingBox2DSimulationTimestepOver; }
        }

        public CameraMode GetCameraMode
        {
            get { return GameWorld.m_cameraMode; }
        }

        /// <summary>
        /// Gets the main timer, or the sudden death timer when it runs.
        /// </summary>
        public GameTimer PrimaryTimer
        {
            get
            {
                // A disposed sudden death timer falls back to the main timer. One that is over but
                // not yet disposed is still returned.
                if (m_suddenDeathTimer != null && !m_suddenDeathTimer.Disposed)
                {
                    return m_suddenDeathTimer;
                }
                return m_mainTimer;
            }
        }

        public bool SuddenDeathActive
        {
            // Unlike PrimaryTimer, this counts a sudden death timer that is over as not active.
            get { return m_suddenDeathTimer != null && !m_suddenDeathTimer.Disposed && !m_suddenDeathTimer.IsOver; }
        }
        #endregion

        #region Construction
        public GameWorld(GameSFD game, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            // Each new world first increments the static counter, so a counter at 2 gives WorldNr
            // 3 and WorldID "GameWorld3".
            m_uniqueGameWorldID++;
            this.WorldNr = m_uniqueGameWorldID;
            this.WorldID = "GameWorld" + m_uniqueGameWorldID;
            m_game = game;
            this.GameOwner = gameOwner;
            this.IDCounter = idCounter;

            // Both worlds use the same gravity and share one debug draw; only the active world
            // gets the contact listener.
            this.b2_world_active = new World(GRAVITY, true);
            this.b2_world_background = new World(GRAVITY, true);
            m_contactListener = new WorldContactListener(this);
            this.b2_world_active.ContactListener = m_contactListener;
            this.b2_settings = new Box2DSettings();
            this.b2_debugDraw = new Box2DDebugDraw();
            this.b2_world_active.DebugDraw = this.b2_debugDraw;
            this.b2_world_background.DebugDraw = this.b2_debugDraw;
            this.b2_flagsSet = false;

            //Default areas (top, left, bottom, right) until the world's properties set them
            this.BoundsWorld = new Area(1000f, -1000f, -1000f, 1000f);
            // Camera and borders span half of the world's default size: 1000 units each way
            // against 2000.
            this.BoundsCamera = new Area(500f, -500f, -500f, 500f);
            this.BoundsBorders = new Area(500f, -500f, -500f, 500f);
            this.RenderCategories = new SFDRenderCategories<ObjectData>(TOTAL_RENDER_CATEGORIES, 0);
            this.Players = new List<Player>();
            this.BringPlayerToFront = new List<Player>();
            this.PlayerSpawnPoints = new List<Vector2>();
            this.DynamicObjects = new Dictionary<int, ObjectData>();
            this.StaticObjects = new Dictionary<int, ObjectData>();
            this.DynamicBodies = new Dictionary<int, BodyData>();
            this.StaticBodies = new Dictionary<int, BodyData>();
            this.CustomIDTableLookup = new Dictionary<string, int>();
            this.SyncedTileAnimations = new Dictionary<string, TileAnimation>();
            this.Timers = new Dictionary<int, GameTimer>();
            this.UserScriptBridges = new List<UserScriptBridge>();
            this.ScriptBridge = new GameWorldScriptBridge(this);
            this.GameEffects = new GameEffects();
            this.WeaponSpawnManagerOLD = new WeaponSpawnManagerOLD();
            this.SlowmotionHandler = new SlowmotionHandler(this);
            this.NewObjectsCollection = new NewObjectCollection();
            this.GameOverData = new GameOverResultData(gameOwner);

            this.ObjectCleanUpdates = new List<ObjectData>();
            this.ObjectUpdateCycleUpdates = new List<ObjectData>();
            this.ObjectUpdateCycleUpdatesToAdd = new List<ObjectData>();
            this.ObjectUpdateCycleUpdatesToRemove = new List<ObjectData>();
            this.CheckActivateOnStartupObjects = new List<ObjectData>();
            this.Projectiles = new List<Projectile>();
            this.NewProjectiles = new List<Projectile>();
            this.OldProjectiles = new List<int>();
            this.RemovedProjectiles = new List<Projectile>();
            this.Portals = new List<GameWorldPortal>();
            this.PortalsObjectsToKeepTrackOf = new List<ObjectData>();
            this.ObjectSyncedPositionUpdates = new List<BodyData>();
            this.ObjectForcedPositionUpdates = new List<BodyData>();
            this.ObjectPositionUpdates = new Dictionary<Body, ObjectPositionUpdateInfo>();
            this.ObjectPropertyValuesToSend = new List<ObjectPropertyInstance>();
            this.WaterZones = new List<ObjectData>();
            this.CameraFocusObjects = new List<ObjectData>();
            this.CameraFocusPoints = new List<Tuple<Vector2, float>>();
            this.EditSelectedObjects = new List<ObjectData>();
            this.EditPreviewObjects = new List<ObjectData>();
            this.EditHighlightObjectsOnce = new List<ObjectData>();

            m_createdFireNodes = new List<int>();
            m_removedFireNodes = new HashSet<int>();
            this.CreateFireGrid();
            this.InitializeGibbingData();

            // The world's own object, of type WORLD. It gets this world before InitializeBase,
            // GetObjectDataByID also finds it, and its Properties become PropertiesWorld.
            m_objectWorldData = (ObjectWorld)ObjectData.CreateNew(new ObjectDataStartParams(0, 0, 0, "WORLD", gameOwner));
            m_objectWorldData.SetGameWorld(this);
            m_objectWorldData.InitializeBase();
            this.PropertiesWorld = m_objectWorldData.Properties;

            // The main timer starts at 0 ms and is registered under its own ID, so
            // UpdateCreateAndCheckTimer finds it.
            m_mainTimer = new GameTimerMain(0f, this);
            this.Timers.Add(m_mainTimer.ID, m_mainTimer);

            this.ElapsedTotalTime = 0f;
            this.FirstUpdateIsRun = false;
            this.GameOverSignalSent = false;

            // The GUI is loaded only where something is drawn: never on the server, and only with
            // a game.
            if (gameOwner != GameOwnerEnum.Server && game != null)
            {
                this.LoadGUI();
            }

            //The message collecting the world's small updates until they are sent together
            if (game != null && (gameOwner == GameOwnerEnum.Server ? game.Server != null && game.Server.NetServer != null : gameOwner == GameOwnerEnum.Client && game.Client != null && game.Client.NetClient != null))
            {
                // Reached only for a server with a NetServer or a client with a NetClient; a local
                // world never gets a packet.
                this.ClearMultiPacket();
            }
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs the world updates for the time that has passed, in fixed chunks of 1000/CurrentUpdateFPS ms.
        /// The time that does not fill a chunk is kept for the next call.
        /// </summary>
        /// <param name="elapsedTimeMS">Time in ms since values.UpdateThreadTimeLastValue</param>
        /// <param name="values">The update values of the caller</param>
        /// <param name="run">Runs the given number of iterations of the given chunk size, returns the ms it took</param>
        public static void UpdateGameWorld(float elapsedTimeMS, GameWorldUpdateValues values, UpdateGameWorldRun run)
        {
            // The first call, or one with negative elapsed time, only records the current time as
            // the starting point, and no update runs.
            if (values.UpdateThreadTimeLastValue <= 0f || elapsedTimeMS < 0f)
            {
                values.UpdateThreadTimeLastValue = values.UpdateThreadTime;
                return;
            }

            if (values.CurrentUpdateFPS <= 0f)
            {
                // A rate of zero or less is reset to 60, so the chunk size below stays finite.
                values.CurrentUpdateFPS = UPDATE_FPS;
            }
            float chunkSizeTime = 1000f / values.CurrentUpdateFPS;
            // Only whole chunks run. At 60 per second a chunk is 16.67 ms, so 40 ms elapsed gives
            // 2 iterations. The start then moves by 33.33 ms, leaving 6.67 ms for the next call.
            int iterations = (int)(elapsedTimeMS / chunkSizeTime);
            if (iterations <= 0)
            {
                // With less than one chunk, nothing runs and the starting point stays, so elapsed
                // time keeps adding up until a chunk fits.
                return;
            }

            if (iterations > MAX_UPDATE_ITERATIONS)
            {
                //Too far behind: drop the time that can not be caught up
                iterations = MAX_UPDATE_ITERATIONS;
                // Sets the start so exactly five chunks lie before now. For example, 200 ms behind
                // at 60 per second gives 12 chunks, which are cut to 5; the older 116.67 ms are
                // skipped, and the line below then lands the start exactly on the current time.
                values.UpdateThreadTimeLastValue = values.UpdateThreadTime - iterations * chunkSizeTime;
            }

            float time = iterations * chunkSizeTime;
            values.CurrentUpdateIterations = iterations;
            values.CurrentUpdateIterationTime = chunkSizeTime;
            float runTime = run(iterations, chunkSizeTime, time);
            // The start moves by the time that was run, not by the time measured, which is how the
            // leftover part of a chunk carries over.
            values.UpdateThreadTimeLastValue += time;

            //Lower the update rate when the updates can't keep up, raise it again when they can
            if (runTime > time && values.CurrentUpdateFPS > 30f)
            {
                // Steps of 5 within 30 to 60. A run that took longer than the time it covered
                // drops 60 to 55. A run taking under half of it raises the rate back by 5 on that
                // call.
                values.CurrentUpdateFPS = Math.Max(30f, values.CurrentUpdateFPS - 5f);
            }
            else if (runTime < time * 0.5f && values.CurrentUpdateFPS < UPDATE_FPS)
            {
                values.CurrentUpdateFPS = Math.Min(UPDATE_FPS, values.CurrentUpdateFPS + 5f);
            }
        }

        /// <summary>
        /// Runs one update of the world.
        /// </summary>
        /// <param name="ms">The time of this update in ms</param>
        /// <param name="totalMs">The time of all updates run in this cycle</param>
        /// <param name="isLast">Whether this is the last update of the cycle</param>
        /// <param name="isFirst">Whether this is the first update of the cycle</param>
        public void Update(float ms, float totalMs, bool isLast, bool isFirst)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // In edit mode with physics stopped, the world stands still. Only the last update of a
            // cycle moves the debug mouse, and never on a server.
            if (this.EditMode && !this.EditPhysicsRunning)
            {
                if (isLast && this.GameOwner != GameOwnerEnum.Server)
                {
                    this.UpdateDebugMouse();
                }
                return;
            }

            this.SlowmotionHandler.Progress(ms);
            float slowmotion = this.SlowmotionHandler.SlowmotionModifier;
            // The world runs on slowed time, msSlow, while ms stays real time. For example, 16.67
            // ms at a modifier of 0.5 advances ElapsedTotalTime by 8.33 ms.
            float msSlow = ms * slowmotion;
            this.ElapsedTotalTime += msSlow;
            // This update's modifier is kept for the gibbing impulse code.
            m_gibbingImpulseSlowmotionModifier = slowmotion;

            if (isFirst)
            {
                // Once per cycle: the explosion counter resets, then position updates, queued
                // explosions, the ageing of recent explosions by the whole cycle's time, and
                // queued triggers run in this order.
                m_explosionsTriggeredThisCycle = 0;
                this.HandlePositionUpdates();
                this.HandleQueuedExplosions();
                this.UpdateRecentExplosions(totalMs);
                this.HandleQueuedTriggers();
            }

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Startup activation checks run only on the server or in a local game.
                this.HandleCheckActivateOnStartupObjects();
            }

            //Players: the bots' input once per cycle, then the held keys around each update
            for (int i = this.Players.Count - 1; i >= 0; i--)
            {
                Player player = this.Players[i];
                // Removed players stay in the list but get no update.
                if (!player.IsRemoved)
                {
                    if (isFirst && this.GameOwner != GameOwnerEnum.Client)
                    {
                        // Bots get the whole cycle's time once per cycle, and never on a client.
                        player.UpdateAI(totalMs);
                    }
                    player.HandlePlayerKeyHoldingPreUpdateEvent();
                    // Players get both slowed and real time for this update.
                    player.Update(msSlow, ms);
                    player.HandlePlayerKeyHoldingPostUpdateEvent();
                }
            }
            this.MeleeKickUpdate();

            //Physics
            this.UpdateObjectBeforeBox2DStep(msSlow / 1000f);
            foreach (Player player in this.Players)
            {
                player.StepPlayerPreBox2DAction(msSlow / 1000f);
            }
            // The step length follows the slowmotion modifier: 16.67 ms at full speed steps Box2D
            // by 0.0167 s, and at half speed by about 0.0083 s.
            this.b2_settings.timeStep = msSlow / 1000f;
            this.Step(this.b2_settings);
            foreach (Player player in this.Players)
            {
                if (!player.IsRemoved)
                {
                    player.StepPlayerPostBox2DAction();
                }
            }
            this.HandleImpulsePoints();

            //Objects, projectiles, fire, portals, effects
            this.HandleObjectUpdateCycle(msSlow);
            this.UpdateMissileObjects();
            this.UpdateAllProjectiles(msSlow, isFirst);
            this.UpdateFireGrid(msSlow);
            this.UpdatePortals();
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Weapons are spawned only on the server or in a local game; effects are updated
                // only where they are drawn, never on the server.
                this.WeaponSpawnManager.Update(msSlow, this);
                this.WeaponSpawnManagerOLD.Update(msSlow);
            }
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                this.GameEffects.Update(msSlow);
            }

            //Timers
            foreach (GameTimer timer in new List<GameTimer>(this.Timers.Values))
            {
                timer.Update(msSlow);
            }

            //Scripts
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Script update callbacks run only on the server or in a local game.
                this.RunScriptUpdateCallbacks();
            }

            // Runs after all of this update's object, projectile, timer and script work.
            this.HandleObjectCleanCycle();

            if (isLast)
            {
                foreach (Player player in this.Players)
                {
                    // Both arguments are the whole cycle's time.
                    player.PostUpdate(totalMs, totalMs);
                }
                if (this.GameOwner == GameOwnerEnum.Server)
                {
                    this.SendObjectPropertyValues();
                }
                if (this.GameOwner == GameOwnerEnum.Client)
                {
                    this.CheckClientHealthChecks();
                }
                m_lastUpdateTime = totalMs * 1000.0;
                m_drawingBox2DSimulationTimestepOverLastNetTime = NetTime.Now;
                // Set only at the end of a cycle's last update.
                this.FirstUpdateIsRun = true;
            }
        }

        /// <summary>
        /// Steps the Box2D worlds with the settings' timestep.
        /// </summary>
        internal void Step(Box2DSettings settings)
        {
            // Both worlds step with the same time and iteration counts.
            float timeStep = settings.timeStep;
            this.b2_world_active.Step(timeStep, settings.velocityIterations, settings.positionIterations);
            this.b2_world_background.Step(timeStep, settings.velocityIterations, settings.positionIterations);
        }

        /// <summary>
        /// Sets whether the Box2D shapes are debug drawn (the debug draw flags are set again on the next draw).
        /// </summary>
        internal void ToggleDrawShapes(int drawShapes)
        {
            this.b2_settings.drawShapes = (uint)drawShapes;
            this.b2_flagsSet = false;
        }

        /// <summary>
        /// Updates the game over state: counts down the time until the next map once the game is over.
        /// </summary>
        public void UpdateGameOver(float ms)
        {
            // Clients run none of this; they show the game over from the server's signal.
            if (this.GameOwner == GameOwnerEnum.Client)
            {
                return;
            }

            if (!this.GameOverData.IsOver)
            {
                // Until the game is over, each call has UpdateGameOverData check the state, and
                // nothing counts down.
                this.UpdateGameOverData(false);
                return;
            }

            if (!this.GameOverSignalSent && this.GameOwner == GameOwnerEnum.Server && m_game != null && m_game.Server != null)
            {
                //The clients show the game over and may vote for the next match (GameOverReadySignal)
                this.GameOverSignalSent = true;
                if (this.GameOverData.GameOverTimeLeft <= 0 && !this.GameOverData.GameOverTimeOrVotesDone)
                {
                    //A game over of its own (the last one standing) counts down as SetGameOver's does
                    this.GameOverData.GameOverTimeLeft = 10;
                }
                // Sent once per game over, because GameOverSignalSent is set first.
                m_game.Server.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.GameOverSignal, new GameOverResultUpdate(this.GameOverData)));
            }

            if (this.GameOverData.GameOverTimeOrVotesDone)
            {
                return;
            }

            // The first call takes a second off right away, since the countdown starts at 0. After
            // that, one second goes every 1000 ms. Adding 1000 instead of setting it keeps the
            // overshoot, so -16 becomes 984.
            m_nextTimeUpdate -= ms;
            if (m_nextTimeUpdate <= 0f)
            {
                m_nextTimeUpdate += 1000f;
                if (this.GameOverData.GameOverTimeLeft > 0)
                {
                    this.GameOverData.GameOverTimeLeft--;
                }
            }

            // Voting ends the wait only with a positive maximum: 3 of 4 votes is not enough, 4 of
            // 4 is, and a maximum of 0 never counts.
            bool votesDone = this.GameOverData.GameOverMaxVotes > 0 && this.GameOverData.GameOverVotes >= this.GameOverData.GameOverMaxVotes;
            if (this.GameOverData.GameOverTimeLeft <= 0 || votesDone || m_restartInstant)
            {
                // Once set, later calls return early at the check above.
                this.GameOverData.GameOverTimeOrVotesDone = true;
            }
        }

        /// <summary>
        /// Checks whether more than one team (or independent player) still has living players.
        /// </summary>
        internal bool CheckOpponentsRemaining()
        {
            // The first living player's team becomes the reference. Any later living player means
            // opponents remain if the reference is Independent or the player's team differs. For
            // example, two Independent players give true, two of the same team give false, and one
            // or no living player gives false.
            Team firstTeam = Team.Independent;
            int alive = 0;
            foreach (Player player in this.Players)
            {
                if (player.IsDead || player.IsRemoved)
                {
                    continue;
                }
                alive++;
                if (alive == 1)
                {
                    firstTeam = player.CurrentTeam;
                }
                else if (firstTeam == Team.Independent || player.CurrentTeam != firstTeam)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates, updates or removes a game timer from a server timer update.
        /// </summary>
        public void UpdateCreateAndCheckTimer(int id, int ms, bool remove)
        {
            GameTimer timer;
            // The timer stays null for an ID that isn't in the table.
            this.Timers.TryGetValue(id, out timer);
            if (remove)
            {
                // Removing an unknown ID does nothing.
                if (timer != null)
                {
                    this.Timers.Remove(id);
                    timer.Dispose();
                    // Clearing the reference makes PrimaryTimer fall back to the main timer.
                    if (timer == m_suddenDeathTimer) { m_suddenDeathTimer = null; }
                }
                return;
            }
            if (timer == null)
            {
                // The sudden death and main IDs create their own timer types and replace the
                // stored references; any other ID gets a plain GameTimer.
                if (id == GameTimer.SUDDEN_DEATH_TIMER)
                {
                    m_suddenDeathTimer = new GameTimerSuddenDeath(ms, this);
                    timer = m_suddenDeathTimer;
                }
                else if (id == GameTimer.MAIN_TIMER)
                {
                    m_mainTimer = new GameTimerMain(ms, this);
                    timer = m_mainTimer;
                }
                else
                {
                    timer = new GameTimer(id, this, ms, "");
                }
                this.Timers[id] = timer;
            }
            // New and existing timers alike take the server's remaining time.
            timer.UpdateTimeRemaining(ms);
        }

        private void HandleQueuedTriggers()
        {
            // Both sets are cleared every cycle, before the queue is handled.
            m_activatedTriggers.Clear();
            m_queuedTriggersWithSenders.Clear();
            // The count is taken first, so triggers queued while these run wait for the next cycle
            // instead of running now.
            int count = m_queuedTriggers.Count;
            for (int i = 0; i < count; i++)
            {
                Pair<ObjectTriggerBase, SFDGameScriptInterface.BaseObject> queued = m_queuedTriggers.Dequeue();
                // Triggers disposed or terminating since they were queued are dropped without
                // running.
                if (!queued.ItemA.IsDisposed && !queued.ItemA.TerminationInitiated)
                {
                    queued.ItemA.TriggerNode(queued.ItemB);
                }
            }
        }

        /// <summary>
        /// Called by the states each frame before the update; object colors are applied when they are set, so nothing is pending.
        /// </summary>
        public static void UpdatePendingColorUpdates(GameWorld gameWorld)
        {
        }

        public void PositionElements()
        {
            // The GUI exists only where the constructor loaded it, so on a server only the
            // transition circle is recalculated.
            if (m_userGUIElements != null)
            {
                m_userGUIElements.Load(m_game);
            }
            this.CalculateTransitionCicle();
        }
        #endregion

        #region Missiles and kicks
        /// <summary>
        /// Makes an object a missile (thrown, dropped or debris) that can hit players.
        /// </summary>
        public void AddMissileObject(ObjectData objectData, ObjectMissileStatus status, Player owner)
        {
            if (objectData == null || objectData.IsDisposed)
            {
                return;
            }
            // Existing missile data is reused; only its status, contact time and previous position
            // are reset.
            if (objectData.MissileData == null)
            {
                objectData.MissileData = new ObjectMissileData();
            }
            objectData.MissileData.Status = status;
            objectData.MissileData.ContactTime = 0f;
            objectData.MissileData.PrevPosition = objectData.Body.GetPosition();
            if (owner != null)
            {
                objectData.MissileData.IgnorePlayer(owner);
            }
            // An object is listed once, however often it is added.
            if (!m_missileUpdateObjects.Contains(objectData))
            {
                m_missileUpdateObjects.Add(objectData);
            }
        }

        public List<ObjectData> GetMissileUpdateObjects()
        {
            // A copy, so callers can't change the tracked list.
            return new List<ObjectData>(m_missileUpdateObjects);
        }

        /// <summary>
        /// Keeps missiles while they fly; a missile that has rested for a while is normal again.
        /// </summary>
        private void UpdateMissileObjects()
        {
            // Walked backwards so RemoveAt doesn't skip the entry after a removed one.
            for (int i = m_missileUpdateObjects.Count - 1; i >= 0; i--)
            {
                ObjectData od = m_missileUpdateObjects[i];
                if (od.IsDisposed || od.TerminationInitiated || od.MissileData == null || od.Body == null)
                {
                    m_missileUpdateObjects.RemoveAt(i);
                    continue;
                }
                ObjectMissileData missile = od.MissileData;
                if (missile.HitCooldown > 0f)
                {
                    // Counts down by a fixed 1000/60 ≈ 16.67 ms per call, regardless of the
                    // update's real or slowed time.
                    missile.HitCooldown -= 1000f / UPDATE_FPS;
                }
                missile.PrevPosition = od.Body.GetPosition();
                // A squared speed under 1 counts as resting.
                if (od.Body.GetLinearVelocity().LengthSquared() < 1f)
                {
                    missile.ContactTime += 1000f / UPDATE_FPS;
                    // After more than 500 ms of resting, about 30 calls in a row, the object stops
                    // being a missile. Any movement in between resets the time to 0.
                    if (missile.ContactTime > 500f)
                    {
                        od.MissileData = null;
                        m_missileUpdateObjects.RemoveAt(i);
                    }
                }
                else
                {
                    missile.ContactTime = 0f;
                }
            }
        }

        /// <summary>
        /// Remembers which player last kicked an object.
        /// </summary>
        public void TrackKickedObject(Player player, ObjectData objectData)
        {
            if (player == null || objectData == null)
            {
                return;
            }
            // A later kick by another player overwrites the entry.
            m_kickedObjects[objectData.ObjectID] = player.ObjectData.ObjectID;
        }
        #endregion

        #region Lookups
        public ObjectData GetObjectDataByID(int objectID)
        {
            ObjectData od;
            // Dynamic objects are searched first, then static ones, then the world's own object;
            // an unknown ID gives null.
            if (this.DynamicObjects.TryGetValue(objectID, out od) || this.StaticObjects.TryGetValue(objectID, out od))
            {
                return od;
            }
            if (m_objectWorldData != null && m_objectWorldData.ObjectID == objectID)
            {
                return m_objectWorldData;
            }
            return null;
        }

        public BodyData GetBodyDataByID(int bodyID)
        {
            BodyData bd;
            if (this.DynamicBodies.TryGetValue(bodyID, out bd) || this.StaticBodies.TryGetValue(bodyID, out bd))
            {
                return bd;
            }
            return null;
        }

        /// <summary>
        /// Enumerates the dictionaries lazily, dynamic objects before static ones, so they must not
        /// change while it is walked.
        /// </summary>
        private IEnumerable<ObjectData> AllObjects()
        {
            foreach (ObjectData od in this.DynamicObjects.Values)
            {
                yield return od;
            }
            foreach (ObjectData od in this.StaticObjects.Values)
            {
                yield return od;
            }
        }

        public List<ObjectData> GetObjectDataByMapObjectID(string mapObjectID)
        {
            List<ObjectData> list = new List<ObjectData>();
            foreach (ObjectData od in this.AllObjects())
            {
                // Map object IDs are compared ignoring case, and disposed objects are skipped.
                if (!od.IsDisposed && string.Equals(od.MapObjectID, mapObjectID, StringComparison.OrdinalIgnoreCase))
                {
                    list.Add(od);
                }
            }
            return list;
        }

        public List<ObjectData> GetObjectDataByGroupID(ushort groupID)
        {
            List<ObjectData> list = new List<ObjectData>();
            // Group 0 never matches anything and gives an empty list.
            if (groupID == 0)
            {
                return list;
            }
            foreach (ObjectData od in this.AllObjects())
            {
                if (!od.IsDisposed && od.GroupID == groupID)
                {
                    list.Add(od);
                }
            }
            return list;
        }

        public List<ObjectData> GetObjectDataByCustomID(string customID, bool includeRemoved)
        {
            List<ObjectData> list = new List<ObjectData>();
            int id;
            // The custom ID text is turned into its number through CustomIDTableLookup; an empty
            // or unknown text gives an empty list.
            if (string.IsNullOrEmpty(customID) || !this.CustomIDTableLookup.TryGetValue(customID, out id))
            {
                return list;
            }
            foreach (ObjectData od in this.AllObjects())
            {
                if (od.CustomID == id && (includeRemoved || (!od.IsDisposed && !od.TerminationInitiated)))
                {
                    list.Add(od);
                }
            }
            return list;
        }

        public ObjectData GetSingleObjectDataByCustomId(string customID)
        {
            List<ObjectData> list = this.GetObjectDataByCustomID(customID, false);
            // Returns the first match in dynamic-then-static order, or null.
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Gets the objects with a fixture overlapping the area (Box2D units).
        /// </summary>
        public List<ObjectData> GetObjectDataByArea(AABB area, bool includeBackground)
        {
            List<ObjectData> list = new List<ObjectData>();
            HashSet<ObjectData> found = new HashSet<ObjectData>();
            Func<Fixture, bool> callback = (Fixture fixture) =>
            {
                ObjectData od = ObjectData.Read(fixture);
                // found.Add is false for repeats, so an object with several fixtures, or found in
                // both worlds, is listed once. Returning true lets the query go on.
                if (od != null && !od.IsDisposed && found.Add(od))
                {
                    list.Add(od);
                }
                return true;
            };
            this.b2_world_active.QueryAABB(callback, ref area);
            if (includeBackground)
            {
                this.b2_world_background.QueryAABB(callback, ref area);
            }
            return list;
        }

        public Player GetPlayer(int objectID)
        {
            for (int i = 0; i < this.Players.Count; i++)
            {
                Player player = this.Players[i];
                if (player.ObjectData != null && player.ObjectData.ObjectID == objectID)
                {
                    return player;
                }
            }
            return null;
        }

        public Player GetPlayerByUserIdentifier(int userIdentifier)
        {
            for (int i = 0; i < this.Players.Count; i++)
            {
                // Removed players are skipped, and the first match wins.
                if (!this.Players[i].IsRemoved && this.Players[i].UserIdentifier == userIdentifier)
                {
                    return this.Players[i];
                }
            }
            return null;
        }

        public Team GetPlayerTeamByUserIdentifier(int userIdentifier)
        {
            Player player = this.GetPlayerByUserIdentifier(userIdentifier);
            // A missing player counts as Independent.
            return player == null ? Team.Independent : player.CurrentTeam;
        }

        public UserScriptBridge GetUserScriptBridge(int userIdentifier)
        {
            foreach (UserScriptBridge bridge in this.UserScriptBridges)
            {
                if (bridge.UserIdentifier == userIdentifier)
                {
                    return bridge;
                }
            }
            GameUser gameUser = this.GameInfo != null ? this.GameInfo.GetGameUserByUserIdentifier(userIdentifier) : null;
            // Without a listed bridge, a new one is made for the game user on each call and is not
            // stored. Without GameInfo or a matching user, the result is null.
            return gameUser != null ? new UserScriptBridge(this, gameUser) : null;
        }

        #endregion

        #region Session data
        /// <summary>
        /// Removes all session data entries.
        /// </summary>
        public void ClearSessionData()
        {
            // The entries may not exist yet, in which case nothing happens.
            if (m_sessionDataEntries != null)
            {
                m_sessionDataEntries.Clear();
            }
        }
        #endregion

        #region Body synchronization
        public void AddBodyToSync(BodyData bodyData)
        {
            // A body is listed once; null is ignored.
            if (bodyData != null && !this.BodiesToSync.Contains(bodyData))
            {
                this.BodiesToSync.Add(bodyData);
            }
        }

        public void RemoveBodyToSync(BodyData bodyData)
        {
            if (bodyData != null)
            {
                this.BodiesToSync.Remove(bodyData);
            }
        }
        #endregion

        #region Layers
        /// <summary>
        /// Gives a layer its tag holding the layer's property object.
        /// </summary>
        internal void SetLayerPropertiesData(int categoryIndex, int layerIndex)
        {
            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);
            // A layer that already has a tag keeps it, so repeated calls create one layer object.
            if (layer.Tag != null)
            {
                return;
            }
            // The far background category gets the far background tag; every other category gets
            // the plain one.
            SFDLayerTag tag = categoryIndex == (int)Category.TYPE.FBG ? new SFDLayerFarBGTag() : new SFDLayerTag();
            ObjectDataStartParams startParams = new ObjectDataStartParams(0, 0, 0, "WORLDLAYER", this.GameOwner);
            // The layer object is created with its layer and category as start arguments.
            startParams.args = new object[] { layer, (Category.TYPE)categoryIndex };
            tag.Object = ObjectData.CreateNew(startParams);
            tag.Object.SetGameWorld(this);
            layer.Tag = tag;
        }
        #endregion

        #region Script callbacks
        private ScriptCallbackEvent CreateScriptCallbackWrapper(SFDGameScriptInterface.Events.CallbackDelegate func)
        {
            // The delegate's target decides the wrapper: update callbacks and player death
            // callbacks get their own event types, and anything else gets the generic one. Each
            // wrapper records the running script instance and the current world time.
            object target = func.Target;
            if (target is SFDGameScriptInterface.Events.UpdateCallback)
            {
                return new ScriptCallbackEvent_Update(this.CurrentActiveScriptInstanceUniqueID, (SFDGameScriptInterface.Events.UpdateCallback)target, this.ElapsedTotalTime);
            }
            if (target is SFDGameScriptInterface.Events.PlayerDeathCallback)
            {
                return new ScriptCallbackEvent_PlayerDeath(this.CurrentActiveScriptInstanceUniqueID, (SFDGameScriptInterface.Events.PlayerDeathCallback)target, this.ElapsedTotalTime);
            }
            return new ScriptCallbackEvent(this.CurrentActiveScriptInstanceUniqueID, func, this.ElapsedTotalTime);
        }
        #endregion

        #region Dispose
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // A second call returns at once.
            if (this.IsDisposed)
            {
                return;
            }
            // Set first, so Update returns immediately from now on.
            this.IsDisposed = true;

            // Scripts stop before the players and objects they could reach are disposed.
            this.StopScripts();

            foreach (Player player in this.Players)
            {
                player.Dispose();
            }
            this.Players.Clear();

            // A copy of all objects is walked, and objects already disposed are skipped.
            foreach (ObjectData od in new List<ObjectData>(this.AllObjects()))
            {
                if (!od.IsDisposed)
                {
                    od.Dispose();
                }
            }
            this.DynamicObjects.Clear();
            this.StaticObjects.Clear();
            this.DynamicBodies.Clear();
            this.StaticBodies.Clear();
            this.RenderCategories.Clear();

            foreach (GameTimer timer in this.Timers.Values)
            {
                timer.Dispose();
            }
            this.Timers.Clear();

            this.GameEffects.Clear();
            this.DisposeFireGrid();
            this.DisposeGibbingData();
            m_missileUpdateObjects.Clear();
            m_recentExplosions.Clear();
            m_queuedExplosions.Clear();
            m_queuedTriggers.Clear();
            this.Projectiles.Clear();
            this.NewProjectiles.Clear();

            // The Box2D worlds and other references are dropped, so a disposed world holds none of
            // them.
            this.b2_world_active = null;
            this.b2_world_background = null;
            m_contactListener = null;
            m_me = null;
            m_objectWorldData = null;
            m_game = null;
        }
        #endregion
    }
}
