/*
 * Uzi bullet: the Uzi texture pair, with common bullet textures for any missing entry, and fixed
 * properties; the second constructor lets Copy skip texture lookups.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileUzi : Projectile
	{
		public ProjectileUzi()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletUzi") ? Tiles.Textures.GetTexture("BulletUzi") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletUziSlowmo") ? Tiles.Textures.GetTexture("BulletUziSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)12, 1200f, 10f, 4.5f, 4.5f, 0.01f, 5f, 10f, 0.35f);
		}

        public ProjectileUzi(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// The clone reuses this bullet's Properties and Visuals objects, then copies base state.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileUzi(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
