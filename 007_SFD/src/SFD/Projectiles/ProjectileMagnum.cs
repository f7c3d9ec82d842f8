/*
 * Magnum bullet: loads the BulletMagnum textures or the common fallbacks and sets fixed
 * properties; Copy builds a clone from the same Properties and Visuals objects.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileMagnum : Projectile
	{
		public ProjectileMagnum()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletMagnum") ? Tiles.Textures.GetTexture("BulletMagnum") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletMagnumSlowmo") ? Tiles.Textures.GetTexture("BulletMagnumSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)1, 1300f, 75f, 25f, 50f, 0.5f, 35f, 35f, 0.55f);
		}

        public ProjectileMagnum(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// No textures are looked up here; the clone shares this bullet's Properties and Visuals,
        /// then copies base values.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileMagnum(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
