/*
 * A revolver bullet with fixed properties and revolver-specific textures, falling back to the
 * common bullet textures when those are missing. Movement, hits and drawing all come from the base
 * class.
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
    public class ProjectileRevolver : Projectile
    {
        public ProjectileRevolver()
        {
            this.Visuals =
                new ProjectileVisuals(
                    Textures.TextureExist("BulletRevolver") ? Textures.GetTexture("BulletRevolver") : ProjectileDatabase.BulletCommonTexture, 
                    Textures.TextureExist("BulletRevolverSlowmo") ? Textures.GetTexture("BulletRevolverSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture);
            // Built fresh by each parameterless construction.
            this.Properties = new ProjectileProperties(28, 1200.0f, 15.0f, 18.0f, 18.0f, 0.1f, 18f, 15, 0.4f);
        }

        public ProjectileRevolver(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv)
        {
        }

        /// <summary>
        /// Copies share this instance's properties and visuals and take position, velocity, owner
        /// and world from it.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile result = new ProjectileRevolver(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
