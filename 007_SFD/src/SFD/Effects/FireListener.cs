/*
 * Watches one object's fire state each frame and keeps up to two TraceSpawner effects running, one
 * for smoke and one for flames, while the object smokes or burns. It draws nothing. It creates
 * spawners through EffectHandler and adds them to the world's GameEffects. On every update it
 * resets their ExistTime and Duration so they never time out on their own. When smoking or burning
 * stops, it marks that spawner finished and drops it on a later frame. When the object terminates,
 * loses its body or stops tracking fire values, both spawners and the listener finish.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class FireListener : BaseEffect
    {
        private ObjectData objectData;
        private TraceSpawner fireSpawner;
        private TraceSpawner smokeSpawner;

        public FireListener( ObjectData objectData )
        {
            this.objectData = objectData;

            // Without a physics body there is nothing to follow, so the listener ends before its
            // first update.
            if ( objectData.Body == null )
            {
                this.Finished = true;
            }
            else
            {
                this.Finished = false;
            }

            this.DoDraw = false;
        }

        public override void Update( float elapsedSeconds )
        {
            if ( this.objectData.TerminationInitiated ||
                this.objectData.Body == null ||
                !this.objectData.TrackingFireValues )
            {
                this.Finished = true;
                if ( this.smokeSpawner != null ) 
                { 
                    this.smokeSpawner.Finished = true; 
                }
                if ( this.fireSpawner != null ) 
                { 
                    this.fireSpawner.Finished = true; 
                }
                return;
            }

            if ( this.smokeSpawner != null )
            {
                // Zeroing ExistTime keeps the spawner below its one-second check against a
                // sleeping body. Refreshing Duration to 8 every frame stops its countdown from
                // ever reaching zero while this listener runs.
                this.smokeSpawner.ExistTime = 0;
                this.smokeSpawner.Duration = 8f;
                if ( this.smokeSpawner.Finished )
                {
                    // Releasing the finished spawner lets the block below create a new one in the
                    // same update if the object is smoking again.
                    this.smokeSpawner = null;
                }
                else if ( !this.objectData.Fire.IsSmoking ) 
                { 
                    this.smokeSpawner.Finished = true; 
                }
            }

            if ( this.smokeSpawner == null && this.objectData.Fire.IsSmoking )
            {
                // CreateEffect returns a collection whose first element is cast to TraceSpawner.
                // The cast throws if that ID yields any other effect type.
                this.smokeSpawner = (TraceSpawner)EffectHandler.CreateEffect( "TR_SPR", Vector2.Zero, this.objectData.GameWorld, this.objectData.ObjectID, "TR_S", 8f )[ 0 ];
                this.objectData.GameWorld.GameEffects.Add( this.smokeSpawner );
            }

            // Same keep-alive and release steps as the smoke spawner above, this time driven by
            // IsBurning.
            if ( this.fireSpawner != null )
            {
                this.fireSpawner.ExistTime = 0;
                this.fireSpawner.Duration = 8f;
                if ( this.fireSpawner.Finished )
                {
                    this.fireSpawner = null;
                }
                else if ( !this.objectData.Fire.IsBurning ) 
                {
                    this.fireSpawner.Finished = true; 
                }
            }

            if ( this.fireSpawner == null && this.objectData.Fire.IsBurning )
            {
                this.fireSpawner = (TraceSpawner)EffectHandler.CreateEffect( "TR_SPR", Vector2.Zero, this.objectData.GameWorld, this.objectData.ObjectID, "FNDTRA", 8f )[ 0 ];
                this.objectData.GameWorld.GameEffects.Add( this.fireSpawner );
            }
        }

        public override void Draw( SpriteBatch spriteBatch ) { }
    }
}
