/*
 * Plays a named animation at a player's muzzle, turned along the weapon direction. Position and
 * rotation are read only once, in the constructor, so the flash stays where the muzzle was at that
 * moment. The effect finishes when its animation reports Finished. With a null or empty name there
 * is no animation, and Update never sets Finished.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    public class MuzzleFlashDynamic : BaseEffect
    {
        static Dictionary<string, Texture2D> m_muzzleSprites = new Dictionary<string, Texture2D>();

        private float rotation;
        private Player player;
        private BasicAnimation m_animation;

        public MuzzleFlashDynamic( Player plrOwner, string name )
        {
            if ( !string.IsNullOrEmpty( name ) )
            {
                this.m_animation = EffectAnimations.GetBasicAnimation( name );
            }

            this.player = plrOwner;
            if ( this.player != null )
            {
                Vector2 v;
                // The call fills WorldPosition and the direction v through out parameters.
                // Rotation is set only when it returns true, and otherwise stays 0.
                if ( this.player.GetWeaponInformation( Player.WeaponInformationType.MuzzlePosition, out this.WorldPosition, out v ) )
                {
                    // Y is negated to match the screen's downward Y axis. For example, v = (1,1)
                    // gives atan2(-1,1) = -π/4.
                    this.rotation = (float)Math.Atan2( -v.Y, v.X );
                }
            }
        }

        public override void Update( float elapsedSeconds )
        {
            if ( this.m_animation != null )
            {
                this.m_animation.Update( elapsedSeconds );
                this.Finished = this.m_animation.Finished;
            }
        }

        public override void Draw( SpriteBatch spriteBatch )
        {
            if ( this.m_animation != null )
            {
                // The camera zoom is passed as the scale, so the flash keeps its size relative to
                // the world.
                this.m_animation.Draw( spriteBatch, this.WorldPosition, Color.White, this.rotation, Camera.Zoom );
            }
        }

        public override void Dispose()
        {
            // Dropping the player reference keeps a disposed effect from holding on to the player.
            this.player = null;
            base.Dispose();
        }
    }
}
