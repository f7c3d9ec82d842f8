/*
 * A silenced pistol bullet with fixed properties and its own textures, falling back to the common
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
    public class ProjectileSilencedPistol : Projectile
    {
        public ProjectileSilencedPistol()
        {
            this.Visuals =
                new ProjectileVisuals(
                    Textures.TextureExist("BulletSilencedPistol") ? Textures.GetTexture("BulletSilencedPistol") : ProjectileDatabase.BulletCommonTexture, 
                    Textures.TextureExist("BulletSilencedPistolSlowmo") ? Textures.GetTexture("BulletSilencedPistolSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture);
            this.Properties = new ProjectileProperties(39, 1200.0f, 10.0f, 7.5f, 7.5f, 0.05f, 7.0f, 10, 0.4f);
        }

        /// <summary>
        /// The base constructor resets hit state and sets StrengthLeft from the given properties'
        /// Strength.
        /// </summary>
        public ProjectileSilencedPistol(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv)
        {
        }

        /// <summary>
        /// Copies share this instance's properties and visuals and take position, velocity, owner
        /// and world from it.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile result = new ProjectileSilencedPistol(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
