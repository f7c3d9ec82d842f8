/*
 * Implements map-editor operations on the game world: shifting the draw order of selected objects
 * within their layers, copy, cut, paste and duplicate, arrow-key nudging, deletion, and the
 * left-mouse gesture that can select an area, drag objects, Ctrl-drag copies or resize one object.
 * Most edits are wrapped in EditHistoryGroupBegin/EditHistoryGroupEnd, and each changed object
 * gets a before and after snapshot, so one undo reverts the whole batch. EditSelectedObjects is
 * shared by every method, and its first element serves as the anchor for snapping and relative
 * offsets. The mouse methods must run in the order down, move start, move, move end:
 * EditMouseLeftDown sets m_editLeftMoveAction, EditMouseLeftMoveStart fills
 * m_editSelectionPositionBeforeMove and EditOffsetPositions, and EditMouseLeftMoveEnd consumes
 * them and resets the action. Copies get fresh free group IDs so they form new groups, and
 * ObjectIDCompression receives a table mapping each source ObjectID to its copy's ObjectID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;
using Box2D.XNA;
using SFD.States;
using SFD.Tiles;
using SFD.Materials;
using SFD.Effects;
using SFD.Objects;
using SFD.Projectiles;
using SFD.Weapons;
namespace SFD
{
    public partial class GameWorld
    {
        /// <summary>
        /// Works one render category and layer at a time, and only on layers that hold selected
        /// objects. Each object's position in its layer's item list is the z-order that SetZOrder
        /// changes.
        /// </summary>
        internal void EditShiftOrderSelectedObjects(EditShiftOrder order, List<ObjectData> objectsToReorder)
        {
            // An empty list opens no history group and changes nothing.
            if (objectsToReorder.Count > 0)
            {
                EditHistoryGroupBegin();
                // Gives, per category and layer, only the objects to reorder, in the order this
                // copy holds them. The real layer lists are read from RenderCategories further
                // down.
                SFDRenderCategories<ObjectData> selectedObjects = RenderCategories.CopyRenderCategoriesWithSelection(objectsToReorder);
                for (int category = 0; category < this.RenderCategories.Length; category++)
                {
                    if (selectedObjects[category].TotalItems > 0)
                    {
                        for (int layer = 0; layer < selectedObjects[category].TotalLayers; layer++)
                        {
                            List<ObjectData> selectedObjectsInLayer = selectedObjects[category].GetLayer(layer).Items;
                            if (selectedObjectsInLayer.Count > 0)
                            {
                                List<ObjectData> allObjectsInLayer = this.RenderCategories[category].GetLayer(layer).Items;
                                switch (order)
                                {
                                    // Walks the selection from last to first, giving each object
                                    // z-order 0 in turn. The object placed last ends up at the
                                    // front, which is the first selected object in this layer.
                                    case EditShiftOrder.Bottom:
                                        for (int i = selectedObjectsInLayer.Count - 1; i >= 0; i--)
                                        {
                                            ObjectData obj = selectedObjectsInLayer[i];
                                            EditHistoryItemObjectData previous = new EditHistoryItemObjectData(obj);
                                            obj.SetZOrder(0);
                                            EditHistoryItemObjectData current = new EditHistoryItemObjectData(obj);
                                            EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.ChangeZOrder, previous, current));
                                        }
                                        break;
                                    // Walks forward and gives each object the highest index in its
                                    // layer, so the last selected object ends up topmost.
                                    case EditShiftOrder.Top:
                                        foreach (ObjectData obj in selectedObjectsInLayer)
                                        {
                                            EditHistoryItemObjectData previous = new EditHistoryItemObjectData(obj);
                                            obj.SetZOrder(allObjectsInLayer.Count - 1);
                                            EditHistoryItemObjectData current = new EditHistoryItemObjectData(obj);
                                            EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.ChangeZOrder, previous, current));
                                        }
                                        break;
                                    // Moves each selected object down one slot unless the slot
                                    // below holds another selected object. Walking from lowest to
                                    // highest lets a contiguous block move together. Example: with
                                    // selected objects at 2 and 3 and an unselected one at 1, the
                                    // object at 2 drops to 1, which leaves an unselected object at
                                    // 2, so the object at 3 can then drop to 2. An object already
                                    // at index 0 is skipped.
                                    case EditShiftOrder.Down:
                                        for (int i = 0; i < selectedObjectsInLayer.Count; i++)
                                        {
                                            int index = allObjectsInLayer.IndexOf(selectedObjectsInLayer[i]);
                                            if (index > 0)
                                            {
                                                if (!selectedObjectsInLayer.Contains(allObjectsInLayer[index - 1]))
                                                {
                                                    ObjectData obj = allObjectsInLayer[index];
                                                    EditHistoryItemObjectData previous = new EditHistoryItemObjectData(obj);
                                                    obj.SetZOrder(index - 1);
                                                    EditHistoryItemObjectData current = new EditHistoryItemObjectData(obj);
                                                    EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.ChangeZOrder, previous, current));
                                                }
                                                else
                                                {
                                                    ObjectData obj = allObjectsInLayer[index];
                                                    EditHistoryItemObjectData previous = new EditHistoryItemObjectData(obj);
                                                    obj.SetZOrder(index);
                                                    EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.ChangeZOrder, previous, previous));
                                                }
                                            }
                                        }
                                        break;
                                    // This mirrors Down. It walks from the highest selected object
                                    // to the lowest, so a block at the top of the layer stays put
                                    // and a block below an unselected object moves up together.
                                    case EditShiftOrder.Up:
                                        for (int i = selectedObjectsInLayer.Count - 1; i >= 0; i--)
                                        {
                                            int index = allObjectsInLayer.IndexOf(selectedObjectsInLayer[i]);
                                            // The topmost object in the layer cannot move further
                                            // up.
                                            if (index < allObjectsInLayer.Count - 1)
                                            {
                                                if (!selectedObjectsInLayer.Contains(allObjectsInLayer[index + 1]))
                                                {
                                                    ObjectData obj = allObjectsInLayer[index];
                                                    EditHistoryItemObjectData previous = new EditHistoryItemObjectData(obj);
                                                    obj.SetZOrder(index + 1);
                                                    EditHistoryItemObjectData current = new EditHistoryItemObjectData(obj);
                                                    EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.ChangeZOrder, previous, current));
                                                }
                                                else
                                                {
                                                    ObjectData obj = allObjectsInLayer[index];
                                                    EditHistoryItemObjectData previous = new EditHistoryItemObjectData(obj);
                                                    obj.SetZOrder(index);
                                                    EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.ChangeZOrder, previous, previous));
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                EditHistoryGroupEnd();
            }
        }

        /// <summary>
        /// Cancels all active mouse actions in editing mode.
        /// </summary>
        internal void EditCancelMouseActions()
        {
            Vector2 mousePosition = GetMouseWorldPosition();

            // The move only finishes when the saved positions line up one-to-one with the
            // selection, because EditMouseLeftMoveEnd indexes m_editSelectionPositionBeforeMove by
            // selection index.
            if (this.EditSelectedObjects.Count == m_editSelectionPositionBeforeMove.Count)
            {
                this.EditMouseLeftMoveEnd(mousePosition);
            }
            this.EditMouseRightMoveEnd(mousePosition);

            // Clears the drag flags held by the editor state as well as this world's own move and
            // rotation state. This way the next mouse press starts from None.
            StateEditor.m_mouseLeftPerformingMove = false;
            StateEditor.m_mouseRightPerformingMove = false;

            m_editLeftMoveAction = EditLeftMoveAction.None;
            m_editSelectionPositionBeforeMove.Clear();

            m_editRotationInAction = false;
            m_editRotationStatusesBeforeRotate.Clear();
        }

        /// <summary>
        /// Grows the given list in place. For every group ID found on its objects, it adds each
        /// other object of that group that is not being terminated and is not already in the list.
        /// </summary>
        internal void EditAutoSelectGroupedObjects(List<ObjectData> objects)
        {
            //This will autoselect grouped objects, if any of the objects are grouped to each other.
            if (EditGroupID > 0)
            {
                return;
            }

            // A null argument means the live selection itself is expanded.
            if (objects == null)
            {
                objects = EditSelectedObjects;
            }

            HashSet<ushort> groupIDsToSearch = EditGetGroupIDsFromObjects(objects, false);
            if (groupIDsToSearch.Count > 0)
            {
                List<ObjectData> selectedGroups;
                foreach (ushort groupID in groupIDsToSearch)
                {
                    selectedGroups = this.GetObjectDataByGroupID(groupID);
                    foreach (ObjectData obj in selectedGroups)
                    {
                        if (!obj.TerminationInitiated && !objects.Contains(obj))
                        {
                            objects.Add(obj);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves group-edit mode when the selection no longer fits the group being edited.
        /// </summary>
        internal void EditAutoCloseEditGroupOnSelectionChanged()
        {
            if (EditGroupID == 0)
            {
                return;
            }

            // With nothing selected, group editing stays open unless the group's info or marker is
            // gone or the marker is being terminated.
            if (EditSelectedObjects.Count == 0)
            {
                GroupInfo groupInfo = GetGroupInfo(EditGroupID);
                if (groupInfo == null || groupInfo.Marker == null || groupInfo.Marker.TerminationInitiated)
                {
                    EditCloseGroupEdit(false);
                }
                return;
            }
            // One selected object outside the edited group is enough to close group editing.
            foreach (ObjectData obj in EditSelectedObjects)
            {
                if (obj.GroupID != EditGroupID)
                {
                    EditCloseGroupEdit(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Records the selection into EditCopyObjects and EditCopyOffsetPositions, both in z-order.
        /// The two lists share indices, so entry i of one matches entry i of the other, and
        /// EditPasteCopiedObjects relies on that.
        /// </summary>
        internal void EditCopySelectedObjects()
        {
            // Whole groups are copied, so the selection is first widened to every member of any
            // group touched.
            EditAutoSelectGroupedObjects(this.EditSelectedObjects);
            List<ObjectData> newEditSelection = new List<ObjectData>(this.EditSelectedObjects); //This is needed to avoid recreating and overwriting the selection when attempting to group copy objects...

            // While editing a group, its marker is taken out of the selection so it is not copied.
            // The restore at the end brings it back.
            if (EditGroupID > 0)
            {
                this.EditRemoveGroupMarkerFromSelection();
            }

            // creationOrder[k] is the selection index of the k-th object in draw order. Copies are
            // therefore recreated bottom to top.
            int[] creationOrder = EditSortSelectedObjectsByZOrder();

            EditCopyOffsetPositions.Clear();
            for (int i = 0; i < creationOrder.Length; i++)
            {
                ObjectData obj = this.EditSelectedObjects[creationOrder[i]];
                // Offsets are taken from the lowest object in draw order, so entry 0 is always a
                // zero vector.
                EditCopyOffsetPositions.Add(obj.GetWorldPosition() - this.EditSelectedObjects[creationOrder[0]].GetWorldPosition());
            }

            EditCopyObjects.Clear();
            // Remembers whether the copy was made during group editing. Paste then decides whether
            // to drop the marker and group IDs.
            EditCopyObjectsInEditGroupID = EditGroupID;
            for (int i = 0; i < creationOrder.Length; i++)
            {
                ObjectData obj = this.EditSelectedObjects[creationOrder[i]];

                // Fixed layout read back by paste: 0 tile ID, 1 world position, 2 angle, 3 colors,
                // 4 property values, 5 face direction, 6 object ID, 7 group ID.
                object[] properties = new object[8];
                properties[0] = obj.MapObjectID;
                properties[1] = obj.GetWorldPosition();
                properties[2] = obj.GetAngle();
                properties[3] = obj.Colors;
                properties[4] = obj.Properties.ToObjectArray();
                properties[5] = obj.FaceDirection;
                properties[6] = obj.ObjectID;
                properties[7] = obj.GroupID;

                EditCopyObjects.Add(properties);
            }

            //Restore original selection
            this.EditSelectedObjects.Clear();
            this.EditSelectedObjects.AddRange(newEditSelection);
        }

        /// <summary>
        /// Rebuilds the copied objects as preview objects around the camera position. The previews
        /// then go to EditPlacePreviewObjects along with their creation history entries.
        /// </summary>
        internal void EditPasteCopiedObjects()
        {
            if (EditCopyObjects.Count > 0)
            {
                // When pasting into an edited group, any copied marker entry is dropped. If only a
                // marker was copied, nothing is left to paste.
                if (EditGroupID > 0)
                {
                    EditRemoveGroupMarkerFromCopyObjects();
                    if (EditCopyObjects.Count == 0)
                    {
                        return;
                    }
                }
                else if (EditCopyObjectsInEditGroupID > 0)
                {
                    EditRemoveGroupMarkerFromCopyObjects();
                }

                // Maps each source group ID to a new free ID. Every copy from the same source
                // group then lands in the same new group, separate from the original.
                Dictionary<ushort, ushort> groupIDTable = new Dictionary<ushort, ushort>();
                if (EditGroupID == 0)
                {
                    HashSet<ushort> groupIDs = new HashSet<ushort>();
                    ushort groupID;
                    foreach (object[] properties in EditCopyObjects)
                    {
                        groupID = (ushort)properties[7];
                        if (groupID > 0)
                        {
                            groupIDs.Add(groupID);
                        }
                    }

                    // Pasting is refused when the copied objects span more distinct groups than
                    // there are free group IDs. The message gets 65000 as a text argument.
                    if (groupIDs.Count > 0 && groupIDs.Count > EditGetFreeGroupIDCount())
                    {
                        MessageBox.Show(LanguageHelper.GetText("mapEditor.grouping.groupLimitReached.infoMessage", 65000.ToString()), LanguageHelper.GetText("error"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                this.EditPreviewObjectsHistoryEntries = new List<EditHistoryItemObject>();

                // The first entry is the lowest in draw order and acts as the anchor. The other
                // copies are laid out relative to it.
                object[] properties1 = EditCopyObjects[0];
                {
                    ObjectData previewObject = EditCreatePreviewObject((string)properties1[0], Camera.Position, 0f, (short)properties1[5]);
                    {
                        //Position preview object
                        Vector2 expectedSnapPosition = EditSnapPositionToGrid(previewObject.GetWorldPosition(), previewObject, true, true);
                        previewObject.Body.SetTransform(Converter.ConvertWorldToBox2D(expectedSnapPosition), (float)properties1[2]);

                        previewObject.Properties.FromObjectArray((object[])properties1[4]); //Important: Always after Object_Type is set!
                        previewObject.SetColors((string[])properties1[3]);

                        // Three cases decide the anchor's group. Inside group editing it joins the
                        // edited group. If the copy came from a group edit, its group is cleared.
                        // Otherwise it gets the remapped free ID.
                        if ((ushort)properties1[7] > 0)
                        {
                            if (this.EditGroupID > 0) //Move in a group
                            {
                                previewObject.SetGroupID(this.EditGroupID);
                            }
                            else if (EditCopyObjectsInEditGroupID > 0)
                            {
                                previewObject.SetGroupID(0); //Remove previous group-id for this object because pasting the copy wasn't done while the group was being edited... (the marker is not pasted in this case)
                            }
                            else
                            {
                                if (!groupIDTable.ContainsKey((ushort)properties1[7]))
                                {
                                    groupIDTable.Add((ushort)properties1[7], EditGetFreeGroupID());
                                }
                                previewObject.SetGroupID(groupIDTable[(ushort)properties1[7]]);
                            }
                        }

                        Dictionary<int, int> objectIDTable;
                        List<ObjectData> previewObjects = new List<ObjectData>();
                        previewObjects.Add(previewObject);
                        objectIDTable = new Dictionary<int, int>();
                        // Maps each source ObjectID to the new preview's ObjectID. Remapping
                        // references needs this entry for every copy.
                        objectIDTable.Add((int)properties1[6], previewObject.ObjectID);
                        for (int i = 1; i < EditCopyObjects.Count; i++)
                        {
                            var properties = EditCopyObjects[i];

                            // Each further copy is placed at the anchor's snapped position plus
                            // its stored offset, which keeps the copied layout intact.
                            ObjectData previewObject2 = EditCreatePreviewObject((string)properties[0], previewObject.GetWorldPosition() + EditCopyOffsetPositions[i], 0f, (short)properties[5]);
                            // Keeps the position just set and applies only the copied angle.
                            previewObject2.Body.SetTransform(previewObject2.Body.Position, (float)properties[2]);

                            previewObject2.Properties.FromObjectArray((object[])properties[4]); //Important: Always after Object_Type is set!
                            previewObject2.SetColors((string[])properties[3]);

                            if ((ushort)properties[7] > 0)
                            {
                                if (this.EditGroupID > 0) //Move in a group
                                {
                                    previewObject2.SetGroupID(this.EditGroupID);
                                }
                                else if (EditCopyObjectsInEditGroupID > 0)
                                {
                                    previewObject2.SetGroupID(0); //Remove previous group-id for this object because pasting the copy wasn't done while the group was being edited... (the marker is not pasted in this case)
                                }
                                else
                                {
                                    if (!groupIDTable.ContainsKey((ushort)properties[7]))
                                    {
                                        groupIDTable.Add((ushort)properties[7], EditGetFreeGroupID());
                                    }

                                    previewObject2.SetGroupID(groupIDTable[(ushort)properties[7]]);
                                }
                            }

                            previewObjects.Add(previewObject2);
                            objectIDTable.Add((int)properties[6], previewObject2.ObjectID);
                        }

                        // Runs only after every preview exists, so the table already holds every
                        // source-to-copy ID pair when any object is remapped.
                        for (int i = 0; i < previewObjects.Count; i++)
                        {
                            previewObjects[i].ObjectIDCompression(objectIDTable);
                        }

                        // Change events fire after the ID remapping, so handlers see the remapped
                        // values.
                        for (int i = 0; i < previewObjects.Count; i++)
                        {
                            previewObjects[i].Properties.CallChangedEvents();
                        }

                        // Creation entries have no before snapshot. They are held in
                        // EditPreviewObjectsHistoryEntries instead of being added to history
                        // directly.
                        foreach (ObjectData obj in previewObjects)
                        {
                            this.EditPreviewObjectsHistoryEntries.Add(new EditHistoryItemObject(obj, EditHistoryObjectAction.Creation, null, new EditHistoryItemObjectData(obj)));
                        }

                        EditPlacePreviewObjects();
                    }
                }
            }
        }

        /// <summary>
        /// EditRemoveSelectedObjects returns early during a move or rotation, so a cut in the
        /// middle of a drag only copies.
        /// </summary>
        internal void EditCutSelectedObjects()
        {
            EditCopySelectedObjects();
            EditRemoveSelectedObjects();
        }

        /// <summary>
        /// Sorts the SelectedObjects list to match the CategoryRenderObjects.
        /// </summary>
        /// <returns>an array containing the mapping index between the orderings. For example, result[10] is the index in the CategoryRenderObjects list for which SelectedObjects[result[10]] is the actual position to use.</returns>
        public int[] EditSortSelectedObjectsByZOrder()
        {
            // A copy of the render categories that holds only the selected objects. It is used to
            // read each one's position in draw order.
            SFDRenderCategories<ObjectData> renderObjectsWithSelectedObjects = this.RenderCategories.CopyRenderCategoriesWithSelection(this.EditSelectedObjects);
            
            int[] creationOrder = new int[this.EditSelectedObjects.Count];
            for (int i = 0; i < creationOrder.Length; i++)
            {
                // The returned array is filled by draw position. Example: selection [A, B, C] with
                // draw positions A=2, B=0, C=1 gives creationOrder [1, 2, 0]. The positions from
                // GetIndexOfItem must lie in 0..Count-1.
                int newPosition = renderObjectsWithSelectedObjects.GetIndexOfItem(this.EditSelectedObjects[i], this.EditSelectedObjects[i].Tile.DrawCategory);
                creationOrder[newPosition] = i;
            }

            renderObjectsWithSelectedObjects.Clear();
            renderObjectsWithSelectedObjects = null;

            return creationOrder;
        }
       
        /// <summary>
        /// Creates a copy of every selected object, shifted 4 right and 4 up in world units. The
        /// copies then replace the selection and are recorded as one history group.
        /// </summary>
        internal void EditDuplicateSelectedObjects()
        {
            if (this.EditSelectedObjects.Count > 0)
            {
                // Stops before creating anything when there are too few free group IDs for the
                // copies' new groups.
                if (!EditCheckFreeNewGroupIDs())
                {
                    return;
                }

                Dictionary<ushort, ushort> groupIDTable = new Dictionary<ushort, ushort>();

                this.EditSetPhysicsOff();

                List<ObjectData> new_objects = new List<ObjectData>();

                // In group editing the marker is dropped from the selection, so it is not
                // duplicated.
                if (this.EditGroupID > 0)
                {
                    this.EditRemoveGroupMarkerFromSelection();
                }

                int[] creationOrder = EditSortSelectedObjectsByZOrder();
                
                int indexOfFirstItem = 0;

                Dictionary<int, int> objectIDTable = new Dictionary<int, int>();

                EditHistoryGroupBegin();
                for (int i = 0; i < creationOrder.Length; i++)
                {
                    ObjectData obj = this.EditSelectedObjects[creationOrder[i]];
                    // Finds where the old anchor, selection index 0, falls in creation order. Its
                    // copy can then become the new anchor.
                    if (creationOrder[i] == 0)
                    {
                        indexOfFirstItem = i;
                    }
                    // CreateTile builds a fresh body from the same tile ID, angle and facing. The
                    // offset keeps the copy from sitting exactly on its source.
                    Body b = CreateTile(obj.MapObjectID, obj.GetWorldPosition() + new Vector2(4, -4), obj.GetAngle(), obj.FaceDirection, Vector2.Zero, 0);
                    ObjectData new_obj = BodyData.Read(b).Object;
                    // Copies property values, colors and local render layer. Position and angle
                    // come from the CreateTile call.
                    new_obj.Properties.SetValues(obj.Properties.ToObjectArray());
                    new_obj.SetColors(obj.Colors);
                    new_obj.SetRenderLayer(obj.LocalRenderLayer);

                    // Inside group editing, copies keep the source's group ID. Otherwise each
                    // source group is remapped to one new free ID, and ungrouped objects are left
                    // unchanged.
                    if (this.EditGroupID > 0) //Move in a group
                    {
                        new_obj.SetGroupID(obj.GroupID);
                    }
                    else if (obj.GroupID > 0)
                    {
                        if (!groupIDTable.ContainsKey(obj.GroupID))
                        {
                            groupIDTable.Add(obj.GroupID, this.EditGetFreeGroupID());
                        }
                        new_obj.SetGroupID(groupIDTable[obj.GroupID]);
                    }

                    new_objects.Add(new_obj);
                    objectIDTable.Add(obj.ObjectID, new_obj.ObjectID);
                }

                // Remapping runs after every copy exists, so the table holds every source-to-copy
                // ID pair.
                foreach (ObjectData obj in new_objects)
                {
                    obj.ObjectIDCompression(objectIDTable);
                }
                
                foreach (ObjectData obj in new_objects)
                {
                    this.EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.Creation, null, new EditHistoryItemObjectData(obj)));
                }

                // The new selection follows creation order. Example: creationOrder [2, 0, 1] sets
                // indexOfFirstItem to 1, so the copy of the old anchor is new_objects[1], which is
                // moved to the front here.
                this.EditSelectedObjects.Clear();
                this.EditSelectedObjects.AddRange(new_objects);
                this.EditSelectedObjectsHandlePostAdd(new_objects, EditSelectedObjectsOptions.None);

                ObjectData item = this.EditSelectedObjects[indexOfFirstItem];
                
                this.EditSelectedObjects.Remove(item);
                this.EditSelectedObjects.Insert(0, item);

                creationOrder = null; 

                new_objects.Clear(); 
                new_objects = null;

                EditHistoryGroupEnd();
            }
        }
        /// <summary>
        /// Arrow-key nudge. It works out one step for the anchor object and then moves the whole
        /// selection by it, axis by axis.
        /// </summary>
        internal void EditMoveSelectedObjects(int dirX, int dirY)
        {           
            if (EditSelectedObjects.Count > 0)
            {
                this.EditSetPhysicsOff();

                Vector2 oldPosition = EditSelectedObjects[0].GetWorldPosition();
                Vector2 offset = new Vector2(dirX, dirY);
                Vector2 moveStep = oldPosition;

                // With grid snapping on, the step is 0.9 grid cells, and the snap call decides
                // where along the grid the anchor lands.
                if (DoSnapToGrid())
                {
                    offset *= (EditGridSize * 0.9f);
                }

                // Snapping is applied only on the axes being moved, so the other coordinate is
                // left as it is.
                moveStep = EditSnapPositionToGrid(oldPosition + offset, EditSelectedObjects[0], dirX != 0, dirY != 0);

                // Only the distance is used: Math.Abs drops the sign, so the direction always
                // comes from dirX and dirY. Math.Round uses banker's rounding, so 2.5 becomes 2.
                offset = moveStep - oldPosition;

                // The horizontal and vertical parts are applied by separate calls, and each opens
                // its own history group.
                if (dirX != 0)
                {
                    EditMoveSelectedObjects(dirX, 0, (int)Math.Round(Math.Abs(offset.X)));
                }
                if (dirY != 0)
                {
                    EditMoveSelectedObjects(0, dirY, (int)Math.Round(Math.Abs(offset.Y)));
                }
            }
        }

        /// <summary>
        /// Shifts every selected object by (dirX, dirY) times worldUnits in world space and keeps
        /// its angle. Each move is recorded as a Movement entry in one history group.
        /// </summary>
        internal void EditMoveSelectedObjects(int dirX, int dirY, int worldUnits)
        {
            if (EditSelectedObjects.Count > 0)
            {
                this.EditSetPhysicsOff();
                EditHistoryGroupBegin();
                foreach (ObjectData obj in EditSelectedObjects)
                {
                    EditHistoryItemObjectData before = new EditHistoryItemObjectData(obj);

                    Vector2 oldPosition = obj.GetWorldPosition();
                    Vector2 offset = new Vector2(dirX, dirY);
                    offset *= worldUnits;

                    Vector2 position = obj.Body.GetPosition();

                    // World positions are converted to Box2D units before SetTransform, because
                    // bodies are placed in physics units.
                    Vector2 end = Converter.ConvertWorldToBox2D(oldPosition + offset);
                    obj.Body.SetTransform(end, obj.Body.GetAngle());

                    EditHistoryItemObjectData after = new EditHistoryItemObjectData(obj);

                    EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.Movement, before, after));
                }
                EditHistoryGroupEnd();
            }
        }
        
        /// <summary>
        /// Deletion is ignored while a drag, resize, select or rotation is in progress, since those
        /// gestures still point at the selected objects.
        /// </summary>
        internal void EditRemoveSelectedObjects()
        {
            if (this.m_editLeftMoveAction != EditLeftMoveAction.None || this.m_editRotationInAction)
            {
                return;
            }

            // The edited group's marker is dropped from the selection, so it is not deleted.
            if (this.EditGroupID > 0)
            {
                this.EditRemoveGroupMarkerFromSelection();
            }

            if (EditSelectedObjects.Count > 0)
            {
                this.EditSetPhysicsOff();

                EditHistoryGroupBegin();
                foreach (ObjectData obj in EditSelectedObjects)
                {
                    // The snapshot is taken before Remove, so undo has the object's full state.
                    EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.Deletion, new EditHistoryItemObjectData(obj), null));

                    obj.Remove();
                }
                EditHistoryGroupEnd();

                // The cleared selection is reported through EditAfterSelection.
                EditSelectedObjects.Clear();
                EditAfterSelection();
            }
        }

        internal void EditMouseLeftDoubleClick(Vector2 worldPosition)
        {
            // A double-click with Ctrl or Shift held does nothing.
            if (IsControlPressed() || IsShiftPressed())
            {
                return;
            }

            // Double-clicking a selected object that belongs to a group opens that group for
            // editing. Any other double-click closes group editing.
            var target = EditCheckTouch(EditSelectedObjects, worldPosition);
            if (target != null && target.GroupID > 0)
            {
                EditEnterGroupEdit(target.GroupID);
            }
            else
            {
                EditCloseGroupEdit(true);
            }
        }

        /// <summary>
        /// Chooses the gesture for this press. A resize handle of a single selected object comes
        /// first, then a hit on a selected object starts a move, and anything else starts an area
        /// selection.
        /// </summary>
        internal void EditMouseLeftDown(Vector2 worldPosition)
        {
            // Presses are ignored while rotating or while a property is picking a target object.
            if (this.m_editRotationInAction || this.m_editTargetObjectPropertyInstance != null)
            {
                return;
            }

            this.m_editMouseDownWorldPosition = worldPosition;
            if (this.EditSelectedObjects.Count == 1)
            {
                this.m_editResizeSizeable = this.EditCheckTouchSizeable(worldPosition);
                // SIZEABLE.N means no handle was hit.
                if (this.m_editResizeSizeable != Tile.SIZEABLE.N)
                {
                    EditSetPhysicsOff();

                    this.m_editLeftMoveAction = EditLeftMoveAction.Resize;
                    // The state before resizing is saved here and turned into a history entry when
                    // the drag ends.
                    this.m_editResizeDataBefore = new EditHistoryItemObjectData(this.EditSelectedObjects[0]);

                    return;
                }
            }

            ObjectData touchedObject = this.EditCheckTouch(this.EditSelectedObjects, worldPosition);
            if (touchedObject != null)
            {
                // The pressed object is moved to index 0 so it becomes the anchor. The saved
                // positions and offsets built at move start follow this order.
                this.EditSelectedObjects.Remove(touchedObject);
                this.EditSelectedObjects.Insert(0, touchedObject);

                this.m_editLeftMoveAction = EditLeftMoveAction.Move;
            }
            else
            {
                this.EditSelectionArea.Start = worldPosition;
                this.EditSelectionArea.End = worldPosition;

                this.m_editLeftMoveAction = EditLeftMoveAction.Select;
            }
        }

        internal void EditMouseLeftMoveStart(Vector2 worldPosition)
        {
            // Applies only to a move or to no gesture, so a drag that began as a selection or
            // resize is not treated as a move.
            if (this.EditSelectedObjects.Count > 0 && (this.m_editLeftMoveAction == EditLeftMoveAction.None || this.m_editLeftMoveAction == EditLeftMoveAction.Move))
            {
                EditSetPhysicsOff();
                 
                m_editSelectionPositionBeforeMove.Clear();

                EditOffsetPositions.Clear();
                foreach (ObjectData obj in this.EditSelectedObjects)
                {
                    this.m_editSelectionPositionBeforeMove.Add(obj.Body.GetPosition());
                    // Offsets are kept in Box2D units as anchor minus object, so entry 0 is zero.
                    // An object is later placed at the anchor's position minus its offset.
                    EditOffsetPositions.Add(EditSelectedObjects[0].Body.GetPosition() - obj.Body.GetPosition());
                }

                // Keeps the gap between the anchor and the pointer, so the anchor does not jump to
                // the cursor.
                this.EditMouseOffset = Converter.ConvertBox2DToWorld(m_editSelectionPositionBeforeMove[0]) - worldPosition;
            }
        }

        internal void EditMouseLeftMove(Vector2 worldPosition)
        {
            // If the saved positions no longer match the selection and no gesture is set, the drag
            // is turned into an area selection instead.
            if (this.m_editSelectionPositionBeforeMove.Count != this.EditSelectedObjects.Count && this.m_editLeftMoveAction == EditLeftMoveAction.None)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "GameWorld.EditMouseLeftMove List counts not matching - converting to Selection");
                this.EditSelectionArea.Start = worldPosition;
                this.m_editLeftMoveAction = EditLeftMoveAction.Select;
            }

            // The move branch runs only when every selected object has a saved start position.
            if (this.EditSelectedObjects.Count > 0 && (this.m_editLeftMoveAction == EditLeftMoveAction.None || this.m_editLeftMoveAction == EditLeftMoveAction.Move) && this.m_editSelectionPositionBeforeMove.Count == this.EditSelectedObjects.Count)
            {
                EditSetPhysicsOff();

                //Control down = Copy objects
                if (IsControlPressed())
                {
                    //Restore original position
                    for (int i = 0; i < this.EditSelectedObjects.Count; i++)
                    {
                        // With Ctrl held, the source objects are put back at their start positions
                        // every frame, and only the previews follow the pointer. Dynamic bodies
                        // are woken after being moved.
                        if (this.m_editSelectionPositionBeforeMove[i] != this.EditSelectedObjects[i].Body.GetPosition())
                        {
                            this.EditSelectedObjects[i].Body.SetTransform(this.m_editSelectionPositionBeforeMove[i], this.EditSelectedObjects[i].Body.GetAngle());
                            if (this.EditSelectedObjects[i].Body.GetType() == BodyType.Dynamic)
                                this.EditSelectedObjects[i].Body.SetAwake(true);
                        }
                    }

                    // Previews are built once per Ctrl-drag. Later frames only reposition them.
                    if (this.EditPreviewObjects.Count <= 0)
                    {
                        // With too few free group IDs, the gesture is dropped to None and no
                        // copies are made.
                        if (!EditCheckFreeNewGroupIDs())
                        {
                            this.m_editLeftMoveAction = EditLeftMoveAction.None;
                            return;
                        }

                        Dictionary<ushort, ushort> groupIDTable = new Dictionary<ushort, ushort>();
                        ObjectData firstCreated = null;

                        int[] creationOrder = EditSortSelectedObjectsByZOrder();

                        bool proceed = true;
                        for (int i = 0; i < creationOrder.Length; i++)
                        {
                            // Every creationOrder entry must be a valid selection index before any
                            // object is indexed with it.
                            if(creationOrder[i] < 0 || creationOrder[i] >= this.EditSelectedObjects.Count){
                                proceed = false;
                                ConsoleOutput.ShowMessage(ConsoleOutputType.Error, "GameWorld.EditMouseLeftMove creationOrder index out of range");
                                break;
                            }
                            
                        }

                        if (proceed)
                        {
                            int firstIndex = -1;

                            this.EditPreviewObjectsHistoryEntries = new List<EditHistoryItemObject>();
                            Dictionary<int, int> objectIDTable = new Dictionary<int, int>();
                            List<ObjectData> previewObjectList = new List<ObjectData>();

                            for (int i = 0; i < creationOrder.Length; i++)
                            {
                                var obj = this.EditSelectedObjects[creationOrder[i]];
                                // The edited group's marker is not copied.
                                if (this.EditGroupID > 0 && obj is SFD.Objects.ObjectGroupMarker)
                                {
                                    continue;
                                }
                                // Each preview starts at the pointer position minus its anchor
                                // offset, converted to world units.
                                ObjectData previewObject = EditCreatePreviewObject(obj, worldPosition - Converter.ConvertBox2DToWorld((EditOffsetPositions[creationOrder[i]])));
                                previewObjectList.Add(previewObject);

                                // Outside group editing, each source group is remapped to one new
                                // free ID.
                                if (this.EditGroupID == 0)
                                {
                                    ushort groupID = EditSelectedObjects[creationOrder[i]].GroupID;
                                    if (groupID > 0)
                                    {
                                        if (!groupIDTable.ContainsKey(groupID))
                                        {
                                            groupIDTable.Add(groupID, EditGetFreeGroupID());
                                        }
                                        previewObject.SetGroupID(groupIDTable[groupID]);
                                    }
                                }
                                // The code takes the last entry of EditPreviewObjects as the
                                // preview just created. It keeps the one whose source has the
                                // smallest selection index, which is normally the anchor at index
                                // 0.
                                if (firstIndex == -1 || creationOrder[i] < firstIndex)
                                {
                                    //We need to Set the previous'ish first index object back to the first index... This will make sure the objects are correctly sorted
                                    firstCreated = this.EditPreviewObjects[this.EditPreviewObjects.Count - 1];
                                    firstIndex = creationOrder[i];
                                }

                                objectIDTable.Add(this.EditSelectedObjects[creationOrder[i]].ObjectID, previewObject.ObjectID);
                            }

                            // IDs are remapped on every entry in EditPreviewObjects, using the
                            // table that maps source ObjectIDs to preview ObjectIDs.
                            foreach (ObjectData obj in this.EditPreviewObjects)
                            {
                                obj.ObjectIDCompression(objectIDTable);
                            }

                            foreach (ObjectData obj in previewObjectList)
                            {
                                this.EditPreviewObjectsHistoryEntries.Add(new EditHistoryItemObject(obj, EditHistoryObjectAction.Creation, null, new EditHistoryItemObjectData(obj)));
                            }
                            
                            //We need to Set the previous'ish first index object back to the first index... This will make sure the objects are correctly sorted
                            this.EditPreviewObjects.Remove(firstCreated);
                            this.EditPreviewObjects.Insert(0, firstCreated);
                        }

                        
                    }
                    this.EditUpdatePreviewObjects(worldPosition);
                }
                //No control down = Move objects
                else
                {
                    // The anchor's target is the pointer plus the grab offset, snapped on both
                    // axes. The other objects keep their Box2D offsets from it.
                    Vector2 snapPosition = EditSnapPositionToGrid(worldPosition + this.EditMouseOffset, this.EditSelectedObjects[0], true, true);

                    for (int i = 0; i < this.EditSelectedObjects.Count; i++)
                    {
                        Vector2 position = Converter.ConvertWorldToBox2D(snapPosition) - this.EditOffsetPositions[i];
                        this.EditSelectedObjects[i].Body.SetTransform(position, EditSelectedObjects[i].Body.GetAngle());

                        //We need to wake the body if its dynamic
                        if (this.EditSelectedObjects[i].Body.GetType() == BodyType.Dynamic)
                            this.EditSelectedObjects[i].Body.SetAwake(true);
                    }
                    
                    // Releasing Ctrl mid-drag discards any previews, so the drag goes back to
                    // being a plain move.
                    EditRemovePreviewObjects();
                }
            }
            else if(this.m_editLeftMoveAction == EditLeftMoveAction.Select)
            {
                this.EditSelectionArea.End = worldPosition;
            }
            else if (this.m_editLeftMoveAction == EditLeftMoveAction.Resize && this.EditSelectedObjects.Count == 1)
            {
                ObjectData obj = this.EditSelectedObjects[0];

                Vector2 relativePosition = worldPosition - obj.GetWorldPosition();
                // The pointer is rotated into the object's unrotated frame, so handles work the
                // same on rotated objects.
                SFDMath.RotatePosition(ref relativePosition, -obj.GetAngle(), out relativePosition);

                switch (this.m_editResizeSizeable)
                {
                    // A horizontal handle ignores vertical pointer motion, and a vertical one
                    // ignores horizontal motion. D changes both sizes.
                    case Tile.SIZEABLE.H:
                        relativePosition.Y = 0;
                        break;
                    case Tile.SIZEABLE.V:
                        relativePosition.X = 0;
                        break;
                }
                FixedArray2<int> textureSize = obj.GetTextureSize();                
                int tileWidth = textureSize[0];
                int tileHeight = textureSize[1];

                if (this.m_editResizeSizeable == Tile.SIZEABLE.H || this.m_editResizeSizeable == Tile.SIZEABLE.D)
                {
                    // The cast truncates the sum before integer division. Example: tile width 16
                    // and pointer 40 to the right gives 56 / 16 = 3 tiles. A pointer at -20 gives
                    // -4 / 16 = 0, which is clamped to 1.
                    int sizeX = (int)(relativePosition.X + tileWidth) / tileWidth;
                    if (sizeX < 1)
                    {
                        sizeX = 1;
                    }

                    // Size is written only if the object has that property.
                    if(obj.Properties.Exists( ObjectPropertyID.Size_X ))
                        obj.Properties.Get(ObjectPropertyID.Size_X).Value = sizeX;
                }

                if (this.m_editResizeSizeable == Tile.SIZEABLE.V || this.m_editResizeSizeable == Tile.SIZEABLE.D)
                {
                    // Y is negated, so a pointer with a more negative local Y gives a larger size.
                    // Example: tile height 8 and Y = -20 gives 28 / 8 = 3 tiles.
                    int sizeY = (int)(-relativePosition.Y + tileHeight) / tileHeight;
                    if (sizeY < 1)
                    {
                        sizeY = 1;
                    }
                    if (obj.Properties.Exists(ObjectPropertyID.Size_Y))
                        obj.Properties.Get(ObjectPropertyID.Size_Y).Value = sizeY;
                }
            }
        }

        /// <summary>
        /// Finishes the gesture begun in EditMouseLeftDown, and always resets the grab offset and
        /// the action to None.
        /// </summary>
        internal void EditMouseLeftMoveEnd(Vector2 worldPosition)
        {
            if (this.EditSelectedObjects.Count > 0 && (this.m_editLeftMoveAction == EditLeftMoveAction.None || this.m_editLeftMoveAction == EditLeftMoveAction.Move))
            {
                //Control down = Copy objects
                if (IsControlPressed() && this.EditPreviewObjects.Count > 0)
                {
                    // The previews are placed only if the anchor's preview moved more than 0.01
                    // Box2D units from its source. A Ctrl-click without a real drag discards them.
                    if ((this.EditPreviewObjects[0].Body.GetPosition() - this.EditSelectedObjects[0].Body.GetPosition()).Length() > 0.01f)
                    {
                        EditPlacePreviewObjects();
                    }
                    else
                    {
                        EditRemovePreviewObjects();
                    }
                }
                else
                {
                    //No control down = Move objects

                    EditHistoryGroupBegin();
                    // Reads m_editSelectionPositionBeforeMove by selection index, so it must still
                    // match the selection. EditCancelMouseActions checks this before calling.
                    for (int i = 0; i < this.EditSelectedObjects.Count; i++)
                    {
                        EditHistoryItemObjectData previous = new EditHistoryItemObjectData(this.EditSelectedObjects[i]);
                        // The current snapshot is taken first, and only its position is swapped
                        // for the saved start position to make the before state.
                        previous.Position = this.m_editSelectionPositionBeforeMove[i];
                        EditHistoryItemObjectData current = new EditHistoryItemObjectData(this.EditSelectedObjects[i]);

                        EditHistoryAddEntry(new EditHistoryItemObject(this.EditSelectedObjects[i], EditHistoryObjectAction.Movement, previous, current));
                    }
                    EditHistoryGroupEnd();
                    m_editSelectionPositionBeforeMove.Clear();
                }
            }
            else if (this.m_editLeftMoveAction == EditLeftMoveAction.Select)
            {
                // The area's end is set to the release point, and the objects inside it are then
                // selected.
                this.EditSelectionArea.End = worldPosition;
                this.EditSelectArea(this.EditSelectionArea);
            }
            else if (this.m_editLeftMoveAction == EditLeftMoveAction.Resize && this.EditSelectedObjects.Count == 1)
            {
                // The size change is recorded as a PropertyValueChange entry, using the snapshot
                // taken at mouse down as the before state.
                ObjectData obj = this.EditSelectedObjects[0];
                EditHistoryItemObjectData previous = this.m_editResizeDataBefore;
                EditHistoryItemObjectData current = new EditHistoryItemObjectData(obj);

                EditHistoryAddEntry(new EditHistoryItemObject(obj, EditHistoryObjectAction.PropertyValueChange, previous, current));
            }

            this.EditMouseOffset = Vector2.Zero;
            m_editLeftMoveAction = EditLeftMoveAction.None;
        }
    }
}
