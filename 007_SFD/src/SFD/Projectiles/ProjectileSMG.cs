/*
 * An SMG bullet with fixed properties and SMG-specific textures, falling back to the common bullet
 * textures when those are missing. Movement, hits and drawing all come from the base class.
 */
using System.Web;
using SFD.Tiles;
using SFD.States;
using SFD.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD.Projectiles
{
    public class ProjectileSMG : Projectile
    {
        public ProjectileSMG()
        {
            this.Visuals =
                new ProjectileVisuals(
                    Textures.TextureExist("BulletSMG") ? Textures.GetTexture("BulletSMG") : ProjectileDatabase.BulletCommonTexture, 
                    Textures.TextureExist("BulletSMGSlowmo") ? Textures.GetTexture("BulletSMGSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture);
            this.Properties = new ProjectileProperties(30, 1200.0f, 10.0f, 6f, 6, 0.01f, 6f, 12, 0.35f);
        }

        /// <summary>
        /// The base constructor resets hit state and sets StrengthLeft from the given properties'
        /// Strength.
        /// </summary>
        public ProjectileSMG(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv)
        {
        }

        public override Projectile Copy()
        {
            Projectile result = new ProjectileTommygun(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
