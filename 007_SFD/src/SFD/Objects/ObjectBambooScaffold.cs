/*
 * When a bamboo scaffold piece is destroyed, it breaks into loose bamboo-stick debris chosen by
 * its tile key. Each stick is placed at an offset from the scaffold and pushed outward in
 * proportion to that offset. It gets a random spin and takes on the scaffold's burning and smoking
 * state.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;

namespace SFD.Objects
{
    public class ObjectBambooScaffold : ObjectData
    {
        public ObjectBambooScaffold(ObjectDataStartParams startParams) : base(startParams) { }

        public override void OnDestroyObject()
        {
            // Debris is created only when the game owner is not a client. On a client this returns
            // without spawning anything.
            if(GameOwner == GameOwnerEnum.Client) { return; }
            switch(Tile.Key)
            {
                // Tile keys not listed in this switch fall through and spawn no debris.
                case "BAMBOOSCAFFOLD00B":
                    SpawnDebris("BambooStick00B", new Vector2(0, 0), (float)Math.PI * 0.5f);
                    break;
                case "BAMBOOSCAFFOLD00C":
                    SpawnDebris("BambooStick00C", new Vector2(0, 0), (float)Math.PI * 0.5f);
                    break;

                // The D piece yields four sticks: two offset 16 up and down with rotation pi/2,
                // and two at the centre crossed at -pi/4 and +pi/4.
                case "BAMBOOSCAFFOLD00D":
                    SpawnDebris("BambooStick00B", new Vector2(0, -16), (float)Math.PI * 0.5f);
                    SpawnDebris("BambooStick00C", new Vector2(0, 16), (float)Math.PI * 0.5f);
                    SpawnDebris("BambooStick00C", new Vector2(0, 0), (float)-Math.PI * 0.25f);
                    SpawnDebris("BambooStick00C", new Vector2(0, 0), (float)Math.PI * 0.25f);
                    break;
            }
        }

        protected void SpawnDebris(string tileID, Vector2 relativePosition, float rotation)
        {
            Vector2 spawnPosition = new Vector2(GetWorldPosition().X + relativePosition.X, GetWorldPosition().Y + relativePosition.Y);
            // The velocity is a tenth of the offset, so a stick at (0,-16) leaves at (0,-1.6).
            // Centred sticks get no linear velocity, only their random spin.
            Vector2 relativeLinearVelocity = relativePosition * 0.1f;
            float relativeAngularVelocity = Constants.RANDOM.NextFloat(-2.0f, 2.0f);
            SpawnObjectInformation info = new SpawnObjectInformation(GameWorld.CreateObjectData(tileID), spawnPosition, rotation, 1, relativeLinearVelocity, relativeAngularVelocity);
            // The debris inherits the scaffold's fire state at the moment of destruction, so a
            // burning scaffold drops burning sticks.
            info.FireBurning = Fire.IsBurning;
            info.FireSmoking = Fire.IsSmoking;
            GameWorld.CreateTile(info);
        }
    }
}
