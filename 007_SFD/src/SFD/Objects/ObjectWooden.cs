/*
 * Breaks wooden furniture and crates into debris. Non-server owners play a break sound and a "W_P"
 * effect. Non-client owners spawn pieces chosen by MapObjectID. Crates have a 2% chance to drop
 * two paper stacks. Tables split into two mirrored halves. Every object drops two wood debris
 * pieces, and tables and chairs add a furniture piece and a chair leg. Most pieces go through the
 * SpawnObject helper, which places them at 4-unit grid offsets and randomises their angle and
 * velocity.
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
    public class ObjectWooden : ObjectData
    {
        public ObjectWooden(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("Break", this.GetWorldPosition(), this.GameWorld);
                SFD.Effects.EffectHandler.PlayEffect("W_P", this.GetWorldPosition(), this.GameWorld);
            }

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                if (this.MapObjectID == "CRATE00" || this.MapObjectID == "CRATE01")
                {
                    // NextDouble returns a value in [0, 1), so this branch runs on about 2% of
                    // crate breaks and then drops one stack on each side.
                    if (Constants.RANDOM.NextDouble() <= 0.02)
                    {
                        for (int x = -1; x <= 1; x += 2)
                        {
                            this.SpawnObject("PAPERSTACK00", x, 0);
                        }
                    }
                }

                SpawnObjectInformation soi;
                Vector2 linearVelocity;
                float angularVelocity;

                if (this.MapObjectID == "TABLE00")
                {
                    // The left half is thrown left with x velocity -3 to -2 and spins in [-2.5,
                    // 0]. The right half below is its mirror, with x velocity 2 to 3, spin in [0,
                    // 2.5] and face direction -1.
                    linearVelocity = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(-3f, -2f), 2f + (float)Constants.RANDOM.NextDouble() * 3f);
                    angularVelocity = Constants.RANDOM.NextFloat(-2.5f, 0f);
                    soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("DebrisTable00"), this.GetWorldPosition(new Vector2(-8f, 0f)), this.GetAngle(), 1, linearVelocity, angularVelocity);
                    this.GameWorld.CreateTile(soi);

                    linearVelocity = this.Body.GetLinearVelocity() + new Vector2(Constants.RANDOM.NextFloat(2f, 3f), 2f + (float)Constants.RANDOM.NextDouble() * 3f);
                    angularVelocity = Constants.RANDOM.NextFloat(0f, 2.5f);
                    soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData("DebrisTable00"), this.GetWorldPosition(new Vector2(8f, 0f)), this.GetAngle(), -1, linearVelocity, angularVelocity);
                    this.GameWorld.CreateTile(soi);
                }

                for (int x = -1; x <= 1; x += 2)
                {
                    this.SpawnObject("DebrisWood00", x, 0);
                }

                if (this.MapObjectID == "TABLE00" || this.MapObjectID == "CHAIR00" || this.MapObjectID == "TABLESMALL00")
                {
                    // These are at grid (-1, 1) and (-1, 2), which is (-4, 4) and (-4, 8) in local
                    // units.
                    this.SpawnObject("DebrisFurn00", -1, 1);
                    this.SpawnObject("ChairLeg", -1, 2);
                }
            }
        }

        /// <summary>
        /// x and y are grid steps of 4 units from the object's centre, so (1, 0) lands 4 units
        /// along local x. The piece gets the object's angle ±1 radian and face direction 1. Its
        /// velocity is 60% of the body's velocity plus a random x in [-2, 2] and a y of 2 to 4. Its
        /// spin is uniform in [-1.5, 1.5].
        /// </summary>
        private void SpawnObject(string name, int x, int y)
        {
            this.SpawnObject(name, this.GetWorldPosition(new Vector2(x * 4f, y * 4f)), this.GetAngle() + Constants.RANDOM.NextFloat(-1f, 1f), 1, this.Body.GetLinearVelocity() * 0.6f + new Vector2(Constants.RANDOM.NextFloat(-2f, 2f), 2f + (float)Constants.RANDOM.NextDouble() * 2f), (float)Constants.RANDOM.NextDouble() * 3f - 1.5f);
        }

        private void SpawnObject(string name, Vector2 worldPosition, float angle, short faceDirection, Vector2 linearVelocity, float angularVelocity)
        {
            SpawnObjectInformation soi = new SpawnObjectInformation(this.GameWorld.CreateObjectData(name), worldPosition, angle, faceDirection, linearVelocity, angularVelocity);
            this.GameWorld.CreateTile(soi);
        }
    }
}
