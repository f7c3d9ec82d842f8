/*
 * Checks that a map edited through the editor's own world calls survives a save to a memory stream
 * and a load back. Each test creates a fresh world and sets its selection area, offset list and
 * grid size before any edit call. It then places a preview object and changes it, by moving it or
 * by dragging its size handle through the mouse handlers. Next it saves with EditSaveGameWorld,
 * rewinds the stream and loads it with EditLoadGameWorld. Finally it finds the saved object in the
 * loaded world by its MapObjectID and compares its properties and position.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using SFD;
using SFD.States;
using SFD.Tiles;
using Xunit;

namespace SFD.Tests
{
    // The map editor: a map built through the editor's own calls, with the game's data loaded
    [Collection("Game data")]
    public class EditorTests
    {
        [Fact]
        public void MapPlacedInEditorSavesAndLoadsBack()
        {
            GameWorld world = StateEditor.CreateNewWorld();
            // These three edit fields are set before the first edit call, in the same way in both
            // tests.
            world.EditSelectionArea = new GameWorld.SelectionArea();
            world.EditOffsetPositions = new List<Vector2>();
            world.EditGridSize = 8;

            // A crate from the tile list, placed and moved one grid step right as the editor window does
            ObjectData placed = world.EditCreatePreviewObjectSingle("Crate00", new Vector2(16f, 32f), 0f, 1);
            // Placing the preview leaves the placed object in EditSelectedObjects, and
            // EditMoveSelectedObjects acts on that selection.
            world.EditPlacePreviewObjects();
            Assert.Contains(placed, world.EditSelectedObjects);
            Vector2 placedPosition = placed.GetWorldPosition();
            // One grid step to the right; the test checks only that X grew, not by how much.
            world.EditMoveSelectedObjects(1, 0);
            Assert.True(placed.GetWorldPosition().X > placedPosition.X);
            placed.Properties.Get(ObjectPropertyID.Object_CustomID).Value = "crate";
            world.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = "Editor test";

            MemoryStream stream = new MemoryStream();
            // A successful save returns true and clears EditChangesMade.
            Assert.True(world.EditSaveGameWorld(stream));
            Assert.False(world.EditChangesMade);

            // The save leaves the stream at its end, so it is rewound for the load to read from
            // the start.
            stream.Position = 0;
            GameWorld loaded = GameWorld.EditLoadGameWorld("", stream, true);
            Assert.Equal("Editor test", (string)loaded.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value);
            // RenderCategories is copied into a list so it can be searched by MapObjectID, which
            // the save and load keep.
            ObjectData crate = new List<ObjectData>(loaded.RenderCategories).Find(od => od.MapObjectID == placed.MapObjectID);
            Assert.NotNull(crate);
            Assert.Equal("crate", (string)crate.Properties.Get(ObjectPropertyID.Object_CustomID).Value);
            // The position is read after the move, so this also shows that the move was saved.
            Assert.Equal(placed.GetWorldPosition(), crate.GetWorldPosition());
            world.Dispose();
            loaded.Dispose();
        }

        [Fact]
        public void SizeableTileResizedInEditorKeepsItsSizeThroughSaveAndLoad()
        {
            GameWorld world = StateEditor.CreateNewWorld();
            world.EditSelectionArea = new GameWorld.SelectionArea();
            world.EditOffsetPositions = new List<Vector2>();
            world.EditGridSize = 8;

            // a concrete block dragged by its right handle two tiles wider
            ObjectData block = world.EditCreatePreviewObjectSingle("Concrete00", new Vector2(0f, 0f), 0f, 1);
            world.EditPlacePreviewObjects();
            Vector2 handle;
            // Gives the world position of the block's horizontal size handle; it returns false if
            // the object has no such handle.
            Assert.True(block.GetSizeablePosition(Tile.SIZEABLE.H, out handle));
            // Press, drag and release, like a mouse drag: 16 units to the right is two more 8-unit
            // tiles, so Size_X goes from 1 to 3.
            world.EditMouseLeftDown(handle);
            world.EditMouseLeftMove(handle + new Vector2(16f, 0f));
            world.EditMouseLeftMoveEnd(handle + new Vector2(16f, 0f));
            Assert.Equal(3, (int)block.Properties.Get(ObjectPropertyID.Size_X).Value);
            // Three tiles of 8 units span 24 units; the range allows half a unit either way.
            Assert.InRange(block.GetWorldAABB().upperBound.X - block.GetWorldAABB().lowerBound.X, 23.5f, 24.5f);

            MemoryStream stream = new MemoryStream();
            Assert.True(world.EditSaveGameWorld(stream));
            stream.Position = 0;
            GameWorld loaded = GameWorld.EditLoadGameWorld("", stream, true);
            ObjectData loadedBlock = new List<ObjectData>(loaded.RenderCategories).Find(od => od.MapObjectID == block.MapObjectID);
            Assert.Equal(3, (int)loadedBlock.Properties.Get(ObjectPropertyID.Size_X).Value);
            // The right edge must match to two decimal places, so the loaded size also rebuilds
            // the same bounds.
            Assert.Equal(block.GetWorldAABB().upperBound.X, loadedBlock.GetWorldAABB().upperBound.X, 2);
            world.Dispose();
            loaded.Dispose();
        }
    }
}
