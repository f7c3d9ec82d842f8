/*
 * Editor-side operations on the game world. It saves the world to a binary map file, mirrors
 * selected objects, allocates group IDs and runs group edit mode, keeps the selection consistent
 * with groups as objects are added or removed, and sets colors and draw order on selected objects.
 * Most operations work on the shared EditSelectedObjects list and the EditGroupID field, where 0
 * means group edit mode is not active. Changes are recorded as before/after snapshots between
 * EditHistoryGroupBegin and EditHistoryGroupEnd.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using SFD.Tiles;
using System.IO;
using System.Text;

namespace SFD
{
    /// <summary>
    /// Represents the game world
    /// </summary>
    public partial class GameWorld
    {
        /// <summary>
        /// Writes the world into the given stream, or into a new FileStream at filepath when stream
        /// is null, and returns false after showing a message box on any failure. A stream passed
        /// in by the caller is left open on success. On success the map list entry for the file is
        /// also refreshed.
        /// </summary>
        private bool EditSaveGameWorld(string filepath, Stream stream)
        {
            FinalizeProperties();

            // Only saves with a real path record it as the last saved file and persist the editor
            // settings; saves to a bare stream skip this.
            if (!string.IsNullOrEmpty(filepath))
            {
                Constants.EDITOR.STARTUP.LAST_SAVED_FILE = filepath;
                SFDConfig.SaveConfig(SFDConfigSaveMode.EditorSettings);
            }

            // This snapshot fixes one enumeration order of the render categories. Both the serial
            // index numbering and the object write order below use it, so they match.
            List<ObjectData> objectDataPreView = new List<ObjectData>();
            foreach (ObjectData od in RenderCategories)
            {
                objectDataPreView.Add(od);
            }

            // indexTable maps each ObjectID to a 1-based serial index in snapshot order, e.g.
            // ObjectIDs 57, 12, 90 become 1, 2, 3. labels numbers each distinct non-empty custom
            // ID from 1 in first-seen order, so "A", "B", "A" gives A→1 and B→2.
            int serialIndex = 0;
            Dictionary<int, int> indexTable = new Dictionary<int, int>();
            Dictionary<ObjectPropertyInstance, object> customIDTable = new Dictionary<ObjectPropertyInstance, object>();
            Dictionary<string, int> labels = new Dictionary<string, int>();

            foreach (ObjectData od in objectDataPreView)
            {
                string customID = (string)od.Properties.Get(ObjectPropertyID.Object_CustomID).Value;
                // An empty custom ID gets no label, and a repeated ID keeps the number from its
                // first occurrence.
                if (customID != "" && !labels.ContainsKey(customID))
                {
                    labels.Add(customID, labels.Count + 1);
                }

                serialIndex++;
                indexTable.Add(od.ObjectID, serialIndex);
            }

            //Replace namelist indexes with new converted indexes
            foreach (ObjectData od in objectDataPreView)
            {
                // Rewrites each object's ID references with the serial indexes and fills
                // customIDTable. The finally block passes that table to ObjectIDUnCompression, so
                // the in-memory objects get their references back whether or not the write
                // succeeds.
                od.ObjectIDCompression(indexTable, true, customIDTable);
            }
            // The table is not needed once every object holds compressed IDs.
            indexTable.Clear();
            indexTable = null;

            try
            {
                //Create the file
                bool fileCreated = stream != null;
                if (!fileCreated)
                {
                    stream = new FileStream(filepath, FileMode.Create);
                }

                //Write the file
                try
                {
                    // Every section is a string tag followed by its payload. The order of these
                    // writes is the file layout, so moving or dropping one changes the format.
                    MyBinaryWriter output = new MyBinaryWriter(stream);
                    try
                    {
                        string levelName = (string)this.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value;
                        string levelAuthor = (string)this.PropertiesWorld.Get(ObjectPropertyID.World_Author).Value;

                        //Header
                        output.Write("h_gv");
                        // A fresh Guid is generated on every save, so two saves of the same world
                        // differ here.
                        output.Write(Guid.NewGuid());
                        output.Write("Pre-Alpha v.1.10.2b");

                        //Header templates
                        output.Write("h_tmp");
                        output.Write(this.IsTemplate);

                        //Header level name
                        output.Write("h_wn");
                        output.Write(levelName);

                        //Header level author
                        output.Write("h_wa");
                        output.Write(levelAuthor);

                        //Level Description
                        output.Write("h_wd");
                        // The description section is written with an empty string regardless of
                        // world properties.
                        output.Write("");

                        //Header date & time
                        output.Write("h_wdt");
                        // Local time is stored as five separate ints, from year down to minute;
                        // seconds are not stored.
                        var currentDateTime = DateTime.Now;
                        output.Write(currentDateTime.Year);
                        output.Write(currentDateTime.Month);
                        output.Write(currentDateTime.Day);
                        output.Write(currentDateTime.Hour);
                        output.Write(currentDateTime.Minute);

                        //Map tool type
                        output.Write("h_mt");
                        // Written as exactly ten characters from a char array, not through the
                        // string overload used for the tags.
                        output.Write("SFDMAPEDIT".ToCharArray(), 0, 10);

                        //Content world properties
                        output.Write("c_wp");
                        ObjectProperties.Save(this.PropertiesWorld, output);

                        //Content world script
                        output.Write("c_scrpt");
                        // The script text is UTF-8 encoded and then Base64 encoded, so it is
                        // stored as a plain ASCII string whatever characters it contains.
                        byte[] buffer = Encoding.UTF8.GetBytes(GetInnerScript());
                        string world_script = Convert.ToBase64String(buffer);
                        output.Write(world_script);

                        //Content link categories
                        output.Write("c_lr");
                        // Writes the category count, then for each category its Category.TYPE
                        // name, its layer count and each layer's locked flag, visible flag and
                        // name. The array index is cast to Category.TYPE, so category positions
                        // must line up with the enum values.
                        output.Write(this.RenderCategories.Categories.Length);
                        for (int index = 0; index < this.RenderCategories.Categories.Length; index++)
                        {
                            Category.TYPE categoryTYPE = (Category.TYPE)index;
                            string tag = categoryTYPE.ToString();
                            output.Write(tag);
                            output.Write(this.RenderCategories.Categories[index].TotalLayers);
                            for (int layerIndex = 0; layerIndex < this.RenderCategories.Categories[index].TotalLayers; layerIndex++)
                            {
                                Layer<ObjectData> linkLayer = this.RenderCategories.Categories[index].GetLayer(layerIndex);
                                output.Write(linkLayer.IsLocked);
                                output.Write(linkLayer.IsVisible);
                                output.Write(linkLayer.Name);
                            }
                        }
                        // A second pass over the same categories and layers, in the same order,
                        // saves each layer's property set. The cast requires every layer Tag to be
                        // an SFDLayerTag; a failed cast lands in the write-error handler and the
                        // method returns false.
                        output.Write("c_lrp");
                        output.Write(this.RenderCategories.Categories.Length);
                        for (int index = 0; index < this.RenderCategories.Categories.Length; index++)
                        {
                            Category.TYPE categoryTYPE = (Category.TYPE)index;
                            string tag = categoryTYPE.ToString();
                            output.Write(tag);
                            output.Write(this.RenderCategories.Categories[index].TotalLayers);
                            for (int layerIndex = 0; layerIndex < this.RenderCategories.Categories[index].TotalLayers; layerIndex++)
                            {
                                Layer<ObjectData> propLayer = this.RenderCategories.Categories[index].GetLayer(layerIndex);
                                ObjectProperties.Save(((SFDLayerTag)propLayer.Tag).Properties, output);
                            }
                        }

                        //Content Names
                        output.Write("c_tl");
                        // Label count followed by name/number pairs, in the order the labels were
                        // added.
                        output.Write(labels.Keys.Count);
                        foreach (var pair in labels)
                        {
                            output.Write(pair.Key);
                            output.Write(pair.Value);
                        }

                        //Content objects
                        output.Write("c_sobjs");
                        // Objects are saved in snapshot order, which matches the serial indexes
                        // assigned above.
                        output.Write(objectDataPreView.Count);
                        for (int i = 0; i < objectDataPreView.Count; i++)
                        {
                            ObjectData.Save(objectDataPreView[i], output);
                        }

                        output.Write("EOF");
                    }
                    catch
                    {
                        // Any exception while writing sections closes the writer and returns
                        // false. The outer finally still restores the object IDs.
                        MessageBox.Show(String.Format("There was an error while writing data to file (1).", filepath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        output.Close();
                        return false;
                    }

                    //Close filestream
                    if (!fileCreated)
                    {
                        output.Close();
                    }
                }
                catch
                {
                    // Covers failures around creating or closing the writer. The stream is closed
                    // and disposed even if the caller supplied it.
                    MessageBox.Show(String.Format("There was an error while writing data to file (2).", filepath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                    return false;
                }
                if (!fileCreated)
                {
                    stream.Close();
                    stream.Dispose();
                    stream = null;
                }
            }
            catch (System.Security.SecurityException)
            {
                MessageBox.Show(String.Format("Could not create file '{0}'\nYou don't have the right privileges.", filepath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("There was an error while saving file '{0}'.\n{1}", filepath, ex.ToString()), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Runs on every exit from the try, including the early returns in the inner catch
                // blocks, so compression never leaks into the live world.
                foreach (ObjectData od in objectDataPreView)
                {
                    od.ObjectIDUnCompression(customIDTable);
                }
                customIDTable.Clear();
                customIDTable = null;
            }

            // The world is marked unchanged only after the write has completed without error.
            EditChangesMade = false;

            m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateWorldName, EditGetWorldName(false));

            if (!string.IsNullOrEmpty(filepath))
            {
                // Re-reads the map info from the file just written. The first MapList entry with
                // the same FileName is replaced and the method returns at once; otherwise the info
                // is appended. If reading fails, the method returns false even though the file was
                // written.
                MapInfo saveMapInfo = MapHandler.LoadMapInfo(filepath);
                if (saveMapInfo == null)
                {
                    MessageBox.Show("Loading map info failed\n" + MapHandler.LastException.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                for (int i = 0; i < MapHandler.MapList.Count; i++)
                {
                    if (MapHandler.MapList[i].FileName == saveMapInfo.FileName)
                    {
                        MapHandler.MapList[i] = saveMapInfo;
                        return true;
                    }
                }
                MapHandler.MapList.Add(saveMapInfo);
            }
            return true;
        }
        /// <summary>
        /// Mirrors each selected object across the vertical line through the selection center. newX
        /// = X + (cx − X)·2 = 2cx − X, so with cx = 10 an object at X = 4 moves to 16. Its angle is
        /// negated and its face direction toggled. Preview objects are removed first and placed
        /// again after, and all per-object history entries share one history group.
        /// </summary>
        internal void EditFlipSelectedObjectsH()
        {
            if (this.EditSelectedObjects.Count > 0)
            {
                this.EditRemovePreviewObjects();
                this.EditHistoryGroupBegin();
                // The center comes back in Box2D units and is converted so it can be compared with
                // GetWorldPosition values.
                Vector2 center = Converter.ConvertBox2DToWorld(this.EditGetCenterOfSelection());

                foreach (ObjectData od in this.EditSelectedObjects)
                {
                    EditHistoryItemObjectData old_ihd_od = new EditHistoryItemObjectData(od);

                    Vector2 newPos = od.GetWorldPosition();
                    newPos.X += (center.X - newPos.X) * 2f;

                    // Position and negated angle are set together; GetWorldPosition is in world
                    // units, hence the conversion back to Box2D.
                    od.Body.SetTransform(Converter.WorldToBox2D(newPos), -od.GetAngle());
                    od.EditFlipObject((short)(-od.FaceDirection));
                    // After the face flip, the body is moved by −2 × LocalBox2DBodyCenterPoint.X
                    // along its own local X axis. Because GetWorldPoint is used, the offset
                    // follows the body's rotation rather than the world X axis.
                    od.Body.SetTransform(od.Body.GetWorldPoint(new Vector2(-od.LocalBox2DBodyCenterPoint.X * 2f, 0)), od.Body.GetAngle());

                    // Snapshots taken before and after the change form the Flip history entry.
                    EditHistoryItemObjectData new_ihd_od = new EditHistoryItemObjectData(od);

                    EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.Flip, old_ihd_od, new_ihd_od));
                }

                this.EditPlacePreviewObjects();
                this.EditHistoryGroupEnd();
                this.EditAfterSelection();
            }
        }
        /// <summary>
        /// Vertical counterpart of the horizontal flip. newY = 2cy − Y, e.g. cy = 5 and Y = 8 gives
        /// 2. The angle becomes −angle + π, and the face flip and local-axis shift are then applied
        /// as in the horizontal case.
        /// </summary>
        internal void EditFlipSelectedObjectsV()
        {
            if (this.EditSelectedObjects.Count > 0)
            {
                this.EditRemovePreviewObjects();
                this.EditHistoryGroupBegin();
                Vector2 center = Converter.ConvertBox2DToWorld(this.EditGetCenterOfSelection());
                // 180 degrees in radians (π), added to the negated angle for each object.
                float update_angle = MathHelper.ToRadians(180);

                foreach (ObjectData od in this.EditSelectedObjects)
                {
                    EditHistoryItemObjectData old_ihd_od = new EditHistoryItemObjectData(od);

                    Vector2 newPos = od.GetWorldPosition();
                    newPos.Y += (center.Y - newPos.Y) * 2f;

                    od.Body.SetTransform(Converter.WorldToBox2D(newPos), -od.GetAngle() + update_angle);
                    od.EditFlipObject((short)(-od.FaceDirection));
                    od.Body.SetTransform(od.Body.GetWorldPoint(new Vector2(-od.LocalBox2DBodyCenterPoint.X * 2f, 0)), od.Body.GetAngle());

                    EditHistoryItemObjectData new_ihd_od = new EditHistoryItemObjectData(od);

                    EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.Flip, old_ihd_od, new_ihd_od));
                }

                this.EditPlacePreviewObjects();
                this.EditHistoryGroupEnd();
                this.EditAfterSelection();
            }
        }
        /// <summary>
        /// Counts distinct GroupIDs over all static and dynamic objects and subtracts that from
        /// 65000, clamping at 0. ID 0 is counted too when any ungrouped object exists, e.g. IDs {0,
        /// 1, 5} give 64997.
        /// </summary>
        internal ushort EditGetFreeGroupIDCount()
        {
            HashSet<ushort> groupIDs = new HashSet<ushort>();

            foreach (var od in this.StaticObjects)
            {
                ObjectData data_od = od.Value;
                groupIDs.Add(data_od.GroupID);
            }
            foreach (var od in this.DynamicObjects)
            {
                ObjectData data_od = od.Value;
                groupIDs.Add(data_od.GroupID);
            }

            return (ushort)(65000 >= groupIDs.Count ? 65000 - groupIDs.Count : 0);
        }
        /// <summary>
        /// Returns the lowest unused group ID above 0, or 0 when none is left. It walks the sorted
        /// distinct IDs and stops at the first gap: {0, 1, 2, 5} returns 3, {0, 3} returns 1, and
        /// {0, 1} returns 2. With no gap, it returns one past the highest ID, unless that ID is
        /// already 65000 or more.
        /// </summary>
        internal ushort EditGetFreeGroupID()
        {
            ushort freeGroupID = 0;
            HashSet<ushort> groupIDs = new HashSet<ushort>();

            foreach (var od in this.StaticObjects)
            {
                ObjectData data_od = od.Value;
                groupIDs.Add(data_od.GroupID);
            }
            foreach (var od in this.DynamicObjects)
            {
                ObjectData data_od = od.Value;
                groupIDs.Add(data_od.GroupID);
            }

            List<ushort> groupIDList = new List<ushort>(groupIDs);
            groupIDList.Sort();

            foreach (ushort g in groupIDList)
            {
                // A gap exists when the next used ID is more than one above the last one seen.
                // Skipping g = 0 keeps the ungrouped ID from ever being returned.
                if (g > 0 && (g - 1) > freeGroupID)
                {
                    return (ushort)(freeGroupID + 1);
                }
                freeGroupID = g;
            }

            return freeGroupID < 65000 ? (ushort)(freeGroupID + 1) : (ushort)0;
        }
        internal LayerStatus EditGetLayerStatus(ObjectData objectData)
        {
            return this.EditGetLayerStatus(objectData.LocalDrawCategory, objectData.LocalRenderLayer);
        }
        /// <summary>
        /// A layer index at or beyond the category's layer count yields the default status:
        /// unlocked and visible.
        /// </summary>
        internal LayerStatus EditGetLayerStatus(int categoryIndex, int layerIndex)
        {
            var categoryLayers = this.RenderCategories[categoryIndex];
            if (layerIndex < categoryLayers.TotalLayers)
            {
                var layer = categoryLayers.GetLayer(layerIndex);
                return new LayerStatus(layer.IsLocked, layer.IsVisible);
            }
            return new LayerStatus(false, true);
        }
        /// <summary>
        /// Unlocks and shows the object's layer only if it is currently locked or hidden, then
        /// tells the GUI to sync that layer. An out-of-range layer index leaves everything
        /// untouched.
        /// </summary>
        internal void EditUnlockShowLayer(ObjectData od)
        {
            var categoryLayers = this.RenderCategories[od.LocalDrawCategory];
            var layer = od.LocalRenderLayer < categoryLayers.TotalLayers ? categoryLayers.GetLayer(od.LocalRenderLayer) : null;
            if (layer != null && (layer.IsLocked | !layer.IsVisible))
            {
                layer.IsLocked = false;
                layer.IsVisible = true;
                m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.LayerSync, od.LocalDrawCategory, od.LocalRenderLayer, layer);
            }
        }
        internal void EditSelectedObjectsHandlePostAdd(ObjectData addedObject, EditSelectedObjectsOptions options)
        {
            this.EditSelectedObjectsHandlePostAdd(new ObjectData[] { addedObject }, options);
        }
        /// <summary>
        /// Applies only with the GroupCheck option and outside group edit mode. Every distinct
        /// non-zero GroupID among the added objects pulls its whole group into the selection, so
        /// groups are selected as a unit.
        /// </summary>
        internal void EditSelectedObjectsHandlePostAdd(IEnumerable<ObjectData> addedObjects, EditSelectedObjectsOptions options)
        {
            if ((options & EditSelectedObjectsOptions.GroupCheck) == EditSelectedObjectsOptions.GroupCheck && this.EditGroupID == 0)
            {
                //Objects which are not already part of the selection, but were added to a group
                Dictionary<ushort, EditSelectionGroupInfo> selectionGroupInfos = new Dictionary<ushort, EditSelectionGroupInfo>();
                foreach (ObjectData od in addedObjects)
                {
                    // Each group is collected once, together with the layer status of every
                    // member, even if several added objects share it.
                    if (od.GroupID > 0 && !selectionGroupInfos.ContainsKey(od.GroupID))
                    {
                        EditSelectionGroupInfo groupInfo = new EditSelectionGroupInfo();
                        List<ObjectData> objectsInGroup = this.GetObjectDataByGroupID(od.GroupID);
                        foreach (ObjectData groupOD in objectsInGroup)
                        {
                            groupInfo.AddObject(groupOD, this.EditGetLayerStatus(groupOD));
                        }
                        selectionGroupInfos.Add(od.GroupID, groupInfo);
                    }
                }
                if (selectionGroupInfos.Count > 0)
                {
                    List<ObjectData> selectionObjects_toAdd_Group_LLH = new List<ObjectData>();
                    List<ObjectData> selectionObjects_toAdd_Group = new List<ObjectData>();
                    foreach (var groupInfoPair in selectionGroupInfos)
                    {
                        EditSelectionGroupInfo groupInfo = groupInfoPair.Value;
                        var groupODs = groupInfo.GetAllObjects();
                        // Whole groups that touch a locked or hidden layer also go into the first
                        // list. Every group goes into the second list regardless.
                        if (groupInfo.ContainsLockedOrHiddenLayer())
                        {
                            selectionObjects_toAdd_Group_LLH.AddRange(groupODs);
                        }
                        selectionObjects_toAdd_Group.AddRange(groupODs);
                    }
                    if (selectionObjects_toAdd_Group_LLH.Count > 0) //layer locked/hidden
                    {
                        // If the layer check refuses, those objects are removed from the selection
                        // and nothing is added, including groups whose layers were all editable.
                        // If it accepts, the affected layers are unlocked and shown.
                        if (!this.EditCheckLayersEnabledForEdit(selectionObjects_toAdd_Group_LLH, EditCheckLayersEnabledForEditMode.GroupSelection))
                        {
                            foreach (ObjectData selectionObject_LLH in selectionObjects_toAdd_Group_LLH)
                            {
                                this.EditSelectedObjects.Remove(selectionObject_LLH);
                            }
                            selectionObjects_toAdd_Group.Clear();
                        }
                        else
                        {
                            foreach (ObjectData selectionObject_LLH in selectionObjects_toAdd_Group_LLH)
                            {
                                this.EditUnlockShowLayer(selectionObject_LLH);
                            }
                        }
                    }
                    // Duplicates are skipped, since added objects and their group members may
                    // already be selected.
                    foreach (ObjectData selectionObject_G in selectionObjects_toAdd_Group) //group
                    {
                        if (!this.EditSelectedObjects.Contains(selectionObject_G))
                        {
                            this.EditSelectedObjects.Add(selectionObject_G);
                        }
                    }
                }
            }
        }
        internal void EditSelectedObjectsHandlePostRemove(ObjectData removedObject, EditSelectedObjectsOptions options)
        {
            this.EditSelectedObjectsHandlePostRemove(new ObjectData[] { removedObject }, options);
        }
        /// <summary>
        /// Under GroupCheck and outside group edit mode, deselecting any grouped object also
        /// deselects every selected object in the same group. Iterating backwards keeps RemoveAt
        /// from skipping the element that shifts into a removed slot.
        /// </summary>
        internal void EditSelectedObjectsHandlePostRemove(IEnumerable<ObjectData> removedObjects, EditSelectedObjectsOptions options)
        {
            if ((options & EditSelectedObjectsOptions.GroupCheck) == EditSelectedObjectsOptions.GroupCheck && this.EditGroupID == 0)
            {
                HashSet<ushort> removedGroupIDs = this.EditGetGroupIDsFromObjects(removedObjects);
                if (removedGroupIDs.Count > 0)
                {
                    for (int i = this.EditSelectedObjects.Count - 1; i >= 0; i--)
                    {
                        if (removedGroupIDs.Contains(this.EditSelectedObjects[i].GroupID))
                        {
                            this.EditSelectedObjects.RemoveAt(i);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true at once in group edit mode. Otherwise it requires at least as many free
        /// group IDs as there are distinct groups in the selection, and returns false after a
        /// message if there are not. On success it extends the selection to every member of those
        /// groups.
        /// </summary>
        internal bool EditCheckFreeNewGroupIDs()
        {
            if (this.EditGroupID > 0)
            {
                return true; //GroupEdit -> no need to check there
            }

            HashSet<ushort> groupIDs = this.EditGetGroupIDsFromObjects(this.EditSelectedObjects);
            if (groupIDs.Count > 0) //There is a grouping in the selection
            {
                if (groupIDs.Count > this.EditGetFreeGroupIDCount())
                {
                    MessageBox.Show(
                        LanguageHelper.GetText("mapEditor.grouping.groupLimitReached.infoMessage", ((ushort)65000).ToString()),
                        LanguageHelper.GetText("error"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                foreach (ushort groupID in groupIDs)
                {
                    List<ObjectData> groupObjects = this.GetObjectDataByGroupID(groupID);
                    foreach (ObjectData od in groupObjects)
                    {
                        if (!this.EditSelectedObjects.Contains(od)) //Add objects of a certain group to be transformed as well
                        {
                            this.EditSelectedObjects.Add(od);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Group 0 (ungrouped) is left out unless includeUngrouped is set; an empty input yields an
        /// empty set.
        /// </summary>
        internal HashSet<ushort> EditGetGroupIDsFromObjects(IEnumerable<ObjectData> objects, bool includeUngrouped = false)
        {
            HashSet<ushort> groupIDs = new HashSet<ushort>();
            foreach (ObjectData od in objects)
            {
                if (includeUngrouped || od.GroupID > 0)
                {
                    groupIDs.Add(od.GroupID);
                }
            }
            return groupIDs;
        }
        /// <summary>
        /// Enters group edit for the first grouped object in selection order. If no selected object
        /// has a group, nothing happens.
        /// </summary>
        internal void EditEnterGroupEdit()
        {
            ushort groupID = 0;
            foreach (ObjectData od in this.EditSelectedObjects)
            {
                if (od.GroupID > 0)
                {
                    groupID = od.GroupID;
                    break;
                }
            }

            if (groupID > 0)
            {
                this.EditEnterGroupEdit(groupID);
            }
        }
        /// <summary>
        /// Mouse actions are cancelled first. If the group does not exist, group edit is closed
        /// instead. EditGroupID is set before EditSelectGroup runs because that method looks up the
        /// group through the field rather than its argument.
        /// </summary>
        internal void EditEnterGroupEdit(ushort groupID)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, String.Format("Entering group edit mode for group {0}", groupID));
            this.EditCancelMouseActions();

            GroupInfo gi = this.GetGroupInfo(groupID);
            if (gi == null)
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "No group found. Closing group edit");
                this.EditCloseGroupEdit();
                return;
            }

            this.EditGroupID = groupID;
            m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateGroupEditLabel, true, gi.GroupLabel);

            this.EditSelectGroup(this.EditGroupID);
        }
        /// <summary>
        /// The group is reselected while EditGroupID still holds its ID, since EditSelectGroup
        /// reads that field. The field is reset afterwards, and the GUI label is cleared in every
        /// case.
        /// </summary>
        internal void EditCloseGroupEdit(bool selectGroup = true)
        {
            ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Closing group edit mode");
            if (this.EditGroupID > 0)
            {
                if (selectGroup)
                {
                    this.EditSelectGroup(this.EditGroupID);
                }
            }
            this.EditGroupID = 0;
            m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.UpdateGroupEditLabel, false, "");
        }
        /// <summary>
        /// Replaces the selection with the group's marker, if it has one, followed by its objects.
        /// The lookup uses the EditGroupID field, so callers set that field first. If no group is
        /// found, the selection is left empty.
        /// </summary>
        internal void EditSelectGroup(ushort groupID)
        {
            GroupInfo gi = this.GetGroupInfo(this.EditGroupID);
            this.EditSelectedObjects.Clear();
            if (gi != null)
            {
                if (gi.Marker != null)
                {
                    this.EditSelectedObjects.Add(gi.Marker);
                }
                this.EditSelectedObjects.AddRange(gi.Objects);
            }
        }
        /// <summary>
        /// Steps, in order: verify grouping is allowed, refuse if a group marker is already
        /// selected, and make the marker's target layer editable, asking the user if needed. It
        /// then obtains a free ID, creates the marker at the selection center and assigns the ID to
        /// the previously selected objects. Any early return happens before the history group
        /// opens, so nothing is recorded.
        /// </summary>
        internal void EditGroupSelectedObjects()
        {
            if (!this.EditCheckCanGroupSelectedObjects())
            {
                return;
            }
            if (this.EditGroupMarkerInSelection())
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Grouping performed while having a GroupMarker with GroupID=0 selected");
                MessageBox.Show(
                    LanguageHelper.GetText("mapEditor.grouping.anotherGroupAlreadySelected.infoMessage", ((ushort)65000).ToString()),
                    LanguageHelper.GetText("error"), 
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            Tile EditTile_GMarker = TileDatabase.Get("GroupMarker");

            // Only the layer last selected in the marker tile's draw category is checked, and only
            // when that category has layers.
            int layer = this.EditGetLastSelectedLayer(EditTile_GMarker.DrawCategory);
            if (this.RenderCategories[EditTile_GMarker.DrawCategory].TotalLayers > 0)
            {
                var renderLayer = this.RenderCategories[EditTile_GMarker.DrawCategory].GetLayer(layer);
                if (renderLayer.IsLocked || !renderLayer.IsVisible)
                {
                    if (MessageBox.Show(
                        LanguageHelper.GetText("mapEditor.grouping.groupLayerLockedHidden.askToUnlockShow", renderLayer.Name),
                        LanguageHelper.GetText("mapEditor.layerLockedHidden"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        renderLayer.IsLocked = false;
                        renderLayer.IsVisible = true;
                        m_game.MapEditorCommand(MapEditorCommands.GUICommand, MapEditorGUICommands.LayerSync, EditTile_GMarker.DrawCategory, layer, renderLayer);
                    }
                    else
                    {
                        return;
                    }
                }
            }

            ushort groupID = this.EditGetFreeGroupID();
            // 0 from EditGetFreeGroupID means every ID up to the limit is taken.
            if (groupID == 0)//No grouping left
            {
                ConsoleOutput.ShowMessage(ConsoleOutputType.Information, "Grouping limit reached");
                MessageBox.Show(
                        LanguageHelper.GetText("mapEditor.grouping.groupLimitReached.infoMessage", ((ushort)65000).ToString()),
                        LanguageHelper.GetText("error"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Copies the selection before the marker is created, so the group change is applied to
            // the objects selected by the user, not to the marker.
            List<ObjectData> objects = new List<ObjectData>(this.EditSelectedObjects);
            this.EditHistoryGroupBegin();

            ObjectData EditOD_GMarker = this.EditCreatePreviewObjectSingle("GroupMarker", Converter.Box2DToWorld(this.EditGetCenterOfSelection()), 0, 1);
            EditOD_GMarker.SetGroupID(groupID);

            // When grid snapping is on, the marker is moved to the snapped position while its
            // angle is kept.
            if (this.EditSnapToGrid)
            {
                Vector2 snapPos = this.EditSnapPositionToGrid(EditOD_GMarker.GetWorldPosition(), EditOD_GMarker, true, true);
                EditOD_GMarker.Body.SetTransform(Converter.ConvertWorldToBox2D(snapPos), EditOD_GMarker.Body.GetAngle());
            }

            this.EditPlacePreviewObjects();
            // Each object gets a GroupChange history entry with snapshots taken before and after
            // SetGroupID.
            foreach (ObjectData O in objects)
            {
                EditHistoryItemObjectData hist_old = new EditHistoryItemObjectData(O);
                O.SetGroupID(groupID);
                EditHistoryItemObjectData hist_new = new EditHistoryItemObjectData(O);

                this.EditHistoryAddEntry(new EditHistoryItemObject(O, EditHistoryObjectAction.GroupChange, hist_old, hist_new));
            }

            // The copied objects are added back to the selection. The marker is then added with
            // options None, so no group expansion or layer check runs for it.
            this.EditSelectedObjects.AddRange(objects);
            this.EditSelectedObjectsHandlePostAdd(EditOD_GMarker, EditSelectedObjectsOptions.None);
            this.EditHistoryGroupEnd();
            this.EditAfterSelection();
        }
        /// <summary>
        /// Ungroups every group touched by the selection, including members that were not selected
        /// themselves. Each member's GroupID is set to 0 with a history entry.
        /// </summary>
        internal void EditUngroupSelectedObjects()
        {
            if (!this.EditCheckCanUngroupSelectedObjects())
            {
                return;
            }

            this.EditHistoryGroupBegin();

            HashSet<ushort> groupIDs = this.EditGetGroupIDsFromObjects(this.EditSelectedObjects);
            foreach (ushort groupID in groupIDs)
            {
                List<ObjectData> groupObjects = this.GetObjectDataByGroupID(groupID);
                foreach (ObjectData od in groupObjects)
                {
                    EditHistoryItemObjectData hist_old = new EditHistoryItemObjectData(od);
                    od.SetGroupID(0);
                    EditHistoryItemObjectData hist_new = new EditHistoryItemObjectData(od);
                    this.EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.GroupChange, hist_old, hist_new));

                    // The group's marker is also recorded as a Deletion, removed from the world
                    // and dropped from the selection. Its deletion snapshot is taken after its
                    // group was cleared.
                    if (od.MapObjectID == "GROUPMARKER")
                    {
                        hist_old = new EditHistoryItemObjectData(od);
                        this.EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.Deletion, hist_old, null));
                        od.Remove();
                        this.EditSelectedObjects.Remove(od);
                    }
                }
            }

            this.EditHistoryGroupEnd();
            this.EditAfterSelection();
        }
        /// <summary>
        /// Sets the selected objects that have a given area of color selection (level) to 'this' color
        /// </summary>
        internal void EditSetSelectedColor(int level, string colorName)
        {
            if (this.EditSelectedObjects.Count > 0)
            {
                //Check if any of the selected objects would change with this color set
                bool canSet = false;
                // The first pass only asks whether at least one object would actually change. If
                // none would, no empty history group is opened.
                foreach (ObjectData od in this.EditSelectedObjects)
                {
                    if (od.Colors[level] != colorName && od.CanSetColor(level, colorName))
                    {
                        canSet = true;
                        break;
                    }
                }

                if (canSet)
                {
                    this.EditHistoryGroupBegin();

                    // The second pass applies the color to every object that accepts it at this
                    // level, including objects that already had it. Each applied change gets its
                    // own ColorValueChange entry.
                    foreach (ObjectData od in this.EditSelectedObjects)
                    {
                        if (od.CanSetColor(level, colorName))
                        {
                            EditHistoryItemObjectData hist_old = new EditHistoryItemObjectData(od);
                            od.SetColor(level, colorName);
                            od.UpdateColors();
                            EditHistoryItemObjectData hist_new = new EditHistoryItemObjectData(od);

                            this.EditHistoryAddEntry(new EditHistoryItemObject(od, EditHistoryObjectAction.ColorValueChange, hist_old, hist_new));
                        }
                    }

                    this.EditHistoryGroupEnd();
                }
            }
        }
        /// <summary>
        /// Shifts the draw order of the current selection using the overload that takes an explicit
        /// object list.
        /// </summary>
        internal void EditShiftOrderSelectedObjects(EditShiftOrder order)
        {
            this.EditShiftOrderSelectedObjects(order, this.EditSelectedObjects);
        }
    }
}
