using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using SFD;
using SFD.States;
using Xunit;

namespace SFD.Tests
{
    // The map editor (issue 14): a map built through the editor's own calls, with the game's data loaded
    [Collection("Game data")]
    public class EditorTests
    {
        [Fact]
        public void MapPlacedInEditorSavesAndLoadsBack()
        {
            GameWorld world = StateEditor.CreateNewWorld();
            world.EditSelectionArea = new GameWorld.SelectionArea();
            world.EditOffsetPositions = new List<Vector2>();
            world.EditGridSize = 8;

            // A crate from the tile list, placed and moved one grid step right as the editor window does
            ObjectData placed = world.EditCreatePreviewObjectSingle("Crate00", new Vector2(16f, 32f), 0f, 1);
            world.EditPlacePreviewObjects();
            Assert.Contains(placed, world.EditSelectedObjects);
            Vector2 placedPosition = placed.GetWorldPosition();
            world.EditMoveSelectedObjects(1, 0);
            Assert.True(placed.GetWorldPosition().X > placedPosition.X);
            placed.Properties.Get(ObjectPropertyID.Object_CustomID).Value = "crate";
            world.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value = "Editor test";

            MemoryStream stream = new MemoryStream();
            Assert.True(world.EditSaveGameWorld(stream));
            Assert.False(world.EditChangesMade);

            stream.Position = 0;
            GameWorld loaded = GameWorld.EditLoadGameWorld("", stream, true);
            Assert.Equal("Editor test", (string)loaded.PropertiesWorld.Get(ObjectPropertyID.World_Name).Value);
            ObjectData crate = new List<ObjectData>(loaded.RenderCategories).Find(od => od.MapObjectID == placed.MapObjectID);
            Assert.NotNull(crate);
            Assert.Equal("crate", (string)crate.Properties.Get(ObjectPropertyID.Object_CustomID).Value);
            Assert.Equal(placed.GetWorldPosition(), crate.GetWorldPosition());
            world.Dispose();
            loaded.Dispose();
        }
    }
}
