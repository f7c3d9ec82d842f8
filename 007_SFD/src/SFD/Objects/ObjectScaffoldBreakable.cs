/*
 * Breaks bamboo scaffold pieces. When one is destroyed it plays a sound on non-server owners. On
 * non-client owners it spawns debris that depends on the tile key, then destroys nearby scaffold
 * pieces found by a physics box query. DestroyNearby builds an axis-aligned box around the body,
 * converts the world-unit extents to Box2D units, and destroys every non-sensor, non-player object
 * in that box whose tile key matches.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Code;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.States;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectScaffoldBreakable : ObjectData
    {
        public ObjectScaffoldBreakable(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void OnDestroyObject()
        {
            // Sound is presentation only, so it is skipped where GameOwner is Server. Debris and
            // destruction below are skipped where it is Client, so an owner that is neither does
            // both.
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("Break", this.GetWorldPosition(), this.GameWorld);
            }

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                #region Debris
                // A platform spawns four wood debris pieces at the corners (±8, ±8) from its
                // centre. Each piece inherits the body's velocity plus a random x push in [-2, 2]
                // and an upward y of 2 to 4.
                if (this.Tile.Key == "BAMBOOSCAFFOLDPLATFORM")
                {
                    for (int x = -1; x <= 1; x += 2)
                    {
                        for (int y = -1; y <= 1; y += 2)
                        {
                            Vector2 linearVelocity = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 2f + (float)Constants.RANDOM.NextDouble() * 2f);
                            float angularVelocity = Constants.RANDOM.NextFloat(-1.5f, 1.5f);

                            SpawnObjectInformation soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("DebrisWood00"), this.GetWorldPosition(new Vector2(x * 8f, y * 8f)), this.GetAngle() + Constants.RANDOM.NextFloat(-1f, 1f), 1, linearVelocity, angularVelocity);
                            this.GameWorld.CreateTile(soi);
                        }
                    }
                }

                // The larger scaffold splits into three sticks: one at -16 and one at +16 along
                // its local x, and one at the centre turned a quarter of pi from the scaffold's
                // angle.
                if (this.Tile.Key == "BAMBOOSCAFFOLD01")
                {
                    Vector2 linearVelocity = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 2f + (float)Constants.RANDOM.NextDouble() * 2f);
                    float angularVelocity = Constants.RANDOM.NextFloat(-1.5f, 1.5f);
                    SpawnObjectInformation soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("BAMBOOSCAFFOLDStick"), this.GetWorldPosition(new Vector2(-16f, 0f)), this.GetAngle(), 1, linearVelocity, angularVelocity);
                    this.GameWorld.CreateTile(soi);

                    linearVelocity = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 2f + (float)Constants.RANDOM.NextDouble() * 2f);
                    angularVelocity = Constants.RANDOM.NextFloat(-1.5f, 1.5f);
                    soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("BAMBOOSCAFFOLDStick"), this.GetWorldPosition(new Vector2(16f, 0f)), this.GetAngle());
                    this.GameWorld.CreateTile(soi);

                    linearVelocity = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 2f + (float)Constants.RANDOM.NextDouble() * 2f);
                    angularVelocity = Constants.RANDOM.NextFloat(-1.5f, 1.5f);
                    soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("BAMBOOSCAFFOLDStick"), this.GetWorldPosition(new Vector2(0f, 0f)), (float)(this.GetAngle() - Math.PI / 4.0));
                    this.GameWorld.CreateTile(soi);
                }
                #endregion
                #region Bamboo
                // Sets the reach of the destruction. Plain scaffold reaches 6.5 units up and down
                // and BAMBOOSCAFFOLD01 reaches 12.5, while left and right stay at 4. Platforms are
                // searched above only, because their down extent is 0.
                float dist = 6.5f;
                if (this.Tile.Key == "BAMBOOSCAFFOLD01")
                {
                    dist = 12.5f;
                }
                this.DestroyNearby("BAMBOOSCAFFOLD00", dist, dist, 4f, 4f);
                this.DestroyNearby("BAMBOOSCAFFOLD01", dist, dist, 4f, 4f);

                this.DestroyNearby("BAMBOOSCAFFOLDPLATFORM", dist, 0f, 4f, 4f);

                #endregion

            }
        }

        /// <summary>
        /// The parameters are the up, down, left and right reach in world units, measured from the
        /// body's position. The box runs from position - (l, d) to position + (r, u) after
        /// conversion to Box2D units.
        /// </summary>
        private void DestroyNearby(string key, float u, float d, float l, float r)
        {
            AABB aabb;
            Vector2 position = this.Body.GetPosition();

            float pu = Converter.WorldToBox2D(u);
            float pd = Converter.WorldToBox2D(d);
            float pl = Converter.WorldToBox2D(l);
            float pr = Converter.WorldToBox2D(r);

            aabb.lowerBound = position - new Vector2(pl, pd);
            aabb.upperBound = position + new Vector2(pr, pu);

            this.Body.GetWorld().QueryAABB(delegate(Fixture fixture)
            {
                if (!fixture.IsSensor())
                {
                    // Fixtures without user data carry no ObjectData, so they are skipped before
                    // ObjectData.Read.
                    if (fixture.GetUserData() != null)
                    {
                        ObjectData data = ObjectData.Read(fixture);

                        if (!data.IsPlayer)
                        {
                            if (data.Tile.Key == key)
                            {
                                data.Destroy();
                            }
                        }
                    }
                }

                // Returning true keeps the query going, so every matching fixture in the box is
                // visited, not just the first.
                return true;
            }, ref aabb);
        }
    }
}
