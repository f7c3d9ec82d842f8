/*
 * Builds bare game worlds and drives world objects directly. Objects are created from tile keys,
 * placed through CreateTile, damaged by repeated impact hits and removed by the world's clean
 * cycle. They are also written and read back with ObjectData.Save and ObjectData.Load through an
 * in-memory stream. Each test makes its own world through NewWorld, so no object state is shared
 * between tests.
 */
using System.IO;
using Microsoft.Xna.Framework;
using SFD;
using SFD.Objects;
using Xunit;

namespace SFD.Tests
{
    // World objects: the class a tile key names, damage until the object leaves the world,
    // and properties through the map's own object save and load, on the loaded game data (GameDataFixture).
    [Collection("Game data")]
    public class ObjectDataTests
    {
        /// <summary>
        /// A locally owned world with its own ID counter; null is passed where ScriptTests passes
        /// the fixture's game.
        /// </summary>
        static GameWorld NewWorld()
        {
            return new GameWorld(null, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
        }

        /// <summary>
        /// CreateObjectData builds the object for the key, CreateTile with the spawn information
        /// puts it into the world at the position, and the same object is returned so tests can
        /// inspect it.
        /// </summary>
        static ObjectData Place(GameWorld world, string tileKey, Vector2 worldPosition)
        {
            ObjectData objectData = world.CreateObjectData(tileKey);
            world.CreateTile(new SpawnObjectInformation(objectData, worldPosition));
            return objectData;
        }

        [Fact]
        public void ObjectCreatedFromTileKeyIsOfTheClassTheTileNames()
        {
            GameWorld world = NewWorld();

            // a key listed with its class, a key that is the class name, and a plain tile
            Assert.IsType<ObjectCrate>(world.CreateObjectData("Crate00"));
            Assert.IsType<ObjectTimerTrigger>(world.CreateObjectData("TimerTrigger"));
            Assert.IsType<ObjectData>(world.CreateObjectData("Concrete00"));
        }

        [Fact]
        public void ObjectTakesDamageUntilDestroyedAndLeavesTheWorld()
        {
            GameWorld world = NewWorld();
            ObjectData crate = Place(world, "Crate00", new Vector2(0f, 16f));
            // Placing a crate registers that same instance in DynamicObjects under its ObjectID.
            Assert.Same(crate, world.DynamicObjects[crate.ObjectID]);
            float life = crate.Health.CurrentValue;

            crate.TakeImpactDamage(5f);
            Assert.True(crate.Health.CurrentValue < life);
            Assert.False(crate.TerminationInitiated);

            // At most 100 more hits of 5, so at most 500 damage, keep the loop finite; it ends as
            // soon as termination starts, and the assertion after it checks the separate
            // destruction flag.
            for (int i = 0; i < 100 && !crate.TerminationInitiated; i++)
            {
                crate.TakeImpactDamage(5f);
            }
            Assert.True(crate.DestructionInitiated);

            // Destruction alone does not remove the crate; the clean cycle disposes it, removes it
            // from DynamicObjects and takes its physics body out of the world.
            world.HandleObjectCleanCycle();
            Assert.True(crate.IsDisposed);
            Assert.False(world.DynamicObjects.ContainsKey(crate.ObjectID));
            Assert.Null(crate.Body.GetWorld());
        }

        [Fact]
        public void ObjectPropertiesSurviveAWriteAndRead()
        {
            ObjectData timer = Place(NewWorld(), "TimerTrigger", new Vector2(24f, 40f));
            timer.Properties.Get(ObjectPropertyID.Object_CustomID).Value = "timer";
            timer.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value = 250;
            timer.Properties.Get(ObjectPropertyID.ScriptTriggerEnabled).Value = false;

            MemoryStream stream = new MemoryStream();
            ObjectData.Save(timer, new MyBinaryWriter(stream));
            // Writing left the stream's position at its end, so it is reset for Load to read the
            // same bytes from the start.
            stream.Position = 0;
            // Loaded into a second fresh world, so the result depends only on the bytes in the
            // stream.
            ObjectData loaded = ObjectData.Load(NewWorld(), new MyBinaryReader(stream));

            Assert.IsType<ObjectTimerTrigger>(loaded);
            Assert.Equal(timer.GetWorldPosition(), loaded.GetWorldPosition());
            // The casts unbox Value, so each property must hold exactly the type written: a
            // string, an int and a bool.
            Assert.Equal("timer", (string)loaded.Properties.Get(ObjectPropertyID.Object_CustomID).Value);
            Assert.Equal(250, (int)loaded.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value);
            Assert.False((bool)loaded.Properties.Get(ObjectPropertyID.ScriptTriggerEnabled).Value);
        }
    }
}
