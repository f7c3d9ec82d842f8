/*
 * Handles the map editor's mouse-driven selection, rotation and context menu for the game world.
 * Left clicks and middle double-clicks search the render categories and layers from the last entry
 * backward for the clicked object and toggle it in EditSelectedObjects. That shared list is also
 * read by rotation, the grouping checks, the layer selector and the properties window. Right-drag
 * rotation is a three-step sequence: EditPrepareRotateSelectedObjects snapshots each selected
 * object, EditRotateSelectedObjects repositions the bodies from those snapshots, and
 * EditEndRotateSelectedObjects records undo history. Context menu items carry string tags that
 * editContextMenu_Click dispatches to editor commands, and each selection change ends with
 * EditAfterSelection to refresh the GUI.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SFD.Tiles;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Projectiles;
using SFD.Objects;
using SFD.Weapons;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Input;
using SFD.Input;
using SFD.MapEditor;
using ContextMenu = System.Windows.Forms.ContextMenu;
using MenuItem = System.Windows.Forms.MenuItem;


namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Called on the last click of a middle-mouse doubleclick
        /// </summary>
        internal void EditMouseMiddleDoubleClick(Vector2 worldPosition)
        {
            // A left-button move or a rotation already in progress takes priority, so the
            // double-click is ignored rather than changing the selection underneath it.
            if (m_editLeftMoveAction != EditLeftMoveAction.None || m_editRotationInAction)
            {
                return;
            }

            EditSetPhysicsOff();
            // Without Ctrl the click replaces the whole selection. With Ctrl it toggles the hit
            // object and keeps the rest selected.
            if (!IsControlPressed())
            {
                this.EditSelectedObjects.Clear();
            }
            this.EditMouseOffset = Vector2.Zero;
            m_editLeftMoveAction = EditLeftMoveAction.None;

            ObjectData od = null;
            // Categories, layers and items are searched from the highest index down, so the first
            // hit found is the highest-indexed match. Hidden or locked layers are skipped
            // entirely.
            for (int ld = RenderCategories.Length - 1; ld >= 0; ld--)
            {
                for (int li = RenderCategories[ld].TotalLayers - 1; li >= 0; li--)
                {
                    Layer<ObjectData> layer = RenderCategories[ld].GetLayer(li);
                    if (layer.IsVisible && !layer.IsLocked)
                    {
                        for (int oi = layer.Items.Count- 1; oi >= 0 ; oi--)
                        {
                            var odx = layer.Items[oi];
                            if (EditCheckTouch(odx, worldPosition))
                            {
                                od = odx;
                                li = -1; //Get out of layer loop
                                break;
                            }
                        }
                    }
                }

                // This check sits inside the category loop, so the search stops at the first
                // category that produced a hit. If no category did, the loop runs out and only the
                // GUI refresh at the end runs.
                if (od != null)
                {
                    var affectedObjects = new List<ObjectData>();
                    // Whether the hit object is already selected decides the direction for the
                    // whole set of objects that share its map object ID.
                    bool selecting = !this.EditSelectedObjects.Contains(od);
                    if (selecting)
                    {
                        // Inserting at index 0 makes the clicked object the reference for
                        // EditUpdateSelectedLayer and for rotation snapping. Because it is already
                        // selected before the window query runs, the query's Contains check skips
                        // it, so it is appended to affectedObjects by hand.
                        this.EditSelectedObjects.Insert(0, od);
                        //Select everything else with the same id
                        affectedObjects = EditSelectedObjectsChangeInWindow(od.MapObjectID, EditChangeSelectionInWindowType.Add);
                        affectedObjects.Add(od);
                        EditSelectedObjectsHandlePostAdd(affectedObjects, EditSelectedObjectsOptions.GroupCheck);
                    }
                    else
                    {
                        // The object is removed before the window query for the same reason: the
                        // query then leaves it out of its result, and it is added explicitly so
                        // post-remove handling sees it exactly once.
                        this.EditSelectedObjects.Remove(od);

                        //Unselect everything else with the same id
                        affectedObjects = EditSelectedObjectsChangeInWindow(od.MapObjectID, EditChangeSelectionInWindowType.Remove);
                        affectedObjects.Add(od);
                        EditSelectedObjectsHandlePostRemove(affectedObjects, EditSelectedObjectsOptions.GroupCheck);
                    }
                    // Refreshes the properties window and layer selector, then returns so the
                    // outer category loop does not search any further.
                    EditAfterSelection();
                    return;
                }
            }
            // Reached only when nothing was hit. Without Ctrl the selection was already cleared,
            // so this refresh shows the empty selection.
            this.EditAfterSelection();
        }

        internal void EditMouseLeftClick(Vector2 worldPosition)
        {
            EditSetPhysicsOff();
            this.EditMouseOffset = Vector2.Zero;
            m_editLeftMoveAction = EditLeftMoveAction.None;

            //Property picker
            if (m_editTargetObjectPropertyInstance != null)
            {
                // Snapshot of the owning object taken before the property changes, used as the
                // undo "before" state.
                var itemBefore = new EditHistoryItemObjectData(m_editTargetObjectPropertyInstance.ObjectOwner);
                // While a target-object property is waiting for a pick, a left click assigns an
                // object ID to that property instead of changing the selection. The state of right
                // Alt is passed on to the lookup.
                var targetObject = this.GetObjectAtMousePosition(false, SFD.Input.Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightAlt), false, null);
                // 0 stands for "no target" and is used when no object is under the cursor or when
                // the selection filter rejects the hit object.
                int value = targetObject != null && m_editSelectionFitler.CheckTargetIncluded(targetObject) ? targetObject.ObjectID : 0;
                bool valueChanged = false;
                switch (m_editTargetObjectPropertyInstance.Base.PropertyClass)
                {
                    case ObjectPropertyClass.TargetObjectData:
                        // A single-target property is simply overwritten, so clicking empty space
                        // clears it to 0. History is only recorded when the stored value actually
                        // differs.
                        valueChanged = !m_editTargetObjectPropertyInstance.Value.Equals(value);
                        m_editTargetObjectPropertyInstance.Value = value;
                        break;
                    case ObjectPropertyClass.TargetObjectDataMultiple:
                        // A multi-target property toggles the clicked ID in its stored list, so
                        // any nonzero value is always a change. A click on nothing leaves the list
                        // untouched.
                        valueChanged = value != 0;
                        if (value != 0)
                        {
                            int[] oldValues = Converter.StringToIntArray((string)m_editTargetObjectPropertyInstance.Value);
                            List<int> modifiedValues = new List<int>();
                            modifiedValues.AddRange(oldValues);
                            // Example: with stored IDs 3 and 7, clicking object 7 leaves only 3,
                            // while clicking object 9 gives 3, 7 and 9.
                            if (modifiedValues.Contains(value))
                            {
                                modifiedValues.Remove(value);
                            }
                            else
                            {
                                modifiedValues.Add(value);
                            }
                            m_editTargetObjectPropertyInstance.Value = Converter.IntArrayToString(modifiedValues.ToArray());
                        }
                        break;
                    case ObjectPropertyClass.None:
                        throw new NotSupportedException("EditMouseLeftClick does not implement PropertyClass None");
                    default:
                        throw new NotImplementedException("EditMouseLeftClick does not implement PropertyClass " + m_editTargetObjectPropertyInstance.Base.PropertyClass.ToString());
                }

                //Add edit
                if (valueChanged)
                {
                    var itemAfterwards = new EditHistoryItemObjectData(m_editTargetObjectPropertyInstance.ObjectOwner);
                    this.EditHistoryAddEntry(new EditHistoryItemObject(m_editTargetObjectPropertyInstance.ObjectOwner, EditHistoryObjectAction.PropertyValueChange, itemBefore, itemAfterwards));
                }

                // The single-target picker ends after one pick. The multi-target picker stays
                // active so further clicks keep toggling IDs. Both refresh the properties window
                // to show the new value.
                switch (m_editTargetObjectPropertyInstance.Base.PropertyClass)
                {
                    case ObjectPropertyClass.TargetObjectData:
                        this.EditCancelTargetObjectPropertyInstance();
                        this.EditSetMapEditorPropertiesWindow();
                        break;
                    case ObjectPropertyClass.TargetObjectDataMultiple:
                        this.EditSetMapEditorPropertiesWindow();
                        break;
                    case ObjectPropertyClass.None:
                        throw new NotSupportedException("EditMouseLeftClick does not implement PropertyClass None");
                    default:
                        throw new NotImplementedException("EditMouseLeftClick does not implement PropertyClass " + m_editTargetObjectPropertyInstance.Base.PropertyClass.ToString());
                }
                // Returns before the selection code, so a property pick never alters
                // EditSelectedObjects.
                return;
            }

            // Same rule as the double-click: a plain click replaces the selection and a Ctrl-click
            // toggles.
            if (!IsControlPressed())
            {
                this.EditSelectedObjects.Clear();
            }

            ObjectData od = null;
            // Same backward search as EditMouseMiddleDoubleClick, but only the single hit object
            // is toggled here, not the other objects with the same map object ID.
            for (int ld = RenderCategories.Length - 1; ld >= 0; ld--)
            {
                for (int li = RenderCategories[ld].TotalLayers-1; li >= 0; li--)
                {
                    Layer<ObjectData> layer = RenderCategories[ld].GetLayer(li);
                    if (layer.IsVisible && !layer.IsLocked)
                    {
                        for (int oi = layer.Items.Count- 1; oi >= 0 ; oi--)
                        {
                            var odx = layer.Items[oi];
                            if (EditCheckTouch(odx, worldPosition))
                            {
                                od = odx;
                                li = -1; //Rise out of layer loop
                                break;
                            }
                        }
                    }
                }

                if (od != null)
                {
                    bool selecting = !this.EditSelectedObjects.Contains(od);
                    if (selecting)
                    {
                        // New selections go to the front of the list, which makes them the
                        // reference object for layer display and rotation snapping.
                        this.EditSelectedObjects.Insert(0, od);
                        EditSelectedObjectsHandlePostAdd(od, EditSelectedObjectsOptions.GroupCheck);
                    }
                    else
                    {
                        this.EditSelectedObjects.Remove(od);
                        EditSelectedObjectsHandlePostRemove(od, EditSelectedObjectsOptions.GroupCheck);
                    }
                    this.EditAfterSelection();
                    return;
                }
            }

            this.EditAfterSelection();
        }

        /// <summary>
        /// Adds or removes each object in the camera's current view that has the given MapObjectID
        /// and passes EditLayerSelectable. It returns only the objects whose selection state
        /// actually changed.
        /// </summary>
        List<ObjectData> EditSelectedObjectsChangeInWindow(string mapObjectId, EditChangeSelectionInWindowType changeType)
        {
            List<ObjectData> result = new List<ObjectData>();

            AABB aabb = new AABB();
            // The query region is the camera's AABB, so objects with the same ID that lie outside
            // the current view are left alone.
            Camera.GetAABB(ref aabb);

            // Both the active and the background physics worlds are searched with the same
            // callback.
            foreach (World world in new World[] { b2_world_active, b2_world_background })
            {
                world.QueryAABB((fixture) =>
                {
                    if (fixture != null && fixture.GetUserData() != null)
                    {
                        ObjectData od = ObjectData.Read(fixture);
                        // While a group is open for editing (EditGroupID > 0), objects outside
                        // that group are skipped. Returning true keeps the query going.
                        if (EditGroupID > 0 && od.GroupID != EditGroupID)
                        {
                            return true;
                        }
                        if (od.MapObjectID == mapObjectId && od.EditLayerSelectable())
                        {
                            if (changeType == EditChangeSelectionInWindowType.Add)
                            {
                                // An object with several fixtures is reached more than once. The
                                // Contains checks keep it from being added to the selection or the
                                // result twice.
                                if (!EditSelectedObjects.Contains(od))
                                {
                                    EditSelectedObjects.Add(od);
                                    result.Add(od);
                                }
                            }
                            else if (changeType == EditChangeSelectionInWindowType.Remove)
                            {
                                if (EditSelectedObjects.Contains(od))
                                {
                                    EditSelectedObjects.Remove(od);
                                    result.Add(od);
                                }
                            }
                        }
                    }
                    return true;
                }, ref aabb);
            }

            return result;
        }

        /// <summary>
        /// No action on press; right-drag rotation begins in EditMouseRightMoveStart.
        /// </summary>
        internal void EditMouseRightDown(Vector2 worldPosition)
        {

        }

        internal void EditMouseRightMoveStart(Vector2 worldPosition)
        {
            // The drag start point is the reference for every later EditMouseRightMove, which
            // rotates by the total distance dragged rather than by each step.
            this.m_editRotationMouseStartPosition = worldPosition;
            EditPrepareRotateSelectedObjects();
        }

        internal void EditMouseRightMove(Vector2 worldPosition)
        {
            // The flag stays false when preparation bailed out (a left move was in progress or no
            // rotatable objects remained), and in that case dragging does nothing.
            if (!m_editRotationInAction)
            {
                return;
            }

            if (this.EditSelectedObjects.Count > 0)
            {
                EditSetPhysicsOff();

                Vector2 deltaVector = m_editRotationMouseStartPosition - worldPosition;

                // Only horizontal drag counts, at 0.02 radians per world unit. Example: moving
                // from X 100 to X 150 gives deltaVector.X = -50 and rotationAmount = -1.0, which
                // the loops below turn into 2π - 1 ≈ 5.283.
                float rotationAmount = deltaVector.X * 0.02f;

                //Normalize 
                float circle = MathHelper.TwoPi;
                while (rotationAmount > circle)
                {
                    rotationAmount -= circle;
                }
                while (rotationAmount < 0)
                {
                    rotationAmount += circle;
                }

                // History is left to EditEndRotateSelectedObjects, so the many intermediate moves
                // during a drag create no undo entries.
                EditRotateSelectedObjects(rotationAmount, false);
            }
        }

        internal void EditMouseRightMoveEnd(Vector2 worldPosition)
        {
            if (!m_editRotationInAction)
            {
                return;
            }

            // Records the finished drag in history; skipped when no rotation was started.
            EditEndRotateSelectedObjects();
        }

        internal void EditMouseRightClick(Vector2 worldPosition)
        {
            // A right click without a drag clears the rotation flag, so a stale rotation state
            // does not block later middle double-clicks.
            m_editRotationInAction = false;
        }

        internal void EditRotateCW90SelectedObject()
        {
            // A negative angle is the clockwise direction here. EditRotateSelectedObjects maps
            // -π/2 to 3π/2.
            float rotationAmount = -MathHelper.PiOver2;
            EditPrepareRotateSelectedObjects();
            EditRotateSelectedObjects(rotationAmount, true);
            // The rotate call already recorded history, so the flag is cleared to stop
            // EditEndRotateSelectedObjects from recording the same rotation again.
            m_editRotationInAction = false;
        }

        internal void EditDeselectNonRotatingTiles()
        {
            // Objects whose tile lacks FreeRotation are dropped from the selection before any
            // rotation.
            List<ObjectData> retValue = new List<ObjectData>();
            // Iterates backward so that RemoveAt does not shift indices that are still to be
            // visited.
            for (int i = EditSelectedObjects.Count-1; i >= 0; i--)
            {
                if(!EditSelectedObjects[i].Tile.FreeRotation)
                {
                    retValue.Add(EditSelectedObjects[i]);
                    EditSelectedObjects.RemoveAt(i);
                }
            }

            // Post-remove handling runs only when something was actually removed.
            if (retValue.Count > 0)
            {
                EditSelectedObjectsHandlePostRemove(retValue, EditSelectedObjectsOptions.GroupCheck);
            }
        }

        internal void EditRotateCCW90SelectedObject()
        {
            float rotationAmount = MathHelper.PiOver2;
            EditPrepareRotateSelectedObjects();
            EditRotateSelectedObjects(rotationAmount, true);
            m_editRotationInAction = false;
        }

        internal void EditRotateCW180SelectedObject()
        {
            // EditRotateSelectedObjects turns -π into +π, which is the same half turn.
            float rotationAmount = -MathHelper.Pi;
            EditPrepareRotateSelectedObjects();
            EditRotateSelectedObjects(rotationAmount, true);
            m_editRotationInAction = false;
        }

        /// <summary>
        /// Must run before EditRotateSelectedObjects. It fills m_editRotationStatusesBeforeRotate
        /// in the same order as EditSelectedObjects, and the rotate step indexes both lists in
        /// parallel.
        /// </summary>
        void EditPrepareRotateSelectedObjects()
        {
            // Rotation preparation is blocked while a left-button move is active.
            if (m_editLeftMoveAction != EditLeftMoveAction.None)
            {
                return;
            }

            // Deselection happens before the snapshot, so the snapshot list and the selection end
            // up with equal length.
            EditDeselectNonRotatingTiles();

            if (this.EditSelectedObjects.Count > 0)
            {
                EditSetPhysicsOff();

                m_editRotationInAction = true;
                // Cleared so that snapshots from an earlier rotation are not mixed in.
                m_editRotationStatusesBeforeRotate.Clear();
                foreach (ObjectData od in this.EditSelectedObjects)
                {
                    m_editRotationStatusesBeforeRotate.Add(new EditHistoryItemObjectData(od));
                }

                // The pivot is the center of the selection as it stands now, and it stays fixed
                // for the whole drag.
                m_editRotationPositionCenter = this.EditGetCenterOfSelection();
            }
        }

        /// <summary>
        /// Applies an absolute rotation measured from the snapshots, not from the current pose, so
        /// repeated calls during a drag replace each other instead of compounding.
        /// </summary>
        void EditRotateSelectedObjects(float rotationAmount, bool updateHistory)
        {
            // Negative amounts are shifted up by 2π, giving the same final orientation; for
            // example -π/2 becomes 3π/2.
            if (rotationAmount < 0)
            {
                rotationAmount += MathHelper.TwoPi;
            }

            if (m_editLeftMoveAction != EditLeftMoveAction.None)
            {
                return;
            }

            if (this.EditSelectedObjects.Count > 0)
            {
                if (updateHistory)
                {
                    this.EditHistoryGroupBegin();
                }

                for (int i = 0; i < EditSelectedObjects.Count; i++)
                {
                    // Relies on the snapshot list matching EditSelectedObjects index for index, as
                    // set up by EditPrepareRotateSelectedObjects.
                    var statusBefore = m_editRotationStatusesBeforeRotate[i];

                    //Update rotation
                    Vector2 positionToCenter = statusBefore.Position;
                    float rotationBefore = statusBefore.Angle;
                    float rotationNew = rotationBefore + rotationAmount;

                    //Only snap rotation for the first object
                    if (i == 0 && this.DoSnapToGrid())
                    {
                        // The first object's new angle is snapped to a multiple of 45 degrees
                        // within 12 degrees. rotationAmount is then shifted by the same
                        // correction, so every later object and all positions turn by the snapped
                        // amount. Example: start angle 0 and amount 1.6 snap to π/2 ≈ 1.5708, and
                        // rotationAmount becomes 1.5708.
                        float snapRotation = EditSnapRotation(rotationNew, 12f);
                        rotationAmount += snapRotation - rotationNew;
                        rotationNew = rotationBefore + rotationAmount;
                    }

                    //Center pos
                    Vector2.Subtract(ref positionToCenter, ref m_editRotationPositionCenter, out positionToCenter);

                    //Rotate
                    SFDMath.RotatePosition(ref positionToCenter, rotationAmount, out positionToCenter);

                    //Uncenter pos
                    Vector2 pos = m_editRotationPositionCenter + positionToCenter;

                    // Each object keeps its distance to the pivot: its start offset from the
                    // center is rotated and added back, so the selection turns as one unit.
                    EditSelectedObjects[i].Body.SetTransform(pos, rotationNew);

                    // Only the one-shot 90 and 180 degree commands record history here, with all
                    // entries placed between EditHistoryGroupBegin and EditHistoryGroupEnd.
                    if (updateHistory)
                    {
                        var newStatus = new EditHistoryItemObjectData(EditSelectedObjects[i]);
                        EditHistoryAddEntry(new EditHistoryItemObject(EditSelectedObjects[i], EditHistoryObjectAction.Rotation, statusBefore, newStatus));
                    }
                }

                if (updateHistory)
                {
                    EditHistoryGroupEnd();
                }
            }
        }

        /// <summary>
        /// Finishes a right-drag rotation by recording one history entry per selected object, from
        /// its snapshot to its current state.
        /// </summary>
        void EditEndRotateSelectedObjects()
        {
            if (m_editLeftMoveAction != EditLeftMoveAction.None)
            {
                return;
            }

            if (m_editRotationInAction)
            {
                // The flag is cleared before the no-change check, so the rotation ends even when
                // nothing gets recorded.
                m_editRotationInAction = false;

                //If nothing changed, exit without an update
                if (EditSelectedObjects.Count > 0)
                {
                    ObjectData od = EditSelectedObjects[0];
                    EditHistoryItemObjectData itemOld = m_editRotationStatusesBeforeRotate[0];
                    EditHistoryItemObjectData itemNew = new EditHistoryItemObjectData(od);
                    // Only the first object is compared. An angle difference within 0.0001 after
                    // taking it modulo 2π counts as no change, so a full turn records nothing
                    // either.
                    if (Math.Abs((itemOld.Angle - itemNew.Angle) % (Math.PI * 2)) <= 0.0001f)
                    {
                        //Nothing has changed
                        return;
                    }
                }

                EditHistoryGroupBegin();
                for (int i = 0; i < EditSelectedObjects.Count; i++)
                {
                    ObjectData od = EditSelectedObjects[i];
                    EditHistoryItemObjectData itemOld = m_editRotationStatusesBeforeRotate[i];
                    EditHistoryItemObjectData itemNew = new EditHistoryItemObjectData(od);
                    EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.Rotation, itemOld, itemNew));
                }
                EditHistoryGroupEnd();
            }
        }

        /// <summary>
        /// Returns the multiple of 45 degrees (nine candidates from 0 to 2π) whose ±toleranceDegree
        /// window contains the angle reduced modulo 2π, or the input unchanged if no window
        /// matches.
        /// </summary>
        float EditSnapRotation(float rotationToSnap, float toleranceDegree)
        {
            float degreeToRadian = MathHelper.Pi / 180f;

            // C# % keeps the sign of the dividend, so a negative input stays negative. The i = 0
            // window still catches small negatives down to minus the tolerance.
            float roundTo = rotationToSnap % MathHelper.TwoPi;
            float floatTolerance = toleranceDegree * degreeToRadian;
            for (int i = 0; i <= 8; i++)
            {
                // Example: 6.2 rad lies within 12 degrees (≈0.2094 rad) of 2π ≈ 6.2832, so i = 8
                // matches and 6.2832 is returned. This is why the loop runs to 8 inclusive.
                float rad = MathHelper.TwoPi * (i / 8f);
                float radBefore = rad - floatTolerance;
                float radAfter = rad + floatTolerance;
                if (radBefore <= roundTo && roundTo <= radAfter)
                {
                    return rad;
                }
            }

            // An unsnapped angle is returned exactly as given, not as the reduced value.
            return rotationToSnap;
        }

        bool EditGroupMarkerInSelection()
        {
            // Group markers are recognised by their runtime type ObjectGroupMarker.
            return this.EditSelectedObjects.Any(od => od is ObjectGroupMarker);
        }

        List<ObjectData> EditGetGroupMarkersInSelection()
        {
            return this.EditSelectedObjects.Where(od => od is ObjectGroupMarker).ToList();
        }

        /// <summary>
        /// EditCopyObjects holds object arrays whose first element is a string tag. Entries tagged
        /// GROUPMARKER are removed, iterating backward for index safety, and the result reports
        /// whether any entry was removed.
        /// </summary>
        bool EditRemoveGroupMarkerFromCopyObjects()
        {
            bool retValue = false;
            for (int i = EditCopyObjects.Count - 1; i >= 0; i--)
            {
                object[] data = EditCopyObjects[i];
                if ((string)data[0] == "GROUPMARKER")
                {
                    EditCopyObjects.RemoveAt(i);
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Same backward removal applied to the live selection; returns true if at least one group
        /// marker was dropped.
        /// </summary>
        bool EditRemoveGroupMarkerFromSelection()
        {
            bool retValue = false;
            for (int i = EditSelectedObjects.Count - 1; i >= 0; i--)
            {
                if (EditSelectedObjects[i] is ObjectGroupMarker)
                {
                    EditSelectedObjects.RemoveAt(i);
                    retValue = true;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Grouping needs a nonempty selection in which no object already has a positive GroupID.
        /// </summary>
        bool EditCheckCanGroupSelectedObjects()
        {
            if (EditSelectedObjects.Count == 0)
            {
                return false;
            }
            return !EditSelectedObjects.Any(od => od.GroupID > 0);
        }

        /// <summary>
        /// Ungrouping is offered as soon as any selected object has a positive GroupID.
        /// </summary>
        bool EditCheckCanUngroupSelectedObjects()
        {
            if (EditSelectedObjects.Count == 0)
            {
                return false;
            }
            return EditSelectedObjects.Any(od => od.GroupID > 0);
        }

        /// <summary>
        /// Builds the right-click menu. All items share editContextMenu_Click and carry a Tag
        /// string that the handler switches on, so the tags here must match the cases there.
        /// </summary>
        internal ContextMenu EditCreateContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem item = null;
            MenuItem[] subitems = null;
            // While a property pick is pending, a right click cancels the pick and returns null
            // instead of a menu.
            if (m_editTargetObjectPropertyInstance != null)
            {
                EditCancelTargetObjectPropertyInstance();
                return null;
            }

            // Exactly one group section is shown: close group edit while inside a group, group
            // when everything is ungrouped, enter or ungroup when something is grouped. The
            // disabled group item covers an empty selection.
            if (this.EditGroupID > 0)
            {
                item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.closegroupedit"), editContextMenu_Click);
                item.Tag = "CLOSEGROUPEDIT";
                item.Enabled = true; 
                contextMenu.MenuItems.Add(item);
            }
            else if (EditCheckCanGroupSelectedObjects())
            {
                item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.group"), editContextMenu_Click);
                item.Tag = "GROUP"; item.Shortcut = Shortcut.CtrlG; item.Enabled = EditSelectedObjects.Count > 0; 
                contextMenu.MenuItems.Add(item);
            }
            else if (EditCheckCanUngroupSelectedObjects())
            {
                item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.entergroupedit"), editContextMenu_Click);
                item.Tag = "ENTERGROUPEDIT"; item.Enabled = EditSelectedObjects.Count > 0;
                contextMenu.MenuItems.Add(item);
                item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.ungroup"), editContextMenu_Click);
                item.Tag = "UNGROUP"; item.Shortcut = Shortcut.CtrlShiftG; item.Enabled = EditSelectedObjects.Count > 0;
                contextMenu.MenuItems.Add(item);
            }
            else
            {
                item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.group"), editContextMenu_Click);
                item.Tag = "GROUP"; item.Shortcut = Shortcut.CtrlG; item.Enabled = false; 
                contextMenu.MenuItems.Add(item);
            }

            // A MenuItem whose text is "-" is drawn as a separator by Windows Forms.
            item = new MenuItem("-");
            contextMenu.MenuItems.Add(item);

            subitems = new MenuItem[6];
            subitems[0] = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.rotate90CW"), editContextMenu_Click);
            subitems[0].Tag = "ROTATE90CW";
            subitems[1] = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.rotate90CCW"), editContextMenu_Click);
            subitems[1].Tag = "ROTATE90CCW";
            subitems[2] = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.rotate180"), editContextMenu_Click);
            // This tag must match the "ROTATE180CW" case in editContextMenu_Click.
            subitems[2].Tag = "ROTATE180CW";
            subitems[3] = new MenuItem("-");
            // The flip shortcuts appear only as label text; no Shortcut value is assigned to these
            // items.
            subitems[4] = new MenuItem(string.Format("{0} ({1})", LanguageHelper.GetText("mapEditor.contextmenu.flipvertically"), LanguageHelper.GetText("mapEditor.contextmenu.shortcut.shift+v")), editContextMenu_Click);
            subitems[4].Tag = "FLIPV";
            subitems[5] = new MenuItem(string.Format("{0} ({1})", LanguageHelper.GetText("mapEditor.contextmenu.fliphorizontally"), LanguageHelper.GetText("mapEditor.contextmenu.shortcut.shift+h")), editContextMenu_Click);
            subitems[5].Tag = "FLIPH";
            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.rotation"), subitems);
            item.Enabled = EditSelectedObjects.Count > 0;
            contextMenu.MenuItems.Add(item);

            item = new MenuItem("-");
            contextMenu.MenuItems.Add(item);

            // Array slots are filled out of order, but the menu shows them in index order:
            // forward, backward, to front, to back.
            subitems = new MenuItem[4];
            subitems[2] = new MenuItem(string.Format("{0} ({1})", LanguageHelper.GetText("mapEditor.contextmenu.tofront"), LanguageHelper.GetText("mapEditor.contextmenu.shortcut.ctrl+shift+up")), editContextMenu_Click);
            subitems[2].Tag = "ZTOP";
            subitems[0] = new MenuItem(string.Format("{0} ({1})", LanguageHelper.GetText("mapEditor.contextmenu.forward"), LanguageHelper.GetText("mapEditor.contextmenu.shortcut.ctrl+up")), editContextMenu_Click);
            subitems[0].Tag = "ZUP";
            subitems[1] = new MenuItem(string.Format("{0} ({1})", LanguageHelper.GetText("mapEditor.contextmenu.backward"), LanguageHelper.GetText("mapEditor.contextmenu.shortcut.ctrl+down")), editContextMenu_Click);
            subitems[1].Tag = "ZDOWN";
            subitems[3] = new MenuItem(string.Format("{0} ({1})", LanguageHelper.GetText("mapEditor.contextmenu.toback"), LanguageHelper.GetText("mapEditor.contextmenu.shortcut.ctrl+shift+down")), editContextMenu_Click);
            subitems[3].Tag = "ZBOTTOM";
            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.arrange"), subitems);
            item.Enabled = EditSelectedObjects.Count > 0;
            contextMenu.MenuItems.Add(item);

            item = new MenuItem("-");
            contextMenu.MenuItems.Add(item);

            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.duplicate"), editContextMenu_Click);
            item.Tag = "DUPLICATE"; item.Shortcut = Shortcut.CtrlD; item.Enabled = EditSelectedObjects.Count > 0;
            contextMenu.MenuItems.Add(item);
            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.copy"), editContextMenu_Click);
            item.Tag = "COPY"; item.Shortcut = Shortcut.CtrlC; item.Enabled = EditSelectedObjects.Count > 0;
            contextMenu.MenuItems.Add(item);
            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.cut"), editContextMenu_Click);
            item.Tag = "CUT"; item.Shortcut = Shortcut.CtrlX; item.Enabled = EditSelectedObjects.Count > 0;
            contextMenu.MenuItems.Add(item);
            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.paste"), editContextMenu_Click);
            // Paste depends on the copy buffer, not on the current selection.
            item.Tag = "PASTE"; item.Shortcut = Shortcut.CtrlV; item.Enabled = EditCopyObjects.Count > 0;
            contextMenu.MenuItems.Add(item);

            item = new MenuItem("-");
            contextMenu.MenuItems.Add(item);

            item = new MenuItem(LanguageHelper.GetText("mapEditor.contextmenu.delete"), editContextMenu_Click);
            item.Tag = "DELETE"; item.Shortcut = Shortcut.Del; item.Enabled = EditSelectedObjects.Count > 0;
            contextMenu.MenuItems.Add(item);

            return contextMenu;
        }

        /// <summary>
        /// Shows the loading cursor while the chosen command runs and restores the previous cursor
        /// afterwards.
        /// </summary>
        void editContextMenu_Click(object sender, EventArgs e)
        {
            // Senders that are not menu items are ignored.
            if (sender == null || !(sender is MenuItem))
            {
                return;
            }

            EditorCurors prevCursor = this.EditCursor;
            this.EditCursor = EditorCurors.Loading;

            MenuItem mi = (MenuItem)sender;
            string tag = (string)mi.Tag;
            switch (tag)
            {
                case "ZTOP": EditShiftOrderSelectedObjects(EditShiftOrder.Top); break;
                case "ZUP": EditShiftOrderSelectedObjects(EditShiftOrder.Up); break;
                case "ZDOWN": EditShiftOrderSelectedObjects(EditShiftOrder.Down); break;
                case "ZBOTTOM": EditShiftOrderSelectedObjects(EditShiftOrder.Bottom); break;
                case "ROTATE90CW": EditRotateCW90SelectedObject(); break;
                case "ROTATE90CCW": EditRotateCCW90SelectedObject(); break;
                case "ROTATE180CW": EditRotateCW180SelectedObject(); break;
                case "FLIPH": EditFlipSelectedObjectsH(); break;
                case "FLIPV": EditFlipSelectedObjectsV(); break;
                case "DUPLICATE": EditDuplicateSelectedObjects(); break;
                case "COPY": EditCopySelectedObjects(); break;
                case "CUT": EditCutSelectedObjects(); break;
                case "PASTE": EditPasteCopiedObjects(); break;
                case "DELETE": EditRemoveSelectedObjects(); break;
                case "GROUP": EditGroupSelectedObjects(); break;
                case "UNGROUP": EditUngroupSelectedObjects(); break;
                case "CLOSEGROUPEDIT": EditCloseGroupEdit(true); break;
                case "ENTERGROUPEDIT": EditEnterGroupEdit(); break;
                // Unknown tags are reported to the console instead of throwing.
                default: ConsoleOutput.ShowMessage(ConsoleOutputType.Error, string.Format("Unimplemented context menu: {0}", tag)); break;
            }

            this.EditCursor = prevCursor;
        }

        /// <summary>
        /// Selects the objects inside a dragged rectangle using a coarse Box2D query over both
        /// worlds, followed by an exact filter.
        /// </summary>
        public void EditSelectArea(SelectionArea area)
        {
            EditSetPhysicsOff();

            var objects = new List<ObjectData>();

            AABB aabb = new AABB();
            // The area corners are converted to Box2D coordinates, and the box is adjusted with
            // Grow(0.01f) before querying.
            aabb.lowerBound = Converter.ConvertWorldToBox2D(area.GetBottomLeft());
            aabb.upperBound = Converter.ConvertWorldToBox2D(area.GetTopRight());
            aabb.Grow(0.01f);
            b2_world_active.QueryAABB((fixture) =>
            {
                if (fixture.GetUserData() != null)
                {
                    ObjectData od = ObjectData.Read(fixture);
                    // Fixtures that belong to the same object are collapsed into a single entry.
                    if (!objects.Contains(od))
                    {
                        objects.Add(od);
                    }
                }
                return true;
            }, ref aabb);

            b2_world_background.QueryAABB((fixture) =>
            {
                if (fixture.GetUserData() != null)
                {
                    ObjectData od = ObjectData.Read(fixture);
                    if (!objects.Contains(od))
                    {
                        objects.Add(od);
                    }
                }
                return true;
            }, ref aabb);

            //Match to the actual area
            for (int i = objects.Count-1; i >= 0; i--)
            {
                // The AABB query is coarse, so each candidate must also pass
                // EditCheckObjectSelectable and EditCheckTouch against the exact area. Iterating
                // backward keeps RemoveAt safe.
                if (!this.EditCheckObjectSelectable(objects[i]) || !this.EditCheckTouch(objects[i], area))
                {
                    objects.RemoveAt(i);
                }
            }


            //Update status to correct objects
            if (this.IsControlPressed())
            {
                // With Ctrl an empty area changes nothing and skips the GUI refresh. Matching
                // objects that are already selected are moved to the end of the list instead of
                // being duplicated.
                if (objects.Count > 0)
                {
                    //Remove the objects so they are not present twice
                    foreach (var item in objects)
                    {
                        this.EditSelectedObjects.Remove(item);
                    }

                    //Add them to collection again
                    this.EditSelectedObjects.AddRange(objects);
                    EditSelectedObjectsHandlePostAdd(objects, EditSelectedObjectsOptions.GroupCheck);
                    EditAfterSelection();
                }
            }
            else
            {
                // Without Ctrl the selection is replaced, even by an empty result.
                this.EditSelectedObjects.Clear();
                this.EditSelectedObjects.AddRange(objects);
                EditSelectedObjectsHandlePostAdd(objects, EditSelectedObjectsOptions.GroupCheck);
                EditAfterSelection();
            }
        }

        /// <summary>
        /// Common tail for every selection change: properties window first, then layer selector.
        /// </summary>
        void EditAfterSelection()
        {
            EditSetMapEditorPropertiesWindow();
            EditUpdateSelectedLayer();
        }

        /// <summary>
        /// Reports the selection's layer to the GUI: the category name and local layer when every
        /// selected object shares them, otherwise an empty name and -1. An empty selection sends
        /// nothing.
        /// </summary>
        void EditUpdateSelectedLayer()
        {
            ObjectData od = null;
            if (this.EditSelectedObjects.Count > 0)
            {
                od = this.EditSelectedObjects[0];
                string layerCategory = Category.ToName(od.Tile.DrawCategory);
                int layerNumber = od.LocalRenderLayer;

                //Check single type/layer in selection
                bool theSame = true;
                foreach (var item in EditSelectedObjects)
                {
                    // Example: two objects in the same category on layer 2 select that layer,
                    // while one on layer 2 and one on layer 3 sends "" and -1.
                    if (item.Tile.DrawCategory != od.Tile.DrawCategory || item.LocalRenderLayer != od.LocalRenderLayer)
                    {
                        theSame = false;
                        break;
                    }
                }

                if (theSame)
                {
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, layerCategory, layerNumber });
                }
                else
                {
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, "", -1 });
                }
            }
        }

        /// <summary>
        /// Sends the properties of each selected object to the GUI together with the selection
        /// list. With nothing selected, the world's own properties are shown instead.
        /// </summary>
        internal void EditSetMapEditorPropertiesWindow()
        {
            var objs = new List<ObjectProperties>();
            foreach (var item in this.EditSelectedObjects)
            {
                objs.Add(item.Properties);
            }
            if (objs.Count == 0)
            {
                objs.Add(this.PropertiesWorld);
            }
            m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.ShowProperties, objs, this.EditSelectedObjects });
        }

        BodyData GetBodyDataFromObjectData(ObjectData objectData)
        {
            // The BodyData is built from the object's ObjectID alone.
            return new BodyData(objectData.ObjectID);
        }
    }
}
