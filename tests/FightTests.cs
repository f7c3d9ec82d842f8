/*
 * Runs matches on the Warehouse map in-process and drives the local player through the same
 * key-update call the game's states use. It covers walking, jumping, rolling, ledge grabbing,
 * melee, weapon pickup and firing, and network sync. StartMatch sets the shared m_world and
 * m_player that Run, RunUntil, Key, Press, AddPlayer and PlaceWeapon all use, so each
 * single-player test calls it first and disposes the world in finally. Run steps the player's key
 * timing and the world at 60 frames a second, and RunUntil steps until a condition holds or a
 * frame cap is reached. The two network tests instead start a Server and a Client on the fixture's
 * game inside RunGameLoop. They wait through connection, the fight signal and loading, and restore
 * the game's Server, Client and CurrentState afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using SFD.Objects;
using SFD.Weapons;
using Xunit;
using static SFD.Tests.GameDataFixture;

namespace SFD.Tests
{
    /// <summary>
    /// A local match on the official Warehouse map, built and stepped as StateTutorial builds and steps its world; the
    /// local player is driven by its virtual keys as the states hand them on
    /// </summary>
    [Collection("Game data")]
    public class FightTests
    {
        /// <summary>
        /// Shared fixture; gives the Game and RunGameLoop that the network tests need.
        /// </summary>
        private readonly GameDataFixture m_data;
        /// <summary>
        /// Null until StartMatch runs; the single-player helpers all use this world.
        /// </summary>
        private GameWorld m_world;
        private Player m_player;

        /// <summary>
        /// xUnit passes in the fixture shared by the "Game data" collection.
        /// </summary>
        public FightTests(GameDataFixture data)
        {
            m_data = data;
        }

        /// <summary>
        /// Builds a local single-player match with the player spawned at (spawnX, 12), then steps
        /// past the start-up key lock.
        /// </summary>
        private void StartMatch(float spawnX)
        {
            GameInfo gameInfo = new GameInfo(GameOwnerEnum.Local);
            gameInfo.CreateLocalGameUser(0, 0);
            // Loads the official Warehouse map with a fresh local ID counter.
            m_world = MapHandler.Load(MapHandler.GetMapInfo("Warehouse", false, false), new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            gameInfo.SetGameWorld(m_world);
            // The map's spawn points are replaced by a single one, so the player always spawns at
            // the chosen x.
            m_world.PlayerSpawnPoints.Clear();
            m_world.PlayerSpawnPoints.Add(new Vector2(spawnX, 12f));
            gameInfo.SpawnUsers();
            // Run after the users are spawned, so the spawned players are in the world when it is
            // prepared.
            m_world.PrepareAfterLoading(null);
            // The next line turns the disabled time in milliseconds into frames: 1000 ms /
            // (1000/60 ms) gives 60 frames, plus 2 to be past the lock.
            m_player = m_world.MyLocalPlayerOne;
            // the keys are off during the start-up sequence
            Run((int)(m_world.GetStartupKeyInputDisabledTime() / (1000f / 60f)) + 2);
        }

        /// <summary>
        /// Each frame processes the player's key timing first, then updates the world by one 60 fps
        /// step.
        /// </summary>
        private void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                m_player.HandleKeyTime();
                m_world.Update(1000f / 60f, 1000f / 60f, true, true);
            }
        }

        /// <summary>
        /// Checks the condition before each frame and returns its final value. It returns true at
        /// once if the condition already holds; the default cap of 300 frames is five seconds of
        /// game time.
        /// </summary>
        private bool RunUntil(Func<bool> condition, int maxFrames = 300)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Run(1);
            }
            return condition();
        }

        /// <summary>
        /// Sends one key change to the local player as ByRules input, the way the states hand
        /// keyboard events on.
        /// </summary>
        private void Key(int virtualKey, bool pressed)
        {
            m_player.HandlePlayerKeyUpdate(virtualKey, pressed, Player.PlayerInputType.ByRules, false);
        }

        /// <summary>
        /// Holds the key for two frames, then releases it; the release is processed on the next Run
        /// the caller makes.
        /// </summary>
        private void Press(int virtualKey)
        {
            Key(virtualKey, true);
            Run(2);
            Key(virtualKey, false);
        }

        /// <summary>
        /// Adds an independent player with a new PLAYER id, takes it as the last entry of Players,
        /// and runs 20 frames so it settles before use.
        /// </summary>
        private Player AddPlayer(float x)
        {
            m_world.CreatePlayer(new SpawnObjectInformation(m_world.IDCounter.NextObjectData("PLAYER"), new Vector2(x, 12f)), new Profile(), Team.Independent);
            Player player = m_world.Players.Last();
            Run(20);
            return player;
        }

        /// <summary>
        /// Spawns the item slightly above ground at x and runs 40 frames so it can fall and come to
        /// rest before a pickup.
        /// </summary>
        private void PlaceWeapon(string modelID, float x)
        {
            m_world.CreateTile(new SpawnObjectInformation(m_world.CreateObjectData(modelID), new Vector2(x, 10f)));
            Run(40);
        }

        [Fact]
        public void MovementKeysWalkJumpAndRollThePlayer()
        {
            // The spawn at -100 leaves room to walk right and roll left.
            StartMatch(-100f);
            try
            {
                Vector2 start = m_player.Position;
                Key(VIRTUAL_KEY.MOVERIGHT, true);
                Run(20);
                Key(VIRTUAL_KEY.MOVERIGHT, false);
                // Twenty frames of walking, a third of a second, must carry the player between 8
                // and 30 units right.
                Assert.InRange(m_player.Position.X, start.X + 8f, start.X + 30f);
                Assert.False(m_player.InAir);

                // Lets the walk stop before the ground height is recorded.
                Run(10);
                float ground = m_player.Position.Y;
                Press(VIRTUAL_KEY.JUMP);
                Assert.True(m_player.InAir);
                // Y grows upward here: the jump must raise the player more than 16 units within 30
                // frames.
                Assert.True(RunUntil(() => m_player.Position.Y > ground + 16f, 30), "the jump lifts the player: " + m_player.Position);
                Assert.True(RunUntil(() => !m_player.InAir, 120), "and it lands again");
                Assert.InRange(m_player.Position.Y, ground - 1f, ground + 1f);

                // crouch with a direction held: a roll to the left
                Run(20);
                float x = m_player.Position.X;
                // Direction and crouch are held together for two frames, which starts a roll.
                Key(VIRTUAL_KEY.MOVELEFT, true);
                Key(VIRTUAL_KEY.CROUCH, true);
                Run(2);
                Key(VIRTUAL_KEY.CROUCH, false);
                Key(VIRTUAL_KEY.MOVELEFT, false);
                Assert.True(m_player.Rolling);
                Assert.True(RunUntil(() => !m_player.Rolling, 120));
                // The roll must carry the player more than 12 units left.
                Assert.True(m_player.Position.X < x - 12f, "the roll carries the player on: " + x + " -> " + m_player.Position.X);
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void JumpingAtAWallGrabsItsLedgeAndClimbsOnTop()
        {
            // With the player at -140, the wall at x -120 stands 20 units to the right.
            StartMatch(-140f);
            try
            {
                // a wall three tiles high right of the player, as the map editor places tiles
                for (int i = 1; i <= 3; i++)
                {
                    // Three tiles stacked at heights 8, 16 and 24.
                    m_world.CreateTile(new SpawnObjectInformation(m_world.CreateObjectData("Concrete00"), new Vector2(-120f, i * 8f)));
                }
                // The player is already walking right when the jump starts, so it reaches the wall
                // in the air.
                Key(VIRTUAL_KEY.MOVERIGHT, true);
                Run(10);
                Press(VIRTUAL_KEY.JUMP);
                Assert.True(RunUntil(() => m_player.LedgeGrabbing, 60), "the player grabs the ledge: " + m_player.Position);
                Key(VIRTUAL_KEY.MOVERIGHT, false);
                Run(10);
                Assert.True(m_player.LedgeGrabbing, "and hangs on it: " + m_player.Position);
                // While hanging, the player stays between heights 12 and 28, beside the wall's
                // top.
                Assert.InRange(m_player.Position.Y, 12f, 28f);

                // jump off the ledge and steer onto the wall
                Press(VIRTUAL_KEY.JUMP);
                // The jump press lets go of the ledge.
                Assert.False(m_player.LedgeGrabbing);
                Assert.True(RunUntil(() => m_player.Position.Y > 30f, 60), "up past the ledge: " + m_player.Position);
                Key(VIRTUAL_KEY.MOVERIGHT, true);
                // Right is held only after the player has risen above 30, so it moves over the
                // wall top instead of into its side.
                Assert.True(RunUntil(() => m_player.Position.X > -121f, 60), "over the wall: " + m_player.Position);
                Key(VIRTUAL_KEY.MOVERIGHT, false);
                Assert.True(RunUntil(() => !m_player.InAir, 120), "and lands: " + m_player.Position);
                // Landing above 27 and right of -124 means the player stands on the wall, not
                // beside it.
                Assert.True(m_player.Position.Y > 27f && m_player.Position.X > -124f, "on top of the wall: " + m_player.Position);
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void PunchesAndKicksHurtThePlayerInFront()
        {
            StartMatch(-140f);
            try
            {
                // The target stands 12 units right of the player.
                Player target = AddPlayer(-128f);
                Press(VIRTUAL_KEY.ATTACK);
                // Every player starts at 100 health, which the following checks compare against.
                Assert.Equal(PlayerAction.MeleeAttack1, m_player.CurrentAction);
                Assert.True(RunUntil(() => target.Health.CurrentValue < 100f, 60), "the punch lands");
                float afterPunch = target.Health.CurrentValue;
                Assert.True(RunUntil(() => m_player.CurrentAction == PlayerAction.Idle, 120));

                Run(30);
                // the punch pushed the target back: step in again and kick
                Key(VIRTUAL_KEY.MOVERIGHT, true);
                // The result is not checked; the kick below still has to land.
                RunUntil(() => target.Position.X - m_player.Position.X < 12f, 60);
                Key(VIRTUAL_KEY.MOVERIGHT, false);
                Press(VIRTUAL_KEY.K_KICK);
                Assert.Equal(PlayerAction.Kick, m_player.CurrentAction);
                Assert.True(RunUntil(() => target.Health.CurrentValue < afterPunch, 60), "the kick lands");
                // Neither attack harms the attacker.
                Assert.Equal(100f, m_player.Health.CurrentValue);
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void KickAtAWallRunsToItsEnd()
        {
            // Two tiles at x -130, 10 units right of the player.
            StartMatch(-140f);
            try
            {
                // the kick's ray cast and its box both find the wall in front
                for (int i = 1; i <= 2; i++)
                {
                    m_world.CreateTile(new SpawnObjectInformation(m_world.CreateObjectData("Concrete00"), new Vector2(-130f, i * 8f)));
                }
                Run(10);
                Press(VIRTUAL_KEY.K_KICK);
                Assert.Equal(PlayerAction.Kick, m_player.CurrentAction);
                // The test passes only if the kick reaches Idle within 120 frames.
                Assert.True(RunUntil(() => m_player.CurrentAction == PlayerAction.Idle, 120), "the kick ends: " + m_player.CurrentAction);
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void KatanaPickedUpFromTheFloorCutsHarderThanFists()
        {
            StartMatch(-140f);
            try
            {
                // Placed at the player's own x, so the activate key picks it up without walking.
                PlaceWeapon("WpnKatana", -140f);
                Player target = AddPlayer(-128f);
                Press(VIRTUAL_KEY.K_ACTIVATE);
                Assert.NotNull(m_player.CurrentMeleeWeapon);
                Assert.Equal(WeaponItem.ID.KATANA, m_player.CurrentMeleeWeapon.Properties.WeaponID);
                // After pickup no weapon item is left lying in the world.
                Assert.DoesNotContain(m_world.DynamicObjects.Values, o => o is ObjectWeaponItem);

                Press(VIRTUAL_KEY.K_DRAW_MELEE);
                // Drawing takes some frames; the swing is pressed only once the player is idle
                // with the melee weapon out.
                Assert.True(RunUntil(() => m_player.CurrentAction == PlayerAction.Idle && m_player.CurrentWeaponDrawn == WeaponItemType.Melee, 120));
                Press(VIRTUAL_KEY.ATTACK);
                Assert.True(RunUntil(() => target.Health.CurrentValue < 100f, 60), "the swing lands");
                // The damage dealt must exceed the fists' damage from the weapon database.
                Assert.True(100f - target.Health.CurrentValue > WeaponDatabase.GetWeapon(WeaponItem.ID.FISTS).MWeaponData.Properties.Damage, "more than a punch: " + target.Health.CurrentValue);
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void PistolPickedUpAndFiredKillsTheTarget()
        {
            StartMatch(-140f);
            try
            {
                PlaceWeapon("WpnPistol", -140f);
                // The target is 50 units away, out of melee reach but in pistol range.
                Player target = AddPlayer(-90f);
                Press(VIRTUAL_KEY.K_ACTIVATE);
                Assert.NotNull(m_player.CurrentHandgunWeapon);
                Press(VIRTUAL_KEY.K_DRAW_HANDGUN);
                Assert.True(RunUntil(() => m_player.CurrentAction == PlayerAction.Idle && m_player.CurrentWeaponDrawn == WeaponItemType.Handgun, 120));

                int rounds = m_player.CurrentHandgunWeapon.CurrentRoundsInWeapon;
                Press(VIRTUAL_KEY.ATTACK);
                Assert.True(RunUntil(() => target.Health.CurrentValue < 100f, 60), "the round hits");
                // One press fires exactly one round.
                Assert.Equal(rounds - 1, m_player.CurrentHandgunWeapon.CurrentRoundsInWeapon);
                Assert.False(target.IsDead);

                // Up to 20 more shots, 30 frames apart, each followed by up to 10 frames to see
                // whether the target died.
                for (int shot = 0; shot < 20 && !target.IsDead; shot++)
                {
                    Run(30);
                    Press(VIRTUAL_KEY.ATTACK);
                    RunUntil(() => target.IsDead, 10);
                }
                Assert.True(target.IsDead);
                Assert.Equal(0f, target.Health.CurrentValue);
                Assert.False(m_player.IsDead);
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void GrenadeIsThrownByHoldingAndReleasingAttack()
        {
            StartMatch(-140f);
            try
            {
                PlaceWeapon("WpnGrenades", -140f);
                Press(VIRTUAL_KEY.K_ACTIVATE);
                Assert.NotNull(m_player.CurrentThrownWeapon);
                Press(VIRTUAL_KEY.K_DRAW_GRENADE);
                Assert.True(RunUntil(() => m_player.CurrentAction == PlayerAction.Idle && m_player.CurrentWeaponDrawn == WeaponItemType.Thrown, 120));

                // Attack is held for 30 frames and then released, as the test name describes.
                Key(VIRTUAL_KEY.ATTACK, true);
                Run(30);
                Key(VIRTUAL_KEY.ATTACK, false);
                Assert.True(RunUntil(() => m_world.DynamicObjects.Values.Any(o => o is ObjectGrenadeThrown), 60), "the grenade leaves the hand");
                ObjectGrenadeThrown grenade = m_world.DynamicObjects.Values.OfType<ObjectGrenadeThrown>().First();
                Run(30);
                // Thirty frames after release, the grenade must be more than 20 units right of the
                // player.
                Assert.True(grenade.GetWorldPosition().X > m_player.Position.X + 20f, "thrown forward: " + grenade.GetWorldPosition());
            }
            finally
            {
                m_world.Dispose();
            }
        }

        [Fact]
        public void HostsOwnPlayerJumpAndCrateImpactReachTheServersWorld()
        {
            // Provided by GameDataFixture through the static import, like WaitFor.
            UseFreeHostPort();
            // Default bindings are loaded when none are set, since the jump key below is looked up
            // in them.
            if (VirtualKeyboard.BindedKeys == null)
            {
                VirtualKeyboard.LoadDefaultKeys();
            }
            GameSFD game = m_data.Game;
            if (game.m_upsUpdate == null)
            {
                // as the GameSFD constructor sets it up: the client's update reads the game's updates per second
                game.m_upsUpdate = new RunCounter();
            }
            // CurrentState is reached by reflection, so it can be overwritten here and restored in
            // finally.
            System.Reflection.PropertyInfo currentState = typeof(GameSFD).GetProperty("CurrentState");
            object stateBefore = currentState.GetValue(game);
            Server server = new Server(game);
            Client client = new Client(game);
            game.Server = server;
            game.Client = client;
            // The whole exchange runs inside the fixture's game loop, and the finally block always
            // shuts both ends down.
            m_data.RunGameLoop(() =>
            {
                try
                {
                    server.Start();
                    Assert.True(client.Connect("127.0.0.1"));
                    // Slot 0 holding a user shows that the host's own user has joined.
                    Assert.True(WaitFor(() => client.GameInfo.GameSlots[0].GameUser != null));
                    client.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Loading));
                    // The test expects Load to return null.
                    Assert.Null(client.Load());
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Game));

                    Player own = client.GameWorld.MyLocalPlayerOne;
                    Assert.NotNull(own);
                    // The server's copy of the host's player, matched by UserIdentifier.
                    Player onServer = server.GameWorld.Players.Single(p => p.UserIdentifier == own.UserIdentifier);
                    // StateGame updates the client each frame and hands it the keyboard's events
                    lock (client.ClientUpdateLockObject)
                    {
                        // the windowless test game cannot run GameSFD.ChangeState: the queued switch to StateGame only sets the state
                        UpdateEventData[] events = client.updateEventsQueue.Where(e => e.UpdateEvent.Method.Name != "ChangeGameState").ToArray();
                        // The queue is emptied and filled again with the kept events in their old
                        // order.
                        client.updateEventsQueue.Clear();
                        Array.ForEach(events, client.updateEventsQueue.Enqueue);
                        // Stands in for the state switch that was removed from the queue.
                        currentState.SetValue(game, SFD.States.State.Game);
                    }
                    // The client is updated until its player's start-up key lock ends, or for up
                    // to 20 seconds.
                    Assert.True(UpdateClientUntil(client, () => !own.CheckStartupInputDisabled()));
                    float ground = onServer.Position.Y;
                    // The physical key bound first to JUMP for player 1, cast to an XNA key for
                    // the client's key events.
                    Microsoft.Xna.Framework.Input.Keys jumpKey = (Microsoft.Xna.Framework.Input.Keys)VirtualKeyboard.GetFirstVirtualKeyFor(VIRTUAL_KEY.JUMP, VirtualKeyboard.PLAYER_1_KEYS).PhysicalKeyValue;
                    // The key event goes through the client, and the client's own player is in the
                    // air at once.
                    client.KeyDownEvent(jumpKey);
                    Assert.True(own.InAir);
                    // The server's player rising more than 12 units shows that the jump reached
                    // the server.
                    Assert.True(UpdateClientUntil(client, () => onServer.Position.Y > ground + 12f), "the server's player rises: " + onServer.Position);
                    client.KeyUpEvent(jumpKey);
                    Assert.True(UpdateClientUntil(client, () => !onServer.InAir && Math.Abs(onServer.Position.Y - ground) < 2f), "and lands: " + onServer.Position);

                    // the host's client reports its player's impact on a crate, as Player.RegisterFallDamageAmongExistingImpacts does
                    ObjectData crate;
                    // The crate is made under the server's update lock, so it is not created while
                    // the server updates its world.
                    lock (server.ServerUpdateLockObject)
                    {
                        crate = server.GameWorld.CreateObjectData("Crate00");
                        server.GameWorld.CreateTile(new SpawnObjectInformation(crate, onServer.Position + new Vector2(40f, 0f)));
                    }
                    float crateHealth = crate.Health.CurrentValue;
                    // Reports 20 damage to that crate, in the form the player's impact sync uses.
                    Player.ObjectImpactData impact = new Player.ObjectImpactData { ObjectID = crate.ObjectID, ObjectDamage = 20f };
                    client.SendMessage(MessageType.SyncPlayerObjectImpact, new NetMessage.SyncPlayerObjectImpact.Data { PlayerID = own.GetID(), ObjectImpacts = new System.Collections.Generic.List<Player.ObjectImpactData> { impact } });
                    Assert.True(WaitFor(() => crate.Health.CurrentValue < crateHealth), "the server's crate takes the impact: " + crate.Health.CurrentValue);
                }
                finally
                {
                    // Both ends are shut down and the game's fields restored, so later tests find
                    // the game as before.
                    client.Shutdown();
                    server.Shutdown();
                    game.Server = null;
                    game.Client = null;
                    currentState.SetValue(game, stateBefore);
                }
            });
        }

        [Fact]
        public void CpuPlayerKilledOnTheServerDiesInTheHostsClientWorld()
        {
            UseFreeHostPort();
            GameSFD game = m_data.Game;
            System.Reflection.PropertyInfo currentState = typeof(GameSFD).GetProperty("CurrentState");
            object stateBefore = currentState.GetValue(game);
            Server server = new Server(game);
            Client client = new Client(game);
            game.Server = server;
            game.Client = client;
            m_data.RunGameLoop(() =>
            {
                try
                {
                    server.Start();
                    Assert.True(client.Connect("127.0.0.1"));
                    Assert.True(WaitFor(() => client.GameInfo.GameSlots[0].GameUser != null));
                    // Asks the server to change slot 1's state; the next wait expects a bot user
                    // in some server slot.
                    client.SendMessage(MessageType.GameInfo_GameSlotChange, new NetMessage.GameInfo.GameSlotChange.Data(1, NetMessage.GameInfo.GameSlotChange.DataChangeType.State, 2));
                    Assert.True(WaitFor(() => server.GameInfo.GameSlots.Any(s => s.GameUser != null && s.GameUser.IsBot)));
                    // Here the state is set to Game before the fight signal.
                    currentState.SetValue(game, SFD.States.State.Game);
                    client.SendMessage(MessageType.Signal, new NetMessage.Signal.Data(NetMessage.Signal.Type.FightSignal, null));
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Loading));
                    Assert.Null(client.Load());
                    // Waits until both sides are in the game.
                    Assert.True(WaitFor(() => client.CurrentState == ServerClientState.Game && server.CurrentState == ServerClientState.Game));

                    Player bot;
                    lock (server.ServerUpdateLockObject)
                    {
                        bot = server.GameWorld.Players.Single(p => p.IsBot);
                        // The bot is found and hurt under the server lock; 150 is more than the
                        // 100 health players start with.
                        bot.TakeMeleeDamage(150f);
                    }
                    Assert.True(bot.IsDead);
                    // The client's copy is looked up by the bot's ID and read under the client
                    // lock.
                    Assert.True(WaitFor(() => { lock (client.ClientUpdateLockObject) { return client.GameWorld.GetPlayer(bot.GetID()).IsDead; } }), "the client's copy dies");
                }
                finally
                {
                    client.Shutdown();
                    server.Shutdown();
                    game.Server = null;
                    game.Client = null;
                    currentState.SetValue(game, stateBefore);
                }
            });
        }

        /// <summary>
        /// Pumps the client by hand, one 60 fps update and a 16 ms sleep at a time, for at most 20
        /// seconds of wall time. It returns the condition's final value.
        /// </summary>
        private static bool UpdateClientUntil(Client client, Func<bool> condition)
        {
            DateTime timeout = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < timeout)
            {
                client.Update(1000.0 / 60.0);
                Thread.Sleep(16);
            }
            return condition();
        }
    }
}
