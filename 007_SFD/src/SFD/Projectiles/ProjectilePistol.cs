/*
 * Pistol bullet: the default constructor picks the pistol textures or common fallbacks and fixed
 * properties, while Copy goes through the second constructor to skip texture lookups.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectilePistol : Projectile
	{
		public ProjectilePistol()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletPistol") ? Tiles.Textures.GetTexture("BulletPistol") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletPistolSlowmo") ? Tiles.Textures.GetTexture("BulletPistolSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)24, 1200f, 10f, 8f, 8f, 0.05f, 8f, 10f, 0.4f);
		}
        
        public ProjectilePistol(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// The clone reuses this instance's Properties and Visuals objects rather than copies of
        /// them, then takes the base state.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectilePistol(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
