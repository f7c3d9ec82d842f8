/*
 * Builds bare GameWorlds on the shared loaded game data, places tiles, crates, triggers and
 * players by their tile keys, and steps each world with RunUntil at a fixed frame time of 1000/60
 * ms. Each test then checks what the world did by itself: breaking, blast damage, fire spread,
 * trigger chains, conveyor movement and slow motion. The last test puts a Server and a Client on
 * the fixture's game inside RunGameLoop, starts a match with two CPUs, and checks that a blast
 * made in the server's world shows up in the client's world.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using SFD;
using SFD.Objects;
using SFD.States;
using Xunit;
using static SFD.Tests.GameDataFixture;

namespace SFD.Tests
{
    // A match's world: objects break, burn and explode, triggers fire and slow motion runs,
    // through the world's own update on the loaded game data (GameDataFixture).
    [Collection("Game data")]
    public class WorldObjectsTests
    {
        /// <summary>
        /// Shared by every class in the "Game data" collection, so every test here uses the same
        /// loaded game.
        /// </summary>
        private readonly GameDataFixture m_data;

        public WorldObjectsTests(GameDataFixture data)
        {
            m_data = data;
        }

        private GameWorld NewWorld()
        {
            // A local world; before it is returned, it is attached to a new local GameInfo, and
            // nothing else keeps a reference to that GameInfo.
            GameWorld world = new GameWorld(m_data.Game, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            new GameInfo(GameOwnerEnum.Local).SetGameWorld(world);
            return world;
        }

        private static ObjectData Place(GameWorld world, string tileKey, Vector2 worldPosition)
        {
            // The object data is created from the tile key and spawned at the position; it is
            // returned so tests can destroy it or inspect it.
            ObjectData objectData = world.CreateObjectData(tileKey);
            world.CreateTile(new SpawnObjectInformation(objectData, worldPosition));
            return objectData;
        }

        private static Player PlacePlayer(GameWorld world, Vector2 worldPosition, Team team)
        {
            world.CreatePlayer(new SpawnObjectInformation(world.CreateObjectData("PLAYER"), worldPosition), new Profile(), team);
            // Relies on the new player being the last entry of Players.
            return world.Players[world.Players.Count - 1];
        }

        private static bool RunUntil(GameWorld world, int maxUpdates, Func<bool> condition)
        {
            // The condition is checked before each update, so at most maxUpdates frames of about
            // 16.67 ms run. Ten frames are about 167 ms of world time, and () => false simply runs
            // exactly maxUpdates frames.
            for (int i = 0; i < maxUpdates && !condition(); i++)
            {
                world.Update(1000f / 60f, 1000f / 60f, true, true);
            }
            // Rechecked after the loop, so a condition first met on the final update still counts.
            return condition();
        }

        [Fact]
        public void WoodenCrateBreaksIntoDebris()
        {
            GameWorld world = NewWorld();
            Place(world, "Concrete00", new Vector2(0f, 0f));
            // The crate sits on a concrete tile, one 16-unit step above it.
            ObjectData crate = Place(world, "Crate00", new Vector2(0f, 16f));

            crate.Destroy();
            Assert.True(RunUntil(world, 10, () => crate.IsDisposed));
            // Exactly two live wood debris objects must exist; one more or one fewer fails.
            Assert.Equal(2, world.DynamicObjects.Values.Count(o => o.MapObjectID == "DEBRISWOOD00" && !o.IsDisposed));
            world.Dispose();
        }

        [Fact]
        public void ExplosiveBarrelExplodesDamagingWhatIsNearAndLeavesWreckAndFire()
        {
            GameWorld world = NewWorld();
            ObjectData barrel = Place(world, "BarrelExplosive", new Vector2(0f, 16f));
            ObjectData crate = Place(world, "Crate00", new Vector2(24f, 16f));
            ObjectData farCrate = Place(world, "Crate00", new Vector2(400f, 16f));
            Player player = PlacePlayer(world, new Vector2(-24f, 16f), Team.Team1);
            // Two frames let the objects settle before the blast.
            RunUntil(world, 2, () => false);

            barrel.Destroy();
            Assert.True(RunUntil(world, 10, () => barrel.IsDisposed));
            // Five more frames let the blast's damage land after the barrel is gone.
            RunUntil(world, 5, () => false);
            Assert.True(player.Health.CurrentValue < 100f);
            // The nearby crate may be destroyed outright or only damaged; the crate 400 units away
            // must stay at full health.
            Assert.True(crate.IsDisposed || crate.Health.Fullness < 1f);
            Assert.Equal(1f, farCrate.Health.Fullness);
            Assert.Contains(world.DynamicObjects.Values, o => o.MapObjectID == "BARRELWRECK");
            Assert.NotEmpty(world.FireGrid.ActiveFireNodes);
            world.Dispose();
        }

        [Fact]
        public void ThrownMolotovSetsObjectsAndPlayersBurningAndTheFireSpreads()
        {
            GameWorld world = NewWorld();
            // A floor of 21 concrete tiles from x = -64 to 96, 8 units apart.
            for (int x = -64; x <= 96; x += 8)
            {
                Place(world, "Concrete00", new Vector2(x, 0f));
            }
            // a row of crates side by side: the molotov's flames reach the first ones only
            ObjectData[] crates = new ObjectData[5];
            for (int i = 0; i < crates.Length; i++)
            {
                // Crates at x = 0, 16, 32, 48 and 64, with the player just left of the first.
                crates[i] = Place(world, "Crate00", new Vector2(i * 16f, 12f));
            }
            Player player = PlacePlayer(world, new Vector2(-12f, 20f), Team.Team1);
            RunUntil(world, 10, () => false);

            ObjectData molotov = world.CreateObjectData("WpnMolotovsThrown");
            // The molotov is spawned at (-4, 40), above the player at x = -12 and the first crate
            // at x = 0.
            world.CreateTile(new SpawnObjectInformation(molotov, new Vector2(-4f, 40f), 0f, 1, new Vector2(0f, -4f), 0f));
            Assert.True(RunUntil(world, 60, () => molotov.IsDisposed), "the molotov breaks on impact");
            Assert.True(RunUntil(world, 60, () => crates[0].Fire.IsBurning && player.Burning));
            // Right after impact, only the near end of the row burns; the fifth crate at x = 64
            // must not yet burn.
            Assert.False(crates[4].Fire.IsBurning);

            // 900 frames are about 15 seconds of world time for the fire to travel the row.
            Assert.True(RunUntil(world, 900, () => crates[4].Fire.IsBurning), "the fire spreads along the row");
            Assert.True(player.Health.CurrentValue < 100f);
            Assert.True(RunUntil(world, 900, () => crates[0].IsDisposed), "the first crate burns away");
            world.Dispose();
        }

        [Fact]
        public void TriggersFireOnTimerDestructionAndAPlayerEntering()
        {
            GameWorld world = NewWorld();
            ObjectData target1 = Place(world, "Crate00", new Vector2(200f, 16f));
            ObjectData target2 = Place(world, "Crate00", new Vector2(300f, 16f));
            ObjectData target3 = Place(world, "Crate00", new Vector2(400f, 16f));

            // a timer started on startup destroys the first crate after its interval
            ObjectTimerTrigger timer = (ObjectTimerTrigger)Place(world, "TimerTrigger", new Vector2(0f, 100f));
            // A single run, started on its own at startup; the interval of 300 is bracketed by the
            // frame counts below.
            timer.Properties.Get(ObjectPropertyID.ScriptTimerInterval).Value = 300;
            timer.Properties.Get(ObjectPropertyID.ScriptTimerRepeatCount).Value = 1;
            timer.Properties.Get(ObjectPropertyID.ScriptActivateOnStartup).Value = true;
            ObjectData destroy1 = Place(world, "DestroyTrigger", new Vector2(0f, 110f));
            destroy1.AddObjectToProperty(target1, ObjectPropertyID.DestroyTargets);
            // Timer, then destroy trigger, then target1.
            timer.AddTriggerTargetNode((ObjectTriggerBase)destroy1);

            // its destruction sets off an on-destroyed trigger that blows up the second crate
            ObjectOnDestroyedTrigger onDestroyed = (ObjectOnDestroyedTrigger)Place(world, "OnDestroyedTrigger", new Vector2(0f, 120f));
            // Watches target1; when it is destroyed, the explosion trigger placed at (300, 20),
            // next to target2, fires.
            onDestroyed.AddObjectToProperty(target1, ObjectPropertyID.TriggerDestroyTargets);
            ObjectData explosion = Place(world, "ExplosionTrigger", new Vector2(300f, 20f));
            onDestroyed.AddTriggerTargetNode((ObjectTriggerBase)explosion);

            // a player falling into an area destroys the third
            ObjectData area = Place(world, "AreaTrigger", new Vector2(-100f, 16f));
            ObjectData destroy3 = Place(world, "DestroyTrigger", new Vector2(0f, 130f));
            // Entering the area activates the trigger that destroys target3.
            destroy3.AddObjectToProperty(target3, ObjectPropertyID.DestroyTargets);
            ((ObjectTriggerBase)area).AddTriggerTargetNode((ObjectTriggerBase)destroy3, ObjectPropertyID.ScriptAreaTriggerTargetsToActivateOnEnter);

            // Twelve frames (about 200 ms) must not be enough for the timer, and 20 more (about
            // 533 ms in total) must be.
            RunUntil(world, 12, () => false);
            Assert.False(target1.Dead);
            Assert.True(RunUntil(world, 20, () => target1.Dead), "the timer fires");
            Assert.True(RunUntil(world, 20, () => target2.Dead), "the on-destroyed trigger fires");
            // The area is still empty, so target3 survives the first two chains.
            Assert.False(target3.Dead);

            // The player appears above the area at (-100, 16) and falls into it.
            PlacePlayer(world, new Vector2(-100f, 40f), Team.Team1);
            Assert.True(RunUntil(world, 120, () => target3.Dead), "the area trigger fires");
            world.Dispose();
        }

        [Fact]
        public void ConveyorBeltCarriesACrateLyingOnIt()
        {
            GameWorld world = NewWorld();
            ObjectData belt = Place(world, "ConveyorBeltMid", new Vector2(0f, 0f));
            ObjectData crate = Place(world, "Crate00", new Vector2(0f, 20f));
            Assert.IsType<ObjectConveyorBelt>(belt);

            // The crate has to move more than 8 units to the right within 300 frames.
            Assert.True(RunUntil(world, 300, () => crate.GetWorldPosition().X > 8f), "the belt carries the crate");
            world.Dispose();
        }

        [Fact]
        public void ExplosionKillingTwoPlayersSlowsTheWorldDownForAWhile()
        {
            GameWorld world = NewWorld();
            ObjectData barrel = Place(world, "BarrelExplosive", new Vector2(0f, 16f));
            Player player1 = PlacePlayer(world, new Vector2(-20f, 16f), Team.Team1);
            Player player2 = PlacePlayer(world, new Vector2(20f, 16f), Team.Team2);
            // Placed 600 units away, far from the blast; it must survive.
            Player survivor = PlacePlayer(world, new Vector2(600f, 16f), Team.Team3);
            RunUntil(world, 2, () => false);
            // One hit point each, so the blast kills both players.
            player1.Health.CurrentValue = 1f;
            player2.Health.CurrentValue = 1f;

            barrel.Destroy();
            Assert.True(RunUntil(world, 10, () => player1.IsDead && player2.IsDead));
            Assert.True(RunUntil(world, 30, () => world.SlowmotionHandler.SlowmotionModifier < 0.5f));
            float elapsed = world.ElapsedTotalTime;
            RunUntil(world, 30, () => false);
            // Thirty frames are 500 ms of frame time. World time must grow between 50 and 250 ms,
            // which means an average modifier between 0.1 and 0.5.
            Assert.InRange(world.ElapsedTotalTime - elapsed, 30 * 1000f / 60f * 0.1f, 30 * 1000f / 60f * 0.5f);

            // The modifier must return exactly to 1.
            Assert.True(RunUntil(world, 200, () => world.SlowmotionHandler.SlowmotionModifier == 1f), "slow motion ends");
            Assert.False(survivor.IsDead);
            world.Dispose();
        }

        [Fact]
        public void InAHostedMatchAnExplosionOnTheServerReachesTheClientsWorld()
        {
            // Called before server.Start().
            UseFreeHostPort();
            GameSFD game = m_data.Game;
            Server server = new Server(game);
            Client client = new Client(game);
            game.Server = server;
            game.Client = client;
            // The property is set through reflection; the previous value is saved and restored in
            // finally so the later tests see the game as before.
            PropertyInfo currentState = typeof(GameSFD).GetProperty("CurrentState");
            object state = currentState.GetValue(game);
            m_data.RunGameLoop(() =>
            {
                try
                {
                    // LobbyPanel: two CPU slots, Start; the server steps its world while the game shows StateGame
                    server.Start();
                    // The client connects over loopback, then waits until slot 0 holds its user.
                    Assert.True(client.Connect("127.0.0.1"));
                    Assert.True(WaitFor(() => client.GameInfo.GameSlots[0].GameUser != null));
                    for (int slot = 1; slot <= 2; slot++)
                    {
                        // A GameSlotChange of kind State for slots 1 and 2; the next wait expects
                        // both slots to hold bots.
                        client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(slot, NetMessage.GameInfo.GameSlotChange.DataChangeType.State, 2));
                    }
                    Assert.True(WaitFor(() => server.GameInfo.GameSlots.Count(s => s.GameUser != null && s.GameUser.IsBot) == 2));
                    // The game is put into State.Game before the fight signal is sent.
                    currentState.SetValue(game, State.Game);
                    client.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Loading));
                    // The test expects Load to return null.
                    Assert.Null(client.Load());
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Game && server.CurrentState == ServerClientState.Game));

                    // an explosive barrel placed beside the two CPU players, worn down to their last hit point, breaks
                    ObjectData barrel;
                    // The server's world is changed only while holding its update lock, so these
                    // changes do not interleave with the server's own update.
                    lock (server.ServerUpdateLockObject)
                    {
                        Player[] bots = server.GameWorld.Players.Where(p => p.IsBot).ToArray();
                        // The second bot is moved 0.6 body units beside the first, and the barrel
                        // is spawned 8 units to the first bot's right, so one blast reaches both.
                        bots[1].WorldBody.SetTransform(bots[0].WorldBody.GetPosition() + new Vector2(0.6f, 0f), 0f);
                        bots[0].Health.CurrentValue = 1f;
                        bots[1].Health.CurrentValue = 1f;
                        barrel = server.GameWorld.CreateObjectData("BarrelExplosive");
                        server.GameWorld.CreateTile(new SpawnObjectInformation(barrel, bots[0].Position + new Vector2(8f, 0f)));
                    }
                    // Waits until the client's world knows the barrel's ID, so the destruction
                    // happens to an object both worlds have.
                    Assert.True(WaitFor(() => { lock (client.ClientUpdateLockObject) { return client.GameWorld.GetObjectDataByID(barrel.ObjectID) != null; } }));
                    lock (server.ServerUpdateLockObject)
                    {
                        barrel.Destroy();
                    }
                    // At least two players must be dead on the server before the client is
                    // checked.
                    Assert.True(WaitFor(() => { lock (server.ServerUpdateLockObject) { return server.GameWorld.Players.Count(p => p.IsDead) >= 2; } }));

                    // the host's client world, updated as StateGame updates it, shows the deaths, the wreck, the fire and the slow motion
                    bool deaths = false, wreck = false, fire = false, slowmotion = false;
                    Assert.True(WaitFor(() =>
                    {
                        lock (client.ClientUpdateLockObject)
                        {
                            GameWorld world = client.GameWorld;
                            // The test steps the client's world itself on each poll, under the
                            // client lock.
                            world.Update(1000f / 60f, 1000f / 60f, true, true);
                            // Deaths are recounted on every poll, while the other flags are
                            // combined with |=. They stay set once seen, because the wreck, the
                            // fire and the slow motion can each appear and fade at different
                            // times.
                            deaths = world.Players.Count(p => p.IsDead) >= 2;
                            wreck |= world.DynamicObjects.Values.Any(o => o.MapObjectID == "BARRELWRECK");
                            fire |= world.FireGrid.ActiveFireNodes.Count > 0;
                            slowmotion |= world.SlowmotionHandler.SlowmotionModifier < 1f;
                        }
                        return deaths && wreck && fire && slowmotion;
                    }), string.Format("deaths {0} wreck {1} fire {2} slow motion {3}", deaths, wreck, fire, slowmotion));
                }
                finally
                {
                    // Shutdown and the reset of Server, Client and CurrentState run even when an
                    // assertion fails, so the shared game is left free for the other tests.
                    client.Shutdown();
                    server.Shutdown();
                    game.Server = null;
                    game.Client = null;
                    currentState.SetValue(game, state);
                }
            });
        }
    }
}
