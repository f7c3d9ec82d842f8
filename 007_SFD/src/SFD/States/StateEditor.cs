/*
 * Runs the map editor as a game state. It keeps one edit-mode GameWorld and a MapEditorForm
 * window, and it turns the window's mouse and key events into the world's Edit* calls. Each Update
 * shows the window, passes the world's queued GUI commands to it, steps the world and refreshes
 * the window's cursor and status. Update does nothing until Load has run and Activate has been
 * called. SetGameWorld is the only place that installs a world (new, opened or loaded at startup),
 * and it resets the camera, the undo history and the update timing. The test run reads the map
 * from a static MemoryStream that TestRun fills before it switches state.
 */
using SFD;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using System.Collections.Generic;
using System;
using System.IO;
using System.Windows.Forms;
using SFD.MapEditor;
using SFD.Tiles;
using Lidgren.Network;

namespace SFD.States
{
    /// <summary>
    /// Map editor mode: holds the edited world and the editor window, and passes the window's input to the world's editor code
    /// </summary>
    public class StateEditor : IState
    {
        /// <summary>
        /// Mouse position over the editor's draw surface, in screen (back buffer) coordinates
        /// </summary>
        public static Vector2 MousePosition = Vector2.Zero;
        /// <summary>
        /// Set once a held button has moved at least MOUSE_MOVE_START_DISTANCE from where it went
        /// down. SurfaceMouseUp uses them to tell a drag from a click and clears them on release.
        /// </summary>
        internal static bool m_mouseLeftPerformingMove = false;
        internal static bool m_mouseRightPerformingMove = false;
        /// <summary>
        /// The map saved for the test run (State.EditorTestRun loads it)
        /// </summary>
        internal static MemoryStream m_mapMemoryStream = null;

        /// <summary>
        /// In screen pixels. For example, a press at (100,100) moved to (102,102) is about 2.83
        /// away and still counts as a click; moved to (103,100), it starts a drag.
        /// </summary>
        const int MOUSE_MOVE_START_DISTANCE = 3;

        GameSFD m_game;
        /// <summary>
        /// The same queue object that the constructor caller owns: the world enqueues commands, and
        /// HandleMapEditorCommands dequeues them. It is cleared whenever a world is installed, so
        /// commands from a previous world are dropped.
        /// </summary>
        Queue<KeyValuePair<MapEditorCommands, object[]>> m_mapEditorCommandQueue;
        GameWorld m_gameWorld;
        MapEditorForm m_editorForm;

        /// <summary>
        /// Set by Load and cleared by Leave and Dispose; Update only runs when both this flag and
        /// m_active are set.
        /// </summary>
        bool m_isLoaded;
        /// <summary>
        /// Toggled by Activate and Deactivate.
        /// </summary>
        bool m_active;

        Vector2 m_mouseLeftDownPosition;
        Vector2 m_mouseRightDownPosition;
        /// <summary>
        /// The last pointer position while the middle button pans; it is updated on every move, so
        /// each pan step uses only the newest delta.
        /// </summary>
        Vector2 m_mouseMiddlePosition;
        bool m_mouseLeftDown;
        bool m_mouseRightDown;
        bool m_mouseMiddleDown;
        /// <summary>
        /// Set on every surface mouse move and cleared on leave. It decides where PlaceTile puts a
        /// new tile and is passed to EditUpdateCursor.
        /// </summary>
        bool m_mouseInsideArea;

        /// <summary>
        /// These options live here, not only in the world, so SetGameWorld can copy them onto each
        /// newly installed world.
        /// </summary>
        bool m_editSnapToGrid = true;
        bool m_editDrawGrid = true;
        bool m_editDrawCenter = true;
        bool m_editDrawWorldZones = true;
        int m_editGridSize = 8;

        /// <summary>
        /// Timing state for GameWorld.UpdateGameWorld. Its last value is reset in SetGameWorld and
        /// Activate, so the next update measures from that moment and not from an earlier one.
        /// </summary>
        GameWorld.GameWorldUpdateValues m_updateValues = new GameWorld.GameWorldUpdateValues();

        public GameWorld GetActiveGameWorld()
        {
            return m_gameWorld;
        }

        /// <summary>
        /// Initializes a new instance of the StateEditor class
        /// </summary>
        /// <param name="game">GameSFD object</param>
        /// <param name="mapEditorCommandQueue">The queue the game world puts its editor commands in</param>
        public StateEditor(GameSFD game, ref Queue<KeyValuePair<MapEditorCommands, object[]>> mapEditorCommandQueue)
        {
            m_game = game;
            // Keeps the reference that was passed in, so both sides share one queue.
            m_mapEditorCommandQueue = mapEditorCommandQueue;
        }

        /// <summary>
        /// Gets the handle of the editor window's draw surface, the game presents its frame there
        /// </summary>
        public IntPtr GetMapEditorDrawSurface()
        {
            // Returns IntPtr.Zero when there is no window or it is disposed or hidden, so callers
            // can treat zero as "no surface to present to".
            if (m_editorForm == null || m_editorForm.IsDisposed || !m_editorForm.Visible)
            {
                return IntPtr.Zero;
            }
            return m_editorForm.DrawSurfaceHandle;
        }

        #region World
        /// <summary>
        /// Creates an empty world with one layer in each category
        /// </summary>
        internal static GameWorld CreateNewWorld()
        {
            // Edit mode is enabled before the layers are added. The loop then gives every
            // Category.TYPE value one layer named "Layer 1" at index 0.
            GameWorld world = new GameWorld(GameSFD.Handle, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            world.EnableEditMode();
            foreach (Category.TYPE categoryType in Enum.GetValues(typeof(Category.TYPE)))
            {
                world.EditAddLayer(categoryType.ToString(), 0, "Layer 1", false);
            }
            return world;
        }

        /// <summary>
        /// Loads a map from file into a world in edit mode
        /// </summary>
        internal static GameWorld LoadWorld(string filePath)
        {
            // Exceptions from loading are not caught here; OpenMap(string) and Load catch them.
            return GameWorld.EditLoadGameWorld(filePath, null, true);
        }

        private void SetGameWorld(GameWorld world)
        {
            // The old world is disposed only when a different world replaces it; its mouse actions
            // are cancelled first. Passing the current world again keeps it alive.
            if (m_gameWorld != null && m_gameWorld != world)
            {
                m_gameWorld.EditCancelMouseActions();
                m_gameWorld.Dispose();
            }
            m_gameWorld = world;
            m_mapEditorCommandQueue.Clear();

            // The selection area and offset list are created only when missing, so a world that
            // already has them keeps its own.
            if (world.EditSelectionArea == null)
            {
                world.EditSelectionArea = new GameWorld.SelectionArea();
            }
            if (world.EditOffsetPositions == null)
            {
                world.EditOffsetPositions = new List<Vector2>();
            }
            // Applies the stored editor options. Physics starts off and the history is cleared, so
            // undo cannot reach back into the previous map.
            world.EditSnapMode = EditSnapMode.TopLeft;
            world.EditGridSize = m_editGridSize;
            world.EditSnapToGrid = m_editSnapToGrid;
            world.EditDrawGrid = m_editDrawGrid;
            world.EditDrawCenter = m_editDrawCenter;
            world.EditDrawWorldZones = m_editDrawWorldZones;
            world.EditPhysicsRunning = false;
            world.EditHistoryClearAll();

            // The camera returns to the origin at zoom 1. ZoomUpscaled has to be recomputed
            // whenever Zoom changes, here and in SurfaceMouseWheel.
            Camera.Position = Vector2.Zero;
            Camera.Zoom = 1f;
            Camera.ZoomUpscaled = Camera.Zoom * Camera.ZoomUpscaledValue;

            m_updateValues.Reset();
            // NetTime.Now is in seconds, so × 1000 and rounding gives milliseconds; for example,
            // 12.3456 s becomes 12346.
            m_updateValues.UpdateThreadTimeLastValue = ((float)Math.Round(NetTime.Now * 1000));

            // The window may not exist yet during Load; ShowEditorForm hands the world to the
            // window when it creates it.
            if (m_editorForm != null)
            {
                m_editorForm.SetGameWorld(world);
            }
        }

        /// <summary>
        /// Asks to save unsaved changes. Returns false if the user cancels
        /// </summary>
        internal bool CheckUnsavedChanges()
        {
            // With no world or no changes there is nothing to ask, and true lets the caller go on.
            if (m_gameWorld == null || !m_gameWorld.EditChangesMade)
            {
                return true;
            }
            // Yes returns the result of SaveMap, so a cancelled save dialog or a failed save also
            // stops the caller. No goes on without saving, and Cancel stops.
            DialogResult result = MessageBox.Show(string.Format("Save changes to '{0}'?", m_gameWorld.EditGetWorldName(false)), "Map Editor", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (result == DialogResult.Cancel)
            {
                return false;
            }
            if (result == DialogResult.Yes)
            {
                return SaveMap(false);
            }
            return true;
        }

        internal void NewMap()
        {
            if (!CheckUnsavedChanges())
            {
                return;
            }
            SetGameWorld(CreateNewWorld());
        }

        internal void OpenMap()
        {
            if (!CheckUnsavedChanges())
            {
                return;
            }
            using (SFDFileDialog fileDialog = new SFDFileDialog(SFDFileDialog.Mode.Load, MapHandler.MapList))
            {
                // Nothing changes if the dialog is not confirmed or no map was picked; the using
                // block disposes the dialog either way.
                if (fileDialog.ShowDialog(m_editorForm) != DialogResult.OK || fileDialog.MapToLoad == null)
                {
                    return;
                }
                OpenMap(fileDialog.MapToLoad.FullPathToFile);
            }
        }

        /// <summary>
        /// This overload does not ask about unsaved changes. A failed load shows the error and
        /// returns false, and the current world stays in place because SetGameWorld is reached only
        /// on success.
        /// </summary>
        internal bool OpenMap(string filePath)
        {
            GameWorld world = null;
            try
            {
                world = LoadWorld(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(LanguageHelper.GetText("error.mapEditor.loadingFailed", ex.ToString()), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (world == null)
            {
                return false;
            }
            SetGameWorld(world);
            return true;
        }

        /// <summary>
        /// Saves the map to the file it came from, or asks for a file name
        /// </summary>
        internal bool SaveMap(bool saveAs)
        {
            if (m_gameWorld == null)
            {
                return false;
            }
            // Mouse actions and preview objects are cleared first, so a tile that is still
            // following the mouse is not written into the map.
            m_gameWorld.EditCancelMouseActions();
            m_gameWorld.EditRemovePreviewObjects();

            string filePath = m_gameWorld.EditLoadedFromFilePath;
            // The user is asked for a name on Save As, when the map has no file path, or when it
            // is read-only. The chosen name is always placed in the custom maps folder.
            if (saveAs || string.IsNullOrEmpty(filePath) || m_gameWorld.EditReadOnly)
            {
                using (SFDFileDialog fileDialog = new SFDFileDialog(SFDFileDialog.Mode.Save, MapHandler.GetCustomMaps(true)))
                {
                    if (fileDialog.ShowDialog(m_editorForm) != DialogResult.OK)
                    {
                        return false;
                    }
                    filePath = Path.Combine(Constants.Paths.CustomMapsPath, fileDialog.FileName);
                }
            }

            // The file path and read-only flag are updated only after a successful save, so a
            // failed save keeps the previous target.
            if (!m_gameWorld.EditSaveGameWorld(filePath))
            {
                return false;
            }
            m_gameWorld.EditLoadedFromFilePath = filePath;
            m_gameWorld.EditReadOnly = false;
            return true;
        }

        /// <summary>
        /// Saves the map into memory and starts the test run
        /// </summary>
        internal void TestRun()
        {
            if (m_gameWorld == null)
            {
                return;
            }
            m_gameWorld.EditCancelMouseActions();
            m_gameWorld.EditRemovePreviewObjects();

            // The previous test-run stream is disposed before a new one replaces it. The field is
            // static so the test-run state can read it.
            if (m_mapMemoryStream != null)
            {
                m_mapMemoryStream.Dispose();
            }
            m_mapMemoryStream = new MemoryStream();

            // The unsaved-changes flag is saved and restored around the memory save, so a test run
            // leaves it as it was and CheckUnsavedChanges still asks later.
            bool changesMade = m_gameWorld.EditChangesMade;
            bool saved = m_gameWorld.EditSaveGameWorld(m_mapMemoryStream);
            m_gameWorld.EditChangesMade = changesMade;
            // The state changes only if the map was written to memory.
            if (saved)
            {
                m_game.ChangeState(State.EditorTestRun);
            }
        }

        internal void Undo()
        {
            // Undo requires both that history is allowed now and that there is an action to
            // revert; afterwards the properties window is refreshed to match the restored objects.
            if (m_gameWorld != null && m_gameWorld.EditHistoryCanPerform() && m_gameWorld.EditHistoryRevertActionPossible())
            {
                m_gameWorld.EditHistoryRevertAction();
                m_gameWorld.EditSetMapEditorPropertiesWindow();
            }
        }

        internal void Redo()
        {
            if (m_gameWorld != null && m_gameWorld.EditHistoryCanPerform() && m_gameWorld.EditHistoryRedoActionPossible())
            {
                m_gameWorld.EditHistoryRedoAction();
                m_gameWorld.EditSetMapEditorPropertiesWindow();
            }
        }

        /// <summary>
        /// Sets the editor options of the View menu
        /// </summary>
        internal void SetEditOptions(bool snapToGrid, bool drawGrid, bool drawCenter, bool drawWorldZones, bool physicsRunning)
        {
            // The options are stored even when there is no world, so the next world gets them.
            // Physics is not stored, because SetGameWorld always turns it off.
            m_editSnapToGrid = snapToGrid;
            m_editDrawGrid = drawGrid;
            m_editDrawCenter = drawCenter;
            m_editDrawWorldZones = drawWorldZones;
            if (m_gameWorld != null)
            {
                m_gameWorld.EditSnapToGrid = snapToGrid;
                m_gameWorld.EditDrawGrid = drawGrid;
                m_gameWorld.EditDrawCenter = drawCenter;
                m_gameWorld.EditDrawWorldZones = drawWorldZones;
                // Turning physics on first clears the whole undo history; turning it off goes
                // through EditSetPhysicsOff.
                if (physicsRunning)
                {
                    m_gameWorld.EditHistoryClearAll();
                    m_gameWorld.EditPhysicsRunning = true;
                }
                else
                {
                    m_gameWorld.EditSetPhysicsOff();
                }
            }
        }

        /// <summary>
        /// Picks a tile from the tile list: it follows the mouse until it is placed with a left click
        /// </summary>
        internal void PlaceTile(string mapObjectID)
        {
            // Unknown tile IDs and a missing world are ignored.
            if (m_gameWorld == null || !TileDatabase.Exist(mapObjectID))
            {
                return;
            }
            m_gameWorld.EditCancelMouseActions();
            // The tile starts at the mouse if the pointer is over the surface, otherwise at the
            // camera position.
            Vector2 worldPosition = m_mouseInsideArea ? m_gameWorld.GetMouseWorldPosition() : Camera.Position;
            // The preview follows the mouse in SurfaceMouseMove and is placed by a left release in
            // SurfaceMouseUp; a right release or Escape removes it.
            m_gameWorld.EditCreatePreviewObjectSingle(mapObjectID, worldPosition, 0f, 1);
            m_gameWorld.EditUpdatePreviewObjects(worldPosition);
        }

        /// <summary>
        /// Sets a property of the given objects from the property list, with one history entry
        /// </summary>
        internal bool SetPropertyValue(List<ObjectProperties> properties, int propertyID, object value)
        {
            if (m_gameWorld == null)
            {
                return false;
            }
            bool allSet = true;
            // Grouping makes one undo revert the change on every object at once.
            m_gameWorld.EditHistoryGroupBegin();
            foreach (ObjectProperties objectProperties in properties)
            {
                // Objects without this property are skipped, and skipping does not count as a
                // failure.
                if (!objectProperties.Exists((ObjectPropertyID)propertyID))
                {
                    continue;
                }
                ObjectData owner = objectProperties.ObjectOwner;
                ObjectPropertyInstance instance = objectProperties.Get(propertyID);
                // The object data and value are snapshotted before the change, for the history
                // entry and the equality check.
                GameWorld.EditHistoryItemObjectData dataBefore = new GameWorld.EditHistoryItemObjectData(owner);
                object valueBefore = instance.Value;
                // String input for a non-string property is converted. If the conversion fails,
                // allSet becomes false and the loop goes on with the remaining objects.
                if (value is string && instance.Base.ValueType != typeof(string))
                {
                    if (!instance.TrySetValueFromString((string)value))
                    {
                        allSet = false;
                        continue;
                    }
                }
                else
                {
                    instance.Value = value;
                }
                // A history entry is added only when the value really changed; setting 5 on a
                // property that is already 5 adds nothing. object.Equals compares boxed values by
                // value.
                if (!object.Equals(valueBefore, instance.Value))
                {
                    GameWorld.EditHistoryItemObjectData dataAfter = new GameWorld.EditHistoryItemObjectData(owner);
                    m_gameWorld.EditHistoryAddEntry(new GameWorld.EditHistoryItemObject(owner, GameWorld.EditHistoryObjectAction.PropertyValueChange, dataBefore, dataAfter));
                }
            }
            m_gameWorld.EditHistoryGroupEnd();
            // Returns true unless some conversion failed.
            return allSet;
        }
        #endregion

        #region Mouse
        private static Vector2 ToScreenPosition(System.Drawing.Point surfacePosition, System.Drawing.Size surfaceSize)
        {
            // A zero or negative surface size would divide by zero, so the coordinates are
            // returned unscaled.
            if (surfaceSize.Width <= 0 || surfaceSize.Height <= 0)
            {
                return new Vector2(surfacePosition.X, surfacePosition.Y);
            }
            // Scales surface pixels to the back buffer size. For example, a point halfway across a
            // surface of any width maps to GameSFD.WIDTHf / 2.
            return new Vector2(surfacePosition.X * GameSFD.WIDTHf / surfaceSize.Width, surfacePosition.Y * GameSFD.HEIGHTf / surfaceSize.Height);
        }

        internal void SurfaceMouseDown(MouseButtons button, System.Drawing.Point position, System.Drawing.Size surfaceSize)
        {
            // MousePosition is updated even when there is no world, so it stays current.
            MousePosition = ToScreenPosition(position, surfaceSize);
            if (m_gameWorld == null)
            {
                return;
            }
            Vector2 worldPosition = m_gameWorld.GetMouseWorldPosition();
            switch (button)
            {
                case MouseButtons.Left:
                    m_mouseLeftDown = true;
                    m_mouseLeftDownPosition = MousePosition;
                    // While a preview exists, the press is not passed to the world; the release
                    // places the preview instead.
                    if (m_gameWorld.EditPreviewObjects.Count == 0)
                    {
                        m_gameWorld.EditMouseLeftDown(worldPosition);
                    }
                    break;
                case MouseButtons.Right:
                    m_mouseRightDown = true;
                    m_mouseRightDownPosition = MousePosition;
                    m_gameWorld.EditMouseRightDown(worldPosition);
                    break;
                case MouseButtons.Middle:
                    m_mouseMiddleDown = true;
                    m_mouseMiddlePosition = MousePosition;
                    break;
            }
        }

        internal void SurfaceMouseMove(System.Drawing.Point position, System.Drawing.Size surfaceSize)
        {
            MousePosition = ToScreenPosition(position, surfaceSize);
            m_mouseInsideArea = true;
            if (m_gameWorld == null)
            {
                return;
            }

            // Middle-drag pans by the per-move delta divided by zoom, with X inverted. For
            // example, at zoom 2 a 10 px move to the right calls ChangePosition(-5, 0).
            if (m_mouseMiddleDown)
            {
                Vector2 delta = MousePosition - m_mouseMiddlePosition;
                Camera.ChangePosition(-delta.X / Camera.Zoom, delta.Y / Camera.Zoom);
                m_mouseMiddlePosition = MousePosition;
            }

            Vector2 worldPosition = m_gameWorld.GetMouseWorldPosition();
            // While previews exist they follow the mouse, and a left drag is not started or
            // tracked.
            if (m_gameWorld.EditPreviewObjects.Count > 0)
            {
                m_gameWorld.EditUpdatePreviewObjects(worldPosition);
            }
            else if (m_mouseLeftDown)
            {
                // The drag starts from the world point under the original press, not from where
                // the threshold was crossed.
                if (!m_mouseLeftPerformingMove && Vector2.Distance(m_mouseLeftDownPosition, MousePosition) >= MOUSE_MOVE_START_DISTANCE)
                {
                    m_mouseLeftPerformingMove = true;
                    m_gameWorld.EditMouseLeftMoveStart(Camera.ConvertScreenToWorld(m_mouseLeftDownPosition));
                }
                if (m_mouseLeftPerformingMove)
                {
                    m_gameWorld.EditMouseLeftMove(worldPosition);
                }
            }

            // The right button is tracked on its own, even while previews exist.
            if (m_mouseRightDown)
            {
                if (!m_mouseRightPerformingMove && Vector2.Distance(m_mouseRightDownPosition, MousePosition) >= MOUSE_MOVE_START_DISTANCE)
                {
                    m_mouseRightPerformingMove = true;
                    m_gameWorld.EditMouseRightMoveStart(Camera.ConvertScreenToWorld(m_mouseRightDownPosition));
                }
                if (m_mouseRightPerformingMove)
                {
                    m_gameWorld.EditMouseRightMove(worldPosition);
                }
            }
        }

        internal void SurfaceMouseUp(MouseButtons button, System.Drawing.Point position, System.Drawing.Size surfaceSize)
        {
            MousePosition = ToScreenPosition(position, surfaceSize);
            if (m_gameWorld == null)
            {
                return;
            }
            Vector2 worldPosition = m_gameWorld.GetMouseWorldPosition();
            switch (button)
            {
                case MouseButtons.Left:
                    // A release without a matching press on the surface is ignored.
                    if (!m_mouseLeftDown)
                    {
                        break;
                    }
                    m_mouseLeftDown = false;
                    // A left release places the previews if any exist and no drag is running;
                    // otherwise it ends the drag, or else it counts as a click.
                    if (m_gameWorld.EditPreviewObjects.Count > 0 && !m_mouseLeftPerformingMove)
                    {
                        m_gameWorld.EditUpdatePreviewObjects(worldPosition);
                        m_gameWorld.EditPlacePreviewObjects();
                    }
                    else if (m_mouseLeftPerformingMove)
                    {
                        m_mouseLeftPerformingMove = false;
                        m_gameWorld.EditMouseLeftMoveEnd(worldPosition);
                    }
                    else
                    {
                        m_gameWorld.EditMouseLeftClick(worldPosition);
                    }
                    break;
                case MouseButtons.Right:
                    if (!m_mouseRightDown)
                    {
                        break;
                    }
                    m_mouseRightDown = false;
                    // A right release ends a drag first; otherwise it cancels the previews;
                    // otherwise it clicks and shows the world's context menu at the raw surface
                    // position, not the scaled one.
                    if (m_mouseRightPerformingMove)
                    {
                        m_mouseRightPerformingMove = false;
                        m_gameWorld.EditMouseRightMoveEnd(worldPosition);
                    }
                    else if (m_gameWorld.EditPreviewObjects.Count > 0)
                    {
                        m_gameWorld.EditRemovePreviewObjects();
                    }
                    else
                    {
                        m_gameWorld.EditMouseRightClick(worldPosition);
                        ContextMenu contextMenu = m_gameWorld.EditCreateContextMenu();
                        if (contextMenu != null && m_editorForm != null)
                        {
                            m_editorForm.ShowContextMenu(contextMenu, position);
                        }
                    }
                    break;
                case MouseButtons.Middle:
                    // The middle release always ends panning, without checking a matching press.
                    m_mouseMiddleDown = false;
                    break;
            }
        }

        internal void SurfaceMouseDoubleClick(MouseButtons button, System.Drawing.Point position, System.Drawing.Size surfaceSize)
        {
            MousePosition = ToScreenPosition(position, surfaceSize);
            // Double clicks are ignored while previews exist, so clicks meant for placing a tile
            // are not also treated as a double click.
            if (m_gameWorld == null || m_gameWorld.EditPreviewObjects.Count > 0)
            {
                return;
            }
            Vector2 worldPosition = m_gameWorld.GetMouseWorldPosition();
            if (button == MouseButtons.Left)
            {
                m_gameWorld.EditMouseLeftDoubleClick(worldPosition);
            }
            else if (button == MouseButtons.Middle)
            {
                m_gameWorld.EditMouseMiddleDoubleClick(worldPosition);
            }
        }

        internal void SurfaceMouseWheel(int delta)
        {
            // Each wheel event multiplies or divides the zoom by 1.25, clamped to 0.25–8; for
            // example, 1 becomes 1.25 and then 1.5625. A delta of 0 zooms out.
            float zoom = delta > 0 ? Camera.Zoom * 1.25f : Camera.Zoom / 1.25f;
            Camera.Zoom = MathHelper.Clamp(zoom, 0.25f, 8f);
            Camera.ZoomUpscaled = Camera.Zoom * Camera.ZoomUpscaledValue;
        }

        internal void SurfaceMouseLeave()
        {
            m_mouseInsideArea = false;
        }
        #endregion

        #region Keys
        /// <summary>
        /// Handles the editor keys that are no menu shortcut. Returns true if the key was used
        /// </summary>
        internal bool EditorKeyDown(System.Windows.Forms.Keys keyData)
        {
            if (m_gameWorld == null)
            {
                return false;
            }
            // Separates the key code from the Control and Shift modifier bits in keyData.
            System.Windows.Forms.Keys keyCode = keyData & System.Windows.Forms.Keys.KeyCode;
            bool control = (keyData & System.Windows.Forms.Keys.Control) != 0;
            bool shift = (keyData & System.Windows.Forms.Keys.Shift) != 0;
            switch (keyCode)
            {
                case System.Windows.Forms.Keys.Escape:
                    m_gameWorld.EditRemovePreviewObjects();
                    m_gameWorld.EditCancelCurrentAction();
                    return true;
                case System.Windows.Forms.Keys.Left:
                case System.Windows.Forms.Keys.Right:
                case System.Windows.Forms.Keys.Up:
                case System.Windows.Forms.Keys.Down:
                    // Ctrl+Up and Ctrl+Down change the drawing order, to the top or bottom when
                    // Shift is held. Ctrl+Left and Ctrl+Right are used up without doing anything.
                    if (control)
                    {
                        if (keyCode == System.Windows.Forms.Keys.Up)
                        {
                            m_gameWorld.EditShiftOrderSelectedObjects(shift ? EditShiftOrder.Top : EditShiftOrder.Up);
                        }
                        else if (keyCode == System.Windows.Forms.Keys.Down)
                        {
                            m_gameWorld.EditShiftOrderSelectedObjects(shift ? EditShiftOrder.Bottom : EditShiftOrder.Down);
                        }
                        return true;
                    }
                    // Gives a unit step: Left (-1,0), Right (1,0), Up (0,1), Down (0,-1).
                    int dirX = keyCode == System.Windows.Forms.Keys.Left ? -1 : (keyCode == System.Windows.Forms.Keys.Right ? 1 : 0);
                    int dirY = keyCode == System.Windows.Forms.Keys.Down ? -1 : (keyCode == System.Windows.Forms.Keys.Up ? 1 : 0);
                    m_gameWorld.EditMoveSelectedObjects(dirX, dirY);
                    return true;
                // Only Shift without Ctrl flips; any other combination falls through to false, so
                // the key stays unhandled here.
                case System.Windows.Forms.Keys.H:
                    if (shift && !control)
                    {
                        m_gameWorld.EditFlipSelectedObjectsH();
                        return true;
                    }
                    break;
                case System.Windows.Forms.Keys.V:
                    if (shift && !control)
                    {
                        m_gameWorld.EditFlipSelectedObjectsV();
                        return true;
                    }
                    break;
            }
            return false;
        }

        public void KeyPress(Keys key)
        {
        }
        #endregion

        #region Editor commands
        /// <summary>
        /// A category can arrive as a name or a number; a value that is neither makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static int ToCategoryIndex(object category)
        {
            if (category is string)
            {
                return Category.ToIndex((string)category);
            }
            return Convert.ToInt32(category);
        }

        /// <summary>
        /// Hands the commands the world queued to the editor window
        /// </summary>
        private void HandleMapEditorCommands()
        {
            // Drains the whole queue on each update. Non-GUI commands, commands without arguments,
            // and everything while no window exists are dequeued and dropped.
            while (m_mapEditorCommandQueue.Count > 0)
            {
                KeyValuePair<MapEditorCommands, object[]> command = m_mapEditorCommandQueue.Dequeue();
                if (command.Key != MapEditorCommands.GUICommand || command.Value == null || command.Value.Length == 0 || m_editorForm == null)
                {
                    continue;
                }
                object[] args = command.Value;
                // args[0] selects the GUI command, and the other arguments are read by position; a
                // wrong type throws InvalidCastException.
                switch ((MapEditorGUICommands)args[0])
                {
                    case MapEditorGUICommands.UpdateWorldName:
                        m_editorForm.UpdateWorldName((string)args[1]);
                        break;
                    case MapEditorGUICommands.UpdateActionText:
                        m_editorForm.UpdateActionText((string)args[1]);
                        break;
                    case MapEditorGUICommands.UpdateGroupEditLabel:
                        m_editorForm.UpdateGroupEditLabel((bool)args[1], (string)args[2]);
                        break;
                    case MapEditorGUICommands.UpdateGUIButtons:
                        m_editorForm.UpdateGUIButtons((bool)args[1], (bool)args[2], (bool)args[3], (bool)args[4], (bool)args[5]);
                        break;
                    case MapEditorGUICommands.ShowProperties:
                        m_editorForm.ShowProperties((List<ObjectProperties>)args[1], (List<ObjectData>)args[2]);
                        break;
                    case MapEditorGUICommands.LayerSelect:
                        m_editorForm.LayerSelect(ToCategoryIndex(args[1]), Convert.ToInt32(args[2]));
                        break;
                    case MapEditorGUICommands.LayerSync:
                    // These four commands only refresh the layer list of the given category.
                    case MapEditorGUICommands.LayerShow:
                    case MapEditorGUICommands.LayerAdd:
                    case MapEditorGUICommands.LayerRemove:
                        m_editorForm.LayerRefresh(ToCategoryIndex(args[1]));
                        break;
                }
            }
        }
        #endregion

        #region IState
        /// <summary>
        /// Updates the editor: the window, the world's commands, and the world (physics only if turned on)
        /// </summary>
        public void Update(double elapsedGameTime, bool isRunningSlowly)
        {
            // Nothing runs until Load has finished and Activate has been called.
            if (!m_isLoaded || !m_active)
            {
                return;
            }

            // Runs on every update, so a closed window is recreated and shown again.
            ShowEditorForm();
            HandleMapEditorCommands();

            GameWorld world = m_gameWorld;
            if (world != null)
            {
                m_updateValues.UpdateThreadTime = ((float)Math.Round(NetTime.Now * 1000));
                // Milliseconds since the last stored value; for example, a last value of 10000 and
                // a current time of 10016 give 16.
                float updateTime = m_updateValues.UpdateThreadTime - m_updateValues.UpdateThreadTimeLastValue;
                GameWorld.UpdateGameWorld(updateTime, m_updateValues, delegate(int it, float cst, float t)
                {
                    // Runs it world updates with cst and t, telling each call whether it is the
                    // first and whether it is the last.
                    for (int i = 1; i <= it; ++i)
                    {
                        world.Update(cst, t, i == it, i == 1);
                    }
                    return 0f;
                });

                world.EditUpdateCursor(world.GetMouseWorldPosition(), m_mouseInsideArea);
                // m_editorForm is not checked for null here because ShowEditorForm has just
                // created it if needed.
                m_editorForm.UpdateEditor(world.EditCursor, world.EditGetWorldName(true), world.GetMouseWorldPosition());
            }
        }

        private void ShowEditorForm()
        {
            // Creates the window if it was never made or has been disposed, and hands it the
            // current world.
            if (m_editorForm == null || m_editorForm.IsDisposed)
            {
                m_editorForm = new MapEditorForm(this);
                if (m_gameWorld != null)
                {
                    m_editorForm.SetGameWorld(m_gameWorld);
                }
            }
            if (!m_editorForm.Visible)
            {
                // Showing the editor hides the game's main form; HideEditorForm reverses this.
                m_editorForm.Show();
                if (m_game.m_form != null)
                {
                    m_game.m_form.Hide();
                }
                if (m_gameWorld != null)
                {
                    m_gameWorld.EditSetMapEditorPropertiesWindow();
                }
            }
        }

        private void HideEditorForm()
        {
            Action hide = delegate
            {
                if (m_editorForm != null && !m_editorForm.IsDisposed)
                {
                    m_editorForm.Hide();
                }
                if (m_game.m_form != null && !m_game.m_form.IsDisposed)
                {
                    m_game.m_form.Show();
                }
            };
            // When called from another thread, the hiding is posted to the window's thread with
            // BeginInvoke, so it happens later rather than before this method returns.
            if (m_editorForm != null && !m_editorForm.IsDisposed && m_editorForm.InvokeRequired)
            {
                m_editorForm.BeginInvoke(hide);
            }
            else
            {
                hide();
            }
        }

        public void DrawBefore(double elapsedGameTime, bool isRunningSlowly)
        {
        }

        public bool DoDrawBefore()
        {
            // Only the world pass and the after pass report true for this state.
            return false;
        }

        /// <summary>
        /// Draws the world
        /// </summary>
        public void DrawWE(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_gameWorld != null)
            {
                m_gameWorld.DrawWorld(elapsedGameTime);
            }
        }

        public bool DoDrawWE()
        {
            return true;
        }

        public void DrawNE(double elapsedGameTime, bool isRunningSlowly)
        {
        }

        public bool DoDrawNE()
        {
            return false;
        }

        /// <summary>
        /// Draws the editor's grid, selection and highlights
        /// </summary>
        public void DrawAfter(double elapsedGameTime, bool isRunningSlowly)
        {
            if (m_gameWorld != null)
            {
                m_gameWorld.DrawDebug(GameWorld.DrawDebugFlags.None);
            }
        }

        public bool DoDrawAfter()
        {
            return true;
        }

        public void MouseClick(Rectangle mouseSelection)
        {
        }

        public void MouseMove(Point currentLocation, Point previouslyLocation)
        {
        }

        /// <summary>
        /// Leaves the editor for the main menu, after asking to save changes
        /// </summary>
        internal void Leave()
        {
            // If the user cancels, the editor stays open.
            if (!CheckUnsavedChanges())
            {
                return;
            }
            if (m_gameWorld != null)
            {
                m_gameWorld.Dispose();
                m_gameWorld = null;
            }
            // Clearing m_isLoaded means the next visit goes through Load again.
            m_isLoaded = false;
            m_game.ChangeState(State.MainMenu);
        }

        public void Deactivate()
        {
            m_active = false;
            if (m_gameWorld != null)
            {
                m_gameWorld.EditCancelMouseActions();
            }
            // The button flags are cleared so a release missed while inactive cannot leave a
            // button stuck down.
            m_mouseLeftDown = false;
            m_mouseRightDown = false;
            m_mouseMiddleDown = false;
            HideEditorForm();
        }

        public void Activate()
        {
            m_active = true;
            // The editor runs without a fixed time step; the timing baseline is reset so the time
            // spent away is not counted as one long update.
            m_game.IsFixedTimeStep = false;
            m_updateValues.UpdateThreadTimeLastValue = ((float)Math.Round(NetTime.Now * 1000));
        }

        public void PositionElements()
        {
        }

        public bool ShowLoading
        {
            get { return true; }
        }

        /// <summary>
        /// Creates the world to edit: the last saved map if the config asks for it, else a new map
        /// </summary>
        public void Load(ref LoadState loadingState)
        {
            MapEditorHelp.LoadMapEditorHelp();

            GameWorld world = null;
            string lastSavedFile = Constants.EDITOR.STARTUP.LAST_SAVED_FILE;
            // The last saved file is opened only if the option is on, the path is non-empty and
            // the file exists. A load failure is logged to the console, and the editor falls back
            // to a new map.
            if (Constants.EDITOR.STARTUP.OPEN_LAST_SAVED_FILE && !string.IsNullOrEmpty(lastSavedFile) && File.Exists(lastSavedFile))
            {
                try
                {
                    world = LoadWorld(lastSavedFile);
                }
                catch (Exception ex)
                {
                    ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Map Editor: Could not open last saved file " + lastSavedFile + "\r\n" + ex.Message);
                    world = null;
                }
            }
            if (world == null)
            {
                world = CreateNewWorld();
            }
            SetGameWorld(world);

            // Set last, so Update waits until a world is installed.
            m_isLoaded = true;
        }

        public bool IsLoaded()
        {
            return m_isLoaded;
        }

        public void Dispose()
        {
            if (m_gameWorld != null)
            {
                m_gameWorld.Dispose();
                m_gameWorld = null;
            }
            if (m_editorForm != null && !m_editorForm.IsDisposed)
            {
                m_editorForm.AllowClose = true;
                m_editorForm.Close();
                m_editorForm.Dispose();
            }
            // The reference is cleared even if the window was already disposed, so ShowEditorForm
            // makes a new one.
            m_editorForm = null;
            m_isLoaded = false;
        }

        public void GameClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is cancelled if the user picks Cancel or if the save fails.
            if (!CheckUnsavedChanges())
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
