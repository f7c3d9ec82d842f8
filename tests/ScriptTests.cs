/*
 * Builds server-owned worlds on the fixture's game and gives each one a map script made only of
 * member declarations. Objects are placed with custom IDs that the script looks up, and then
 * PrepareAfterLoading and a number of fixed-step updates run. The tests read results back from
 * object positions, from custom IDs the script changes through its API, and from console output.
 * Static settings a test changes, ENABLE_MAP_SCRIPTS and the script folder path, are restored in
 * finally blocks because other tests in the collection share them.
 */
using System.IO;
using Microsoft.Xna.Framework;
using SFD;
using SFD.Objects;
using Xunit;

namespace SFD.Tests
{
    // Map scripts: the world's script compiled against the script API, run in the sandbox, called by triggers.
    [Collection("Game data")]
    public class ScriptTests
    {
        readonly GameSFD m_game;

        public ScriptTests(GameDataFixture data)
        {
            m_game = data.Game;
        }

        /// <summary>
        /// The script text holds only class members, such as fields and methods like OnStartup;
        /// SetInnerScript receives just that text.
        /// </summary>
        GameWorld NewWorld(string script)
        {
            GameWorld world = new GameWorld(m_game, new IDCounter(GameOwnerEnum.Server), GameOwnerEnum.Server);
            world.SetInnerScript(script);
            return world;
        }

        /// <summary>
        /// The custom ID is the name the script passes to GetSingleObjectByCustomId.
        /// </summary>
        static ObjectData Place(GameWorld world, string tileKey, Vector2 worldPosition, string customID)
        {
            ObjectData objectData = world.CreateObjectData(tileKey);
            world.CreateTile(new SpawnObjectInformation(objectData, worldPosition));
            objectData.Properties.Get(ObjectPropertyID.Object_CustomID).Value = customID;
            return objectData;
        }

        /// <summary>
        /// Each update advances 1000/60, about 16.7 ms, so 30 updates cover about 500 ms; the last
        /// argument is true only on the first update.
        /// </summary>
        static void Run(GameWorld world, int updates)
        {
            for (int i = 0; i < updates; i++)
            {
                world.Update(1000f / 60f, 1000f / 60f, true, i == 0);
            }
        }

        [Fact]
        public void StartupTriggerRunsScriptThatMovesObjectFoundByCustomID()
        {
            GameWorld world = NewWorld("public void OnStartup(TriggerArgs args) { Game.GetSingleObjectByCustomId(\"box\").SetWorldPosition(new Vector2(100, 60)); }");
            ObjectData box = Place(world, "Crate00", new Vector2(0f, 16f), "box");
            ObjectData trigger = Place(world, "StartupTrigger", new Vector2(-40f, 16f), "start");
            trigger.Properties.Get(ObjectPropertyID.ScriptMethodToRun).Value = "OnStartup";

            // No Run follows: the startup trigger's method has already moved the box once
            // PrepareAfterLoading returns.
            world.PrepareAfterLoading();

            // The range allows for float error around the X of 100 that the script set.
            Assert.InRange(box.GetWorldPosition().X, 99f, 101f);
            world.Dispose();
        }

        [Fact]
        public void MapScriptsSwitchedOffInTheSettingsDoNotRun()
        {
            GameWorld world = NewWorld("public void OnStartup(TriggerArgs args) { Game.GetSingleObjectByCustomId(\"box\").SetWorldPosition(new Vector2(100, 60)); }");
            ObjectData box = Place(world, "Crate00", new Vector2(0f, 16f), "box");
            ObjectData trigger = Place(world, "StartupTrigger", new Vector2(-40f, 16f), "start");
            trigger.Properties.Get(ObjectPropertyID.ScriptMethodToRun).Value = "OnStartup";
            // The setting is static, so it is set back in finally even when PrepareAfterLoading
            // throws.
            Constants.ENABLE_MAP_SCRIPTS = false;
            try
            {
                world.PrepareAfterLoading();
            }
            finally
            {
                Constants.ENABLE_MAP_SCRIPTS = true;
            }

            // The box is still near its placed X of 0.
            Assert.InRange(box.GetWorldPosition().X, -1f, 1f);
            world.Dispose();
        }

        [Fact]
        public void TimerTriggerCallsScriptMethodEachInterval()
        {
            GameWorld world = NewWorld("IObject m_box; int m_ticks = 0; public void Tick(TriggerArgs args) { if (m_box == null) { m_box = Game.GetSingleObjectByCustomId(\"box\"); } m_ticks++; m_box.CustomId = \"tick\" + m_ticks; }");
            ObjectData box = Place(world, "Crate00", new Vector2(0f, 16f), "box");
            ObjectData timer = Place(world, "TimerTrigger", new Vector2(-40f, 16f), "timer");
            timer.Properties.Get(ObjectPropertyID.ScriptMethodToRun).Value = "Tick";
            // Trace: 30 updates of about 16.7 ms give about 500 ms, room for about five intervals
            // of 100, yet with a repeat count of 2 the method runs twice, setting tick1 and then
            // tick2, and the ID stays tick2.
            timer.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value = 100;
            timer.Properties.Get(ObjectPropertyID.ScriptTimerRepeatCount).Value = 2;
            timer.Properties.Get(ObjectPropertyID.ScriptActivateOnStartup).Value = true;

            world.PrepareAfterLoading();
            Run(world, 30);

            // The script's CustomId writes the object's Object_CustomID property, which is how the
            // number of calls is read back here.
            Assert.Equal("tick2", (string)box.Properties.Get(ObjectPropertyID.Object_CustomID).Value);
            world.Dispose();
        }

        [Fact]
        public void UpdateCallbackRunsEachUpdateUntilTheScriptStopsIt()
        {
            // OnUpdate counts its calls and stops its own callback on the third, so 10 updates
            // still end at update3; a call after the stop would give update4.
            GameWorld world = NewWorld("IObject m_box; int m_updates; Events.UpdateCallback m_callback; public void OnStartup(TriggerArgs args) { m_box = Game.GetSingleObjectByCustomId(\"box\"); m_callback = Events.UpdateCallback.Start(OnUpdate, 0); } public void OnUpdate(float ms) { m_updates++; m_box.CustomId = \"update\" + m_updates; if (m_updates == 3) { m_callback.Stop(); } }");
            ObjectData box = Place(world, "Crate00", new Vector2(0f, 16f), "box");
            ObjectData trigger = Place(world, "StartupTrigger", new Vector2(-40f, 16f), "start");
            trigger.Properties.Get(ObjectPropertyID.ScriptMethodToRun).Value = "OnStartup";

            world.PrepareAfterLoading();
            Run(world, 10);

            Assert.Equal("update3", (string)box.Properties.Get(ObjectPropertyID.Object_CustomID).Value);
            world.Dispose();
        }

        [Fact]
        public void StartScriptCommandRunsScriptFileFromScriptsFolderUntilStopped()
        {
            GameWorld world = NewWorld("");
            ObjectData box = Place(world, "Crate00", new Vector2(0f, 16f), "box");
            world.PrepareAfterLoading();
            GameInfo gameInfo = new GameInfo(GameOwnerEnum.Server);
            gameInfo.SetGameWorld(world);
            // The script folder path is static: the old value is kept here and restored in
            // finally, after the temporary folder is deleted.
            string scriptPath = Constants.Paths.ScriptPath;
            Constants.Paths.ScriptPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sfd_scripts_" + System.Guid.NewGuid().ToString("N"))).FullName;
            // This OnStartup takes no TriggerArgs, unlike the map scripts' trigger methods, and
            // the test expects it to run when the script starts.
            File.WriteAllText(Path.Combine(Constants.Paths.ScriptPath, "mover.txt"), "public void OnStartup() { Game.GetSingleObjectByCustomId(\"box\").SetWorldPosition(new Vector2(-80, 60)); }");
            try
            {
                // The server's command handler as it runs the scripts kept over from the last map
                HandleCommandArgs command = new HandleCommandArgs { command = "/STARTSCRIPT mover", origin = HandleCommandOrigin.Startup };
                Assert.True(gameInfo.HandleCommand(command));
                // The name is given in lower case but reported in upper case, MOVER.
                Assert.Equal("Script MOVER started", command.globalMessageCommand);
                Assert.InRange(box.GetWorldPosition().X, -81f, -79f);

                command = new HandleCommandArgs { command = "/STOPSCRIPT mover", origin = HandleCommandOrigin.Startup };
                Assert.True(gameInfo.HandleCommand(command));
                // Stopping removes the script from the world's ExtensionScripts, which is keyed by
                // that upper-case name.
                Assert.False(world.ExtensionScripts.ContainsKey("MOVER"));
            }
            finally
            {
                Directory.Delete(Constants.Paths.ScriptPath, true);
                Constants.Paths.ScriptPath = scriptPath;
                world.Dispose();
            }
        }

        [Fact]
        public void ScriptWithCompileErrorIsReportedAndTheWorldRunsOn()
        {
            // The script does not compile, yet the world must go on updating and the box must stay
            // in it.
            GameWorld world = NewWorld("public void OnStartup(TriggerArgs args) { int x = ; }");
            ObjectData box = Place(world, "Crate00", new Vector2(0f, 16f), "box");

            world.PrepareAfterLoading();
            Run(world, 5);

            Assert.Contains("Script contains errors. Ignoring script...", ConsoleOutput.GetLatestMessages());
            Assert.False(box.IsDisposed);
            world.Dispose();
        }
    }
}
