/*
 * Tommygun bullet: the default constructor chooses the tommygun textures or the common fallbacks
 * and fixed properties, and Copy clones through the second constructor.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileTommygun : Projectile
	{
		public ProjectileTommygun()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletTommygun") ? Tiles.Textures.GetTexture("BulletTommygun") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletTommygunSlowmo") ? Tiles.Textures.GetTexture("BulletTommygunSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)5, 1200f, 11f, 6.5f, 6.5f, 0.01f, 6.5f, 12f, 0.35f);
		}

        public ProjectileTommygun(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// The clone shares this bullet's Properties and Visuals objects instead of reloading
        /// textures, then takes base values from this one.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileTommygun(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
