/*
 * Describes how one projectile looks and what the Assault Rifle projectile is. ProjectileVisuals
 * holds a normal and a slow-motion trace texture, each with a draw origin. ProjectileAssaultRifle
 * builds its template with its own textures, using the shared common bullet textures when its own
 * are missing, plus fixed gameplay numbers. Copy makes a new instance from the same Properties and
 * Visuals objects, then copies the base values across.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD
{
    namespace Projectiles
    {
        /// <summary>
        /// Visual properties of a dispatched projectile.
        /// </summary>
        public class ProjectileVisuals
        {
            public Texture2D BulletTraceTexture { get; private set; }

            public Texture2D BulletTraceSlowmoTexture { get; private set; }

            public int BulletTraceLength { get; private set; }

            public Vector2 BulletTraceOrigin { get; private set; }

            public Vector2 BulletTraceSlowmoOrigin { get; private set; }

            /// <summary>
            /// The origin sits half a pixel inside the right edge, centred vertically, so a 16x2
            /// texture gets (15.5, 1). The trace length is the normal texture's width.
            /// </summary>
            public ProjectileVisuals(Texture2D bulletTraceTexture, Texture2D bulletTraceSlowmoTexture)
            {
                this.BulletTraceTexture = bulletTraceTexture;
                this.BulletTraceLength = bulletTraceTexture.Width;
                this.BulletTraceOrigin = new Vector2(BulletTraceTexture.Width - .5F, BulletTraceTexture.Height / 2F);
                this.BulletTraceSlowmoTexture = bulletTraceSlowmoTexture;
                this.BulletTraceSlowmoOrigin = new Vector2(BulletTraceSlowmoTexture.Width - .5F, BulletTraceSlowmoTexture.Height / 2F);
            }

            /// <summary>
            /// The given origin replaces only the normal trace's origin. The slow-motion origin is
            /// still worked out from its texture's size.
            /// </summary>
            public ProjectileVisuals(Texture2D bulletTraceTexture, Texture2D bulletTraceSlowmoTexture, Vector2 origin)
            {
                this.BulletTraceTexture = bulletTraceTexture;
                this.BulletTraceLength = bulletTraceTexture.Width;
                this.BulletTraceOrigin = origin;
                this.BulletTraceSlowmoTexture = bulletTraceSlowmoTexture;
                this.BulletTraceSlowmoOrigin = new Vector2(BulletTraceSlowmoTexture.Width - .5F, BulletTraceSlowmoTexture.Height / 2F);
            }
        }
    }
}

namespace SFD.Projectiles
{
    /// <summary>Represents a projectile of the Assault Rifle.</summary>
    public class ProjectileAssaultRifle : Projectile
    {
        /// <summary>Constructor for <see cref="ProjectileAssaultRifle"/></summary>
        public ProjectileAssaultRifle()
            : base()
        {
            // If "BulletAssault" or "BulletAssaultSlowmo" isn't loaded, ProjectileDatabase's
            // common textures are used. So ProjectileDatabase.Load must set those first.
            this.Visuals = new ProjectileVisuals(Tiles.Textures.TextureExist("BulletAssault") ? Tiles.Textures.GetTexture("BulletAssault") : ProjectileDatabase.BulletCommonTexture,
                Tiles.Textures.TextureExist("BulletAssaultSlowmo") ? Tiles.Textures.GetTexture("BulletAssaultSlowmo") : ProjectileDatabase.BulletCommonSlowmoTexture);
            // ID 19 is this projectile's slot in ProjectileDatabase. The values are speed 1200,
            // strength 12, player and object damage 7, crit chance 0.01, crit damage 7 and player
            // force 15. Object force 0.4 is stored as 0.016 after the constructor's scaling.
            this.Properties = new ProjectileProperties((short)19, 1200, 12, 7, 7, 0.01F, 7, 15, 0.4F);
        }

        /// <summary>Constructor for <see cref="ProjectileAssaultRifle"/></summary>
        /// <param name="pp">Projectile properties</param>
        /// <param name="pv">Projectile visuals</param>
        public ProjectileAssaultRifle(ProjectileProperties pp, ProjectileVisuals pv)
            : base(pp, pv)
        {
        }

        /// <summary>Copies this instance of <see cref="ProjectileAssaultRifle"/>.</summary>
        /// <returns>Copy of <see cref="ProjectileAssaultRifle"/></returns>
        public override Projectile Copy()
        {
            // The copy gets this instance's own Properties and Visuals objects.
            Projectile p = new ProjectileAssaultRifle(this.Properties, this.Visuals);
            p.CopyBaseValuesFrom(this);
            return p;
        }
    }
}
