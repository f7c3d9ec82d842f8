/*
 * When destroyed on any non-client owner, a bottle spawns a broken-bottle object. It then lets the
 * small-glass base play its break effect and sound.
 */
using Box2D.XNA;
using SFD.Tiles;
using SFD.Effects;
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
    public class ObjectBottle : ObjectGlassSmall
    {
        public ObjectBottle(ObjectDataStartParams startParams) : base(startParams) { }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                ObjectData data = GameWorld.CreateObjectData("BOTTLE00BROKEN");

                // The broken piece starts at the bottle's position and angle, with up to ±1 radian
                // of angle jitter. It is launched with a horizontal speed in [-2, 2] and a
                // vertical speed of 5, and spins at up to ±12.
                SpawnObjectInformation itemSpawn = new SpawnObjectInformation(data, this.GetWorldPosition(), this.GetAngle() + Constants.RANDOM.NextFloat(-1f, 1f), 1, new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 5), Constants.RANDOM.NextFloat(-12f, 12f));
                itemSpawn.SpawnType = GetCurrentSpawnType();
                GameWorld.CreateTile(itemSpawn);
            }

            base.OnDestroyObject();
        }
    }
}
