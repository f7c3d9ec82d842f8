/*
 * Breakable glass panes and wooden lattices, whose replacement ID is the object ID plus _D. When
 * one is destroyed, a non-client owner spawns one shard or wood-debris piece. It then destroys
 * every glass sheet or lattice whose fixture overlaps a square around this pane, muting their
 * break sound first.
 */
using System;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using Microsoft.Xna.Framework;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace SFD.Objects
{
    public class ObjectGlass : ObjectDestructible
    {
        public bool DoPlayGlassBreakSound = true;
        public ObjectGlass(ObjectDataStartParams startParams) : base(startParams, startParams.ObjectID + "_D") { }

        public override void Initialize()
        {
            // Diving into the pane or staggering against it breaks it.
            this.BreakOnDive = true;
            this.BreakOnStagger = true;
        }
        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                string tileKey;
                SFDRandom random = Constants.RANDOM;

                // Lattice keys yield wood debris; every other key yields a glass shard.
                if (this.Tile.Key.StartsWith("WOODLATTICE")) { tileKey = "WoodDebris00A"; }
                else { tileKey = "GlassShard00A"; }

                // The debris keeps the pane's velocity, plus a horizontal kick in [-2, 2] and an
                // upward kick in [2, 4).
                SpawnObjectInformation itemSpawn = new SpawnObjectInformation(GameWorld.CreateObjectData(tileKey), this.GetWorldPosition(), this.GetAngle() +
                    random.NextFloat(-1f, 1f), 1, this.Body.GetLinearVelocity() + new Vector2(random.NextFloat(-2f, 2f), (2f + random.NextFloat(0.0f, 1.0f) * 2)),
                    random.NextFloat(-1.5f, 1.5f));
                GameWorld.CreateTile(itemSpawn);

                Vector2 pos = Body.GetPosition();
                // Keys ending in B or C use a half-width of 8.5 world units and others use 4.5, so
                // GLASSSHEET00B queries a 17 by 17 box.
                float x = (Tile.Key.EndsWith("B") || Tile.Key.EndsWith("C")) ? Converter.WorldToBox2D(8.5f) : Converter.WorldToBox2D(4.5f);
                Vector2 b = new Vector2(x, x);

                AABB aabb;
                aabb.lowerBound = pos - b;
                aabb.upperBound = pos + b;

                Body.GetWorld().QueryAABB((fixture) =>
                {
                    // Sensors and fixtures without user data are skipped, so ObjectData.Read only
                    // sees fixtures carrying data.
                    if (!fixture.IsSensor() && fixture.GetUserData() != null)
                    {
                        ObjectData o = ObjectData.Read(fixture);

                        // Matching objects are cast to ObjectGlass, so any tile with these
                        // prefixes must be of this type or the cast throws.
                        if (o.Tile.Key.StartsWith("GLASSSHEET00") || o.Tile.Key.StartsWith("WOODLATTICE"))
                        {
                            ((ObjectGlass)o).DoPlayGlassBreakSound = false;
                            o.Destroy();
                        }
                    }
                    // Returning true keeps the query going over every overlapping fixture.
                    return true;
                }, ref aabb);
            }
        }
    }
}
