/*
 * Loads maps into a GameWorld and manages the editor's layer history and placement previews. A
 * load creates a world, reads a header and then a run of named sections until "EOF". Each section
 * fills script, world properties, layers, layer properties, an ID lookup table or objects. Preview
 * objects are tiles created with physics off that follow the cursor as a group. When placed, they
 * become the selection and their pending creation history entries are written as one group. Layer
 * history entries are replayed by removing, re-adding, renaming or swapping layers, and each
 * change is mirrored to the editor GUI through MapEditorCommand calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using SFD.Objects;
using SFDScript;
using SFD.Tiles;
using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using SFD.Weapons;
using SFD.Effects;

namespace SFD 
{
    public partial class GameWorld
    {
        /// <summary>
        /// Reverses a recorded layer change using the entry's DataBefore snapshot and indexes, then
        /// sends LayerSync, LayerAdd, LayerRemove or LayerSelect so the editor's layer panel
        /// matches the world.
        /// </summary>
        private void EditHistoryRevertActionProcess(EditHistoryItemLayer item)
        {
            switch (item.Action)
            {
                // Any action not listed, including an unknown value, returns without changing the
                // world or the GUI.
                default: return;
                // A rename is reversed by writing back the old name, then syncing and selecting
                // that layer in the GUI.
                case EditHistoryLayerAction.Rename:
                    Layer<ObjectData> itemLayer = this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex);
                    itemLayer.Name = item.DataBefore.Name;

                    // The GUI holds its own view of layers, so every change made to
                    // RenderCategories is followed by a sync or add/remove command for the same
                    // category and layer.
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, item.CategoryIndex, item.LayerIndex, itemLayer });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex });
                    break;

                // A removed layer is restored at its old category and index; its saved properties
                // are written back after it exists, because the layer tag is only there once
                // EditAddLayer has run.
                case EditHistoryLayerAction.Remove:

                    // The false argument is passed the same way in every history replay here; the
                    // layer is rebuilt from the snapshot rather than recorded again.
                    this.EditAddLayer(Category.ToName(item.DataBefore.CategoryIndex), item.DataBefore.LayerIndex, item.DataBefore.Name, false); /* From Layer Hash Revert Remove */

                    ((SFDLayerTag)this.RenderCategories[item.DataBefore.CategoryIndex].GetLayer(item.DataBefore.LayerIndex).Tag).Properties.SetValues(item.DataBefore.Properties, true);

                    // The GUI gets the entry's CategoryIndex and LayerIndex, while the layer
                    // object itself is looked up by the DataBefore indexes.
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerAdd, item.CategoryIndex, item.LayerIndex, this.RenderCategories[item.DataBefore.CategoryIndex].GetLayer(item.DataBefore.LayerIndex) });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex });
                    break;

                // A copy places the new layer directly after its source, so reverting it removes
                // index LayerIndex + 1; for LayerIndex 2 the copy at 3 is removed.
                case EditHistoryLayerAction.Copy:

                    // Passing EditRemoveLayerSource.History tells EditRemoveLayer the call comes
                    // from history replay.
                    this.EditRemoveLayer(Category.ToName(item.CategoryIndex), item.LayerIndex + 1, GameWorld.EditRemoveLayerSource.History);  /* From Layer History Revert Copy */

                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerRemove, item.CategoryIndex, item.LayerIndex + 1 });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex + 1 });
                    break;

                // A reverted add removes the layer at the recorded index and tells the GUI to drop
                // it, without selecting another layer.
                case EditHistoryLayerAction.Add:

                    this.EditRemoveLayer(Category.ToName(item.CategoryIndex), item.LayerIndex, GameWorld.EditRemoveLayerSource.History);  /* From Layer Hash Revert Add */

                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerRemove, item.CategoryIndex, item.LayerIndex });
                    break;

                // Both moves are stored as the pair LayerIndex and LayerIndex + 1, so undoing
                // either is the same swap of those two layers.
                case EditHistoryLayerAction.MoveUp:
                case EditHistoryLayerAction.MoveDown:

                    // Swapping the pair back is its own inverse: for LayerIndex 4, layers 4 and 5
                    // trade places, then both are synced.
                    this.EditChangeLayers(Category.ToName(item.CategoryIndex), item.LayerIndex, item.LayerIndex + 1, false); /* From Layer Hash Revert ChangeLayers */

                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, item.CategoryIndex, item.LayerIndex, this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex) });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, item.CategoryIndex, item.LayerIndex + 1, this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex + 1) });
                    // Selection follows the moved layer back: after reverting MoveDown it is
                    // selected at LayerIndex + 1, after MoveUp at LayerIndex.
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex + (item.Action == EditHistoryLayerAction.MoveDown ? 1 : 0) });
                    break;
            }
        }

        /// <summary>
        /// Applies a recorded layer change again using the DataAfter snapshot, mirroring the
        /// reverse method case by case with the opposite operation, and keeps the GUI in step the
        /// same way.
        /// </summary>
        private void EditHistoryUndoActionProcess(EditHistoryItemLayer item)
        {
            switch (item.Action)
            {
                default: return;
                // The rename is applied again by writing the new name from DataAfter.
                case EditHistoryLayerAction.Rename:
                    Layer<ObjectData> itemLayer = this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex);
                    itemLayer.Name = item.DataAfter.Name;
                    
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, item.CategoryIndex, item.LayerIndex, itemLayer });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex });
                    break;

                // A recorded removal is applied again by removing the layer at the recorded index.
                case EditHistoryLayerAction.Remove:

                    this.EditRemoveLayer(Category.ToName(item.CategoryIndex), item.LayerIndex, GameWorld.EditRemoveLayerSource.History);  /* From Layer History Undo Remove */
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerRemove, item.CategoryIndex, item.LayerIndex });
                    break;

                // Copying the layer at LayerIndex again puts the copy at LayerIndex + 1, which is
                // the index sent to the GUI and selected.
                case EditHistoryLayerAction.Copy:

                    this.EditCopyLayer(Category.ToName(item.CategoryIndex), item.LayerIndex, GameWorld.EditCopyLayerSource.History);  /* From Layer History Undo Copy */

                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerAdd, item.CategoryIndex, item.LayerIndex + 1, this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex + 1) });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex + 1 });
                    break;

                // The added layer is recreated with its DataAfter name, then its saved properties
                // are applied to the layer tag found at the DataAfter indexes.
                case EditHistoryLayerAction.Add:

                    this.EditAddLayer(Category.ToName(item.CategoryIndex), item.LayerIndex, item.DataAfter.Name, false); /* From Layer Hash Undo Add */

                    ((SFDLayerTag)this.RenderCategories[item.DataAfter.CategoryIndex].GetLayer(item.DataAfter.LayerIndex).Tag).Properties.SetValues(item.DataAfter.Properties, true);
                                        
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerAdd, item.CategoryIndex, item.LayerIndex, this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex) });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex });
                    break;

                // The same swap of LayerIndex and LayerIndex + 1 as in the reverse method, since
                // swapping twice restores the order.
                case EditHistoryLayerAction.MoveUp:
                case EditHistoryLayerAction.MoveDown:

                    this.EditChangeLayers(Category.ToName(item.CategoryIndex), item.LayerIndex, item.LayerIndex + 1, false); /* From Layer Hash Undo ChangeLayers */

                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, item.CategoryIndex, item.LayerIndex, this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex) });
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, item.CategoryIndex, item.LayerIndex + 1, this.RenderCategories[item.CategoryIndex].GetLayer(item.LayerIndex + 1) });
                    // Selection is the mirror of the reverse case: MoveDown selects LayerIndex,
                    // MoveUp selects LayerIndex + 1.
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSelect, item.CategoryIndex, item.LayerIndex + (item.Action == EditHistoryLayerAction.MoveDown ? 0 : 1) });
                    break;
            }
        }

        /// <summary>
        /// Loads from a caller-owned stream; the empty path means no file is opened and
        /// EditLoadedFromFilePath ends up empty.
        /// </summary>
        public static GameWorld LoadGameWorld(Stream stream, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            return GameWorld.LoadGameWorld("", stream, idCounter, gameOwner);
        }

        /// <summary>
        /// Loads from a file path; the null stream makes EditLoadWorld open and close the file
        /// itself.
        /// </summary>
        public static GameWorld LoadGameWorld(string filepath, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            return GameWorld.LoadGameWorld(filepath, null, idCounter, gameOwner);
        }

        /// <summary>
        /// Creates the world with the shared game handle and the given ID counter and owner, then
        /// fills it; exceptions from loading are rethrown to the caller.
        /// </summary>
        private static GameWorld LoadGameWorld(string filepath, Stream stream, IDCounter idCounter, GameOwnerEnum gameOwner)
        {
            try
            {
                GameWorld world = new GameWorld(GameSFD.Handle, idCounter, gameOwner);
                // InLoading is set before reading and is cleared only on success, so it is true
                // for the whole read.
                world.InLoading = true;
                // The path is stored only after a load that reports success; otherwise null is
                // returned.
                if (world.EditLoadWorld(filepath, stream))
                {
                    world.EditLoadedFromFilePath = filepath;
                    world.InLoading = false;
                    return world;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Editor variant: always uses a new local ID counter with a local owner, and can switch on
        /// edit mode before any data is read.
        /// </summary>
        internal static GameWorld EditLoadGameWorld(string filepath, Stream stream, bool editMode)
        {
            GameWorld world = new GameWorld(SFD.GameSFD.Handle, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            world.InLoading = true;
            // Edit mode is enabled before loading so that the whole read runs with edit mode
            // already on.
            if (editMode)
            {
                world.EnableEditMode();
            }
            try
            {
                if (world.EditLoadWorld(filepath, stream))
                {
                    world.EditLoadedFromFilePath = filepath;
                    world.InLoading = false;
                    return world;
                }
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the header, then loops over sections named by descriptor strings until "EOF",
        /// filling this world. Returns true when it completes; any failure is rethrown wrapped in
        /// an Exception carrying the file path and the inner error text.
        /// </summary>
        private bool EditLoadWorld(string filepath, Stream stream)
        {
            // The lock makes loads that share m_loadResource run one at a time; the 50 ms pause
            // happens while it is held.
            lock (m_loadResource)
            {
                System.Threading.Thread.Sleep(50);
                try
                {
                    // Ownership rule: a stream passed in is left open for the caller, and a stream
                    // opened here from filepath is closed here on both success and failure.
                    bool streamProvided = stream != null;
                    if (!streamProvided)
                    {
                        // Read access with FileShare.Read lets other readers open the map file at
                        // the same time.
                        stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    try
                    {
                        MyBinaryReader Reader = new MyBinaryReader(stream);
                        try
                        {
                            string nextDesc;
                            int compositesCount;
                            // The header parse also returns, through nextDesc, the first section
                            // descriptor, which starts the loop.
                            MapInfo mapInfo = MapHandler.ReadMapHeader(Reader, filepath, out nextDesc);

                            // Official maps make the editor read-only; other maps leave
                            // EditReadOnly as it was.
                            if (mapInfo.IsOfficial)
                            {
                                this.EditReadOnly = true;
                            }

                            this.MapInfo = mapInfo;
                            this.IsTemplate = mapInfo.IsTemplate;

                            //Load matching category and layer
                            while (nextDesc != "EOF")
                            {
                                // Each case must read exactly its section's bytes, because the
                                // next descriptor is read right after it; an unknown descriptor
                                // ends the load with an error naming it and the file.
                                switch (nextDesc)
                                {
                                    // The script is stored as base64 of its UTF-8 bytes and is
                                    // decoded back to text before being set.
                                    case "c_scrpt":
                                        {
                                            //Load base64 script
                                            string b64Script = Reader.ReadString();
                                            // A string that is not valid base64 throws here, which
                                            // fails the whole load.
                                            byte[] decBytes = Convert.FromBase64String(b64Script);

                                            //Decode into string
                                            string innerScript = System.Text.Encoding.UTF8.GetString(decBytes);

                                            SetInnerScript(innerScript);
                                        }
                                        break;
                                    // World-level properties read from the stream are loaded into
                                    // the world object's property set.
                                    case "c_wp":
                                        List<ObjectProperties.ObjectPropertyValueInstance> x1 = ObjectProperties.Load(Reader, true);
                                        this.m_objectWorldData.Properties.Load(x1);
                                        break;
                                    // This block is read and its result not kept; reading it still
                                    // moves the reader past the block so the next descriptor lines
                                    // up.
                                    case "c_fbgp":
                                        ObjectProperties.Load(Reader, true);
                                        break;
                                    // Layer table: a category count, then for each category its
                                    // type name, a layer count, and per layer a locked flag, a
                                    // visible flag and a name.
                                    case "c_lr":
                                        {
                                            int categoryCount = Reader.ReadInt32();
                                            for (int categoryIndex = 0; categoryIndex < categoryCount; categoryIndex++)
                                            {
                                                //Search for category type
                                                string categoryType = Reader.ReadString();

                                                // The name is matched to Category.TYPE ignoring
                                                // case; an unknown name becomes -1 instead of
                                                // failing.
                                                int categoryTypeIndex = -1;
                                                try
                                                {
                                                    categoryTypeIndex = (int)Enum.Parse(typeof(Category.TYPE), categoryType, true);
                                                }
                                                catch
                                                {
                                                    categoryTypeIndex = -1;
                                                }

                                                // Layers of an unknown category are still read in
                                                // full so the stream stays aligned, but they are not
                                                // added.
                                                int layerCount = Reader.ReadInt32();
                                                for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
                                                {
                                                    bool layerLocked = Reader.ReadBoolean();
                                                    bool layerVisible = Reader.ReadBoolean();
                                                    string layerName = Reader.ReadString();

                                                    // Only categories that parsed and fall inside
                                                    // RenderCategories.Categories get layers, so a file
                                                    // listing more categories than the world has skips
                                                    // the extras.
                                                    if (categoryTypeIndex >= 0 && categoryTypeIndex < this.RenderCategories.Categories.Length && layerIndex >= 0)
                                                    {
                                                        //Add layer
                                                        this.RenderCategories.Categories[categoryTypeIndex].AddLayer(layerIndex);
                                                        
                                                        // The layer just added at layerIndex takes the saved
                                                        // name and the locked and visible states; a category
                                                        // with 3 saved layers gets layers 0, 1 and 2 in file
                                                        // order.
                                                        Layer<ObjectData> layer = this.RenderCategories.Categories[categoryTypeIndex].GetLayer(layerIndex);
                                                        layer.Name = layerName;
                                                        layer.IsLocked = layerLocked;
                                                        layer.IsVisible = layerVisible;
                                                        // Sets up the layer's properties data after the
                                                        // layer exists; a later c_lrp section then loads
                                                        // saved values into it.
                                                        this.SetLayerPropertiesData(categoryTypeIndex, layerIndex);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Layer properties use the same category and layer layout as
                                    // c_lr, but each layer holds a property list instead of flags
                                    // and a name.
                                    case "c_lrp":
                                        //Load properties
                                        {
                                            int categoryCount = Reader.ReadInt32();
                                            for (int categoryIndex = 0; categoryIndex < categoryCount; categoryIndex++)
                                            {
                                                //Search for category type
                                                string categoryType = Reader.ReadString();

                                                int categoryTypeIndex = -1;
                                                try
                                                {
                                                    categoryTypeIndex = (int)Enum.Parse(typeof(Category.TYPE), categoryType, true);
                                                }
                                                catch
                                                {
                                                    categoryTypeIndex = -1;
                                                }

                                                int layerCount = Reader.ReadInt32();
                                                for (int layerIndex = 0; layerIndex < layerCount; layerIndex++)
                                                {
                                                    // The property list is read even when the category
                                                    // is unknown, keeping the reader in step with the
                                                    // file.
                                                    List<ObjectProperties.ObjectPropertyValueInstance> x = ObjectProperties.Load(Reader, true);

                                                    // Looks up layers by index, so it depends on a c_lr
                                                    // section earlier in the file having created them.
                                                    if (categoryTypeIndex >= 0 && categoryTypeIndex < this.RenderCategories.Categories.Length && layerIndex >= 0)
                                                    {
                                                        // The layer's Tag is cast to SFDLayerTag, whose
                                                        // property set receives the loaded values.
                                                        Layer<ObjectData> layer = this.RenderCategories.Categories[categoryTypeIndex].GetLayer(layerIndex);
                                                        ((SFDLayerTag)layer.Tag).Properties.Load(x);
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    // Each c_tl section replaces the lookup table with a new one
                                    // built from string-to-int pairs.
                                    case "c_tl":
                                        this.CustomIDTableLookup = new Dictionary<string, int>();
                                        compositesCount = Reader.ReadInt32();
                                        for (int i = 0; i < compositesCount; i++)
                                        {
                                            string lookupCompositeType = Reader.ReadString();
                                            int lookupCompositeValue = Reader.ReadInt32();
                                            // Dictionary.Add throws on a repeated key, so a
                                            // duplicate entry fails the load.
                                            this.CustomIDTableLookup.Add(lookupCompositeType, lookupCompositeValue);
                                        }
                                        break;
                                    // The three object sections share one layout: a count, then
                                    // that many objects, each read by ObjectData.Load into this
                                    // world.
                                    case "c_so":
                                        compositesCount = Reader.ReadInt32();
                                        for (int i = 0; i < compositesCount; i++)
                                        {
                                            ObjectData.Load(this, Reader);
                                        }
                                        break;
                                    case "c_do":
                                        compositesCount = Reader.ReadInt32();
                                        for (int i = 0; i < compositesCount; i++)
                                        {
                                            ObjectData.Load(this, Reader);
                                        }
                                        break;
                                    case "c_sobjs":
                                        compositesCount = Reader.ReadInt32();
                                        for (int i = 0; i < compositesCount; i++)
                                        {
                                            ObjectData.Load(this, Reader);
                                        }
                                        break;
                                    // Throwing here sends control to the catch blocks below, which
                                    // close the file if it was opened here and then wrap the
                                    // error.
                                    default:
                                        throw new Exception("Error: Loading information '" + nextDesc + "' in '" + filepath + "' failed");
                                }
                                // Reads the descriptor of the next section; the loop ends when it
                                // is "EOF".
                                nextDesc = Reader.ReadString();
                            }
                        }
                        catch (Exception e)
                        {
                            // On a read failure, only a file-backed reader and stream are closed;
                            // a caller's stream stays open.
                            if (!streamProvided)
                            {
                                Reader.Close();
                                stream.Close();
                            }

                            throw e;
                        }
                        // On success the reader is closed only for a file opened here, since
                        // closing it would close a caller's stream too.
                        if (!streamProvided)
                        {
                            Reader.Close();
                            Reader = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // Covers failures in creating the reader as well, closing and disposing a
                        // file stream opened here.
                        if (!streamProvided)
                        {
                            stream.Close();
                            stream.Dispose();
                            stream = null;
                        }

                        throw e;
                    }
                    //Disconnect stream
                    if (!streamProvided)
                    {
                        // The file stream opened here is closed and disposed once reading has
                        // finished without error.
                        stream.Close();
                        stream.Dispose();
                        stream = null;
                    }
                }
                catch (FileNotFoundException e)
                {
                    // Failures to open the file and failures while reading are both rethrown as a
                    // plain Exception holding the path and the inner text.
                    throw new Exception("Error: File '" + filepath + "' don't exist\r\n" + e.ToString());
                }
                catch (Exception e)
                {
                    // Every other failure, including the unknown-section error, is wrapped again
                    // with a "Could not open file" message.
                    throw new Exception("Error: Could not open file '" + filepath + "'\r\n" + e.ToString());
                }
            }

            // Runs after the lock is released and reapplies the current camera mode to the loaded
            // world.
            this.SetCameraMode(this.GetCameraMode);

            return true;
        }

        /// <summary>
        /// Whether the world has unsaved edits; EditGetWorldName reads it to mark the title.
        /// </summary>
        internal bool EditChangesMade { get; set; }
        /// <summary>
        /// Returns the World_Name property, with "*" appended when asked and there are unsaved
        /// changes: "Arena" becomes "Arena*".
        /// </summary>
        internal string EditGetWorldName(bool includeChangesMade)
        {
            if (includeChangesMade && this.EditChangesMade)
            {
                return (string)this.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value + "*";
            }
            else
            {
                return (string)this.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value;
            }
        }

        /// <summary>
        /// Set only after a successful load; it is empty for stream loads.
        /// </summary>
        public string EditLoadedFromFilePath { get; set; }

        /// <summary>
        /// Adds one preview tile at worldPos without clearing existing previews and without a
        /// history entry, so several can form a group.
        /// </summary>
        internal ObjectData EditCreatePreviewObject(string mapObjectID, Vector2 worldPos, float angle, short faceDirection)
        {
            // Physics is switched off first so the preview body does not fall or collide while it
            // follows the cursor.
            EditSetPhysicsOff();

            // The tile is created with zero velocity and zero angular velocity, and its object is
            // taken from the body's data.
            Body physTileBody = CreateTile(mapObjectID, worldPos, angle, faceDirection, Vector2.Zero, 0);
            ObjectData editorTile = BodyData.Read(physTileBody).Object;
            // The tile's own property values and colors are passed back through their setters so
            // anything hooked to those setters runs once for the new object.
            editorTile.Properties.SetValues(editorTile.Properties.ToObjectArray());
            editorTile.SetColors(editorTile.Colors);
            // The preview goes on the last selected layer of its tile's draw category and joins
            // the current edit group.
            editorTile.SetRenderLayer(this.EditGetLastSelectedLayer(editorTile.Tile.DrawCategory));
            editorTile.SetGroupID(EditGroupID);
            // Only objects in EditPreviewObjects are moved by EditUpdatePreviewObjects and removed
            // by EditRemovePreviewObjects.
            EditPreviewObjects.Add(editorTile);

            return editorTile;
        }

        /// <summary>
        /// Replaces any current preview with one new tile and starts a fresh list of pending
        /// history entries for it.
        /// </summary>
        internal ObjectData EditCreatePreviewObjectSingle(string mapObjectID, Vector2 worldPos, float angle, short faceDirection)
        {
            EditSetPhysicsOff();

            // Old previews are removed from the world first, so only the new object is shown.
            EditRemovePreviewObjects();

            // This list holds creation entries until placement, when they are completed and
            // written to history.
            this.EditPreviewObjectsHistoryEntries = new List<EditHistoryItemObject>();

            Body previewBody = CreateTile(mapObjectID, worldPos, angle, faceDirection, Vector2.Zero, 0);
            ObjectData previewObject = BodyData.Read(previewBody).Object;
            previewObject.Properties.SetValues(previewObject.Properties.ToObjectArray());
            previewObject.SetColors(previewObject.Colors);
            previewObject.SetRenderLayer(this.EditGetLastSelectedLayer(previewObject.Tile.DrawCategory));
            previewObject.SetGroupID(EditGroupID);

            this.EditPreviewObjects.Add(previewObject);

            // The creation entry has no before state and an after state taken now; placement
            // updates the after state with the final position.
            this.EditPreviewObjectsHistoryEntries.Add(new EditHistoryItemObject(previewObject, EditHistoryObjectAction.Creation, null, new EditHistoryItemObjectData(previewObject)));

            return previewObject;
        }

        /// <summary>
        /// Adds a preview that copies an existing object's tile, angle, facing, properties and
        /// colors, placed at worldPos, with no history entry.
        /// </summary>
        internal ObjectData EditCreatePreviewObject(ObjectData objectData, Vector2 worldPos)
        {
            EditSetPhysicsOff();

            // The new body uses the source object's angle and facing and starts with zero
            // velocity.
            Body previewBody = CreateTile(objectData.MapObjectID, worldPos, objectData.GetAngle(), objectData.FaceDirection, Vector2.Zero, 0);
            ObjectData previewObject = BodyData.Read(previewBody).Object;
            // Property values and colors come from the source object rather than the new tile, so
            // the preview matches it.
            previewObject.Properties.SetValues(objectData.Properties.ToObjectArray());
            previewObject.SetColors(objectData.Colors);
            previewObject.SetRenderLayer(this.EditGetLastSelectedLayer(previewObject.Tile.DrawCategory));
            previewObject.SetGroupID(EditGroupID);
            EditPreviewObjects.Add(previewObject);

            return previewObject;
        }

        /// <summary>
        /// Moves all previews so the first one sits at the snapped cursor position and the rest
        /// keep their offsets from it.
        /// </summary>
        internal void EditUpdatePreviewObjects(Vector2 worldPosition)
        {
            if (EditPreviewObjects.Count > 0)
            {
                // Offsets are rebuilt from current body positions on every call, so the group
                // keeps its shape however far it moves.
                m_editPreviewOffsets.Clear();

                foreach (ObjectData objectData in EditPreviewObjects)
                {
                    // Offsets are in Box2D units, measured from the first object; the first
                    // object's offset is always zero.
                    m_editPreviewOffsets.Add(objectData.Body.GetPosition() - EditPreviewObjects[0].Body.GetPosition());
                }

                // Only the first object is snapped to the grid; with a second object one unit to
                // its right, it lands one unit right of the snapped point.
                Vector2 drawWorldPosition = this.EditSnapPositionToGrid(worldPosition + EditMouseOffset, EditPreviewObjects[0], true, true);

                for (int i = 0; i < EditPreviewObjects.Count; i++)
                {
                    // The snapped world position is converted to Box2D units before adding
                    // offsets, and each body keeps its own angle.
                    EditPreviewObjects[i].Body.SetTransform(Converter.ConvertWorldToBox2D(drawWorldPosition) + m_editPreviewOffsets[i], EditPreviewObjects[i].Body.GetAngle());
                }
            }
        }

        /// <summary>
        /// Removes every preview object from the world and drops any pending history entries,
        /// leaving no preview state.
        /// </summary>
        internal void EditRemovePreviewObjects()
        {
            foreach (ObjectData objectData in EditPreviewObjects)
            {
                objectData.Remove();
            }

            EditPreviewObjects.Clear();

            // The list is set to null after clearing, so a later placement only finds entries made
            // by a new single preview.
            if (this.EditPreviewObjectsHistoryEntries != null)
            {
                this.EditPreviewObjectsHistoryEntries.Clear();
                this.EditPreviewObjectsHistoryEntries = null;
            }
        }

        /// <summary>
        /// Checks whether any given object sits on a locked or hidden layer and, if so, asks the
        /// user to unlock and show those layers. Returns true when nothing is blocked or the user
        /// agrees, false when the user declines.
        /// </summary>
        internal bool EditCheckLayersEnabledForEdit(IEnumerable<ObjectData> objectsToCheck, EditCheckLayersEnabledForEditMode textMode = EditCheckLayersEnabledForEditMode.Edit)
        {
            List<Tuple<int, int, Layer<ObjectData>>> lockedOrHiddenLayersForObjectsToEdit = new List<Tuple<int, int, Layer<ObjectData>>>();

            // Keys of the form "category_layer" make each layer appear once, however many objects
            // share it.
            HashSet<string> parsedCategoryIdLayerIndex = new HashSet<string>();

            foreach (ObjectData objectData in objectsToCheck)
            {
                Layers<ObjectData> layersInCategory = this.RenderCategories[objectData.Tile.DrawCategory];

                if (layersInCategory != null)
                {
                    // Objects whose layer index is at or beyond the category's layer count are
                    // skipped, as are categories not found.
                    if (layersInCategory.TotalLayers > objectData.LocalRenderLayer)
                    {
                        Layer<ObjectData> layer = layersInCategory.GetLayer(objectData.LocalRenderLayer);
                        if (layer != null)
                        {
                            if (layer.IsLocked || layer.IsVisible == false)
                            {
                                int layerIndex = objectData.LocalRenderLayer;
                                int categoryIndex = objectData.Tile.DrawCategory;
                                // For category 2 and layer 1 the key is "2_1"; HashSet.Add returns
                                // false for a repeat, so the layer is listed once.
                                string categoryIdAndLayerIndex = string.Format("{0}_{1}", categoryIndex, layerIndex);
                                if (parsedCategoryIdLayerIndex.Add(categoryIdAndLayerIndex))
                                {
                                    lockedOrHiddenLayersForObjectsToEdit.Add(new Tuple<int, int, Layer<ObjectData>>(categoryIndex, layerIndex, layer));
                                }
                            }
                        }
                    }
                }
            }

            parsedCategoryIdLayerIndex.Clear();

            // With no blocked layers, no dialog is shown and editing may go ahead.
            if (lockedOrHiddenLayersForObjectsToEdit.Count > 0)
            {
                string header = "";
                string text = "";

                // Group selection has its own wording; otherwise the text depends on whether one
                // layer or several are blocked.
                if (textMode == EditCheckLayersEnabledForEditMode.GroupSelection)
                {
                    header = LanguageHelper.GetText("mapEditor.layersLockedHidden");
                    text = LanguageHelper.GetText("mapEditor.groupSelection.layersLockedHidden.askToUnlockShow");
                }
                else if (lockedOrHiddenLayersForObjectsToEdit.Count > 1)
                {
                    header = LanguageHelper.GetText("mapEditor.layersLockedHidden");
                    text = LanguageHelper.GetText("mapEditor.layersLockedHidden.askToUnlockShow");
                }
                else
                {
                    header = LanguageHelper.GetText("mapEditor.layerLockedHidden");
                    // With one blocked layer, the message names it using the layer's Name.
                    text = LanguageHelper.GetText("mapEditor.layerLockedHidden.askToUnlockShow", new string[] {lockedOrHiddenLayersForObjectsToEdit[0].Item3.Name });
                }                

                // The modal Yes/No box blocks until the user answers.
                if (System.Windows.Forms.MessageBox.Show(text, header, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Categorized for update so that we don't update the same layer twice
                    
                    foreach (Tuple<int, int, Layer<ObjectData>> layerInfo in lockedOrHiddenLayersForObjectsToEdit)
                    {
                        // Each listed layer is unlocked and made visible, then synced to the GUI
                        // once, since the list holds no duplicates.
                        layerInfo.Item3.IsLocked = false;
                        layerInfo.Item3.IsVisible = true;
                        m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerSync, layerInfo.Item1, layerInfo.Item2, layerInfo.Item3 });
                    }

                    lockedOrHiddenLayersForObjectsToEdit.Clear();
                    return true;
                }
                else
                {
                    // Declining leaves the layers as they were and reports that editing should not
                    // proceed.
                    lockedOrHiddenLayersForObjectsToEdit.Clear();
                    return false;
                }
            }

            // Reached when no object is on a locked or hidden layer.
            return true;
        }

        /// <summary>
        /// Commits the current preview: the objects stay in the world, become the selection and get
        /// their creation entries written to history as one group.
        /// </summary>
        internal void EditPlacePreviewObjects()
        {
            EditSetPhysicsOff();

            if (EditPreviewObjects.Count > 0)
            {
                // If the user will not unlock or show the target layers, the preview is discarded
                // instead of placed.
                if (!this.EditCheckLayersEnabledForEdit(this.EditPreviewObjects))
                {
                    this.EditRemovePreviewObjects();
                    return;
                }

                // Selection is replaced by the preview objects before they leave the preview list,
                // so they stay selected afterward.
                EditSelectedObjects.Clear();
                EditSelectedObjects.AddRange(EditPreviewObjects);

                // Runs the editor's post-add and after-selection handling on the new selection.
                this.EditSelectedObjectsHandlePostAdd(this.EditPreviewObjects, GameWorld.EditSelectedObjectsOptions.None);

                this.EditAfterSelection();

                foreach (ObjectData objectData in EditPreviewObjects)
                {
                    // Each target layer is shown in the GUI so the placed objects can be seen
                    // there.
                    m_game.MapEditorCommand(MapEditorCommands.GUICommand, new object[] { MapEditorGUICommands.LayerShow, objectData.Tile.DrawCategory, objectData.LocalRenderLayer, this.RenderCategories[objectData.Tile.DrawCategory].GetLayer(objectData.LocalRenderLayer) });
                }

                // Grouping makes all creation entries one history step.
                this.EditHistoryGroupBegin();
                foreach (EditHistoryItemObject historyItem in this.EditPreviewObjectsHistoryEntries)
                {
                    foreach (ObjectData data in this.EditPreviewObjects)
                    {
                        // Entries are matched to objects by ObjectID, and the after state is taken
                        // now so it holds the final placed position.
                        if (historyItem.ObjectId == data.ObjectID)
                        {
                            historyItem.DataAfter.SetValuesFromObject(data);

                            // The matched object leaves the preview list, and the loop breaks at
                            // once, so the list is never changed while it is still being walked.
                            this.EditPreviewObjects.Remove(data);
                            break;
                        }
                    }

                    // Each pending entry is added to history, including any that did not match an
                    // object.
                    this.EditHistoryAddEntry(historyItem);
                }
                this.EditHistoryGroupEnd();

                // The preview list and entries are emptied only after history is written; the
                // placed objects stay in the world and selection.
                EditPreviewObjects.Clear();
                this.EditPreviewObjectsHistoryEntries.Clear();
                this.EditPreviewObjectsHistoryEntries = null;
            }
        }

        /// <summary>
        /// Saves to a caller's stream; the empty path mirrors the stream load overload.
        /// </summary>
        internal bool EditSaveGameWorld(Stream stream)
        {
            return this.EditSaveGameWorld("", stream);
        }

        /// <summary>
        /// Saves to a file path; the null stream means the file is opened by the save routine.
        /// </summary>
        internal bool EditSaveGameWorld(string filepath)
        {
            return this.EditSaveGameWorld(filepath, null);
        }
    }
}
