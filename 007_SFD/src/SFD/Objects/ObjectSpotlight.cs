/*
 * A spotlight fixture that starts rotated and, when destroyed, leaves a wreck and sparks.
 * Non-client owners spawn a "SpotlightWreck" tile in the same place and at the same angle, at
 * rest. Non-server owners play three "S_P" effects at random points within 4 units of the centre.
 */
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
    public class ObjectSpotlight : ObjectData
    {
        public ObjectSpotlight(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void Initialize()
        {
            // 0.5235988 radians is 30 degrees (pi/6). Initialize sets this starting rotation each
            // time the object is initialized.
            this.Body.Rotation = 0.5235988f;
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // The wreck faces direction 1 and gets zero linear and angular velocity, so it
                // starts at rest where the spotlight was.
                SpawnObjectInformation soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("SpotlightWreck"), this.GetWorldPosition(), this.GetAngle(), 1, Vector2.Zero, 0f);
                this.GameWorld.CreateTile(soi);
            }

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("S_P", EffectHandler.GetRandomPosition(this.GetWorldPosition(), 4f), this.GameWorld);
                EffectHandler.PlayEffect("S_P", EffectHandler.GetRandomPosition(this.GetWorldPosition(), 4f), this.GameWorld);
                EffectHandler.PlayEffect("S_P", EffectHandler.GetRandomPosition(this.GetWorldPosition(), 4f), this.GameWorld);
            }
        }
    }
}
