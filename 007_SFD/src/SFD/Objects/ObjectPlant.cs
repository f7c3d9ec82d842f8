/*
 * Reacts to plants being shot or destroyed. Every projectile hit plays a TEAM_3-coloured effect at
 * the impact point off the server. Only the XMASTREE tile does anything on destruction: effects
 * and sound off the server, and a spawned "_D" tile templated from this object off the client.
 */
namespace SFD.Objects
{
    using Microsoft.Xna.Framework;
    using SFD;
    using SFD.Effects;
    using SFD.Projectiles;

    public class ObjectPlant : ObjectData
    {
        public ObjectPlant(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void OnDestroyObject()
        {
            if (base.Tile.Key == "XMASTREE")
            {
                if (base.GameOwner != GameOwnerEnum.Server)
                {
                    EffectHandler.PlayEffect("EXP", this.GetWorldPosition(), base.GameWorld);
                    EffectHandler.PlayEffect("EL", this.GetWorldPosition(), base.GameWorld);
                    SoundHandler.PlaySound("Break", base.GameWorld);
                }
                if (base.GameOwner != GameOwnerEnum.Client)
                {
                    // The template is built from this object, so the broken tile takes its place
                    // in the world.
                    SpawnObjectInformation startParams = SpawnObjectInformation.CreateTemplate(this, base.Tile.Key + "_D");
                    base.GameWorld.CreateTile(startParams);
                }
            }
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            base.ProjectileHit(projectile, e);
            if (base.GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("CL_H", projectile.Position, base.GameWorld, new object[] { Constants.COLORS.TEAM_3 });
            }
        }
    }
}
