/*
 * Carbine bullet: the default constructor uses the BulletCarbine texture pair, falling back to the
 * shared common bullet textures for whichever is missing, plus fixed properties; Copy clones
 * through the second constructor.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileCarbine : Projectile
	{
		public ProjectileCarbine()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletCarbine") ? Tiles.Textures.GetTexture("BulletCarbine") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletCarbineSlowmo") ? Tiles.Textures.GetTexture("BulletCarbineSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)23, 1200f, 12f, 9f, 9f, 0.1f, 9f, 15f, 0.4f);
		}

        public ProjectileCarbine(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// The clone shares this bullet's Properties and Visuals objects instead of reloading
        /// textures, then takes base state.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileCarbine(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
