/*
 * Implements the map editor's selection hit tests, grid snapping and undo/redo history for
 * GameWorld. Hit tests and the snap routine read the current selection, snap mode and grid
 * settings. Edits are recorded by EditHistoryAddEntry, or bracketed by EditHistoryGroupBegin and
 * EditHistoryGroupEnd, into item lists held in m_editHistoryActions with the newest at index 0.
 * Undo takes index 0, replays its items in reverse with their before-data and pushes the list onto
 * m_editHistoryActionsUndone; redo does the mirror with after-data. A user undo or redo may first
 * only retarget the selection to the affected objects, so the change itself happens on the next
 * call. Any exception during replay wipes both histories and files a report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Objects;
using SFD.Effects;
using SFD.Input;
using System.IO;
using SFD.States;
using System.Windows.Forms;

using Keyboard = SFD.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Returns true and the handle kind when the point is within a distance of 2 of a resize
        /// handle of the single selected object. With zero or several selected objects it reports N
        /// and false.
        /// </summary>
        internal bool EditCheckTouchSizeable(Vector2 worldPosition, out Tile.SIZEABLE tileSizeable)
        {
            if (EditSelectedObjects.Count == 1)
            {
                ObjectData od = EditSelectedObjects[0];

                // Handles are tested in the order D, H, V and the first one in range wins, so
                // where handles overlap the D handle takes precedence.
                Tile.SIZEABLE[] directions = new Tile.SIZEABLE[] { Tile.SIZEABLE.D, Tile.SIZEABLE.H, Tile.SIZEABLE.V };
                Vector2 position = Vector2.Zero;
                foreach (var dir in directions)
                {
                    if (od.GetSizeablePosition(dir, out position))
                    {
                        if (Vector2.Distance(worldPosition, position) < 2)
                        {
                            tileSizeable = dir;
                            return true;
                        }
                    }
                }
            }
            // Reached when nothing is in range or the selection is not exactly one object; the out
            // parameter still has to be assigned on this path.
            tileSizeable = Tile.SIZEABLE.N;
            return false;
        }

        /// <summary>
        /// Point hit test used for picking; a null object never counts as touched.
        /// </summary>
        internal bool EditCheckTouch(ObjectData od, Vector2 worldPosition)
        {
            if (od == null)
                return false;
            // A positive EditGroupID confines editing to that group, so objects of any other group
            // are treated as not touched. Zero or less means no group restriction.
            if (EditGroupID > 0 && od.GroupID != EditGroupID)
                return false;
            return od.EditCheckTouch(worldPosition);
        }

        /// <summary>
        /// Area variant of the hit test above, with the same null and group filtering before
        /// delegating to the object's own area check.
        /// </summary>
        internal bool EditCheckTouch(ObjectData od, SelectionArea area)
        {
            if (od == null)
                return false;
            if (EditGroupID > 0 && od.GroupID != EditGroupID)
                return false;
            return od.EditCheckTouch(area);
        }

        /// <summary>
        /// An object is selectable only when it sits on a render layer that is both unlocked and
        /// visible in its draw category.
        /// </summary>
        internal bool EditCheckObjectSelectable(ObjectData objectData)
        {
            // A LocalRenderLayer of -1 is rejected before the layer lookup, so GetLayer is not
            // called with -1.
            if (objectData.LocalRenderLayer == -1) 
                return false;

            //Note that objects outside of layers are considered background info and can not be selected directly.
            var category = this.RenderCategories[objectData.Tile.DrawCategory];
            Layer<ObjectData> layer = category.GetLayer(objectData.LocalRenderLayer);
            return !layer.IsLocked && layer.IsVisible;
        }

        /// <summary>
        /// Computes the mean of the Box2D center positions of all selected objects, or Vector2.Zero
        /// when nothing is selected. For example, centers (0,0) and (4,2) sum to (4,2), and
        /// multiplying by 1/2 gives (2,1).
        /// </summary>
        internal Vector2 EditGetCenterOfSelection()
        {
            if (EditSelectedObjects.Count > 0)
            {
                Vector2 position = EditSelectedObjects[0].GetBox2DCenterPosition();
                if (EditSelectedObjects.Count == 1)
                    return position;

                for (int i = 1; i < EditSelectedObjects.Count; i++)
                {
                    position += EditSelectedObjects[i].GetBox2DCenterPosition();
                }
                position = position * (1f / EditSelectedObjects.Count);
                return position;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// While a rotation is in progress, the pivot stored at its start is returned instead of
        /// the live average, so the pivot does not drift as the rotated objects move.
        /// </summary>
        internal Vector2 EditGetActiveCenterOfSelection()
        {
            if (m_editRotationInAction)
                return m_editRotationPositionCenter;
            else 
                return EditGetCenterOfSelection();
        }

        /// <summary>
        /// Snaps with the configured grid size, or with size 1 when DoSnapToGrid is off (Shift
        /// inverts that setting). Even unsnapped moves therefore still pass through the same
        /// offsets and rounding, with a unit grid.
        /// </summary>
        internal Vector2 EditSnapPositionToGrid(Vector2 worldPosition, ObjectData objectData, bool snapX, bool snapY)
        {
            int gridSize = this.EditGridSize;
            if(!DoSnapToGrid())
                gridSize = 1;
            return EditSnapPositionToGrid(worldPosition, objectData, snapX, snapY, gridSize);
        }

        /// <summary>
        /// Returns a center position for objectData such that its rotated top-left texture corner
        /// lands on the grid given by gridSize. Only EditSnapMode.TopLeft is handled; any other
        /// mode throws NotImplementedException in the first switch. snapX and snapY choose which
        /// axes keep the snapped value.
        /// </summary>
        internal Vector2 EditSnapPositionToGrid(Vector2 worldPosition, ObjectData objectData, bool snapX, bool snapY, int gridSize)
        {
            Vector2 worldPositionBefore = worldPosition;

            //World editor object position is the lower left corner of the frontmost visual contribution of any texture. 
            //Because of this, snapping the object to a grid requires moving the object according to its appearance as its visual origin.
            //If the texture dimensions does not adhere to the grid size, its offset will be considered for its final position.

            //Line above concerning EditSnapMode.TopLeft

            //The total world visial texture size
            Box2D.XNA.FixedArray2<int> tsize = objectData.GetTextureSize();
            // The texture size is used twice: once for the offset before rounding and again for
            // the final re-centering.
            float tWidth = tsize[0];
            float tHeight = tsize[1];

            switch (this.EditSnapMode)
            {
                case EditSnapMode.TopLeft:

                    // Objects without a physics body are treated as unrotated.
                    float angle = 0;
                    if (objectData.Body != null)
                        angle = objectData.GetAngle();

                    //Get the offset of the object in relation to size of the objects texture
                    float xOffset = (tWidth - gridSize) * 0.5f;
                    // Worked example with gridSize 16, a 32x8 texture, angle 0 and input (100,50).
                    // The texture offset is ((32-16)/2, (8-16)/2) = (8,-4) and the grid offset is
                    // (8,8). Before rounding, X = 100-8-8 = 84 and Y = 50+8-4 = 54.
                    float yOffset = (tHeight - gridSize) * 0.5f;
                    Vector2 offset = new Vector2(xOffset, yOffset);
                    SFDMath.RotatePosition(ref offset, angle, out offset);

                    //..offset gridsize
                    float gridWidth = gridSize * 0.5f;
                    float gridHeight = gridSize * 0.5f;
                    Vector2 gridOffset = new Vector2(gridWidth, gridHeight);
                    SFDMath.RotatePosition(ref gridOffset, angle, out gridOffset);

                    //..Adjust with the position offset
                    worldPosition.X -= gridOffset.X;
                    // The two axes use opposite signs: X subtracts the offsets and Y adds them,
                    // moving from the center toward the top-left corner.
                    worldPosition.Y += gridOffset.Y;

                    //..Adjust with the texture offset
                    worldPosition.X -= offset.X;
                    worldPosition.Y += offset.Y;

                    break;

                default:
                    throw new NotImplementedException("SnapMode " + this.EditSnapMode.ToString() + " not supported yet.");
            }

            // Each axis is first rounded to the nearest integer and then passed to SFDMath.Round
            // with the grid size. In the example, 84 and 54 are the values handed in.
            worldPosition.X = SFDMath.Round((int)Math.Round(worldPosition.X), gridSize);
            worldPosition.Y = SFDMath.Round((int)Math.Round(worldPosition.Y), gridSize);

            switch (this.EditSnapMode)
            {
                case EditSnapMode.TopLeft:

                    //Move back the origin of the object to satisfy the need of the BOX2D (the texture center)
                    float xOffset = tWidth * 0.5f;
                    // Adds back half the full texture size rather than the grid-adjusted offset,
                    // rotated only when the object has a body. In the example, if rounding
                    // produced (rx, ry), the result is (rx+16, ry-4).
                    float yOffset = tHeight * 0.5f;
                    Vector2 offset = new Vector2(xOffset, yOffset);
                    if (objectData.Body != null)
                        SFDMath.RotatePosition(ref offset, objectData.GetAngle(), out offset);
                    worldPosition.X += offset.X;
                    worldPosition.Y -= offset.Y;

                    break;

                default:
                    throw new NotImplementedException("SnapMode " + this.EditSnapMode.ToString() + " not supported yet.");
            }

            //Restore axes
            if (!snapX) worldPosition.X = worldPositionBefore.X;
            // Unsnapped axes take the caller's original value, discarding both offsets and the
            // rounding for that axis.
            if (!snapY) worldPosition.Y = worldPositionBefore.Y;

            return worldPosition;
        }

        /// <summary>
        /// Either the left or the right key counts. These helpers read SFD.Input.Keyboard through
        /// the alias above, not the XNA keyboard.
        /// </summary>
        internal bool IsControlPressed()
        {
            return Keyboard.IsKeyDown(Keys.LeftControl) || Keyboard.IsKeyDown(Keys.RightControl);
        }

        internal bool IsShiftPressed()
        {
            return Keyboard.IsKeyDown(Keys.LeftShift) || Keyboard.IsKeyDown(Keys.RightShift);
        }

        internal bool IsAltPressed()
        {
            return Keyboard.IsKeyDown(Keys.LeftAlt) || Keyboard.IsKeyDown(Keys.RightAlt);
        }

        /// <summary>
        /// True when any of Control, Shift or Alt is held.
        /// </summary>
        internal bool IsModifierPressed()
        {
            return IsControlPressed() || IsShiftPressed() || IsAltPressed();
        }

        /// <summary>
        /// Holding Shift inverts the EditSnapToGrid setting for this query only, without changing
        /// the setting.
        /// </summary>
        internal bool DoSnapToGrid()
        {
            bool result = this.EditSnapToGrid;
            if (this.IsShiftPressed()) result = !result;
            return result;
        }

        /// <summary>
        /// Drops both the undo and redo stacks without touching the map.
        /// </summary>
        internal void EditHistoryClearAll()
        {
            m_editHistoryActions.Clear();
            m_editHistoryActionsUndone.Clear();
        }

        /// <summary>
        /// Rolls back an edit just recorded on a read-only map. It advances the world by one
        /// simulation chunk, automatically reverts history index 0 (skipping the drag and rotation
        /// guard), empties redo and the selection, marks the map unchanged and shows the locked-map
        /// message.
        /// </summary>
        private void EditNotAllowed()
        {
            this.Update(Constants.PREFFERED_GAMEWORLD_SIMULATION_CHUNK_SIZE, Constants.PREFFERED_GAMEWORLD_SIMULATION_CHUNK_SIZE, true, true);
            this.EditHistoryRevertAction(true);
            // Reverting pushes the removed entry onto the redo stack, so that stack is cleared
            // afterwards to keep the refused edit from being redone.
            m_editHistoryActionsUndone.Clear();
            this.EditChangesMade = false;
            this.EditSelectedObjects.Clear();
            this.EditSetChangesUnmade();
            this.EditNotAllowedShowMessage();
        }

        /// <summary>
        /// Title and body come from LanguageHelper keys, so the message follows the current
        /// language.
        /// </summary>
        internal void EditNotAllowedShowMessage()
        {
            MessageBox.Show(
                LanguageHelper.GetText("mapEditor.messages.editnotallowedwhilelocked"),
                LanguageHelper.GetText("mapEditor.messages.mapislocked"),
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Groups nest: only the outermost Begin allocates a fresh item list, and inner calls only
        /// raise the level. Every Begin must be paired with EditHistoryGroupEnd.
        /// </summary>
        internal void EditHistoryGroupBegin()
        {
            if (m_editHistoryGroupLevel == 0)
            {
                m_editHistoryGroupItems = new List<EditHistoryItemBase>();
            }
            m_editHistoryGroupLevel++;
        }

        /// <summary>
        /// Entries are inserted at index 0, so the last element is the oldest. When 510 or more
        /// entries exist, the oldest is dropped before a new one is inserted, which keeps these
        /// insertions from growing the list past 510.
        /// </summary>
        private void EditHistoryActionsCap()
        {
            if (m_editHistoryActions.Count >= 510)
            {
                m_editHistoryActions.RemoveAt(m_editHistoryActions.Count - 1);
            }
        }

        /// <summary>
        /// Only the End that brings the level back to zero commits. An outermost group with no
        /// items is discarded without touching either stack.
        /// </summary>
        internal void EditHistoryGroupEnd()
        {
            m_editHistoryGroupLevel--;
            if (m_editHistoryGroupLevel == 0 && m_editHistoryGroupItems.Count > 0)
            {
                this.EditHistoryActionsCap();
                // The whole group becomes one history entry, so a single undo reverts every item
                // recorded between the outermost Begin and this End.
                m_editHistoryActions.Insert(0, m_editHistoryGroupItems);
                m_editHistoryActionsUndone.Clear();
                // On a read-only map, the committed group is reverted at once by EditNotAllowed
                // instead of marking the map changed.
                if (this.EditReadOnly)
                    this.EditNotAllowed();
                else
                    this.EditSetChangesMade();
            }
        }

        /// <summary>
        /// Inside an open group the item is only buffered; outside a group it becomes its own
        /// one-item history entry.
        /// </summary>
        internal void EditHistoryAddEntry(EditHistoryItemBase editHistoryItem)
        {
            if (m_editHistoryGroupLevel > 0)
            {
                m_editHistoryGroupItems.Add(editHistoryItem);
            }
            else
            {
                this.EditHistoryActionsCap();
                List<EditHistoryItemBase> toAdd = new List<EditHistoryItemBase>(1);
                toAdd.Add(editHistoryItem);
                m_editHistoryActions.Insert(0, toAdd);
                // The read-only case returns early, because EditNotAllowed reverts this entry and
                // clears the redo stack itself.
                if (this.EditReadOnly)
                {
                    this.EditNotAllowed();
                    return;
                }
                this.EditSetChangesMade();
            }
            // Any new edit, grouped or not, invalidates whatever was undone, so the redo stack is
            // emptied.
            m_editHistoryActionsUndone.Clear();
        }

        /// <summary>
        /// The flag and the name refresh change only on the transition from unchanged to changed;
        /// repeated calls do nothing.
        /// </summary>
        internal void EditSetChangesMade()
        {
            if (!this.EditChangesMade)
            {
                this.EditChangesMade = true;
                string mapName = (string)PropertiesWorld.Get(ObjectPropertyID.World_Name).Value;
                PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = mapName + " "; //Force map name to update text
                PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = mapName;
            }
        }

        /// <summary>
        /// Unlike EditSetChangesMade, this always rewrites the map name, even if the flag was
        /// already false.
        /// </summary>
        internal void EditSetChangesUnmade()
        {
            this.EditChangesMade = false;
            string mapName = (string)PropertiesWorld.Get(ObjectPropertyID.World_Name).Value;
            PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = mapName + " "; //Force map name to update text
            PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = mapName;
        }

        /// <summary>
        /// Undo is offered only when history exists and there are no preview objects in the world.
        /// </summary>
        internal bool EditHistoryRevertActionPossible()
        {
            return m_editHistoryActions.Count > 0 && this.EditPreviewObjects.Count <= 0;
        }

        /// <summary>
        /// History replay is refused while a left-button move action or a rotation is in progress.
        /// </summary>
        internal bool EditHistoryCanPerform()
        {
            if(m_editLeftMoveAction != EditLeftMoveAction.None)
                return false;
            if(m_editRotationInAction)
                return false;
            return true;
        }

        internal void EditHistoryRevertAction()
        {
            EditHistoryRevertAction(false);
        }

        /// <summary>
        /// isAutomaticRevert marks the internal path used by EditNotAllowed. It skips the
        /// in-progress guard and ignores the selection confirmation, so the newest entry is
        /// reverted whenever one exists.
        /// </summary>
        internal void EditHistoryRevertAction(bool isAutomaticRevert)
        {
            if (!isAutomaticRevert && !EditHistoryCanPerform())
            {
                return;
            }
            try
            {
                HandleObjectCleanCycle();
                if (m_editHistoryActions.Count > 0)
                {
                    List<EditHistoryItemBase> items = m_editHistoryActions[0];
                    // The automatic path still calls the selection check, which replaces the
                    // selection with the entry's objects if they differ; its result is ignored
                    // here.
                    if(isAutomaticRevert)
                    {
                        EditHistoryActionInSelection(items, EditHistoryObjectAction.Deletion);
                    }

                    // For a user undo, the first call whose affected objects differ from the
                    // selection only selects them and returns false. The undo itself happens on
                    // the next call, once the selection matches.
                    if(isAutomaticRevert || EditHistoryActionInSelection(items, EditHistoryObjectAction.Deletion))
                    {
                        this.EditSelectedObjects.Clear();

                        m_editHistoryActions.RemoveAt(0);

                        // Items are reverted in reverse recording order, so within a group later
                        // changes are undone before earlier ones. For example, a move is undone
                        // before the creation of that same object is undone.
                        for (int i = items.Count - 1; i >= 0; i--)
                        {
                            EditHistoryItemBase item = items[i];
                            if (item.Type == EditHistoryItemBase.HistoryType.Object)
                            {
                                EditHistoryRevertActionProcess((EditHistoryItemObject)item);
                            }
                            else if (item.Type == EditHistoryItemBase.HistoryType.Layer)
                            {
                                EditHistoryRevertActionProcess((EditHistoryItemLayer)item);
                            }
                        }

                        // The reverted entry moves to the front of the redo stack, where redo
                        // takes it from index 0.
                        m_editHistoryActionsUndone.Insert(0, items);
                        // The process methods have rebuilt EditSelectedObjects from the touched
                        // objects. These calls extend that selection to whole groups and refresh
                        // selection-dependent state.
                        this.EditAutoCloseEditGroupOnSelectionChanged();
                        this.EditAutoSelectGroupedObjects(this.EditSelectedObjects);
                        this.EditAfterSelection();
                        this.EditSetChangesMade();

                        this.EditEnsureLayersVisibleForSelectedObjects();
                    }
                }
            }
            catch (Exception e)
            {
                this.EditHistoryError(e);
            }
        }

        /// <summary>
        /// Redo is offered only when undone entries exist and there are no preview objects.
        /// </summary>
        internal bool EditHistoryRedoActionPossible()
        {
            return m_editHistoryActionsUndone.Count > 0 && this.EditPreviewObjects.Count <= 0;
        }

        /// <summary>
        /// Redo mirrors undo: it uses the same guards and selection step, but replays items in
        /// recording order with their after-data and returns the entry to the front of the undo
        /// stack.
        /// </summary>
        internal void EditHistoryRedoAction()
        {
            if (!EditHistoryCanPerform())
            {
                return;
            }
            try
            {
                HandleObjectCleanCycle();
                if (m_editHistoryActionsUndone.Count > 0)
                {
                    List<EditHistoryItemBase> items = m_editHistoryActionsUndone[0];
                    // Creation items are passed as the action to ignore, because the objects a
                    // redo recreates are not in the world yet.
                    if(EditHistoryActionInSelection(items, EditHistoryObjectAction.Creation))
                    {
                        this.EditSelectedObjects.Clear();
                        m_editHistoryActionsUndone.RemoveAt(0);
                        foreach (EditHistoryItemBase item in items)
                        {
                            if (item.Type == EditHistoryItemBase.HistoryType.Object)
                            {
                                EditHistoryUndoActionProcess((EditHistoryItemObject)item);
                            }
                            else if (item.Type == EditHistoryItemBase.HistoryType.Layer)
                            {
                                EditHistoryUndoActionProcess((EditHistoryItemLayer)item);
                            }
                        }

                        m_editHistoryActions.Insert(0, items);

                        this.EditAutoCloseEditGroupOnSelectionChanged();
                        this.EditAutoSelectGroupedObjects(this.EditSelectedObjects);
                        this.EditAfterSelection();
                        this.EditSetChangesMade();

                        this.EditEnsureLayersVisibleForSelectedObjects();
                    }
                }
            }
            catch (Exception e)
            {
                this.EditHistoryError(e);
            }
        }

        /// <summary>
        /// Returns true when the current selection already equals the objects the entry touches,
        /// after extending them to their groups. Otherwise it replaces the selection with those
        /// objects, refreshes it and returns false. Only object items are considered; layer items
        /// are skipped.
        /// </summary>
        private bool EditHistoryActionInSelection(List<EditHistoryItemBase> items, EditHistoryObjectAction actionToIgnore)
        {
            bool isInEditSelection = true;
            List<ObjectData> list = new List<ObjectData>();
            foreach (var item in items)
            {
                if (item is EditHistoryItemObject)
                {
                    EditHistoryItemObject itemObject = (EditHistoryItemObject)item;
                    // The check returns true as soon as any item has actionToIgnore or targets the
                    // world or a world layer, since such targets have no selectable object. Undo
                    // passes Deletion and redo passes Creation, whose objects are absent at that
                    // moment.
                    if (itemObject.Action == actionToIgnore || itemObject.MapObjectId == "WORLD" || itemObject.MapObjectId == "WORLDLAYER")
                        return true;

                    ObjectData objectData = GetObjectDataByID(itemObject.ObjectId);       
                    list.Add(objectData);
                }
            }
            this.EditAutoSelectGroupedObjects(list);

            bool isInEditSelectionChanged = false;
            // Equality is tested by count plus containment, so the order of selected objects does
            // not matter.
            if(list.Count != this.EditSelectedObjects.Count)
            {
                isInEditSelectionChanged = true;
            }
            else
            {
                foreach(ObjectData od in list)
                {
                    if(!this.EditSelectedObjects.Contains(od))
                    {
                        isInEditSelectionChanged = true;
                        break;
                    }
                }
            }

            if(isInEditSelectionChanged)
            {
                isInEditSelection = false;
                this.EditSelectedObjects.Clear();
                this.EditSelectedObjects.AddRange(list);
                list.Clear();
                this.EditAutoCloseEditGroupOnSelectionChanged();
                this.EditAfterSelection();
            }
            
            // isInEditSelection stays true only when the selection needed no change.
            return isInEditSelection;
        }

        /// <summary>
        /// Recovery path for any exception during undo or redo. History is discarded because the
        /// entry was already removed from its stack and may have been only partly applied when the
        /// exception was thrown.
        /// </summary>
        private void EditHistoryError(Exception e)
        {
            //Shit hit the fan. Clear the entire editing history.
            m_editHistoryActionsUndone.Clear();
            m_editHistoryActions.Clear();
            this.EditSelectedObjects.Clear();
            this.EditAfterSelection();

            // Group state is reset too, so a group left open when the error happened does not keep
            // buffering items.
            m_editHistoryGroupLevel = 0;
            m_editHistoryGroupItems = new List<EditHistoryItemBase>();

            //Create error report
            string errorMessage = e.ToString() + m_editHistoryErrorMessage;
            // The report and the message box carry the same text: the exception followed by
            // m_editHistoryErrorMessage.
            Reports.Create("sfd_editor_crash", errorMessage);

            MessageBox.Show(e.ToString() + m_editHistoryErrorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Collects each distinct pair of draw category and render layer among the selected objects
        /// and sends one LayerShow GUI command per pair, so replayed objects are shown on their
        /// layers. Each command also carries layer 0 of that category.
        /// </summary>
        private void EditEnsureLayersVisibleForSelectedObjects()
        {
            Dictionary<int, List<int>> dict = new Dictionary<int, List<int>>();
            foreach(ObjectData od in this.EditSelectedObjects)
            {
                if(!dict.ContainsKey(od.LocalDrawCategory))
                    dict.Add(od.LocalDrawCategory, new List<int>());

                if(!dict[od.LocalDrawCategory].Contains(od.LocalRenderLayer))
                    dict[od.LocalDrawCategory].Add(od.LocalRenderLayer);
            }

            foreach(int localDrawCategory in dict.Keys)
            {
                foreach(int localRenderLayer in dict[localDrawCategory])
                {
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, 
                        new object[] { MapEditorGUICommands.LayerShow, 
                                localDrawCategory, 
                                localRenderLayer, 
                                this.RenderCategories.Categories[localDrawCategory].GetLayer(0) });
                }
            }

            dict.Clear();
            dict = null;
        }

        /// <summary>
        /// Undo step for one object item. It restores the state stored in DataBefore and adds the
        /// touched object to EditSelectedObjects, except for creations, which are deleted and
        /// dropped from the selection. A missing object throws, which the caller turns into a full
        /// history reset.
        /// </summary>
        private void EditHistoryRevertActionProcess(EditHistoryItemObject item)
        {
            switch (item.Action)
            {
                case EditHistoryObjectAction.Creation:
                    ObjectData settObjectData = GetObjectDataByID(item.ObjectId);
                    if (settObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to delete (1)");
                    this.EditSelectedObjects.Remove(settObjectData);
                    settObjectData.Remove();
                    break;
                case EditHistoryObjectAction.Deletion:
                    Vector2 settDeletionPosition = item.DataBefore.Position;
                    settDeletionPosition = Converter.ConvertBox2DToWorld(settDeletionPosition);
                    float settDeletionAngle = item.DataBefore.Angle;
                    string[] settDeletionColors = item.DataBefore.ColorNames;
                    object[] settDeletionArgs = item.DataBefore.Properties;
                    short settDeletionFace = item.DataBefore.FaceDirection;
                    int settDeletionLocalLayerIndex = item.DataBefore.LocalLayerIndex;
                    // Reverting a deletion recreates the object with its recorded ObjectId, so
                    // later history entries that look it up by id still find it. The stored
                    // position is converted from Box2D to world units for CreateTile, whereas the
                    // move and rotate cases pass it straight to Body.SetTransform.
                    ObjectData settDeletionObjectData = CreateObjectData(item.MapObjectId, item.CustomId, item.ObjectId);
                    CreateTile(new SpawnObjectInformation(settDeletionObjectData, settDeletionPosition, settDeletionAngle, settDeletionFace, settDeletionLocalLayerIndex));
                    // Properties, colors, Z order and group are applied to the spawned object only
                    // after CreateTile has run.
                    settDeletionObjectData.Properties.SetValues(settDeletionArgs);
                    settDeletionObjectData.SetColors(settDeletionColors);
                    settDeletionObjectData.SetZOrder(item.DataBefore.ZOrder);
                    settDeletionObjectData.SetGroupID(item.DataBefore.GroupID);
                    this.EditSelectedObjects.Add(settDeletionObjectData);
                    break;
                case EditHistoryObjectAction.Movement:
                    float settMovementAngle = item.DataBefore.Angle;
                    Vector2 settMovementPosition = item.DataBefore.Position;
                    ObjectData settMovementObjectData = GetObjectDataByID(item.ObjectId);
                    if (settMovementObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to move (1)");
                    settMovementObjectData.Body.SetTransform(settMovementPosition, settMovementAngle);
                    this.EditSelectedObjects.Add(settMovementObjectData);
                    break;
                case EditHistoryObjectAction.Rotation:
                    float settRotationAngle = item.DataBefore.Angle;
                    Vector2 settRotationPosition = item.DataBefore.Position;
                    ObjectData settRotationObjectData = GetObjectDataByID(item.ObjectId);
                    if (settRotationObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to rotate (1)");
                    settRotationObjectData.Body.SetTransform(settRotationPosition, settRotationAngle);
                    this.EditSelectedObjects.Add(settRotationObjectData);
                    break;
                case EditHistoryObjectAction.Flip:
                    float settFlipAngle = item.DataBefore.Angle;
                    Vector2 settFlipPosition = item.DataBefore.Position;
                    short settFlipFace = item.DataBefore.FaceDirection;
                    ObjectData settFlipObjectData = GetObjectDataByID(item.ObjectId);
                    if (settFlipObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to rotate (1)");
                    // The face direction is restored before the transform, so the flipped object
                    // ends at the recorded position and angle.
                    settFlipObjectData.EditFlipObject(settFlipFace);
                    settFlipObjectData.Body.SetTransform(settFlipPosition, settFlipAngle);
                    this.EditSelectedObjects.Add(settFlipObjectData);
                    break;
                case EditHistoryObjectAction.PropertyValueChange:
                    // WORLD and WORLDLAYER items carry no ObjectData. World values go to
                    // PropertiesWorld; layer values go to the SFDLayerTag of the layer found by
                    // Args[0] as draw category and Args[1] as render layer, and that layer is then
                    // selected in the GUI.
                    if(item.MapObjectId == "WORLD")
                    {
                        PropertiesWorld.SetValues(item.DataBefore.Properties);
                    }
                    else if(item.MapObjectId == "WORLDLAYER")
                    {
                        int localDrawCategory = (int)item.Args[0];
                        int localRenderLayer = (int)item.Args[1];
                        ((SFDLayerTag)this.RenderCategories[localDrawCategory].GetLayer(localRenderLayer).Tag).Properties.SetValues(item.DataBefore.Properties, true);

                        m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, localDrawCategory, localRenderLayer });
                    }
                    else
                    {
                        ObjectData settValueChangeObjectData = GetObjectDataByID(item.ObjectId);
                        if (settValueChangeObjectData == null)
                            throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change properties (1)");
                        settValueChangeObjectData.Properties.SetValues(item.DataBefore.Properties);
                        this.EditSelectedObjects.Add(settValueChangeObjectData);
                    }
                    break;
                case EditHistoryObjectAction.ChangeZOrder:
                    ObjectData settZOrderChangeObjectData = GetObjectDataByID(item.ObjectId);
                    if (settZOrderChangeObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change Z order (1)");
                    settZOrderChangeObjectData.SetZOrder(item.DataBefore.ZOrder);
                    this.EditSelectedObjects.Add(settZOrderChangeObjectData);
                    break;
                case EditHistoryObjectAction.ColorValueChange:
                    ObjectData settColorChangeObjectData = GetObjectDataByID(item.ObjectId);
                    if (settColorChangeObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change color (1)");
                    // Colors are reapplied only when the before and after snapshots differ, but
                    // the object is added to the selection either way.
                    if (!ArrayUlti.ArrsEquals(item.DataBefore.ColorNames, item.DataAfter.ColorNames))
                    {
                        settColorChangeObjectData.SetColors(item.DataBefore.ColorNames);
                    }
                    this.EditSelectedObjects.Add(settColorChangeObjectData);
                    break;
                case EditHistoryObjectAction.GroupChange:
                    ObjectData settGroupChangeObjectData = GetObjectDataByID(item.ObjectId);
                    if (settGroupChangeObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change group (1)");
                    settGroupChangeObjectData.SetGroupID(item.DataBefore.GroupID);
                    this.EditSelectedObjects.Add(settGroupChangeObjectData);
                    break;
                // Unlisted actions are ignored.
                default:
                    break;
            }
        }

        /// <summary>
        /// Redo step for one object item, mirroring the method above but applying DataAfter.
        /// Creation recreates the object with its original ObjectId, and Deletion removes it again.
        /// The other cases set the after values and add the object to EditSelectedObjects.
        /// </summary>
        private void EditHistoryUndoActionProcess(EditHistoryItemObject item)
        {
            switch (item.Action)
            {
                case EditHistoryObjectAction.Creation:
                    Vector2 ertCreationPosition = item.DataAfter.Position;
                    ertCreationPosition = Converter.ConvertBox2DToWorld(ertCreationPosition);
                    float ertCreationAngle = item.DataAfter.Angle;
                    string[] ertCreationColors = item.DataAfter.ColorNames;
                    object[] ertCreationArgs = item.DataAfter.Properties;
                    short ertCreationFace = item.DataAfter.FaceDirection;
                    int ertCreationLocalLayerIndex = item.DataAfter.LocalLayerIndex;
                    // Uses the same spawn sequence as reverting a deletion, but reads from
                    // DataAfter; the position is again converted from Box2D to world units for
                    // CreateTile.
                    ObjectData ertCreationObjectData = CreateObjectData(item.MapObjectId, item.CustomId, item.ObjectId);
                    CreateTile(new SpawnObjectInformation(ertCreationObjectData, ertCreationPosition, ertCreationAngle, ertCreationFace, ertCreationLocalLayerIndex));
                    ertCreationObjectData.Properties.SetValues(ertCreationArgs);
                    ertCreationObjectData.SetColors(ertCreationColors);
                    ertCreationObjectData.SetZOrder(item.DataAfter.ZOrder);
                    ertCreationObjectData.SetGroupID(item.DataAfter.GroupID);
                    this.EditSelectedObjects.Add(ertCreationObjectData);
                    break;
                case EditHistoryObjectAction.Deletion:
                    ObjectData redoDeletionObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoDeletionObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to delete (2)");
                    this.EditSelectedObjects.Remove(redoDeletionObjectData);
                    redoDeletionObjectData.Remove();
                    break;
                case EditHistoryObjectAction.Movement:
                    Vector2 redoMovementPosition = item.DataAfter.Position;
                    float redoMovementAngle = item.DataAfter.Angle;
                    ObjectData redoMovementObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoMovementObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to move (2)");
                    redoMovementObjectData.Body.SetTransform(redoMovementPosition, redoMovementAngle);
                    this.EditSelectedObjects.Add(redoMovementObjectData);
                    break;
                case EditHistoryObjectAction.Rotation:
                    Vector2 redoRotationPosition = item.DataAfter.Position;
                    float redoRotationAngle = item.DataAfter.Angle;
                    ObjectData redoRotationObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoRotationObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to rotate (2)");
                    redoRotationObjectData.Body.SetTransform(redoRotationPosition, redoRotationAngle);
                    this.EditSelectedObjects.Add(redoRotationObjectData);
                    break;
                case EditHistoryObjectAction.Flip:
                    Vector2 redoFlipPosition = item.DataAfter.Position;
                    float redoFlipAngle = item.DataAfter.Angle;
                    short redoFlipFace = item.DataAfter.FaceDirection;
                    ObjectData redoFlipObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoFlipObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to rotate (2)");
                    redoFlipObjectData.EditFlipObject(redoFlipFace);
                    redoFlipObjectData.Body.SetTransform(redoFlipPosition, redoFlipAngle);
                    this.EditSelectedObjects.Add(redoFlipObjectData);
                    break;
                case EditHistoryObjectAction.PropertyValueChange:
                    if (item.MapObjectId == "WORLD")
                    {
                        PropertiesWorld.SetValues(item.DataAfter.Properties);
                    }
                    else if(item.MapObjectId == "WORLDLAYER")
                    {
                        int localDrawCategory = (int)item.Args[0];
                        int localRenderLayer = (int)item.Args[1];
                        ((SFDLayerTag)this.RenderCategories[localDrawCategory].GetLayer(localRenderLayer).Tag).Properties.SetValues(item.DataAfter.Properties, true);
                        m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, localDrawCategory, localRenderLayer });
                    }
                    else
                    {
                        ObjectData redoValueChangeObjectData = GetObjectDataByID(item.ObjectId);
                        if (redoValueChangeObjectData == null)
                            throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change properties (2)");
                        redoValueChangeObjectData.Properties.SetValues(item.DataAfter.Properties);
                        this.EditSelectedObjects.Add(redoValueChangeObjectData);
                    }
                    break;
                case EditHistoryObjectAction.ChangeZOrder:
                    ObjectData redoZOrderChangeObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoZOrderChangeObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change Z order (2)");
                    redoZOrderChangeObjectData.SetZOrder(item.DataAfter.ZOrder);
                    this.EditSelectedObjects.Add(redoZOrderChangeObjectData);
                    break;
                case EditHistoryObjectAction.ColorValueChange:
                    ObjectData redoColorChangeObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoColorChangeObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change color (2)");
                    // Compares both snapshots just as the undo path does, then applies the after
                    // colors.
                    if (!ArrayUlti.ArrsEquals(item.DataBefore.ColorNames, item.DataAfter.ColorNames))
                    {
                        redoColorChangeObjectData.SetColors(item.DataAfter.ColorNames);
                    }
                    this.EditSelectedObjects.Add(redoColorChangeObjectData);
                    break;
                case EditHistoryObjectAction.GroupChange:
                    ObjectData redoGroupChangeObjectData = GetObjectDataByID(item.ObjectId);
                    if (redoGroupChangeObjectData == null)
                        throw new Exception("Error Editor: Could not find object (ObjectId=" + item.ObjectId.ToString() + " MapObjectId=" + item.MapObjectId + ") to change group (2)");
                    redoGroupChangeObjectData.SetGroupID(item.DataAfter.GroupID);
                    this.EditSelectedObjects.Add(redoGroupChangeObjectData);
                    break;
                // Unlisted actions are ignored here as well.
                default:
                    break;
            }
        }
    }
}
