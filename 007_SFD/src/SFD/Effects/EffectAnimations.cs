/*
 * Keeps a list of named sprite-sheet animations that Load builds once and GetBasicAnimation looks
 * up by name. Load must run before any lookup, because the list is only created there. Names are
 * upper-cased both when added and when looked up, so lookups ignore case, and a repeated name
 * throws during Load. A lookup returns pair.Value.Copy() rather than the stored entry. An unknown
 * name logs a warning and returns a fallback animation, so callers never get null back.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SFD.Effects
{
    public static class EffectAnimations
    {
        /// <summary>
        /// Pairs of upper-cased name and animation, scanned in order on every add and lookup, so
        /// each scan takes longer as the list grows. The field is null until Load runs.
        /// </summary>
        private static List<KeyValuePair<string, BasicAnimation>> animations;

        public static void Load()
        {
            // A fresh list means a second Load call replaces all earlier entries instead of
            // failing on duplicate names.
            animations = new List<KeyValuePair<string, BasicAnimation>>();

            // Arguments are the lookup name, texture sheet name, frame width, frame height, frames
            // per second, draw origin and loop flag. Here the origin (8,8) is half of the 16x16
            // frame, which puts the origin at the frame centre.
            AddAnimation( "explosion1", "explosion1", 16, 16, 24f, new Vector2( 8f, 8f ), false );
            AddAnimation( "Explo1", "Explo1", 24, 24, 24f, new Vector2( 12f, 12f ), false );
            AddAnimation( "Explo2", "Explo2", 24, 24, 24f, new Vector2( 12f, 12f ), false );
            AddAnimation( "Explo3", "Explo3", 24, 24, 24f, new Vector2( 12f, 12f ), false );
            // The origin (5,20) is half the width and the full height of a 10x20 frame, which puts
            // it at the bottom centre.
            AddAnimation( "Ember", "Ember", 10, 20, 24f, new Vector2( 5f, 20f ), true );
            // The lookup name differs from the sheet name, so callers must ask for "Chunk1" and
            // not the sheet name.
            AddAnimation( "Chunk1", "StoneChunkFrames", 8, 8, 24f, new Vector2( 4f, 4f ), true );


            // Muzzle flashes put the origin at x 0, the left edge, at mid height, and run at 48
            // fps, twice the rate of most entries.
            AddAnimation( "MuzzleFlashS", "MuzzleFlashS", 16, 16, 48f, new Vector2( 0f, 8f ), false );
            AddAnimation( "MuzzleFlashM", "MuzzleFlashM", 16, 16, 48f, new Vector2( 0f, 8f ), false );
            AddAnimation( "MuzzleFlashL", "MuzzleFlashL", 16, 16, 48f, new Vector2( 0f, 8f ), false );
            AddAnimation( "MuzzleFlashAssaultRifle", "MuzzleFlashAssaultRifle", 24, 24, 48f, new Vector2( 0f, 12f ), false );
            AddAnimation( "MuzzleFlashShotgun", "MuzzleFlashShotgun", 24, 16, 48f, new Vector2( 0f, 8f ), false );
            // Unlike the other flashes, the bazooka origin (28,8) sits at the centre of its
            // 56-wide frame.
            AddAnimation( "MuzzleFlashBazooka", "MuzzleFlashBazooka", 56, 16, 24f, new Vector2( 28f, 8f ), false );


            AddAnimation( "Sparks1", "Sparks1", 24, 24, 24f, new Vector2( 12f, 12f ), false );
            AddAnimation( "Sparks2", "Sparks2", 24, 24, 24f, new Vector2( 12f, 12f ), false );
            AddAnimation( "Sparks3", "Sparks3", 24, 24, 24f, new Vector2( 12f, 12f ), false );

            AddAnimation( "electric1", "electric1", 16, 16, 12f, new Vector2( 8f, 8f ), false );
            AddAnimation( "electric2", "electric2", 16, 16, 12f, new Vector2( 8f, 8f ), false );
            AddAnimation( "electric3", "electric3", 16, 16, 12f, new Vector2( 8f, 8f ), false );

            AddAnimation( "impact", "impact", 16, 16, 30f, new Vector2( 8f, 8f ), false );
            AddAnimation( "smack", "smack", 16, 16, 30f, new Vector2( 8f, 8f ), false );
            AddAnimation( "block", "block", 16, 16, 30f, new Vector2( 8f, 8f ), false );

            AddAnimation( "splatter1", "splatter1", 16, 16, 24f, new Vector2( 8f, 8f ), false );
            AddAnimation( "splatter2", "splatter2", 16, 16, 24f, new Vector2( 8f, 8f ), false );
            AddAnimation( "splatter3", "splatter3", 16, 16, 24f, new Vector2( 8f, 8f ), false );

            AddAnimation( "splash", "splash", 16, 16, 12f, new Vector2( 8f, 8f ), false );

            AddAnimation( "paper", "paper", 16, 16, 6f, new Vector2( 8f, 8f ), true );
            AddAnimation( "shred", "shred", 16, 16, 12f, new Vector2( 8f, 8f ), true );

            AddAnimation( "Gleam", "Gleam", 16, 16, 12f, new Vector2( 8f, 8f ), false );

            AddAnimation( "Gib1", "Gib1", 24, 32, 12f, new Vector2( 12f, 16f ), false );
            AddAnimation( "Gib2", "Gib2", 24, 32, 12f, new Vector2( 12f, 16f ), false );
            AddAnimation( "Gib3", "Gib3", 24, 32, 12f, new Vector2( 12f, 16f ), false );

            // This is registered as "FireBig" but reads the "FireBig1" sheet.
            AddAnimation( "FireBig", "FireBig1", 16, 16, 24f, new Vector2( 8f, 8f ), true );
            AddAnimation( "Fire1", "Fire1", 16, 16, 16f, new Vector2( 8f, 12f ), false );
            AddAnimation( "Fire2", "Fire2", 16, 16, 16f, new Vector2( 8f, 12f ), false );
            AddAnimation( "Fire3", "Fire3", 16, 16, 16f, new Vector2( 8f, 12f ), false );


            AddAnimation( "BulletTraceSlomo1", "BulletTraceSlomo1", 8, 12, 24f, new Vector2( 4f, 6f ), false );
            // The origin y of 24 equals the frame height, so the splash is anchored at its bottom
            // edge.
            AddAnimation( "AcidSplash1", "AcidSplash1", 24, 24, 24f, new Vector2( 12f, 24f ), false );
            AddAnimation( "WaterSplash1", "WaterSplash1", 24, 24, 24f, new Vector2( 12f, 24f ), false );
        }

        private static void AddAnimation( string name, string sheetName, int frameWidth, int frameHeight, float fps, Vector2 origin, bool loops )
        {
            // Upper-casing here and in GetBasicAnimation is what makes names match regardless of
            // case.
            name = name.ToUpper();
            foreach ( KeyValuePair<string, BasicAnimation> pair in animations )
            {
                if ( pair.Key == name )
                {
                    throw new System.Exception( "Error: EffectAnimations.AddAnimation() failed - An animation with name '" + name + "' already exist." );
                }
            }
            // The texture is fetched by sheet name once, at registration.
            BasicAnimation tempBasicAnimation = new BasicAnimation( Tiles.Textures.GetTexture( sheetName ), true, frameWidth, frameHeight, fps, origin, loops );
            animations.Add( new KeyValuePair<string, BasicAnimation>( name, tempBasicAnimation ) );
        }

        public static BasicAnimation GetBasicAnimation( string name )
        {
            // "paper" becomes "PAPER", which matches the key stored by Load.
            name = name.ToUpper();
            foreach ( KeyValuePair<string, BasicAnimation> pair in animations )
            {
                if ( pair.Key == name ) return pair.Value.Copy();
            }

            // The warning repeats on every failed lookup, because nothing about the miss is
            // cached.
            ConsoleOutput.ShowMessage( ConsoleOutputType.Warning, "GetBasicAnimation could not find animation " + name );
            return new BasicAnimation( Tiles.Textures.GetTexture( "none" ), false, 1, 1, 0f, Vector2.Zero, 1, false );
        }
    }
}
