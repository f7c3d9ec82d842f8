/*
 * A silenced Uzi bullet with fixed properties and its own textures, falling back to the common
 * bullet textures when those are missing. Movement, hits and drawing all come from the base class.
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
    public class ProjectileSilencedUzi : Projectile
    {
        public ProjectileSilencedUzi()
        {
            this.Visuals =
                new ProjectileVisuals(
                    Textures.TextureExist("BulletSilencedUzi") ? Textures.GetTexture("BulletSilencedUzi") : ProjectileDatabase.BulletCommonTexture,
                    Textures.TextureExist("BulletSilencedUziSlowmo") ? Textures.GetTexture("BulletSilencedUziSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture);

            this.Properties = new ProjectileProperties(40, 1200.0f, 10.0f, 4.25f, 4.25f, 0.01f, 4f, 10, 0.35f);
        }

        /// <summary>
        /// The base constructor resets hit state and sets StrengthLeft from the given properties'
        /// Strength.
        /// </summary>
        public ProjectileSilencedUzi(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv)
        {
        }

        /// <summary>
        /// Copies share this instance's properties and visuals and take position, velocity, owner
        /// and world from it.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile result = new ProjectileSilencedUzi(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
