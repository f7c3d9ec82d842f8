/*
 * Reports map-script failures to the editor test state, tears down script sandboxes, and runs the
 * map editor's target filtering, cursor choice and layer editing. Each error path formats a
 * message and hands it to States.StateEditorTest.AddScriptError instead of throwing. StopScripts
 * sends the default script and every extension script through StopScript, which disposes the
 * world's instance, unloads the sandbox, deletes the assembly file and drops the registry entries.
 * Layer operations that change objects first call EditSetPhysicsOff, then change RenderCategories,
 * then renumber objects with EditAdjustObjectsFromLayer. When the user starts them, history
 * entries are wrapped in a group so one undo reverts the whole action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Box2D;
using Box2D.XNA;

using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;

using ScriptEngine;

namespace SFD
{
    /// <summary>
    /// Singleplayer LocalWorld file
    /// </summary>
    public partial class GameWorld
    {
        #region Scripts
        #region Methods
        /// <summary>
        /// Called from script to show a script exception
        /// </summary>
        /// <param name="see"></param>
        private void ShowScriptEventException(GameWorld.ScriptEventException see)
        {
            // The message joins the failing method's name, the exception message and the formatted
            // stack trace carried by the ScriptEventException. It is queued in the editor test
            // state's error list rather than rethrown, so the test session keeps running.
            string errormessage = string.Format("Script Error\r\nError in method '{0}' in map script. See the exception for more details:\r\n--- Exception ---\r\n{1}\r\n{2}",
                see.method, see.message, see.formattedStackTrace);
            States.StateEditorTest.AddScriptError(errormessage);
        }
        /// <summary>
        /// Called from script to indicate a method was not found
        /// </summary>
        /// <param name="method"></param>
        /// <param name="paramTypes"></param>
        private void ShowScriptMethodCallError(string method, Type[] paramTypes)
        {
            // The expected signature is rendered as a ready-to-paste stub, 'public void
            // Name(args)', followed by an empty body. The brace pair is concatenated after
            // string.Format because literal braces inside the format string would be read as
            // placeholders unless escaped.
            string errormessage = string.Format("Script Error\r\nCan't find method '{0}' in map script. Expecting:\r\npublic void {0}({1})\r\n", method, ShowScriptMethodCallErrorBuildArgsString(paramTypes))
                                                + "{\r\n}";
            States.StateEditorTest.AddScriptError(errormessage);
        }
        /// <summary>
        /// Called by invoke to indicate an error occured in the script
        /// </summary>
        /// <param name="e"></param>
        /// <param name="paramTypes"></param>
        private void ShowScriptMethodCallError(string method, Exception e, Type[] paramTypes)
        {
            string errormessage;
            // When the exception wraps another, the inner one is reported, because its message and
            // trace describe the failure raised inside the script. Otherwise the exception itself
            // is used. Both branches produce the same message layout and send it to the same error
            // list.
            if (e.InnerException != null)
            {
                errormessage = string.Format("Script Error\r\nError in method '{0}({1})' in map script. See the exception for more details:\r\n--- Exception ---\r\n{2}\r\n{3}",
                    method, ShowScriptMethodCallErrorBuildArgsString(paramTypes), e.InnerException.Message, e.InnerException.ToString());
                States.StateEditorTest.AddScriptError(errormessage);
            }
            else
            {
                errormessage = string.Format("Script Error\r\nError in method '{0}({1})' in map script. See the exception for more details:\r\n--- Exception ---\r\n{2}\r\n{3}",
                    method, ShowScriptMethodCallErrorBuildArgsString(paramTypes), e.Message, e.ToString());
                States.StateEditorTest.AddScriptError(errormessage);
            }
        }

        /// <summary>
        /// Creates a method signature string from a method name and arguments
        /// </summary>
        /// <param name="method"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private string CreateMethodSignatureString(string method, params object[] args)
        {
            // Parameter types come from the runtime types of the actual argument values, through
            // the sandbox helper. The signature therefore shows what was passed, not what a script
            // declares.
            Type[] types = ScriptEngine.Sandbox.GetArgsTypes(args);
            return string.Format("{0}({1})", method, ShowScriptMethodCallErrorBuildArgsString(types));
        }
        
        /// <summary>
        /// Stops script threads
        /// </summary>
        private void StopScripts()
        {
            //The default script
            StopScript(DefaultScript);

            //Extension scripts
            List<string> extensionScriptKeys = new List<string>();
            // The keys are copied into a separate list first because StopScript removes its own
            // entry from ExtensionScripts. Removing entries while enumerating the dictionary's
            // Keys would throw InvalidOperationException.
            foreach (string key in ExtensionScripts.Keys)
            {
                extensionScriptKeys.Add(key);
            }
            foreach (string key in extensionScriptKeys)
            {
                StopScript(ExtensionScripts[key]);
            }
            // The calling-instance map is cleared together with the extension scripts, so nothing
            // afterwards refers to a sandbox that has been torn down.
            ExtensionScripts.Clear();
            CallingScriptInstance.Clear();

            // Each bridge is disposed before the list is emptied, so no bridge outlives the
            // scripts it connected.
            foreach (UserScriptBridge bridge in this.UserScriptBridges)
            {
                bridge.Dispose();
            }
            this.UserScriptBridges.Clear();
        }

        private void StopScript(SandboxInstance sandboxInstance)
        {
            // A null instance is ignored, so StopScripts can pass DefaultScript even when no
            // default script was loaded.
            if (sandboxInstance == null) { return; }
            // The flag is raised only for the length of this teardown and lowered again at the
            // end. Every sandbox and file step below catches its own exceptions, so the flag is
            // still reset when those steps fail.
            AllowDisposeOfScripts = true;

            // The script's Dispose entry point runs only when this world's instance still exists
            // in the sandbox, and the instance is then removed. Any exception is swallowed so that
            // unloading and file deletion still run.
            try //Dispose the script if it has not been disposed manually
            {
                if (sandboxInstance.Sandbox != null && sandboxInstance.Sandbox.ContainsInstance(WorldID))
                {
                    sandboxInstance.Sandbox.ExecuteInstance(WorldID, "Dispose");
                    sandboxInstance.Sandbox.RemoveInstance(WorldID);
                }
            }
            catch (Exception) { }

            // A failed unload is only reported to the console. The method goes on, so the
            // reference is still dropped and the assembly file is still deleted.
            try //Unload assembly
            {
                if (sandboxInstance.Sandbox != null)
                {
                    ScriptEngine.Sandbox.Unload(sandboxInstance.Sandbox);
                }
            }
            catch (Exception)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "Failed to unload sandbox");
            }
            // The reference is cleared whether or not the unload succeeded. A second StopScript on
            // the same instance then skips both the dispose step and the unload step.
            sandboxInstance.Sandbox = null; //Remove instance, should have the benefit of instantly releasing resources

            try //Delete assembly file
            {
                // The file is deleted only when a location is recorded and the file exists. A
                // failed delete is logged with the path but does not stop the rest of the
                // teardown.
                if (!String.IsNullOrEmpty(sandboxInstance.SandboxAssemblyLocation) && File.Exists(sandboxInstance.SandboxAssemblyLocation))
                {
                    System.Threading.Thread.Sleep(10); //Work around for some weird issues deleting the file
                    File.Delete(sandboxInstance.SandboxAssemblyLocation);
                }
            }
            catch (Exception)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, String.Format("Failed to delete script assembly file {0}", sandboxInstance.SandboxAssemblyLocation));
            }
            // The location is cleared even after a failed delete, so a later StopScript on this
            // instance will not try to delete the file again.
            sandboxInstance.SandboxAssemblyLocation = "";

            // The instance is removed from both the id-keyed map and the unique-id map. This is
            // why StopScripts walks a copy of the keys instead of the live dictionary.
            if (ExtensionScripts.ContainsKey(sandboxInstance.ScriptInstanceID))
            {
                ExtensionScripts.Remove(sandboxInstance.ScriptInstanceID);
                ExtensionScriptsUniqueID.Remove(sandboxInstance.UniqueScriptInstanceID);
            }

            AllowDisposeOfScripts = false;
        }
        #endregion
        #endregion

        #region MapEditor_Selection
        #region Properties
        /// <summary>
        /// Whether to draw the map center (Marked with an X)
        /// </summary>
        public bool EditDrawCenter { get; set; }
        /// <summary>
        /// Whether to draw the world zones (Marked with lines)
        /// </summary>
        public bool EditDrawWorldZones { get; set; }
        /// <summary>
        /// Whether to draw the grid
        /// </summary>
        public bool EditDrawGrid { get; set; }
        /// <summary>
        /// Grid size (16px, 32px or 64px)
        /// </summary>
        public int EditGridSize { get; set; }
        /// <summary>
        /// Whether to snap positions to grid or not
        /// </summary>
        public bool EditSnapToGrid { get; set; }

        /// <summary>
        /// Whether physics are running or not
        /// </summary>
        public bool EditPhysicsRunning { get; set; }

        /// <summary>
        /// SFD grid snap (8 or 16 px)
        /// </summary>
        public EditSnapMode EditSnapMode { get; set; }


        /// <summary>
        /// Container of objects to preview over the map (Mouse drop)
        /// </summary>
        public List<ObjectData> EditPreviewObjects { get; set; }
        /// <summary>
        /// Container of objects to highlight once (Mouse hover)
        /// </summary>
        public List<ObjectData> EditHighlightObjectsOnce { get; set; }
        /// <summary>
        /// Container of history items for the PreviewObjects
        /// </summary>
        private List<EditHistoryItemObject> EditPreviewObjectsHistoryEntries { get; set; }
        /// <summary>
        /// Container of relative positions for each PreviewObject from the center of the EditSelectionArea rectangle
        /// </summary>
        public List<Vector2> EditOffsetPositions { get; set; }
        /// <summary>
        /// Container of selected objects
        /// </summary>
        public List<ObjectData> EditSelectedObjects { get; set; }

        /// <summary>
        /// The placement area of selected objects
        /// </summary>
        public SelectionArea EditSelectionArea { get; set; }

        /// <summary>
        /// Turns on edit mode for the world
        /// </summary>
        public void EnableEditMode()
        {
            // This only sets the mode flag; the selection lists and the other editor properties
            // are left as they are.
            EditMode = true;
        }

        /// <summary>
        /// Get or set the cursors of the world
        /// </summary>
        public MapEditor.EditorCurors EditCursor { get; set; }
        /// <summary>
        /// Gets the relative content position to Mouse (Offset) used to display the actual tile size for the mouse cursor
        /// </summary>
        public Vector2 EditMouseOffset { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the selection filter from a string, that can be parsed, for example (SpawningProperties.SpawnTarget) as '{targetSelf=false}|{target={undefined,teamA,teamB,teamC,teamD}}'
        /// </summary>
        /// <param name="newFilter"></param>
        private void EditSetSelectionFilter(string newFilter)
        {
            // The filter is reset before parsing, so each call replaces the previous filter
            // completely. An empty string leaves it cleared, which is how
            // EditCancelTargetObjectPropertyInstance removes it.
            m_editSelectionFitler.Clear();
            // The format is '|'-separated name=value pairs with case-insensitive names. For
            // example, "targetSelf=false|targets=teamA,teamB" sets TargetSelf to false and adds
            // "TEAMA" and "TEAMB" to Targets.
            string[] filters = newFilter.Split(new char[] { '|' });
            try
            {
                foreach (string filter in filters)
                {
                    // Empty segments are skipped, so a leading, trailing or doubled '|' is
                    // harmless. EditTargetObjectData relies on this when the property's base
                    // filter is empty, which produces "|selfTarget=12".
                    if (!string.IsNullOrEmpty(filter))
                    {
                        string[] nameValue = filter.Split(new char[] { '=' });
                        // Each segment must split into exactly two parts. A value that itself
                        // contains '=' therefore fails the whole filter.
                        if (nameValue.Length != 2)
                        {
                            throw new ArgumentException(string.Format("Filter '{0}' is invalid - could not be parsed", newFilter));
                        }
                        // Names not listed below fall through the switch without error and are
                        // ignored.
                        switch (nameValue[0].ToUpper())
                        {
                            case "TARGETSELF":
                                // Only "true", in any letter case, gives true; every other value,
                                // including a misspelling, gives false.
                                m_editSelectionFitler.TargetSelf = nameValue[1].ToUpper() == "TRUE";
                                break;
                            case "TARGETS":
                                // Values are uppercased before they are stored, so Targets always
                                // holds uppercase names, and Contains skips values already
                                // present. AdditionalTargets below follows the same rules.
                                string[] targets = nameValue[1].ToUpper().Split(new char[] { ',' });
                                foreach (string target in targets)
                                {
                                    if (!m_editSelectionFitler.Targets.Contains(target))
                                    {
                                        m_editSelectionFitler.Targets.Add(target);
                                    }
                                }
                                break;
                            case "ADDITIONALTARGETS":
                                string[] additionalTargets = nameValue[1].ToUpper().Split(new char[] { ',' });
                                foreach (string additionalTarget in additionalTargets)
                                {
                                    if (!m_editSelectionFitler.AdditionalTargets.Contains(additionalTarget))
                                    {
                                        m_editSelectionFitler.AdditionalTargets.Add(additionalTarget);
                                    }
                                }
                                break;
                            case "SELFTARGET":
                                // int.Parse throws on a non-numeric value; the outer catch turns
                                // that into the common ArgumentException.
                                m_editSelectionFitler.SelfTarget = int.Parse(nameValue[1]);
                                break;
                            case "EXCLUDEEDITORTILES":
                                m_editSelectionFitler.ExcludeEditorTiles = nameValue[1].ToUpper() == "TRUE";
                                break;
                            case "EXCLUDECATEGORIES":
                                string[] categoryTypes = nameValue[1].ToUpper().Split(new char[] { ',' });
                                foreach (string categoryType in categoryTypes)
                                {
                                    // Each name is parsed case-insensitively as a Category.TYPE
                                    // and stored as its integer value, once only. An unknown
                                    // category name throws, and that is rethrown below as the
                                    // invalid-filter error.
                                    int c = (int)(Category.TYPE)Enum.Parse(typeof(Category.TYPE), categoryType, true);
                                    if (!m_editSelectionFitler.ExcludedCategoryTypes.Contains(c))
                                    {
                                        m_editSelectionFitler.ExcludedCategoryTypes.Add(c);
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch
            {
                // Every failure, including the ArgumentException for a malformed segment, is
                // replaced by one ArgumentException that quotes the whole filter string, and the
                // original detail is lost. Fields parsed before the failing segment stay set,
                // because the filter was cleared at the start.
                throw new ArgumentException(string.Format("Filter '{0}' is invalid - could not be parsed", newFilter));
            }
        }

        /// <summary>
        /// Targets an object data property and finds its selection filter
        /// </summary>
        /// <param name="opi"></param>
        internal void EditTargetObjectData(ObjectPropertyInstance opi)
        {
            // The owning object's id is always appended as selfTarget, after the property's own
            // filter. For example, base filter "targetSelf=false" with owner id 12 becomes
            // "targetSelf=false|selfTarget=12".
            m_editTargetObjectPropertyInstance = opi;
            EditSetSelectionFilter(string.Format("{0}|selfTarget={1}", m_editTargetObjectPropertyInstance.Base.Filter, m_editTargetObjectPropertyInstance.ObjectOwner.ObjectID));

            // The prompt differs for single-target and multi-target property classes. Any other
            // property class leaves the action text unchanged.
            if (m_editTargetObjectPropertyInstance.Base.PropertyClass == ObjectPropertyClass.TargetObjectData)
            {
                m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateActionText, LanguageHelper.GetText("mapEditor.selectTarget"));
            }
            else if (m_editTargetObjectPropertyInstance.Base.PropertyClass == ObjectPropertyClass.TargetObjectDataMultiple)
            {
                m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateActionText, LanguageHelper.GetText("mapEditor.selectTargets"));
            }
        }
        /// <summary>
        /// Cancels the currently selected action (Select target or place new object) (Right click)
        /// </summary>
        internal void EditCancelCurrentAction()
        {
            // Only a pending target pick is cancelled here. With no target property active, the
            // call does nothing.
            if (m_editTargetObjectPropertyInstance != null) { EditCancelTargetObjectPropertyInstance(); return; }
        }
        /// <summary>
        /// Cancels the targeting of an object data property
        /// </summary>
        private void EditCancelTargetObjectPropertyInstance()
        {
            // Clearing the instance, resetting the filter, blanking the action text and refreshing
            // the properties window together return the editor to normal selection.
            m_editTargetObjectPropertyInstance = null;
            EditSetSelectionFilter("");
            m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateActionText, "");
            EditSetMapEditorPropertiesWindow();
        }

        /// <summary>
        /// Stops physics if they are currently running
        /// </summary>
        internal void EditSetPhysicsOff()
        {
            // Nothing happens unless physics is running. When it is, the whole edit history is
            // cleared and all five toggle states are pushed to the GUI so the physics button shows
            // it as off. The layer operations call this first, so they always work with physics
            // stopped.
            if (EditPhysicsRunning)
            {
                EditHistoryClearAll();
                EditPhysicsRunning = false;
                m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateGUIButtons, this.EditSnapToGrid, this.EditDrawGrid, this.EditDrawCenter, this.EditDrawWorldZones, this.EditPhysicsRunning);
            }
        }

        /// <summary>
        /// Updates the world cursor
        /// </summary>
        /// <param name="worldPosition"></param>
        /// <param name="mouseInsideArea"></param>
        internal void EditUpdateCursor(Vector2 worldPosition, bool mouseInsideArea)
        {
            // The checks form a priority chain and the first match wins: outside the area gives
            // None, a pending target pick gives Cross, rotating gives Rotate, pending previews
            // give DragDrop, and a move gives Move. Then come resize handles, then hovering a
            // selected object, and None if nothing matches.
            if (!mouseInsideArea)
            {
                EditCursor = MapEditor.EditorCurors.None;
                return;
            }

            if (m_editTargetObjectPropertyInstance != null)
            {
                EditCursor = MapEditor.EditorCurors.Cross; return;
            }
            
            if (m_editRotationInAction)
            {
                EditCursor = MapEditor.EditorCurors.Rotate; return;
            }
            
            if (EditPreviewObjects.Count > 0)
            {
                EditCursor = MapEditor.EditorCurors.DragDrop; return;
            }

            if (m_editLeftMoveAction == EditLeftMoveAction.Move)
            {
                EditCursor = MapEditor.EditorCurors.Move; return;
            }

            // && binds tighter than ||, so this reads as (physics off, exactly one selection,
            // pointer on a handle) or a resize already in progress. The handle check runs only
            // after the first two tests pass.
            if (!EditPhysicsRunning && EditSelectedObjects.Count == 1 && EditCheckTouchSizeable(worldPosition, out m_sizeableOut) || m_editLeftMoveAction == EditLeftMoveAction.Resize)
            {
                // The last handle other than N is remembered. During an ongoing resize the pointer
                // can leave the handle (N), and the cursor then keeps the direction of the handle
                // being dragged.
                if (m_sizeableOut != Tiles.Tile.SIZEABLE.N) { m_sizeableOutLastNonN = m_sizeableOut; }
                float angle = EditSelectedObjects[0].GetAngle();
                switch (m_sizeableOutLastNonN)
                {
                    // The cursor direction is the object's angle minus an offset for each handle:
                    // 45° for D, 90° for V and none for H. For example, an object at angle 0
                    // dragged by its V handle gives an angle of -π/2.
                    case SFD.Tiles.Tile.SIZEABLE.D: angle -= (float)(Math.PI / 180.0 * 45.0); break;
                    case SFD.Tiles.Tile.SIZEABLE.H: angle -= 0; break;
                    case SFD.Tiles.Tile.SIZEABLE.V: angle -= (float)(Math.PI / 180.0 * 90.0); break;
                }
                // The direction table is built once and cached in the field. It holds eight
                // directions at multiples of -π/4, and opposite directions share the same
                // double-headed cursor, so entries 0 and 4 are both SizeWE.
                if (m_sizeableCursorsDirections == null)
                {
                    this.m_sizeableCursorsDirections = new Tuple<Vector2, SFD.MapEditor.EditorCurors>[8];
                    float m = (float)(Math.PI * 2);
                    m_sizeableCursorsDirections[0] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.000f), MapEditor.EditorCurors.SizeWE);
                    m_sizeableCursorsDirections[1] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.125f), MapEditor.EditorCurors.SizeNWSE);
                    m_sizeableCursorsDirections[2] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.250f), MapEditor.EditorCurors.SizeNS);
                    m_sizeableCursorsDirections[3] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.375f), MapEditor.EditorCurors.SizeNESW);
                    m_sizeableCursorsDirections[4] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.500f), MapEditor.EditorCurors.SizeWE);
                    m_sizeableCursorsDirections[5] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.625f), MapEditor.EditorCurors.SizeNWSE);
                    m_sizeableCursorsDirections[6] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.750f), MapEditor.EditorCurors.SizeNS);
                    m_sizeableCursorsDirections[7] = new Tuple<Vector2, SFD.MapEditor.EditorCurors>(AngleUtil.Vector2FromAnlge(m * -0.875f), MapEditor.EditorCurors.SizeNESW);
                }

                Vector2 dir = AngleUtil.Vector2FromAnlge(angle);
                int min_i = -1;
                float min = 999;
                float comp = 1;
                // For unit vectors the dot product is the cosine of the angle between them, so
                // |dot - 1| is smallest for the table entry closest in direction to dir. Entry 0
                // seeds the minimum, and only a strictly smaller value replaces it, so ties keep
                // the lower index.
                min = (float)Math.Abs(Vector2.Dot(m_sizeableCursorsDirections[0].Item1, dir) - 1);
                min_i = 0;
                for (int i = 1; i < 8; i++)
                {
                    comp = (float)Math.Abs(Vector2.Dot(m_sizeableCursorsDirections[i].Item1, dir) - 1);
                    if (comp < min)
                    {
                        min = comp;
                        min_i = i;
                    }
                }

                EditCursor = m_sizeableCursorsDirections[min_i].Item2; return;
            }

            // Hovering over any selected object while physics is off shows the move cursor. A
            // resize handle, checked above, takes precedence over this.
            if (!EditPhysicsRunning && EditSelectedObjects.Count > 0 && EditCheckTouch(EditSelectedObjects, worldPosition) != null)
            {
                EditCursor = MapEditor.EditorCurors.Move; return;
            }

            //If no object selected
            EditCursor = MapEditor.EditorCurors.None;
        }

        /// <summary>
        /// Checks if an objectdata is touched by a worldposition
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="worldPosition"></param>
        /// <returns></returns>
        internal ObjectData EditCheckTouch(List<ObjectData> objects, Vector2 worldPosition)
        {
            // The list is scanned from the end, so when objects overlap, the one nearest the end
            // of the list is returned. The result is null when nothing is touched or the list is
            // empty.
            for (int i = objects.Count - 1; i >= 0; i--)
            {
                if (EditCheckTouch(objects[i], worldPosition)) { return objects[i]; }
            }
            return null;
        }

        /// <summary>
        /// Handles are offered only when exactly one object is selected. D, H and V are checked in
        /// that order, and the first whose handle position exists and lies within 2 world units of
        /// the point wins. Where handles overlap, D takes precedence, and N means no handle was
        /// hit.
        /// </summary>
        internal Tiles.Tile.SIZEABLE EditCheckTouchSizeable(Vector2 worldPosition)
        {
            if (EditSelectedObjects.Count == 1)
            {
                ObjectData od = EditSelectedObjects[0];
                Tiles.Tile.SIZEABLE[] horVerDi = new Tiles.Tile.SIZEABLE[] { Tiles.Tile.SIZEABLE.D, Tiles.Tile.SIZEABLE.H, Tiles.Tile.SIZEABLE.V };
                Vector2 osp = Vector2.Zero;
                foreach (Tiles.Tile.SIZEABLE hvd in horVerDi)
                {
                    if (od.GetSizeablePosition(hvd, out osp))
                    {
                        if (Vector2.Distance(worldPosition, osp) < 2.0f)
                        {
                            return hvd;
                        }
                    }
                }
            }
            return Tiles.Tile.SIZEABLE.N;
        }
        #endregion
        #endregion

        #region MapEditor_Layers

        #region Methods
        /// <summary>
        /// Checks whether all layers in a category are locked
        /// </summary>
        /// <param name="categoryIndex"></param>
        /// <returns></returns>
        internal bool AllLayersLocked(int categoryIndex)
        {
            // The result starts as true only when the category has at least one layer, so an empty
            // category reports false. The first unlocked layer makes it false and ends the scan.
            bool allLayersLocked = this.RenderCategories[categoryIndex].TotalLayers > 0;
            for (int i = 0; i < this.RenderCategories[categoryIndex].TotalLayers; i++)
            {
                Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(i);
                if (!layer.IsLocked) { allLayersLocked = false; break; }
            }
            return allLayersLocked;
        }

        /// <summary>
        /// Changes the name of a layer
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        /// <param name="newName"></param>
        /// <param name="addHistory"></param>
        internal void EditChangeLayerName(string category, int layerIndex, string newName, bool addHistory)
        {
            // An unknown category name throws instead of renaming nothing.
            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not set layer properties (name), categoryIndex is -1 for " + category); }
            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);

            // Old and new names are both captured before the rename, so the history entry can
            // restore either one. The rename happens whether or not history is recorded.
            EditHistoryItemLayerData oldLayer = new EditHistoryItemLayerData(categoryIndex, layerIndex, layer.Name);
            EditHistoryItemLayerData newLayer = new EditHistoryItemLayerData(categoryIndex, layerIndex, newName);
            layer.Name = newName;
            if (addHistory)
            {
                EditHistoryItemLayer history = new EditHistoryItemLayer(categoryIndex, layerIndex, EditHistoryLayerAction.Rename, oldLayer, newLayer);
                EditHistoryAddEntry(history);
            }
        }

        /// <summary>
        /// Checks if it's possible to remove a layer by user, if there are objects that might be affected by group connections, it shows a warning
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        /// <returns></returns>
        internal bool EditRemoveLayerPossible(string category, int layerIndex)
        {
            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not copy layer, categoryIndex is -1 for " + category + ", category must exist first"); }
            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);
            // The user is asked only when the layer contains grouped objects. Cancel returns
            // false; OK, or a layer with no groups, returns true. EditRemoveLayer also deletes
            // group members that sit in other layers, which is why the warning is given.
            HashSet<ushort> groupIdsInLayer = EditGetGroupIDsFromObjects(layer.Items);

            if (groupIdsInLayer.Count > 0)
            {
                if (MessageBox.Show(LanguageHelper.GetText("mapEditor.removeLayer.warnAboutGroups", String.Format("{0} - {1}", category, layer.Name)), LanguageHelper.GetText("mapEditor.groupsExist"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Removes a layer
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        /// <param name="layerSource"></param>
        internal void EditRemoveLayer(string category, int layerIndex, EditRemoveLayerSource layerSource)
        {
            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not remove layer, categoryIndex is -1 for " + category); }

            // Physics is stopped first, which clears the history when physics was running, before
            // this removal adds its own entries.
            EditSetPhysicsOff();
            // Only a removal started by the user is recorded in history. Any other source removes
            // the layer without undo entries.
            bool stackNormal = layerSource == EditRemoveLayerSource.User;
            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);
            if (layer != null)
            {
                string layerName = layer.Name;
                // The layer's objects are copied into their own list. The deletion loop iterates
                // this copy rather than layer.Items, and the copy can also take group members from
                // other layers.
                List<ObjectData> objectsInLayer = new List<ObjectData>(layer.Items.Count);
                foreach (ObjectData od in layer.Items)
                {
                    objectsInLayer.Add(od);
                }

                // Every object that shares a group id with an object in this layer is added too,
                // so whole groups are deleted, and Contains prevents duplicates. For example, if
                // group 3 has members in this layer and in layer 2, the members in layer 2 are
                // deleted as well.
                HashSet<ushort> groupIdsInLayer = EditGetGroupIDsFromObjects(layer.Items);
                List<ObjectData> objectsFromGI;
                foreach (ushort gI in groupIdsInLayer)
                {
                    objectsFromGI = GetObjectDataByGroupID(gI);
                    foreach (ObjectData od in objectsFromGI)
                    {
                        if (!objectsInLayer.Contains(od)) { objectsInLayer.Add(od); }
                    }
                }

                // The group wraps all deletions and the layer removal, so one undo restores
                // everything. Each deletion entry is built before od.Remove() so that it captures
                // the object's data.
                if (stackNormal) { EditHistoryGroupBegin(); }
                EditHistoryItemObjectData historyItem;
                foreach (ObjectData od in objectsInLayer)
                {
                    if (stackNormal)
                    {
                        historyItem = new GameWorld.EditHistoryItemObjectData(od);
                        this.EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.Deletion, historyItem));
                    }
                    EditSelectedObjects.Remove(od);
                    od.Remove();
                }
                
                // The layer's property values are read before its tag is disposed, so the Remove
                // history entry can restore them later.
                object[] layerInformation = ((SFDLayerTag)layer.Tag).Properties.ToObjectArray();
                ((SFDLayerTag)layer.Tag).Dispose();
                layer.Tag = null;
                // Removing the layer shifts the later layers down one index.
                // EditAdjustObjectsFromLayer then renumbers their objects: removing layer 1 of 4
                // makes the old layers 2 and 3 into 1 and 2, and their objects get render layers 1
                // and 2.
                RenderCategories[categoryIndex].RemoveLayer(layerIndex);
                
                EditAdjustObjectsFromLayer(categoryIndex, layerIndex);
                if (stackNormal)
                {
                    // The layer removal entry is added last in the group, after all object
                    // deletions, and the group is then closed.
                    EditHistoryItemLayerData layerRemovalHI = new EditHistoryItemLayerData(categoryIndex, layerIndex, layerName, layerInformation);
                    EditHistoryAddEntry(new EditHistoryItemLayer(categoryIndex, layerIndex, EditHistoryLayerAction.Remove, layerRemovalHI));
                    EditHistoryGroupEnd();
                }

                objectsInLayer.Clear();
                objectsInLayer = null;
            }
            layer = null;
        }


        /// <summary>
        /// Checks if it's possible to copy a layer by user, if there are objects that might be affected by group connections, it shows a warning
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        /// <returns></returns>
        internal bool EditCopyLayerPossible(string category, int layerIndex)
        {
            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not copy layer, categoryIndex is -1 for " + category + ", category must exist first"); }
            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);
            // The check matches EditRemoveLayerPossible, but with the copy wording. EditCopyLayer
            // skips grouped objects, so the warning fires whenever any object in the layer has a
            // group.
            HashSet<ushort> groupIdsInLayer = EditGetGroupIDsFromObjects(layer.Items);

            if (groupIdsInLayer.Count > 0)
            {
                if (MessageBox.Show(LanguageHelper.GetText("mapEditor.copyLayer.warnAboutGroups", String.Format("{0} - {1}", category, layer.Name)), LanguageHelper.GetText("mapEditor.groupsExist"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copys a layer
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndexToCopy"></param>
        /// <param name="copySource"></param>
        internal void EditCopyLayer(string category, int layerIndexToCopy, EditCopyLayerSource copySource)
        {
            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not copy layer, categoryIndex is -1 for " + category + ", category must exist first"); }

            EditSetPhysicsOff();
            bool stackNormal = copySource == EditCopyLayerSource.User;

            // A new empty layer is inserted right after the source, so the source keeps its index
            // and the copy sits at index + 1.
            RenderCategories[categoryIndex].AddLayer(layerIndexToCopy + 1);

            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndexToCopy);
            Layer<ObjectData> layerP = this.RenderCategories[categoryIndex].GetLayer(layerIndexToCopy + 1);

            if (stackNormal) { EditHistoryGroupBegin(); }
            // The Copy entry is recorded first in the group, before the creation entries of the
            // copied objects.
            if (stackNormal) { this.EditHistoryAddEntry(new EditHistoryItemLayer(categoryIndex, layerIndexToCopy, EditHistoryLayerAction.Copy)); }

            // The selection is cleared, and every layer from the inserted one onward is renumbered
            // because the insert pushed the later layers up by one.
            EditSelectedObjects.Clear();
            EditAdjustObjectsFromLayer(categoryIndex, layerIndexToCopy + 1);

            layerP.Name = layer.Name + " (copy)";
            // The new layer gets its own properties data first, and the source layer's property
            // values are then copied into it.
            SetLayerPropertiesData(categoryIndex, layerIndexToCopy + 1);
            ((SFDLayerTag)layerP.Tag).Properties.SetValues(((SFDLayerTag)layer.Tag).Properties.ToObjectArray());


            List<ObjectData> toAdd = new List<ObjectData>(layer.Items.Count);
            if (stackNormal) //Cloned objects from files are excempt from this. They will already have unique data
            {
                foreach (ObjectData od in layer.Items)
                {
                    // Only ungrouped objects (GroupID 0) are copied; grouped objects stay only in
                    // the source layer.
                    if (od.GroupID == 0) { toAdd.Add(od); }
                }

                Dictionary<int, int> c_objectIDs = new Dictionary<int, int>();
                ObjectData od_preview;

                List<ObjectData> toAddPreviews = new List<ObjectData>();
                foreach (ObjectData od in toAdd)
                {
                    // Each copy is created as a preview at the original's world position, moved to
                    // the new layer, and recorded in an old-to-new object id map.
                    od_preview = EditCreatePreviewObject(od, od.GetWorldPosition());
                    od_preview.SetRenderLayer(layerIndexToCopy + 1);
                    toAddPreviews.Add(od_preview);

                    c_objectIDs.Add(od.ObjectID, od_preview.ObjectID);
                }

                foreach (ObjectData odp in toAddPreviews)
                {
                    // The id map is applied only after every copy exists, so each copy is given
                    // the complete mapping, including ids of objects that were copied after it.
                    odp.ObjectIDCompression(c_objectIDs);
                }
                c_objectIDs.Clear(); c_objectIDs = null;

                foreach (ObjectData od in toAddPreviews)
                {
                    // Creation entries are added after the id mapping, so the recorded data
                    // reflects each copy's final state.
                    this.EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.Creation, null, new GameWorld.EditHistoryItemObjectData(od)));
                }
                toAddPreviews.Clear(); toAddPreviews = null;
            }
            // The preview list is emptied for both copy sources. With no previews pending,
            // EditUpdateCursor no longer shows the drag-drop cursor.
            EditPreviewObjects.Clear();

            if (stackNormal) { EditHistoryGroupEnd(); }
            toAdd.Clear(); toAdd = null;
        }




        /// <summary>
        /// Adds a layer
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        /// <param name="newName"></param>
        /// <param name="addHistory"></param>
        internal void EditAddLayer(string category, int layerIndex, string newName, bool addHistory)
        {
            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not add layer, categoryIndex is -1 for " + category + ", category must exist first"); }

            EditSetPhysicsOff();
            // The layer is inserted and named, and its properties data is created. Those values
            // are then captured for the history entry, which has no old data and the new layer's
            // data for redo.
            this.RenderCategories[categoryIndex].AddLayer(layerIndex);
            
            Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);
            layer.Name = newName;
            SetLayerPropertiesData(categoryIndex, layerIndex);
            object[] layerInformation = ((SFDLayerTag)layer.Tag).Properties.ToObjectArray();
            if (addHistory)
            {
                EditHistoryAddEntry(new EditHistoryItemLayer(categoryIndex, layerIndex, EditHistoryLayerAction.Add, null, new EditHistoryItemLayerData(categoryIndex, layerIndex, newName, layerInformation)));
            }

            // Renumbering starts at the inserted index, so every existing layer at or after that
            // index is pushed up one and its objects are updated.
            EditAdjustObjectsFromLayer(categoryIndex, layerIndex);
        }

        /// <summary>
        /// Changes two layers to switch their place (Removing and inserting). Layer A should be placed on the position of Layer B
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndexA"></param>
        /// <param name="layerIndexB"></param>
        /// <param name="addHistory"></param>
        internal void EditChangeLayers(string category, int layerIndexA, int layerIndexB, bool addHistory)
        {
            // Swapping a layer with itself is a no-op and records no history.
            if (layerIndexA == layerIndexB) { return; }
            // The direction is captured before the indices are normalised. The history entry
            // records MoveDown when this is true and MoveUp otherwise, keyed by the lower index.
            bool up = layerIndexA < layerIndexB; //User moved layer up

            int temp;
            // After this swap, layerIndexA is always the lower index and layerIndexB the higher
            // one.
            if (layerIndexA > layerIndexB) { temp = layerIndexA; layerIndexA = layerIndexB; layerIndexB = temp; }

            int categoryIndex = Category.ToIndex(category);
            if (categoryIndex == -1) { throw new Exception("Error Editor: Could not change layers, categoryIndex is -1 for " + category + ", category must exist first"); }

            if (addHistory)
            {
                EditHistoryAddEntry(new EditHistoryItemLayer(categoryIndex, layerIndexA, up ? EditHistoryLayerAction.MoveDown : EditHistoryLayerAction.MoveUp));
            }

            Layer<ObjectData> layerA = this.RenderCategories[categoryIndex].GetLayer(layerIndexA);
            Layer<ObjectData> layerB = this.RenderCategories[categoryIndex].GetLayer(layerIndexB);
            // Both layers are removed before either is inserted. The lower one is reinserted
            // first, so each insert index refers to the final positions. For example, with [L0,
            // L1, L2], A = 0 and B = 2: removing both leaves [L1], inserting L2 at 0 gives [L2,
            // L1], and inserting L0 at 2 gives [L2, L1, L0].
            this.RenderCategories[categoryIndex].RemoveLayer(layerA);
            this.RenderCategories[categoryIndex].RemoveLayer(layerB);

            this.RenderCategories[categoryIndex].InsertLayer(layerIndexA, layerB);
            this.RenderCategories[categoryIndex].InsertLayer(layerIndexB, layerA);

            // The item lists are copied before renumbering, so the loops do not enumerate a
            // layer's Items while SetRenderLayer runs. Objects from A get B's index and the other
            // way round, and the layers in between keep their objects.
            List<ObjectData> itemsInA = new List<ObjectData>(layerA.Items.Count);
            List<ObjectData> itemsInB = new List<ObjectData>(layerB.Items.Count);
            foreach (ObjectData od in layerA.Items)
            {
                itemsInA.Add(od);
            }
            foreach (ObjectData od in layerB.Items)
            {
                itemsInB.Add(od);
            }

            //Now switch their indexes
            foreach (ObjectData od in itemsInA)
            {
                od.SetRenderLayer(layerIndexB);
            }
            foreach (ObjectData od in itemsInB)
            {
                od.SetRenderLayer(layerIndexA);
            }

            itemsInA.Clear(); itemsInA = null;
            itemsInB.Clear(); itemsInB = null;
            layerA = null; layerB = null;
        }

        /// <summary>
        /// Stores the last selected layer in a category
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        internal void EditSelectLayer(string category, int layerIndex)
        {
            // The dictionary is created on first use and maps category names to the last index
            // chosen. The index is stored without any range check.
            if (m_editSelectedLayers == null) { m_editSelectedLayers = new Dictionary<string, int>(40); }
            if (!m_editSelectedLayers.ContainsKey(category)) { m_editSelectedLayers.Add(category, 0); }
            m_editSelectedLayers[category] = layerIndex;
        }

        /// <summary>
        /// Gets the last selected layer of a category
        /// </summary>
        /// <param name="categoryIndex"></param>
        /// <returns></returns>
        internal int EditGetLastSelectedLayer(int categoryIndex)
        {
            // Category -1 gives 0. A category with no entry yet is added with 0.
            if (categoryIndex == -1) { return 0; }
            if (m_editSelectedLayers == null) { m_editSelectedLayers = new Dictionary<string, int>(40); }

            String category = Category.ToName(categoryIndex);
            if (!m_editSelectedLayers.ContainsKey(category)) { m_editSelectedLayers.Add(category, 0); }
            int lsl = m_editSelectedLayers[category];
            // The stored index is returned unless it exceeds the category's TotalLayers; in that
            // case 0 is returned and the stored value is left unchanged.
            if (RenderCategories[categoryIndex].TotalLayers < lsl) { return 0; }
            return lsl;
        }
        /// <summary>
        /// This overload adds the name to the dictionary before checking that the category exists.
        /// An unknown category returns 0 but keeps its new entry.
        /// </summary>
        internal int EditGetLastSelectedLayer(string category)
        {
            if (m_editSelectedLayers == null) { m_editSelectedLayers = new Dictionary<string, int>(40); }

            if (!m_editSelectedLayers.ContainsKey(category)) { m_editSelectedLayers.Add(category, 0); }
            int lsl = m_editSelectedLayers[category];
            int cat = Category.ToIndex(category);
            if (cat == -1) { return 0; }
            if (RenderCategories[cat].TotalLayers < lsl) { return 0; }
            return lsl;
        }

        /// <summary>
        /// After a layer is newly inserted or removed, it will set correct indexes again to all layers after and including this index
        /// </summary>
        /// <param name="categoryIndex"></param>
        /// <param name="layerIndex"></param>
        private void EditAdjustObjectsFromLayer(int categoryIndex, int layerIndex)
        {
            // Every object in each layer from layerIndex to the end gets that layer's current
            // index. Layers before layerIndex are untouched, so callers pass the first index whose
            // position changed.
            Layer<ObjectData> layer;
            List<ObjectData> toMove = new List<ObjectData>();

            //Go through all layers
            for (int i = layerIndex; i < RenderCategories[categoryIndex].TotalLayers; i++)
            {
                layer = RenderCategories[categoryIndex].GetLayer(i);
                if (layer != null)
                {
                    // Items are copied into a reused list before the render layer is set, so the
                    // layer's Items are not enumerated while SetRenderLayer runs.
                    toMove.Clear();
                    foreach (ObjectData od in layer.Items)
                    {
                        toMove.Add(od);
                    }
                    foreach (ObjectData od in toMove)
                    {
                        od.SetRenderLayer(i);
                    }
                }
            }
            layer = null;
        }

        /// <summary>
        /// Selects all objects in a layer
        /// </summary>
        /// <param name="category"></param>
        /// <param name="layerIndex"></param>
        internal void EditSelectObjectsInLayer(string category, int layerIndex)
        {
            this.EditSetPhysicsOff();

            // The selection is cleared first. A locked or hidden layer then returns early, leaving
            // nothing selected and the properties window not refreshed.
            this.EditSelectedObjects.Clear();
            
            int categoryIndex = Category.ToIndex(category);

            if (categoryIndex != -1)
            {
                Layer<ObjectData> layer = this.RenderCategories[categoryIndex].GetLayer(layerIndex);
                if (layer.IsLocked || !layer.IsVisible) { return; }
                foreach (ObjectData od in layer.Items)
                {
                    // When a group is being edited (EditGroupID > 0), only objects in that group
                    // are selected. Otherwise every object in the layer is selected.
                    if (this.EditGroupID > 0)
                    {
                        if (od.GroupID == this.EditGroupID) { this.EditSelectedObjects.Add(od); }
                    }
                    else { this.EditSelectedObjects.Add(od); }
                }

                // The post-add step runs with the group check, on the selection list itself.
                this.EditSelectedObjectsHandlePostAdd(this.EditSelectedObjects, EditSelectedObjectsOptions.GroupCheck);
            }

            this.EditSetMapEditorPropertiesWindow();
        }

        /// <summary>
        /// Finds which category and layer is placed in the layer tag object
        /// </summary>
        /// <param name="layerTagObject"></param>
        /// <param name="categoryIndex"></param>
        /// <param name="layerIndex"></param>
        internal void EditGetLayerTag(ObjectData layerTagObject, ref int categoryIndex, ref int layerIndex)
        {
            //Find layer tag
            categoryIndex = -1;
            // Both outputs stay -1 when no layer tag holds the object. Categories 0 to 29 and all
            // their layers are scanned, comparing tag.Object by reference, and the first match
            // wins.
            layerIndex = -1;
            for (int categories = 0; categories < 30; categories++)
            {
                for (int layers = 0; layers < this.RenderCategories[categories].TotalLayers; layers++)
                {
                    SFDLayerTag tag = ((SFDLayerTag)this.RenderCategories[categories].GetLayer(layers).Tag);
                    if (tag.Object == layerTagObject) { categoryIndex = categories; layerIndex = layers; return; }
                }
            }
        }
        #endregion
        #endregion
    }
}
