/*
 * Holds the helper types nested in GameWorld: countdown timers, script error parsing, editor
 * selection and undo history records, update timing, player collision scratch data, game-over
 * state and explosion hit testing. Each game timer counts down in Update, raises Changed when its
 * time, description or over-state changes, and calls TimerOver once when time reaches zero; the
 * main and sudden death timers also mark themselves over once GameWorld.GameOverData reports game
 * over. Only non-client owners end the game from a timer. ExplosionData classifies each object as
 * a damage hit, a shockwave hit or a miss. It compares the object's nearest surface point against
 * the explosion radius and against the boundary segment of the explosion line that brackets the
 * object's direction. AffectObject and AffectObjectFire act on that classification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Media;

using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Lidgren.Network;

namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Countdown in milliseconds that other code polls through Changed; this class sets Changed
        /// but never clears it.
        /// </summary>
        public class GameTimer
        {
            /// <summary>
            /// Passed as ID by GameTimerMain and GameTimerSuddenDeath respectively.
            /// </summary>
            public const int MAIN_TIMER = 1;
            public const int SUDDEN_DEATH_TIMER = 2;

            public GameWorld GameWorld { get; private set; }

            /// <summary>
            /// Update clamps this to 0 when it runs out; UpdateTimeRemaining stores any value as
            /// given, including negatives.
            /// </summary>
            private float m_timeRemainingMs;
            public TimeSpan TimeRemaining { get { return TimeSpan.FromMilliseconds(m_timeRemainingMs); } }
            public float TimeRemainingMs { get { return m_timeRemainingMs; } }
            public string Description { get; private set; }

            /// <summary>
            /// Set by every change of time, description or over-state; only code outside this class
            /// can reset it.
            /// </summary>
            public bool Changed { get; internal set; }

            /// <summary>
            /// Guards TimerOver so it runs at most once per expiry; only UpdateTimeRemaining with a
            /// positive value clears it again.
            /// </summary>
            internal bool IsOver { get; set; }
            public int ID { get; private set; }
            public bool Disposed { get; private set; }

            /// <summary>
            /// m_timeRemainingMs starts at 0 and Description at null, so a non-zero time or a
            /// non-null description leaves Changed true after construction. Both subclasses pass a
            /// non-null description, so a new main or sudden death timer always starts with Changed
            /// set.
            /// </summary>
            public GameTimer(int id, GameWorld gameWorld, float timeRemainingMs, string description)
            {
                ID = id;
                Disposed = false;
                GameWorld = gameWorld;
                IsOver = false;
                UpdateTimeRemaining(timeRemainingMs);
                UpdateDescription(description);
            }

            ~GameTimer()
            {
            }

            /// <summary>
            /// Subclass Update and TimerOver read GameWorld, so a disposed timer must not be
            /// updated or expired again.
            /// </summary>
            public virtual void Dispose()
            {
                Disposed = true;
                GameWorld = null;
            }

            /// <summary>
            /// Uses exact float comparison, so setting the same value leaves Changed untouched. A
            /// positive value re-arms the timer so TimerOver can fire again. Setting 0 leaves
            /// IsOver as it was, so a timer that was never over will not fire TimerOver from this
            /// call.
            /// </summary>
            public void UpdateTimeRemaining(float timeRemainingMs)
            {
                if (m_timeRemainingMs != timeRemainingMs)
                {
                    m_timeRemainingMs = timeRemainingMs;
                    this.Changed = true;
                    if(m_timeRemainingMs > 0f)
                    {
                        this.IsOver = false;
                    }
                }
            }

            public void UpdateDescription(string description)
            {
                if (this.Description != description)
                {
                    this.Description = description;
                    this.Changed = true;
                }
            }

            /// <summary>
            /// Example: with 100 ms left, Update(150) drops to -50, which is clamped to 0; IsOver
            /// and Changed are set and TimerOver runs. Later calls skip everything because the
            /// remaining time is no longer above zero.
            /// </summary>
            public virtual void Update(float ms)
            {
                if (m_timeRemainingMs > 0f)
                {
                    m_timeRemainingMs -= ms;
                    if (m_timeRemainingMs <= 0f)
                    {
                        m_timeRemainingMs = 0f;
                        if (!this.IsOver)
                        {
                            this.IsOver = true;
                            this.Changed = true;
                            TimerOver();
                        }
                    }
                }
            }

            /// <summary>
            /// Called when the timer ends (remaining time reaches zero); Only one time between resets.
            /// </summary>
            public virtual void TimerOver()
            {
            }
        }

        /// <summary>
        /// Timer with ID MAIN_TIMER whose expiry ends the game unless a sudden death timer exists.
        /// </summary>
        public class GameTimerMain : GameWorld.GameTimer
        {
            public GameTimerMain(float timeRemainingMs, GameWorld gameWorld)
                : base(GameTimer.MAIN_TIMER, gameWorld, timeRemainingMs, "Main timer")
            {

            }

            public override void Update(float ms)
            {
                base.Update(ms);
                // Marks the timer over without calling TimerOver; because IsOver is already true,
                // reaching zero afterwards also skips TimerOver.
                if (this.GameWorld.GameOverData.IsOver)
                {
                    this.IsOver = true;
                }
            }

            public override void TimerOver()
            {
                // Clients never end the game here. While m_suddenDeathTimer is non-null, running
                // out of main time ends nothing and leaves the decision to the sudden death timer.
                if (this.GameWorld.GameOwner != GameOwnerEnum.Client && this.GameWorld.m_suddenDeathTimer==null)
                {
                    this.GameWorld.SetGameOver(GameOverReason.TimesUp);
                }
            }

            public override void Dispose()
            {
                base.Dispose();
            }

        }

        /// <summary>
        /// Timer with ID SUDDEN_DEATH_TIMER; its expiry ends the game only when
        /// CheckOpponentsRemaining returns true.
        /// </summary>
        public class GameTimerSuddenDeath : GameWorld.GameTimer
        {
            public GameTimerSuddenDeath(float timeRemainingMs, GameWorld gameWorld)
                : base(GameTimer.SUDDEN_DEATH_TIMER, gameWorld, timeRemainingMs, "Sudden death timer")
            {

            }

            public override void Update(float ms)
            {
                // Same game-over shortcut as GameTimerMain: once the game is over the timer is
                // marked over and TimerOver will not run.
                base.Update(ms);
                if (this.GameWorld.GameOverData.IsOver)
                {
                    this.IsOver = true;
                }
            }

            public override void TimerOver()
            {
                // The gib flag is set before SetGameOver so it is already in place while the
                // game-over handling runs.
                if (this.GameWorld.GameOwner != GameOwnerEnum.Client && this.GameWorld.CheckOpponentsRemaining())
                {
                    this.GameWorld.GameOverData.GameOverGibOnTimesUp = true;
                    this.GameWorld.SetGameOver(GameOverReason.TimesUp);
                }
            }

            public override void Dispose()
            {
                base.Dispose();
            }

        }

        /// <summary>
        /// In a scripted game this exception is thrown when an error occurs.
        /// </summary>
        private class ScriptEventException
        {
            public Exception e;
            public string message;
            public string method;
            public string formattedStackTrace;
            /// <summary>
            /// Unwraps exactly one level of InnerException; the message and the stack trace both
            /// come from the unwrapped exception.
            /// </summary>
            public ScriptEventException(Exception e)
            {
                this.e = e;
                if (e.InnerException != null)
                {
                    this.e = e.InnerException;
                }
                this.message = this.e.Message;
                ParseMethodInfo();
            }

            /// <summary>
            /// Parses the stack trace to find the related information regarding the exception.
            /// </summary>
            private void ParseMethodInfo()
            {
                // Expects a thrown exception, so that StackTrace is non-null. When the script
                // prefix never occurs, method stays null and the full trace is kept unchanged.
                string stackTrace = this.e.StackTrace;
                // Example: for "   at SFDScript.GameScript.OnTick(Single)\r\n   at SFD.Foo()" the
                // prefix is found on the first line. The trace is cut at the next line break, so
                // method becomes "OnTick(Single)" and the formatted trace becomes "   at
                // OnTick(Single)".
                int indexOfScriptStack = stackTrace.LastIndexOf("SFDScript.GameScript.");

                if (indexOfScriptStack >= 0)
                {
                    // Collapses CRLF to LF so only single-character line breaks have to be
                    // searched for below.
                    stackTrace = stackTrace.Replace("\r\n", "\n");

                    int indexOfEndOfScriptStack = stackTrace.IndexOfAny(new char[] { '\n', '\r' }, indexOfScriptStack);
                    if (indexOfEndOfScriptStack == -1)
                    {
                        indexOfEndOfScriptStack = stackTrace.Length;
                    }
                    // Drops every line after the break found from the script frame position.
                    stackTrace = stackTrace.Remove(indexOfEndOfScriptStack);

                    // method is taken from the first remaining line, that is the top frame of the
                    // trimmed trace.
                    int endOfMethodName = stackTrace.IndexOfAny(new char[] { '\n', '\r' });
                    if (endOfMethodName == -1)
                    {
                        endOfMethodName = stackTrace.Length;
                    }

                    method = stackTrace.Substring(0, endOfMethodName);
                    while (method.StartsWith(" "))
                    {
                        method = method.Remove(0, 1);
                    }
                    if (method.StartsWith("at "))
                    {
                        method = method.Remove(0, "at ".Length);
                    }
                    if (method.StartsWith("SFDScript.GameScript."))
                    {
                        method = method.Remove(0, "SFDScript.GameScript.".Length);
                    }

                    // Line breaks are written back as CRLF, whatever style the original trace
                    // used.
                    stackTrace = stackTrace.Replace("\n", "\r\n");
                }

                this.formattedStackTrace = stackTrace;
                // Removes the namespace prefix wherever a space precedes it, which covers the text
                // after each "at ".
                this.formattedStackTrace = this.formattedStackTrace.Replace(" SFDScript.GameScript.", " ");
            }
        }

        
        /// <summary>
        /// Decides which objects a selection or query includes; CheckTargetIncluded applies its
        /// rules in a fixed order, and the first rule that matches wins.
        /// </summary>
        internal class SelectionFilter
        {
            public bool ExcludeEditorTiles { get; set; }
            public int SelfTarget { get; set; }
            public bool TargetSelf { get; set; }

            public HashSet<string> Targets { get; set; }
            public HashSet<string> AdditionalTargets { get; set; }

            public HashSet<int> ExcludedCategoryTypes { get; set; }

            public SelectionFilter()
            {
                this.Targets = new HashSet<string>();
                this.AdditionalTargets = new HashSet<string>();
                this.ExcludedCategoryTypes = new HashSet<int>();
                this.Clear();
            }

            /// <summary>
            /// Restores the defaults: no explicit targets, no exclusions, and TargetSelf true so
            /// SelfTarget has no effect until TargetSelf is turned off.
            /// </summary>
            public void Clear()
            {
                this.SelfTarget = 0;
                this.TargetSelf = true;
                this.ExcludeEditorTiles = false;
                this.Targets.Clear();
                this.AdditionalTargets.Clear();
                this.ExcludedCategoryTypes.Clear();
            }

            public bool CheckTargetIncluded(ObjectData objectData)
            {
                if (objectData == null)
                {
                    return false;
                }

                // Self exclusion is checked first, so it wins even over an explicit entry in
                // Targets.
                if (!this.TargetSelf && objectData.ObjectID == this.SelfTarget)
                {
                    return false;
                }

                // A non-empty Targets set is exclusive: only listed MapObjectIDs pass, and
                // AdditionalTargets, editor-tile and category rules are ignored.
                if (this.Targets.Count > 0)
                {
                    return this.Targets.Contains(objectData.MapObjectID);
                }

                // Membership here bypasses the editor-only and category exclusions below. Example:
                // with ExcludeEditorTiles true and AdditionalTargets {"A"}, an editor-only object
                // "A" is still included.
                if (this.AdditionalTargets.Count > 0 && this.AdditionalTargets.Contains(objectData.MapObjectID))
                {
                    return true;
                }

                if (this.ExcludeEditorTiles && objectData.EditorOnly)
                {
                    return false;
                }

                // Objects without a Tile are never excluded by category.
                if (objectData.Tile != null && this.ExcludedCategoryTypes.Contains(objectData.Tile.DrawCategory))
                {
                    return false;
                }

                return true;
            }
        }
        

        /// <summary>
        /// Base for undo history entries; subclass constructors set Type, and the base leaves it at
        /// None.
        /// </summary>
        internal abstract class EditHistoryItemBase
        {
            public enum HistoryType
            {
                None,
                Object,
                Layer
            }

            public HistoryType Type { get; protected set; }

            protected EditHistoryItemBase()
            {
            }
        }

        /// <summary>
        /// Records a layer operation by category and layer index; DataBefore and DataAfter may be
        /// null when the action does not need them.
        /// </summary>
        internal class EditHistoryItemLayer : EditHistoryItemBase
        {
            public int CategoryIndex { get; set; }

            public int LayerIndex { get; set; }

            public EditHistoryLayerAction Action { get; set; }

            public EditHistoryItemLayerData DataBefore { get; set; }
            public EditHistoryItemLayerData DataAfter { get; set; }

            public EditHistoryItemLayer(int categoryIndex, int layerIndex, 
                EditHistoryLayerAction action, 
                EditHistoryItemLayerData dataBefore = null,
                EditHistoryItemLayerData dataAfter = null)
            {
                this.CategoryIndex = categoryIndex;
                this.LayerIndex = layerIndex;
                this.Type = HistoryType.Layer;
                this.Action = action;
                this.DataBefore = dataBefore;
                this.DataAfter = dataAfter;
            }
        }

        internal class EditHistoryItemObject : EditHistoryItemBase
        {
            public object[] Args { get; set; }

            public int ObjectId { get; set; }

            public int CustomId { get; set; }

            public string MapObjectId { get; set; }

            public EditHistoryObjectAction Action { get; set; }

            public EditHistoryItemObjectData DataBefore { get; set; }
            public EditHistoryItemObjectData DataAfter { get; set; }

            /// <summary>
            /// od must be non-null because its identity is copied first. Args stays null for every
            /// MapObjectID other than "WORLDLAYER".
            /// </summary>
            public EditHistoryItemObject(ObjectData od, EditHistoryObjectAction action, EditHistoryItemObjectData dataBefore, EditHistoryItemObjectData dataAfter = null)
            {
                this.ObjectId = od.ObjectID;
                this.CustomId = od.CustomID;
                this.MapObjectId = od.MapObjectID;
                this.Action = action;
                this.DataBefore = dataBefore;
                this.DataAfter = dataAfter;
                this.Type = HistoryType.Object;

                // "WORLD" entries need no layer information, so they return before any layer
                // lookup.
                if (this.MapObjectId == "WORLD")
                {
                    return;
                }
                if (this.MapObjectId == "WORLDLAYER")
                {
                    int layerIndex = -1;
                    int rawLayerIndex = -1;

                    // EditGetLayerTag fills both indices by ref; -1 means the layer object could
                    // not be resolved.
                    od.GameWorld.EditGetLayerTag(od, ref layerIndex, ref rawLayerIndex);

                    if (layerIndex == -1)
                    {
                        // Throwing here stops a history entry from being recorded for a layer that
                        // cannot be found.
                        throw new Exception("GameWorld.EditGetLayerTag returned -1, this should not happen!");
                    }

                    // Order matters to readers of Args: layer index first, raw layer index second.
                    this.Args = new object[] { layerIndex, rawLayerIndex };
                }
            }
        }

        internal class EditHistoryItemLayerData
        {
            public int CategoryIndex { get; set; }

            public int LayerIndex { get; set; }

            public string Name { get; set; }

            public object[] Properties { get; set; }

            /// <summary>
            /// Snapshot of a layer's identity, name and optional properties, used as DataBefore or
            /// DataAfter of a layer history entry.
            /// </summary>
            public EditHistoryItemLayerData(int categoryIndex, int layerIndex, string name, object[] properties = null)
            {
                this.CategoryIndex = categoryIndex;
                this.LayerIndex = layerIndex;
                this.Name = name;
                this.Properties = properties;
            }
        }

        /// <summary>
        /// Snapshot of an object's editable state, used as DataBefore or DataAfter of an object
        /// history entry.
        /// </summary>
        internal class EditHistoryItemObjectData
        {
            public Vector2 Position { get; set; }
            public float Angle { get; set; }
            public int ZOrder { get; set; }
            public short FaceDirection { get; set; }
            public int LocalLayerIndex { get; set; }
            public string[] ColorNames { get; set; }
            public object[] Properties { get; set; }
            public ushort GroupID { get; set; }

            public EditHistoryItemObjectData(ObjectData od)
            {
                // A null od is only reported to the console; execution continues into
                // SetValuesFromObject regardless.
                if(od == null)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "EditHistoryItemObjectData od is null");
                }
                this.SetValuesFromObject(od);
            }

            public void SetValuesFromObject(ObjectData od)
            {
                // Objects without a physics body are recorded at the origin with no rotation.
                if (od.Body != null)
                {
                    this.Position = od.Body.GetPosition();
                    this.Angle = od.Body.GetAngle();
                }
                else
                {
                    this.Position = Vector2.Zero;
                    this.Angle = 0.0f;
                }
                // ZOrder -1 stands for no z-order: the object has no tile or has no render layer
                // (LocalRenderLayer of -1).
                if (od.Tile != null && od.LocalRenderLayer != -1)
                {
                    this.ZOrder = od.GetZOrder();
                }
                else
                {
                    this.ZOrder = -1;
                }
                this.FaceDirection = od.FaceDirection;
                this.ColorNames = od.ColorsCopy;
                // Properties are stored as a plain object array rather than as the live property
                // collection.
                this.Properties = od.GetProperties().ToObjectArray();
                this.LocalLayerIndex = od.LocalRenderLayer;
                this.GroupID = od.GroupID;
            }
        }

        /// <summary>
        /// Rectangle given by two corners in any order; the getters normalise it and treat larger Y
        /// as top. Example: Start (5,2) and End (1,8) give top right (5,8) and bottom left (1,2).
        /// </summary>
        public class SelectionArea
        {
            public Vector2 Start { get; set; }
            public Vector2 End { get; set; }

            public Vector2 GetTopRight()
            {
                return new Vector2(this.Start.X > this.End.X ? this.Start.X : this.End.X,
                   this.Start.Y > this.End.Y ? this.Start.Y : this.End.Y);
            }
            public Vector2 GetBottomLeft()
            {
                return new Vector2(this.Start.X < this.End.X ? this.Start.X : this.End.X,
                   this.Start.Y < this.End.Y ? this.Start.Y : this.End.Y);
            }

            /// <summary>
            /// Gets whether the current selection is an actual valid selection.
            /// </summary>
            public bool IsValidSelection { get { return this.End != this.Start; } }

            public SelectionArea()
            {
                this.Reset();
            }
            /// <summary>
            /// Puts both corners at zero, which makes IsValidSelection false.
            /// </summary>
            public void Reset()
            {
                this.Start = this.End = Vector2.Zero;
            }
        }

        
        /// <summary>
        /// Lock and visibility state of a layer, captured when an object is added to an edit
        /// selection group.
        /// </summary>
        internal struct LayerStatus
        {
            public bool IsLocked;
            public bool IsVisible;

            public LayerStatus(bool isLocked, bool isVisisble)
            {
                this.IsLocked = isLocked;
                this.IsVisible = isVisisble;
            }

            public override string ToString()
            {
                return string.Format("IsLocked={0}, IsVisisble={1}", this.IsLocked, this.IsVisible);
            }
        }
        
        /// <summary>
        /// Pairs a selected object with the status of its layer at the time it was added.
        /// </summary>
        internal class EditSelectionGroupItem
        {
            public ObjectData ObjectData;
            public LayerStatus LayerStatus;

            public EditSelectionGroupItem(ObjectData objectData, LayerStatus layerStatus)
            {
                this.ObjectData = objectData;
                this.LayerStatus = layerStatus;
            }
        }

        internal class EditSelectionGroupInfo
        {
            public List<EditSelectionGroupItem> Items;

            public EditSelectionGroupInfo()
            {
                this.Items = new List<EditSelectionGroupItem>();
            }

            public void AddObject(ObjectData objectData, LayerStatus layerStatus)
            {
                this.Items.Add(new EditSelectionGroupItem(objectData, layerStatus));
            }

            /// <summary>
            /// Returns true if any item's layer is locked or hidden; an empty group returns false.
            /// </summary>
            public bool ContainsLockedOrHiddenLayer()
            {
                foreach (EditSelectionGroupItem item in this.Items)
                {
                    if (item.LayerStatus.IsLocked || item.LayerStatus.IsVisible == false)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Builds a new list on each call, with objects in insertion order; duplicates are kept
            /// as added.
            /// </summary>
            public List<ObjectData> GetAllObjects()
            {
                List<ObjectData> objects = new List<ObjectData>();

                foreach (EditSelectionGroupItem item in this.Items)
                {
                    objects.Add(item.ObjectData);
                }

                return objects;
            }
        }

        public class SandboxInstance
        {
            public string ScriptInstanceID { get; set; }
            public string UniqueScriptInstanceID { get; set; }

            /// <summary>
            /// Gets or sets the script instance sandbox.
            /// Can be null.
            /// </summary>
            public ScriptEngine.Sandbox Sandbox { get; set; }

            public string SandboxAssemblyLocation { get; set; }

            /// <summary>
            /// Sandbox and SandboxAssemblyLocation are left null here and must be assigned
            /// separately.
            /// </summary>
            public SandboxInstance(string scriptInstanceID, string uniqueScriptInstanceID)
            {
                this.ScriptInstanceID = scriptInstanceID;
                this.UniqueScriptInstanceID = uniqueScriptInstanceID;
            }
        }

        /// <summary>
        /// Timing counters for the update loop.
        /// </summary>
        public class GameWorldUpdateValues
        {
            public float UpdateThreadTimeLastValue = 0.0f;
            public float UpdateThreadTime = 0.0f;
            public float CurrentUpdateIterations = 0.0f;
            public float CurrentUpdateIterationTime = 0.0f;
            public float CurrentUpdateFPS = 60.0f;

            /// <summary>
            /// Resets to 40 updates per second rather than the 60 of the field initialiser, and
            /// sets the iteration time to 25, which is 1000 / 40 in milliseconds.
            /// </summary>
            public void Reset()
            {
                this.CurrentUpdateIterations = 0.0f;
                this.CurrentUpdateFPS = 40f;
                this.UpdateThreadTimeLastValue = 0.0f;
                this.UpdateThreadTime = 0.0f;
                this.CurrentUpdateIterationTime = 25f;
            }
        }

        /// <summary>
        /// Reusable scratch state for player collision checks, so repeated checks reuse one circle
        /// shape, one transform and one list.
        /// </summary>
        internal class CheckPlayerCollisionHelper
        {
            internal Player plrA;
            internal Player plrB;
            internal AABB plrA_AABB;
            internal AABB plrB_AABB;
            internal CircleShape plrB_CircleShape;
            internal Transform plrB_TransformB;
            internal RayCastInput rci;
            internal RayCastOutput rco;
            internal float radiusExact;
            internal float radiusClose;
            internal Dictionary<Player, AABB> plrAABBs;
            internal List<Player> hitPlayers;

            public CheckPlayerCollisionHelper()
            {
                this.plrB_CircleShape = new CircleShape();
                this.plrB_TransformB = new Transform();
                // 0.440 / 2 gives 0.22; radiusClose adds 2 world units converted to Box2D scale on
                // top of that.
                this.radiusExact = 0.440f / 2f;
                this.radiusClose = this.radiusExact + Converter.ConvertWorldToBox2D(2f);
                this.hitPlayers = new List<Player>();
                this.plrAABBs = new Dictionary<Player, AABB>();
            }

            /// <summary>
            /// Nulls the shape and the collections, so GetCircleShape and any list use afterwards
            /// would fail; the helper is not reusable after this.
            /// </summary>
            internal void Dispose()
            {
                this.plrA = null;
                this.plrB = null;
                this.plrB_CircleShape = null;
                if (this.plrAABBs != null)
                {
                    this.plrAABBs.Clear();
                }
                this.plrAABBs = null;
                if (this.hitPlayers != null)
                {
                    this.hitPlayers.Clear();
                }
                this.hitPlayers = null;
            }

            /// <summary>
            /// Constructs a new circle shape for the given AABB. Caution: Returns a class field, do not alter.
            /// </summary>
            /// <param name="aabb">The AABB (world) to construct a circle shape from.</param>
            /// <returns>The new circle shape equal to the given AABB's outer bounds.</returns>
            internal CircleShape GetCircleShape(ref AABB aabb)
            {
                // Radius is the larger of the half-width and half-height. Example: lower bound
                // (0,0) and upper bound (2,4) give centre (1,2) and radius 2.
                Vector2 center = aabb.GetCenter();
                float radius = Math.Max(Math.Abs(center.X - aabb.lowerBound.X), Math.Abs(center.Y - aabb.lowerBound.Y));

                this.plrB_CircleShape._radius = radius;
                // The centre is not stored in the shape; the circle sits at the origin of whatever
                // transform it is tested with.
                this.plrB_CircleShape._p = Vector2.Zero;

                return this.plrB_CircleShape;
            }
        }

        /// <summary>
        /// Describes the result of a game over event.
        /// </summary>
        internal class GameOverResultUpdate
        {
            public GameOverResultData GameOverResult;

            /// <summary>
            /// Holds a reference to the given data object, not a copy of it.
            /// </summary>
            public GameOverResultUpdate(GameOverResultData gameOverResult)
            {
                this.GameOverResult = gameOverResult;
            }
        }

        /// <summary>
        /// Describes the result of a game over event.
        /// </summary>
        internal class GameOverResultData
        {
            /// <summary>
            /// Fixed at construction; SetValues does not copy it, so the sound decision always uses
            /// this instance's owner.
            /// </summary>
            private GameOwnerEnum m_gameOwner;

            private bool m_isOver;

            /// <summary>
            /// Gets whether the game is over.
            /// </summary>
            public bool IsOver
            {
                get
                {
                    return this.m_isOver;
                }
                set
                {
                    if (this.m_isOver != value)
                    {
                        this.m_isOver = value;

                        // The sound plays only on a false-to-true change and never for a server
                        // owner. The constructor's false assignment matches the field's default,
                        // so it plays nothing.
                        if (value == true && this.m_gameOwner != GameOwnerEnum.Server)
                        {
                            SoundHandler.PlaySoundEffect("GameOver1");
                        }
                    }
                }
            }

            /// <summary>
            /// Gets or sets the reason for the game over event.
            /// </summary>
            public GameOverReason Reason { get; set; }

            /// <summary>
            /// Gets or sets the winning team.
            /// </summary>
            public Team Team { get; set; }

            /// <summary>
            /// Gets or sets the text that this result would like to show.
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// Gets or sets an array of user identifiers which got the win or are "in the same team" as the winning "team".
            /// </summary>
            public List<int> WinningUserIdentifiers { get; set; }

            public GameOverTextType GameOverTextType { get; set; }

            public int GameOverTimeLeft { get; set; }
            public int GameOverVotes { get; set; }
            public int GameOverMaxVotes { get; set; }

            public bool GameOverTimeOrVotesDone { get; set; }

            /// <summary>
            /// Not set by the constructor, so it starts false; GameTimerSuddenDeath sets it just
            /// before ending the game.
            /// </summary>
            public bool GameOverGibOnTimesUp { get; set; }

            public GameOverResultData(GameOwnerEnum gameOwner)
            {
                this.m_gameOwner = gameOwner;
                this.IsOver = false;
                Reason = GameOverReason.Default;
                Team = Team.Independent;
                GameOverTextType = GameOverTextType.Nobody;
                Text = "";
                GameOverTimeOrVotesDone = false;
                GameOverVotes = 0;
                GameOverMaxVotes = 0;
                GameOverTimeLeft = 0;
                this.WinningUserIdentifiers = new List<int>();
            }

            /// <summary>
            /// IsOver goes through its setter, so copying an over state can play the game-over
            /// sound. WinningUserIdentifiers is assigned by reference, so both objects share one
            /// list afterwards.
            /// </summary>
            public void SetValues(GameOverResultData data)
            {
                this.IsOver = data.IsOver;
                Reason = data.Reason;
                Team = data.Team;
                Text = data.Text;
                WinningUserIdentifiers = data.WinningUserIdentifiers;
                GameOverTextType = data.GameOverTextType;
                GameOverTimeLeft = data.GameOverTimeLeft;
                GameOverVotes = data.GameOverVotes;
                GameOverMaxVotes = data.GameOverMaxVotes;
                GameOverTimeOrVotesDone = data.GameOverTimeOrVotesDone;
                GameOverGibOnTimesUp = data.GameOverGibOnTimesUp;
            }
        }

        /// <summary>
        /// Holds information about an explosion.
        /// </summary>
        public class ExplosionData
        {
            private enum HitType
            {
                None,
                Damage,
                Shockwave
            }
            /// <summary>
            /// fraction is distance divided by radius. Up to 0.55 the result is 1.0; above that it
            /// falls linearly as 0.1 + 0.9 × (1 − fraction) / 0.45. Example: 0.775 gives 0.55 and
            /// 1.0 gives 0.1.
            /// </summary>
            internal static float CalcExplosionImpactPercentage(float fraction)
            {
                float type = 1.0f;
                if (fraction > 0.55f)
                {
                    float tn = (1.0f - fraction) / 0.45f;
                    type = tn + 0.1f * (1.0f - tn);
                }
                return type;
            }

            /// <summary>
            /// In Box2D Units
            /// </summary>
            public Vector2 ExplosionPosition { get; private set; }
            /// <summary>
            /// In Box2D Units
            /// </summary>
            public float ExplosionRadius { get; private set; }
            /// <summary>
            /// In Box2D Units
            /// </summary>
            public float ExplosionRadiusSquared { get; private set; }

            public float ExplosionDamage { get; private set; }

            internal List<ExplosionLine> Lines { get; private set; }
            internal float Time { get; set; }
            internal int Cycles { get; set; }

            internal ExplosionData(List<ExplosionLine> lines, Vector2 position, float radius, float damage)
            {
                this.Lines = lines;
                this.ExplosionPosition = position;
                this.ExplosionRadius = radius;
                // Cached so hit tests can compare squared distances without a square root.
                this.ExplosionRadiusSquared = radius * radius;
                this.ExplosionDamage = damage;
                this.Time = 0.0f;
                this.Cycles = 2;
            }

            /// <summary>
            /// Clears the list passed to the constructor, which is the same list instance any
            /// caller still holds.
            /// </summary>
            public void Dispose()
            {
                this.Lines.Clear();
                this.Lines = null;
            }

            /// <summary>
            /// Checks if the given object should be hit by the explosion.
            /// </summary>
            private HitType CheckHitTest(ObjectData od, out Vector2 pos, out Vector2 dir, out float fraction)
            {
                // Players are tested from a point 12 world units above their body position,
                // converted to Box2D units.
                pos = od.IsPlayer ? od.Body.GetPosition() + new Vector2(0.0f, Converter.ConvertWorldToBox2D(12)) : od.Body.GetPosition();

                //Check for implicit hit. 
                Fixture fixture = od.Body.GetFixtureList();
                // If the explosion centre lies inside any fixture, the object takes a full damage
                // hit at fraction 0 and the range checks are skipped.
                while (fixture != null)
                {
                    if (fixture.TestPoint(this.ExplosionPosition))
                    {
                        dir = Vector2.UnitY;
                        fraction = 0.0f;
                        return HitType.Damage;
                    }
                    fixture = fixture.GetNext();
                }

                // Starts with the centre-to-centre distance; the loop below may lower it to the
                // nearest surface point.
                dir = pos - this.ExplosionPosition;
                float minDistSqr = dir.LengthSquared();

                dir.Normalize();
                Vector2 localDir;
                // Rotated into body-local space because shape support vertices are given in shape
                // coordinates.
                SFDMath.RotatePosition(ref dir, -od.Body.GetAngle(), out localDir);

                //Update distance squared between explosion center and object center. Use the minimum since some
                //objects don't account for rotation.
                fixture = od.Body.GetFixtureList();
                while (fixture != null)
                {
                    // The support vertex in the direction of -localDir is the fixture point
                    // reaching furthest toward the explosion, so its distance estimates the
                    // nearest surface.
                    Vector2 objectFarthestPointLocal = fixture.GetShape().GetSupportVertex(-localDir);
                    Vector2 objectFarthestPoint = fixture.GetBody().GetWorldPoint(objectFarthestPointLocal);
                    float distanceSqr = (this.ExplosionPosition - objectFarthestPoint).LengthSquared();

                    if (distanceSqr < minDistSqr)
                    {
                        minDistSqr = distanceSqr;
                    }
                    fixture = fixture.GetNext();
                }
                // When pos coincides with the explosion centre, normalising the zero vector gives
                // non-finite components; IsValid rejects them and the object counts as a direct
                // hit.
                if (MathUtils.IsValid(dir) == false)
                {
                    dir = Vector2.UnitY;
                    fraction = 0.0f;
                    return HitType.Damage;
                }
                // Out of range: the object is not hit, and fraction 1 goes with the miss.
                if (minDistSqr > this.ExplosionRadiusSquared)
                {
                    dir.Normalize();
                    fraction = 1.0f;
                    return HitType.None;
                }

                // Uses Atan2(-Y, X), the same convention as ExplosionLine.Angle, so the bracketing
                // search compares angles in one space.
                float angle = (float)Math.Atan2(-dir.Y, dir.X);
                var lines = this.GetLinesBetweenAngle(angle);
                // Intersects the ray from the explosion to the object with the RayCastInputToNext
                // segment of the lower bracketing line; that point marks the shockwave boundary in
                // this direction.
                Vector2 shockwaveIntersection = SFDMath.LineLineIntersection(
                    this.ExplosionPosition, pos, lines.Item1.RayCastInputToNext.p1, lines.Item1.RayCastInputToNext.p2);
                float shockwaveDistSqr = (shockwaveIntersection - this.ExplosionPosition).LengthSquared();

                // Example: nearest surface 1.5 units away with radius 3 gives fraction 0.5, which
                // CalcExplosionImpactPercentage turns into full impact 1.0.
                fraction = (float)Math.Sqrt(minDistSqr) / this.ExplosionRadius;
                dir = pos - this.ExplosionPosition;
                if (MathUtils.IsValid(dir))
                {
                    dir.Normalize();
                }
                else
                {
                    dir = Vector2.UnitY;
                }
                // An object whose nearest point is no farther than the boundary takes damage;
                // beyond it, only a shockwave.
                return minDistSqr <= shockwaveDistSqr ? HitType.Damage : HitType.Shockwave;
            }

            /// <summary>
            /// Needs a non-empty Lines list ordered by ascending Angle. Strict comparisons mean an
            /// angle equal to a line's angle falls through to the wrap-around pair. Example: for
            /// angles [-3, -1, 1, 3], angle 0 gives (-1, 1), while 1 and 3.1 both give (3, -3).
            /// </summary>
            private Tuple<ExplosionLine, ExplosionLine> GetLinesBetweenAngle(float angle)
            {
                ExplosionLine last = this.Lines[0];
                for (int i = 1; i < this.Lines.Count; i++)
                {
                    if (this.Lines[i].Angle > angle && last.Angle < angle)
                    {
                        return new Tuple<ExplosionLine, ExplosionLine>(last, this.Lines[i]);
                    }
                    last = this.Lines[i];
                }
                return new Tuple<ExplosionLine, ExplosionLine>(Lines[Lines.Count-1], Lines[0]);
            }

            private List<ExplosionLine> GetCloseLinesFromAngle(Vector2 dir)
            {
                List<ExplosionLine> result = new List<ExplosionLine>();
                for(int i = 0; i < this.Lines.Count; i++)
                {
                    // For unit vectors a dot product above 0.30 means the directions differ by
                    // less than about 72.5 degrees.
                    if(Vector2.Dot(Lines[i].Direction, dir) > 0.30f)
                    {
                        result.Add(Lines[i]);
                    }
                }
                return result;
            }

            private void AffectObjectWithEffects(ObjectData od, Explosion explosion)
            {
                // The threshold 0.6 corresponds to a fraction below 0.75, so only objects within
                // three quarters of the radius start smoking.
                if (explosion.ExplosionImpactPercentage > 0.6f)
                {
                    od.SetSmokeTime(3000);
                }
            }

            /// <summary>
            /// Only a damage hit sets the object on fire; a shockwave or a miss returns false, and
            /// so does an object with DoExplosionHit off.
            /// </summary>
            public bool AffectObjectFire(ObjectData od)
            {
                if (od.DoExplosionHit)
                {
                    //Check and set object impact
                    Vector2 dir;
                    float fraction;
                    Vector2 pos;
                    HitType hitType = this.CheckHitTest(od, out pos, out dir, out fraction);
                    if (hitType == HitType.Damage)
                    {
                        //Apply onFire and give damage
                        od.SetMaxFire();

                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Performs an explosion impact if the given object should be hit by the explosion. This method will apply the effects if applicable.
            /// </summary>
            /// <param name="od">The object to be hit by the explosion.</param>
            /// <returns>True if the object was hit by the explosion but NOT whether an object not at 0 damage already was damaged, otherwise false.</returns>
            public bool AffectObject(ObjectData od)
            {
                if (od.DoExplosionHit)
                {
                    //Check and set object impact
                    Vector2 dir;
                    float fraction;
                    Vector2 pos;
                    HitType hitType = this.CheckHitTest(od, out pos, out dir, out fraction);
                    if (hitType != HitType.None)
                    {
                        // dir and pos stay in Box2D units, while the explosion position and radius
                        // are converted to world units for the Explosion.
                        Explosion explosion = new Explosion(dir, pos, od.Body.GetFixtureList(), ExplosionData.CalcExplosionImpactPercentage(fraction), Converter.ConvertBox2DToWorld(this.ExplosionPosition), Converter.ConvertBox2DToWorld(this.ExplosionRadius), this.ExplosionDamage);
                        if (hitType == HitType.Shockwave)
                        {
                            // Shockwave hits carry no source damage but still pass direction and
                            // impact percentage to the object.
                            explosion.SourceExplosionDamage = 0.0f;
                        }

                        ExplosionBeforeHitEventArgs e = new ExplosionBeforeHitEventArgs();
                        // A handler may set Cancel; cancelling skips effects, ExplosionHit and
                        // missile handling, but the method still returns true.
                        od.BeforeExplosionHit(explosion, e);

                        //Set effects of impact
                        if (!e.Cancel)
                        {
                            if (hitType == HitType.Damage)
                            {
                                this.AffectObjectWithEffects(od, explosion);
                            }

                            ExplosionHitEventArgs e2 = new ExplosionHitEventArgs();
                            od.ExplosionHit(explosion, e2);

                            // Only non-client owners turn tiles that can be missiles into debris;
                            // the cooldown reset runs after registration when MissileData exists.
                            if(od.GameOwner != GameOwnerEnum.Client)
                            {
                                if (od.Tile != null && od.Tile.CanBeMissile)
                                {
                                    od.GameWorld.AddMissileObject(od, ObjectMissileStatus.Debris, null);

                                    if(od.MissileData != null)
                                    {
                                        od.MissileData.ResetHitCooldown();
                                    }
                                }
                            }
                        }

                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Holds information about how tracing lines should be drawn.
            /// </summary>
            internal class ExplosionLineBuilder
            {
                public float Angle;
                public Vector2 Direction;
                public RayCastInput RayCastInput;
                public List<Tuple<float, Fixture, ObjectData>> HitResults;

                public ExplosionLineBuilder(Vector2 dir, RayCastInput rci)
                {
                    this.Angle = (float)Math.Atan2(dir.Y, dir.X);
                    this.Direction = dir;
                    this.RayCastInput = rci;
                    this.HitResults = new List<Tuple<float, Fixture, ObjectData>>();
                }

                /// <summary>
                /// Sorts ascending by the float key; List.Sort is not stable, so equal keys may
                /// come out in any order.
                /// </summary>
                public void SortHits()
                {
                    if (this.HitResults.Count > 1)
                    {
                        this.HitResults.Sort((Tuple<float, Fixture, ObjectData> hitA, Tuple<float, Fixture, ObjectData> hitB) =>
                        {
                            return hitA.Item1.CompareTo(hitB.Item1);
                        });
                    }
                }
            }

            /// <summary>
            /// Holds information about a explosion line.
            /// </summary>
            internal class ExplosionLine
            {
                public override string ToString()
                {
                    return string.Format("A:{0} F:{1}", this.Angle, this.OriginalFraction);
                }
                internal float OriginalFraction { get; set; }
                /// <summary>
                /// The ray cast input.
                /// </summary>
                public RayCastInput RayCastInput { get; internal set; }
                /// <summary>
                /// The angle of this ray.
                /// </summary>
                public float Angle { get; internal set; }
                /// <summary>
                /// The direction of the ray.
                /// </summary>
                public Vector2 Direction { get; internal set; }
                /// <summary>
                /// The ray cast input towards the next line.
                /// </summary>
                public RayCastInput RayCastInputToNext { get; internal set; }

                /// <summary>
                /// A zero-length segment gets angle 0 and a zero Direction. RayCastInputToNext is
                /// left at its default here.
                /// </summary>
                public ExplosionLine(Vector2 sp, Vector2 ep, float originalFraction)
                {
                    this.OriginalFraction = originalFraction;
                    Vector2 d = ep - sp;
                    if (MathUtils.IsValid(d))
                    {
                        // Y is negated before Atan2; CheckHitTest uses the same convention when it
                        // picks bracketing lines.
                        this.Angle = (float)Math.Atan2(-d.Y, d.X);
                        d.Normalize();
                    }
                    else
                    {
                        this.Angle = 0.0f;
                        d = Vector2.Zero;
                    }
                    this.Direction = d;
                    RayCastInput ri = new RayCastInput { p1 = sp, p2 = ep, maxFraction = 1.0f };
                    this.RayCastInput = ri;
                }

                /// <summary>
                /// RayCastInput is a struct, so it is copied, changed and assigned back. Only p2
                /// moves: p2 (3,0) with Direction (1,0) and amount 0.5 becomes (3.5,0). A zero
                /// Direction leaves it unchanged.
                /// </summary>
                internal void Fill(float amount)
                {
                    RayCastInput ri = this.RayCastInput;
                    ri.p2 = ri.p2 + (this.Direction * amount);
                    this.RayCastInput = ri;
                }
            }
        }
        /// <summary>
        /// Untill a visual explosion delay is implemented, we have to use the explosion source to cause delay between actual game explosion and green visuals.
        /// </summary>
        private class ExplosionSource
        {
            public float Radius { get; private set; }
            public Vector2 Position { get; private set; }
            public int CycleCount { get; set; }
            public float Time { get; set; }
            public Vector2 WorldPosition { get; private set; }
            public float WorldRadius { get; private set; }
            public float ExplosionDamage { get; private set; }

            public ExplosionSource(Vector2 pos, float r, Vector2 wp, float wr, float ed)
            {
                this.Position = pos;
                this.Radius = r;
                this.CycleCount = 2;
                this.Time = 0.0f;
                this.WorldPosition = wp;
                this.WorldRadius = wr;
                this.ExplosionDamage = ed;
            }
        }
        private struct PlayerSyncTransformData
        {
            public Body Body;
            public Vector2 Position;
            public Vector2 Velocity;
            public bool DoSync;

            /// <summary>
            /// Only DoSync is reset; Body, Position and Velocity keep their old values, so DoSync
            /// is the sole marker of valid data.
            /// </summary>
            public void Clear()
            {
                this.DoSync = false;
            }
        }
        private partial struct BodyDataTransformInfo
        {
            /// <summary>
            /// As a struct, each copy holds its own values, so changes made to a copy do not reach
            /// the stored instance.
            /// </summary>
            public Vector2 OriginalPosition;
            public Vector2 OriginalVelocity;
            public float OriginalAngle;
            public Vector2 VelocityDiff;
            public Vector2 PositionDiff;
            public float VelocityDiffLength;
            public float AngularVelocityDiff;
            public float PositionDiffLength;
            public float AngleDiff;
        }
    }
}
