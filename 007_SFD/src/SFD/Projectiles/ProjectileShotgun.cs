/*
 * Shotgun pellet: the default constructor picks the shotgun textures, or common fallbacks for any
 * that are missing, and fixed properties; Copy clones through the second constructor.
 */
using Microsoft.Xna.Framework;

namespace SFD.Projectiles
{
	public class ProjectileShotgun : Projectile
	{
		public ProjectileShotgun()
			: base()
		{
			this.Visuals = new ProjectileVisuals((Tiles.Textures.TextureExist("BulletShotgun") ? Tiles.Textures.GetTexture("BulletShotgun") : ProjectileDatabase.BulletCommonTexture), (Tiles.Textures.TextureExist("BulletShotgunSlowmo") ? Tiles.Textures.GetTexture("BulletShotgunSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture));
			this.Properties = new ProjectileProperties((short)2, 1200f, 10f, 3.7f, 8f, 0f, 3.7f, 18f, 0.2f);
		}

        public ProjectileShotgun(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        { }

        /// <summary>
        /// The clone shares this pellet's Properties and Visuals objects, so no textures are looked
        /// up, then copies base state.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileShotgun(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
	}
}
