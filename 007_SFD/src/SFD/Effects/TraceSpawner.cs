/*
 * Repeatedly spawns a named effect around a physics body. Spawns happen on a timer: the first
 * comes after a random delay from NextFloat(0.2f), then every 0.4 s. A spawn happens sooner when
 * the body has moved more than 6 world units since the last one. Fast movement adds extra spawns
 * spaced along the path, and large objects get several passes per spawn at higher effect levels.
 * It draws nothing. It ends when the object terminates, loses its body, sleeps after its first
 * second, or a positive duration runs out. Owners can keep it alive by resetting ExistTime and
 * Duration.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class TraceSpawner : BaseEffect
    {
        /// <summary>
        /// Seconds left until the next timed spawn.
        /// </summary>
        private float nextTrace;
        private float duration;
        private Vector2 position;
        private ObjectData objectData;
        private string effectToSpawn;
        private Vector2 lastBodyPosition;
        /// <summary>
        /// The 6 and 26 world-unit thresholds are converted to Box2D units, because they are
        /// compared with body positions.
        /// </summary>
        private float distanceSpawn;
        private float maxDistanceSpawn;

        /// <summary>
        /// Random offset range around the body, with [0] the minimum and [1] the maximum. It is set
        /// only when a body exists.
        /// </summary>
        private FixedArray2<int> sizeX;
        private FixedArray2<int> sizeY;

        private float existTime;

        /// <summary>
        /// Update compares this with 1 second before ending on a sleeping body, so resetting it
        /// from outside postpones that check.
        /// </summary>
        internal float ExistTime
        {
            get { return this.existTime; }
            set
            {
                this.existTime = value;
            }
        }

        internal float Duration { get { return this.duration; } set { this.duration = value; } }

        internal string EffectToSpawn { get { return this.effectToSpawn; } }

        internal ObjectData BoundObjectData { get { return this.objectData; } }

        public TraceSpawner( ObjectData objectData, string effectToSpawn, float time ) 
        {
            this.distanceSpawn = Converter.ConvertWorldToBox2D(6f);
            this.maxDistanceSpawn = Converter.ConvertWorldToBox2D(26f);
            this.objectData = objectData;
            this.effectToSpawn = effectToSpawn;
            this.existTime = 0;
            this.duration = time;
            this.nextTrace = Constants.RANDOM.NextFloat(0.2f);

            Box2D.XNA.Body box2dBody = objectData.Body;
            if ( box2dBody != null )
            {
                this.position = box2dBody.GetPosition();
                this.lastBodyPosition = box2dBody.GetPosition();

                // For a texture 16 wide with multiplier 1, sizeX is [-8, 8]. With multiplier 2 it
                // becomes [-8, 24], so the range widens only to the right.
                FixedArray2<int> textureSize = objectData.GetTextureSize();

                int sizeMultiplierX, sizeMultiplierY;
                objectData.GetObjectSizeMultiplier( out sizeMultiplierX, out sizeMultiplierY );


                //Constant left offset
                this.sizeX[ 0 ] = -(textureSize[0] / 2);

                //Random width
                this.sizeX[ 1 ] = (int)(textureSize[0] * ( sizeMultiplierX - 0.5f));


                //Constant top offset
                this.sizeY[ 0 ] = -(textureSize[1] / 2);

                //Random height
                this.sizeY[ 1 ] = (int)(textureSize[1] * ( sizeMultiplierY - 0.5f ) );
            }
            else
            {
                this.position = Vector2.Zero;
                // With no body there is nothing to track, so the spawner ends at once.
                this.Finished = true;
            }
        }

        public override void Update( float elapsedSeconds )
        {
            if ( this.objectData.TerminationInitiated )
            {
                this.Finished = true;
                return;
            }
            
            Box2D.XNA.Body box2dBody = objectData.Body;
            existTime += elapsedSeconds;
            if ( box2dBody != null )
            {
                this.position = box2dBody.GetPosition();
                // The sleep check waits one second, so a spawner created on a resting body still
                // gets at least a second of spawns.
                if ( this.existTime >= 1 && !box2dBody.IsAwake() ) this.Finished = true;
            }
            else
            {
                this.Finished = true;
                return;
            }


            nextTrace -= elapsedSeconds;

            //Spawn additional effects if the distance between last spawn position and current body position is too large for the speed of movement.
            float distanceMove = 0f;
            // Below effect level 2 the distance stays 0, so spawns happen only on the timer.
            if ( Constants.EFFECT_LEVEL >= 2 )
            {
                distanceMove = Vector2.Distance( box2dBody.GetPosition(), this.lastBodyPosition );
            }
            if ( nextTrace <= 0 || distanceMove > distanceSpawn )
            {
                Vector2 offsetPosition = Vector2.Zero;

                float amount = 1f;
                if ( Constants.EFFECT_LEVEL >= 2 )
                {
                    // Passes = area of the offset range / 144. A 16x16 range gives 256 / 144 ≈
                    // 1.78, so one pass runs. A 24x24 range gives 576 / 144 = 4 passes.
                    amount = Math.Max( 1f, ( this.sizeX[1] - this.sizeX[0] )* ( this.sizeY[1] - this.sizeY[0] ) / 144f );
                }
                // Every spawn, whether triggered by the timer or by distance, restarts the timer
                // at 0.4 s.
                nextTrace = 0.4f;

                for ( float f = 1; f <= amount; f++ )
                {
                    // A move longer than 26 units gets no path fill. Otherwise the count is
                    // round(distance/6) with .NET's default to-even rounding, so 15 units gives
                    // round(2.5) = 2.
                    int spawnAmount = distanceMove > this.maxDistanceSpawn ? 0 : (int)Math.Round( distanceMove / distanceSpawn );
                    // Below effect level 3 the count is halved and rounded away from zero. 3
                    // becomes 2, and 1 stays 1.
                    if ( Constants.EFFECT_LEVEL < 3 ) spawnAmount = (int)Math.Round( spawnAmount * 0.5f, MidpointRounding.AwayFromZero );

                    // Only counts above 1 are spread along the path. A count of 0 or 1 falls
                    // through to a single spawn at the current position.
                    if ( spawnAmount > 1 )
                    {
                        // Points are spaced evenly from the last position. The x-th point lies at
                        // x times distance/count along the move, so the last one lands on the
                        // current position.
                        float distModifier = distanceMove / spawnAmount;
                        Vector2 moveDirection = box2dBody.GetPosition() - lastBodyPosition;
                        moveDirection.Normalize();
                        for ( int x = 1; x <= spawnAmount; x++ )
                        {
                            if ( objectData.IsPlayer )
                            {
                                // Players use a fixed offset box, −4..4 in X and 0..8 in Y,
                                // instead of the texture-based range.
                                offsetPosition = new Vector2( Constants.RANDOM.NextFloat( -4f, 4f ), Constants.RANDOM.NextFloat( 0f, 8f ) );
                            }
                            else
                            {
                                offsetPosition = new Vector2( Constants.RANDOM.NextFloat( (float)this.sizeX[ 0 ], (float)this.sizeX[ 1 ] ), Constants.RANDOM.NextFloat( (float)this.sizeY[ 0 ], (float)this.sizeY[ 1 ] ) );
                                // Rotating the offset by the body angle makes the spawn area turn
                                // with the object.
                                SFDMath.RotatePosition( ref offsetPosition, objectData.Body.GetAngle(), out offsetPosition );
                            }
                            // The path point is converted from Box2D to world units before the
                            // world-space offset is added.
                            EffectHandler.PlayEffect( effectToSpawn, 
                                                      Converter.ConvertBox2DToWorld( ( this.lastBodyPosition + ( moveDirection * distModifier * (float)x ) ) ) + offsetPosition,
                                                      this.objectData.GameWorld );
                        }
                    }
                    else
                    {
                        if ( objectData.IsPlayer )
                        {
                            offsetPosition = new Vector2( Constants.RANDOM.NextFloat( -4f, 4f ), Constants.RANDOM.NextFloat( 0f, 8f ) );
                        }
                        else
                        {
                            offsetPosition = new Vector2( Constants.RANDOM.NextFloat( (float)this.sizeX[ 0 ], (float)this.sizeX[ 1 ] ), Constants.RANDOM.NextFloat( (float)this.sizeY[ 0 ], (float)this.sizeY[ 1 ] ) );
                            SFDMath.RotatePosition( ref offsetPosition, objectData.Body.GetAngle(), out offsetPosition );
                        }

                        EffectHandler.PlayEffect( effectToSpawn, Converter.ConvertBox2DToWorld( position ) + offsetPosition, objectData.GameWorld );
                    }
                }
                // The last position is updated only when a spawn happens, so movement adds up
                // across frames until a spawn fires.
                this.lastBodyPosition = box2dBody.GetPosition();
            }

            // A duration of 0 or less means no time limit. Only a positive value counts down and
            // ends the spawner.
            if ( duration > 0f )
            {
                duration -= elapsedSeconds;
                if ( duration <= 0f ) this.Finished = true;
            }
        }

        public override void Draw( SpriteBatch spriteBatch )
        {
        }
    }
}
