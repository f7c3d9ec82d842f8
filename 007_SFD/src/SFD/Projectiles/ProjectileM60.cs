/*
 * M60 bullet with its own texture pair when present, common bullet textures otherwise, and fixed
 * properties; the second constructor lets Copy reuse an existing bullet's settings.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileM60 : Projectile
	{
		public ProjectileM60()
			: base()
		{
			// Normal and slow-motion textures are checked separately, so one can fall back while
			// the other does not.
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletM60") ? Tiles.Textures.GetTexture("BulletM60") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletM60Slowmo") ? Tiles.Textures.GetTexture("BulletM60Slowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)6, 1200f, 20f, 8f, 16f, 0.01f, 8f, 15f, 0.45f);
		}

        public ProjectileM60(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        public override Projectile Copy()
        {
            Projectile project = new ProjectileM60(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
