/*
 * Gives a destructible reinforced glass pane its behaviour. On clients and in single player it
 * moves to later animation frames as health drops. When it is destroyed, the server or
 * single-player side throws one glass shard and breaks every reinforced glass pane close to it.
 * Dispose stops updates before handing over to the base.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Projectiles;
using SFD.Objects;
using Box2D.XNA;

namespace SFD.Objects
{
    public class ObjectReinforcedGlass : ObjectDestructible
    {
        private int m_lastFrame = -1;
        public bool DoPlayGlassBreakSound = true;

        public ObjectReinforcedGlass(ObjectDataStartParams startParams, string replacementID, params string[] debrisIDs)
            : base(startParams, replacementID, debrisIDs)
        {
        }

        #region Update Cycle

        public override void Initialize()
        {
            // Frame changes are only visual, so a dedicated server never registers for updates.
            if (GameOwner != GameOwnerEnum.Server)
            {
                EnableUpdateObject();
            }
        }

        public override void OnDestroyObject()
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                //Create a shard
                ObjectData objectData = this.GameWorld.CreateObjectData("GlassShard00A");
                // The shard takes the pane's velocity plus a random push of up to 2 sideways and 2
                // to 4 upward. It is tilted up to one radian from the pane and spins between -1.5
                // and 1.5.
                SpawnObjectInformation soi = new SpawnObjectInformation(objectData,
                    GetWorldPosition(),
                    GetAngle() + Constants.RANDOM.NextFloat(-1f, 1f),
                    1,
                    Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 2f + (float)Constants.RANDOM.NextDouble() * 2f),
                    (float)Constants.RANDOM.NextDouble() * 3.0f - 1.5f);

                this.GameWorld.CreateTile(soi);

                //Check if touching other glass panes and destroy them.
                AABB info;
                Vector2 pos = Body.GetPosition();
                // The query box reaches 4.5 world units from the pane's centre in each direction,
                // so it is 9 units square, converted to Box2D units.
                float val = Converter.WorldToBox2D(4.5f);
                Vector2 dist = new Vector2(val, val);
                info.lowerBound = pos - dist;
                info.upperBound = pos + dist;

                Body.GetWorld().QueryAABB((fixture) =>
                {
                    if (!fixture.IsSensor() && fixture.GetUserData() != null)
                    {
                        ObjectData data = ObjectData.Read(fixture);
                        // Fixtures whose tile key starts with the reinforced glass prefix are
                        // broken too, with their break sound flag cleared first; the cast relies
                        // on that prefix belonging to this class.
                        if (data.Tile.Key.StartsWith("REINFORCEDGLASS"))
                        {
                            ((ObjectReinforcedGlass)data).DoPlayGlassBreakSound = false;
                            data.Destroy();
                        }
                    }
                    // Returning true keeps the query going, so every overlapping pane is reached.
                    return true;
                }, ref info);
            }
        }

        public override void UpdateObject(float ms)
        {
            // Below 45% health frame 2 is shown and below 90% frame 1; otherwise the current frame
            // is left as it is. At 60% health, for example, frame 1 is shown.
            if (Health.Fullness < 0.45f)
            {
                CurrentAnimation.SetFrame(2);
            }
            else if (Health.Fullness < 0.9f)
            {
                CurrentAnimation.SetFrame(1);
            }
        }

        #endregion Update Cycle

        #region Dispose

        public override void Dispose()
        {
            DisableUpdateObject();
            base.Dispose();
        }

        #endregion Dispose
    }
}
