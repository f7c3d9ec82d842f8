/*
 * Follows a fire node and spawns trail effects along its path, plus a start effect for
 * flamethrower nodes and, at high effect levels, fire emitted sideways from a node attached to a
 * body. The constructor seeds a random first delay and counts the distance the node has already
 * covered toward a 0.15 s warm-up. Once that warm-up has passed, Update spawns a burst of traces
 * from the last recorded position up to the current one. The burst comes each time the timer runs
 * out or the node moves farther than the spacing. Draw renders a cloud at the node only while it
 * has no owner body.
 */
using System;
using Microsoft.Xna.Framework;
using SFD.Fire;
using SFD.Effects;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.Effects
{
    public class FireNodeSpawner : BaseEffect
    {
        private float nextTrace = 0;
        private float maxDistanceSpawn;
        private float distanceSpawn;
        private FireNode fireNode;
        internal FireNode FireNode { get { return fireNode; } }
        private Vector2 lastBodyPosition;
        private GameWorld m_gameWorld;
        private float lifetime = 0f;
        private static Texture2D m_texture = null;
        private static Vector2 m_textureOrigin = Vector2.Zero;

        /// <summary>
        /// Creates a new FireNodeSpawner effect that traces the fire node
        /// </summary>
        /// <param name="fireNode"></param>
        public FireNodeSpawner(FireNode fireNode, GameWorld gameWorld)
        {
            this.fireNode = fireNode;
            // Traces are spaced 8 world units apart in Box2D units; a jump longer than 26 units
            // fills no gap and spawns one trace at the node instead.
            this.distanceSpawn = Converter.ConvertWorldToBox2D(8);
            this.maxDistanceSpawn = Converter.ConvertWorldToBox2D(26);
            m_gameWorld = gameWorld;

            //If effect level is high, produce more consistent trace
            if (Constants.EFFECT_LEVEL <= 1)
            {
                this.nextTrace = Constants.RANDOM.NextFloat(0f, 0.2f);
            }
            else
            {
                this.nextTrace = Constants.RANDOM.NextFloat(0f, 0.05f);
            }
            // Counts distance already travelled, divided by 50 world units in Box2D scale, toward
            // the 0.15 s warm-up checked in Update.
            this.lifetime += (fireNode.Position - fireNode.StartPosition).Length() / Converter.ConvertBox2DToWorld(50);

            lastBodyPosition = fireNode.StartPosition;

            if (m_texture == null)
            {
                m_texture = Textures.GetTexture("FireCloudA");
                m_textureOrigin = new Vector2(m_texture.Width * 0.5f, m_texture.Height * 0.5f);
            }

            if (this.fireNode.Type == FireNodeTypeEnum.Flamethrower)
            {
                Vector2 dir = Vector2.Normalize(this.fireNode.Velocity);
                EffectHandler.PlayEffect("FNFTST", Converter.Box2DToWorld(this.fireNode.StartPosition) + dir * 4 + new Vector2(Constants.RANDOM.NextFloat(-2, 2), Constants.RANDOM.NextFloat(-2, 2)), gameWorld, dir.X, dir.Y);
            }
        }

        ~FireNodeSpawner()
        {
            
        }

        public override void Update(float elapsedSeconds)
        {
            if (fireNode.Removed)
            {
                Finished = true;
                return;
            }

            this.lifetime += elapsedSeconds;

            if (this.lifetime < 0.15f)
            {
                return;
            }

            this.nextTrace -= elapsedSeconds;

            // Below effect level 2 the distance stays 0, so only the timer triggers bursts and
            // each burst is a single trace at the node.
            float distance = 0;
            if (Constants.EFFECT_LEVEL >= 2)
            {
                distance = Vector2.Distance(fireNode.Position, lastBodyPosition);
            }

            if (this.nextTrace <= 0 || distance > distanceSpawn)
            {
                //How many traces we should spawn
                int maxtraces = distance > maxDistanceSpawn ? 0 : (int)Math.Round(distance / distanceSpawn);
                // Example: a gap of 2.5 spacings rounds to even, giving 2 traces; below level 3
                // halving gives 1, which falls to the single-trace branch.
                if (Constants.EFFECT_LEVEL < 3)
                {
                    maxtraces = (int)Math.Round(maxtraces * 0.5f, MidpointRounding.AwayFromZero);
                }

                Vector2 randomPosition = new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), Constants.RANDOM.NextFloat(-2f, 2f));

                if ((Constants.EFFECT_LEVEL >= 3) && this.fireNode.OwnerBody != null)
                {
                    Vector2 emitDirection = fireNode.GetBodyNormal();
                    float angle = (float)(Math.PI / 2f);
                    if (Constants.RANDOM.NextFloat() >= 0.5f)
                        angle = -angle;
                    SFDMath.RotatePosition(ref emitDirection, angle, out emitDirection);
                    EffectHandler.PlayEffect("FIRE", Converter.ConvertBox2DToWorld(this.fireNode.Position), m_gameWorld, emitDirection.X, emitDirection.Y);
                }

                // Steps evenly from the last position so the final trace lands on the node; all
                // traces in a burst share one random offset.
                if (maxtraces > 1)
                {
                    float traceDelta = distance / maxtraces;
                    Vector2 dir = this.fireNode.Position - lastBodyPosition;
                    dir.Normalize();
                    for (int i = 1; i <= maxtraces; i++)
                    {
                        EffectHandler.PlayEffect("FNDTRA", Converter.ConvertBox2DToWorld(lastBodyPosition + dir * traceDelta * i) + randomPosition, m_gameWorld);
                    }
                }
                else
                {
                    EffectHandler.PlayEffect("FNDTRA", Converter.ConvertBox2DToWorld(this.fireNode.Position) + randomPosition, m_gameWorld);
                }

                // Resetting the reference position makes the next burst cover only the new stretch
                // of path.
                this.nextTrace = Constants.RANDOM.NextFloat(0.13f, 0.16f);
                lastBodyPosition = this.fireNode.Position;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (fireNode.OwnerBody == null)
            {
                // For its first 0.2 s a flamethrower node's cloud fades from the flame-start
                // colour to the air colour while growing from 0.5 to 0.9 times zoom.
                if (this.fireNode.Type == FireNodeTypeEnum.Flamethrower && this.lifetime < 0.2f)
                {
                    //Flamethrower start fade too
                    Color c = ColorCorrection.CreateCustom(SFDMath.ColorInterpolate(Constants.COLORS.FIRE_NODE_FLAME_START, Constants.COLORS.FIRE_NODE_AIR, lifetime / 0.2f));
                    spriteBatch.Draw(m_texture, Camera.ConvertBox2DToScreen(fireNode.Position), null, c, 0f, m_textureOrigin, Camera.Zoom * (0.5f + (this.lifetime * 2.0f)), SpriteEffects.None, 0f);
                }
                else
                {
                    spriteBatch.Draw(m_texture, Camera.ConvertBox2DToScreen(fireNode.Position), null, ColorCorrection.CreateCustom(Constants.COLORS.FIRE_NODE_AIR), 0f, m_textureOrigin, Camera.Zoom, SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// Clears the node and world references; Update and Draw read fireNode, so neither may run
        /// after this.
        /// </summary>
        public override void Dispose()
        {
            m_gameWorld = null;
            fireNode = null;
            base.Dispose();
        }
    }
}
