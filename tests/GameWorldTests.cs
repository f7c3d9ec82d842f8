/*
 * Runs GameWorld.UpdateGameWorld, which turns elapsed real time into whole fixed-size update
 * chunks, in two ways. One test steps a real world holding a falling Box2D body. The other uses a
 * delegate that records each call's chunk count. Both tests build the values with Reset and, like
 * the states' update loop, pass the gap between UpdateThreadTime and UpdateThreadTimeLastValue, so
 * each call carries on from where the last one left the clock.
 */
using System.Collections.Generic;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD;
using Xunit;

namespace SFD.Tests
{
    // A world's objects read the loaded object properties (GameDataFixture)
    [Collection("Game data")]
    public class GameWorldTests
    {
        private readonly GameDataFixture m_data;

        public GameWorldTests(GameDataFixture data)
        {
            m_data = data;
        }

        [Fact]
        public void SteppedWorldMovesADroppedBody()
        {
            GameWorld world = new GameWorld(null, new IDCounter(GameOwnerEnum.Local), GameOwnerEnum.Local);
            BodyDef bd = new BodyDef();
            bd.type = BodyType.Dynamic;
            bd.position = new Vector2(0f, 4f);
            Body body = world.GetActiveWorld.CreateBody(bd);
            CircleShape shape = new CircleShape();
            shape._radius = 0.2f;
            body.CreateFixture(shape, 1f);

            // The states' update loop: half a second of frames
            GameWorld.GameWorldUpdateValues values = new GameWorld.GameWorldUpdateValues();
            values.Reset();
            // Frames 0 to 30 put the clock at 1 ms, then about 17.7 ms, and so on up to 501 ms.
            // The first call only starts the clock, so about 500 ms get stepped, minus any
            // remainder kept for a later call; hence the 450 to 500 range asserted below.
            for (int frame = 0; frame <= 30; frame++)
            {
                values.UpdateThreadTime = 1f + frame * 1000f / 60f;
                GameWorld.UpdateGameWorld(values.UpdateThreadTime - values.UpdateThreadTimeLastValue, values, delegate(int it, float cst, float t)
                {
                    for (int i = 1; i <= it; i++)
                    {
                        // The two flags tell the world whether this is the last and whether it is
                        // the first of the iterations run in this call.
                        world.Update(cst, t, i == it, i == 1);
                    }
                    return 0f;
                });
            }

            Assert.InRange(world.ElapsedTotalTime, 450f, 500f);
            Assert.True(body.GetPosition().Y < 3f, "the body falls under gravity: " + body.GetPosition());
            world.Dispose();
        }

        [Fact]
        public void UpdateGameWorldRunsFixedChunksKeepsTheRestAndDropsWhatItCannotCatchUp()
        {
            GameWorld.GameWorldUpdateValues values = new GameWorld.GameWorldUpdateValues();
            values.Reset();
            values.CurrentUpdateFPS = 50f;
            List<int> runs = new List<int>();
            GameWorld.UpdateGameWorldRun run = delegate(int it, float cst, float t)
            {
                // At 50 updates per second one chunk is 1000 / 50 = 20 ms. The total passed in is
                // always the chunk count times that step.
                Assert.Equal(20f, cst);
                Assert.Equal(it * cst, t);
                runs.Add(it);
                return t * 2f; // slower than real time
            };

            values.UpdateThreadTime = 100f; // first call only starts the clock
            GameWorld.UpdateGameWorld(values.UpdateThreadTime - values.UpdateThreadTimeLastValue, values, run);
            values.UpdateThreadTime = 145f; // 45 ms: two chunks, 5 ms kept
            GameWorld.UpdateGameWorld(values.UpdateThreadTime - values.UpdateThreadTimeLastValue, values, run);
            Assert.Equal(new List<int> { 2 }, runs);
            // 100 + 2 * 20 = 140. The clock moves on only by the chunks that were run, so the 5 ms
            // left over count toward the next call.
            Assert.Equal(140f, values.UpdateThreadTimeLastValue);
            Assert.Equal(45f, values.CurrentUpdateFPS); // the run was too slow: fewer updates per second

            values.CurrentUpdateFPS = 50f;
            values.UpdateThreadTime = 1145f; // a second behind: at most 5 chunks, the rest is dropped
            // 1145 - 140 = 1005 ms would be 50 chunks. After this call the last value is the
            // current time, so the backlog beyond the chunks run is not carried forward.
            GameWorld.UpdateGameWorld(values.UpdateThreadTime - values.UpdateThreadTimeLastValue, values, run);
            Assert.Equal(new List<int> { 2, 5 }, runs);
            Assert.Equal(1145f, values.UpdateThreadTimeLastValue);
        }
    }
}
