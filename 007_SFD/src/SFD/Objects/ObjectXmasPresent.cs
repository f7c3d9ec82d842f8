/*
 * Defines a breakable present tile. A projectile hit runs the base handling and, off the server,
 * plays an effect. Destruction plays a sound and effects off the server, then replaces the present
 * with one object drawn from a fixed list of tile names. Only non-client owners create that
 * replacement, and only they set a hidden boolean property at finalization.
 */
using Microsoft.Xna.Framework.Graphics;
using SFD.Effects;
using SFD.Projectiles;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace SFD.Objects
{
    /// <summary>
    /// An object data class of the Xmas Present tile.
    /// </summary>
    public class ObjectXmasPresent : ObjectData
    {
        /// <summary>
        /// Creates an instance of the Xmas Present object data.
        /// </summary>
        /// <param name="startParams">The start parameters for the object data.</param>
        public ObjectXmasPresent(ObjectDataStartParams startParams) : base(startParams) { }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // Base handling runs first, and the effect is added on top of it.
            base.ProjectileHit(projectile, e);
            if (GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("W_P", GetWorldPosition(), GameWorld);
            }
        }

        public override void SetProperties()
        {
            // Registers the hidden flag so FinalizeProperties can later set its value.
            Properties.Add(ObjectPropertyID.Common_hidden_bool_01, ObjectPropertyID.NONE);
        }

        public override void FinalizeProperties()
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                // The flag becomes true when the random draw is at least 0.75 and false otherwise.
                if (Constants.RANDOM.NextFloat() >= 0.75f)
                {
                    Properties.Get(ObjectPropertyID.Common_hidden_bool_01).Value = true;
                }
                else
                {
                    Properties.Get(ObjectPropertyID.Common_hidden_bool_01).Value = false;
                }
            }
        }

        public override void OnDestroyObject()
        {
            if (GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("break", GetWorldPosition(), GameWorld);
                EffectHandler.PlayEffect("W_P", GetWorldPosition(), GameWorld);
                EffectHandler.PlayEffect("CL_H", GetWorldPosition(), GameWorld, new Color(248, 216, 120));
            }

            // WpnMineThrown fills four of the 19 slots, so it counts four times in the draw.
            string[] weaponTileNames = new string[19];
            weaponTileNames[0] = "GasMask00";
            weaponTileNames[1] = "Boot00";
            weaponTileNames[2] = "Helmet00";
            weaponTileNames[3] = "CrabCan00";
            weaponTileNames[4] = "MoneyClip00";
            weaponTileNames[5] = "Padlock00_D";
            weaponTileNames[6] = "Monitor00_D";
            weaponTileNames[7] = "MetalBucket00";
            weaponTileNames[8] = "Bottle00";
            weaponTileNames[9] = "Cup00";
            weaponTileNames[10] = "GlassShard00A";
            weaponTileNames[11] = "CashRegister00";
            weaponTileNames[12] = "Gascan00";
            weaponTileNames[13] = "PropaneTank";
            weaponTileNames[14] = "Giblet04";
            weaponTileNames[15] = "WpnMineThrown";
            weaponTileNames[16] = "WpnMineThrown";
            weaponTileNames[17] = "WpnMineThrown";
            weaponTileNames[18] = "WpnMineThrown";

            // The drawn value is used directly as an array index, so it must fall within 0 to 18.
            int index = Constants.RANDOM.Next(0, weaponTileNames.Length);
            string name = weaponTileNames[index];

            // The selection runs on every owner, but SpawnReplacement creates nothing on clients.
            SpawnReplacement(name);
        }

        protected void SpawnReplacement(string tileID)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                SpawnObjectInformation spawnInfo = new SpawnObjectInformation
                    (
                        GameWorld.CreateObjectData(tileID),
                        GetWorldPosition(),
                        (tileID == "WpnMineThrown") ? 0.0f : GetAngle(),
                        FaceDirection,
                        Body.GetLinearVelocity(),
                        Body.GetAngularVelocity()
                    );
                // Joints attached to the present are kept for the new object, which also inherits
                // colours, facing and both velocities.
                spawnInfo.PreserveJointsFromObjectID = ObjectID;
                spawnInfo.Colors = ColorsCopy;
                GameWorld.CreateTile(spawnInfo);
            }
        }
    }
}
