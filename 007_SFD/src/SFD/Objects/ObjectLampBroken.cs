/*
 * Plays hit effects when a projectile strikes a broken lamp, on every side except the server. The
 * broken table lamp adds one coloured effect at the object itself, and every broken lamp plays an
 * effect at the projectile position.
 */
namespace SFD.Objects
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SFD;
    using SFD.Effects;
    using SFD.Projectiles;

    public class ObjectLampBroken : ObjectData
    {
        public ObjectLampBroken(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            base.ProjectileHit(projectile, e);
            if (base.GameOwner != GameOwnerEnum.Server)
            {
                if (base.Tile.Key == "TABLELAMP00_D")
                {
                    EffectHandler.PlayEffect("CL_H", this.GetWorldPosition(), base.GameWorld, new object[] { new Color(0xac, 0x7c, 0) });
                }
                EffectHandler.PlayEffect("EL", projectile.Position, base.GameWorld);
            }
        }
    }
}
