/*
 * Sniper bullet: the BulletSniper texture pair, with the common bullet textures filling in
 * whichever is missing, and fixed properties; Copy builds a clone without new texture lookups.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileSniper : Projectile
	{
		public ProjectileSniper()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletSniper") ? Tiles.Textures.GetTexture("BulletSniper") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletSniperSlowmo") ? Tiles.Textures.GetTexture("BulletSniperSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)9, 1500f, 125f, 30f, 60f, 0.75f, 45f, 60f, 0.65f);
		}

        public ProjectileSniper(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// The clone is built around this bullet's own Properties and Visuals objects, then given
        /// its base values.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileSniper(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
