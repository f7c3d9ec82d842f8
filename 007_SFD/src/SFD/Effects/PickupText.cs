/*
 * A text label that rises from a world position, slows down, and ends after one second. The weapon
 * constructor builds its text from VisualText, adds an ammo suffix when needed, upper-cases the
 * result, and gives a distinct colour to the two infinite Colt IDs. The plain constructor uses the
 * given text as is. The text size is measured once and used as the centre origin when drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD.Effects
{
    public class PickupText : BaseEffect
    {
        private Color color = Color.Gray;
        float lifetime;
        float velocity;
        string pickupText;
        Vector2 textSize;

        public PickupText( WeaponItem weaponItem, bool isAmmo, Vector2 worldPosition )
        {
            this.CategoryLayer = 22;
            pickupText = weaponItem.BaseProperties.VisualText;
            if ( isAmmo )
            {
                if ( LanguageHelper.Exists( "items.Ammo" ) )
                {
                    // The localized template receives the weapon text as its argument. The English
                    // format below is used only when the key is missing.
                    pickupText = LanguageHelper.GetText( "items.Ammo", new string[]{ pickupText } );
                }
                else
                {
                    pickupText = string.Format( "{0} Ammo", pickupText );
                }
            }
            // Upper-casing comes after the suffix, so the whole label, ammo word included, is
            // upper case.
            pickupText = pickupText.ToUpper();
            // Only these two weapon IDs change the colour. Every other label stays gray.
            if ( weaponItem.BaseProperties.WeaponID == WeaponItemID.ColtInfinite || weaponItem.BaseProperties.WeaponID == WeaponItemID.ColtAkimboInfinite )
            {
                color = ColorCorrection.FromXNAToCustom( new Color( 184, 248, 24 ) );
            }
            velocity = 50f;
            WorldPosition = worldPosition;
            lifetime = 1;
            // The size is measured after the final text is known, because Draw halves it to centre
            // the label.
            textSize = Constants.MeasureString( Constants.Font1Outline, pickupText );
        }

        public PickupText( string text, Vector2 worldPosition )
        {
            this.CategoryLayer = 22;
            pickupText = text;
            velocity = 50f;
            WorldPosition = worldPosition;
            lifetime = 1;
            textSize = Constants.MeasureString( Constants.Font1Outline, pickupText );
        }

        public override void Update( float elapsedSeconds )
        {
            // A frame longer than 1/3 second makes the decay factor below negative. This check
            // then stops any reversed movement.
            if ( velocity > 0 )
            {
                WorldPosition.Y += elapsedSeconds * velocity;
            }
            lifetime -= elapsedSeconds;
            // The speed decays per frame. At 1/60 s the factor is 0.95, so 50 drops to 47.5.
            velocity *= ( 1 - elapsedSeconds * 3 );
            Finished = ( lifetime <= 0 );
        }

        public override void Draw( SpriteBatch spriteBatch )
        {
            // Square-rooting the zoom makes the text grow more slowly than the world. At zoom 4
            // the draw scale is 2 × 0.5 = 1.
            float zoomOffset = (float)Math.Sqrt( Camera.Zoom );
            Vector2 position = Camera.ConvertWorldToScreen( this.WorldPosition );

            Constants.DrawString( spriteBatch, Constants.Font1Outline, pickupText, position, this.color, 0f, textSize * 0.5f, zoomOffset * 0.5f, SpriteEffects.None, 0 );
        }
    }
}
