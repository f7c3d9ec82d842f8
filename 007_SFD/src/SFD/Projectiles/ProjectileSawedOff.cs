/*
 * A sawed-off shotgun pellet with fixed properties and its own textures, falling back to the
 * common bullet textures when those are missing. Movement, hits and drawing all come from the base
 * class.
 */
using SFD.Tiles;
using SFD.States;
using SFD.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;

namespace SFD.Projectiles
{
    public class ProjectileSawedOff : Projectile
    {
        public ProjectileSawedOff()
        {
            this.Visuals =
                new ProjectileVisuals(
                    Textures.TextureExist("BulletSawedOff") ? Textures.GetTexture("BulletSawedOff") : ProjectileDatabase.BulletCommonTexture, 
                    Textures.TextureExist("BulletSawedOffSlowmo") ? Textures.GetTexture("BulletSawedOffSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture);
            this.Properties = new ProjectileProperties(10, 1200.0f, 10.0f, 3.7f, 8f, 0.0f, 3.7f, 18, 0.2f);
        }

        /// <summary>
        /// The base constructor resets hit state and sets StrengthLeft from the given properties'
        /// Strength.
        /// </summary>
        public ProjectileSawedOff(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv)
        {
        }

        public override Projectile Copy()
        {
            Projectile result = new ProjectileShotgun(this.Properties, this.Visuals);
            result.CopyBaseValuesFrom(this);
            return result;
        }
    }
}
