/*
 * Destructible electric object that draws a light shaft texture around its body and plays an
 * electric effect on hits and on destruction for non-server owners. The constructors chain into
 * the full one, where certain tile keys pick a fixed shaft texture and origin, overriding any ID
 * passed in. Draw places the shaft at the body's extrapolated position and draws it before or
 * after the sprite.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using SFD.Projectiles;

namespace SFD.Objects
{
    /// <summary>
    /// Base class for newon lights, lightbulbs, and similar objects that use ObjectDestructible as base class
    /// </summary>
    public class ObjectElectric : ObjectDestructible
    {
        /// <summary>
        /// When set, the sprite is drawn after the shaft so the light appears behind it; only the
        /// LIGHTBULB00 tile sets it.
        /// </summary>
        bool m_drawLightBehind;
        Texture2D m_lightShaftTexture;
        Vector2 m_lightShaftOrigin = Vector2.Zero;

        bool m_flicker;
        float m_flickerAlphaMultiplier = 1.0f;
        /// <summary>
        /// Milliseconds until the next flicker change. Each change adds 50, which keeps a fixed
        /// cadence even when a frame overshoots.
        /// </summary>
        float m_nextFlicker = 0.0f;

        public ObjectElectric(ObjectDataStartParams startParams) :
            this(startParams, "", new string[0])
        {
        }

        public ObjectElectric(ObjectDataStartParams startParams, string replacementID, params string[] debrisIDs) 
            : this(startParams, "", Vector2.Zero, replacementID, debrisIDs)
        {
        }

        public ObjectElectric(ObjectDataStartParams startParams, string lightShaftTextureID, Vector2 lightShaftOrigin, string replacementID, params string[] debrisIDs) 
            : base(startParams, replacementID, debrisIDs)
        {
            if (this.Tile.Key == "LIGHTBULB00")
            {
                m_lightShaftTexture = Tiles.Textures.GetTexture("LightRadius00A");
                // The origin sits 4 pixels above the texture center. Example: a 64 by 64 texture
                // gives (32, 28) with integer division.
                m_lightShaftOrigin = new Vector2(m_lightShaftTexture.Width / 2, (m_lightShaftTexture.Height / 2 - 4));
                m_drawLightBehind = true;
            }
            else if (this.Tile.Key == "LIGHTSIGN00H" || this.Tile.Key == "LIGHTSIGN00O" || this.Tile.Key == "LIGHTSIGN00T" || this.Tile.Key == "LIGHTSIGN00E" || this.Tile.Key == "LIGHTSIGN00L")
            {
                m_lightShaftTexture = Tiles.Textures.GetTexture("LightRadius01A");
                m_lightShaftOrigin = new Vector2(m_lightShaftTexture.Width / 2, (m_lightShaftTexture.Height / 2));
            }
            else
            {
                // Other tiles get a shaft only when a texture ID is passed, and then they use the
                // caller's origin.
                if (!string.IsNullOrWhiteSpace(lightShaftTextureID))
                {
                    m_lightShaftTexture = Tiles.Textures.GetTexture(lightShaftTextureID);
                    m_lightShaftOrigin = lightShaftOrigin;
                }
            }
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // The effects are visual only, so a server owner skips them.
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                Effects.EffectHandler.PlayEffect("Electric", projectile.Position, this.GameWorld);
            }
            base.ProjectileHit(projectile, e);
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                Effects.EffectHandler.PlayEffect("Electric", this.GetWorldPosition(), this.GameWorld);
            }
            base.OnDestroyObject();
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (!m_drawLightBehind)
            {
                base.Draw(spriteBatch, ms);
            }

            if (m_flicker)
            {
                m_nextFlicker -= ms;
                if (m_nextFlicker <= 0)
                {
                    // Brightness varies by up to 5% either way.
                    m_flickerAlphaMultiplier = Constants.RANDOM.NextFloat(0.95f, 1.05f);
                    m_nextFlicker += 50.0f;
                }
            }

            //Draw the lightshaft
            if (m_lightShaftTexture != null)
            {
                Vector2 bodyPos = this.Body.Position;
                // The body position is moved forward by the time elapsed past the last physics
                // step times its velocity, so the shaft follows smoothly between steps.
                bodyPos += this.GameWorld.DrawingBox2DSimulationTimestepOver * this.Body.GetLinearVelocity();
                Camera.ConvertBox2DToScreen(ref bodyPos, out bodyPos);

                spriteBatch.Draw(m_lightShaftTexture, bodyPos, null,
                     new Color(224, 224, 224, 224) * m_flickerAlphaMultiplier,
                     -this.GetAngle(), m_lightShaftOrigin, Camera.ZoomUpscaled, m_faceDirectionSpriteEffect, 0.0f);
            }

            if (m_drawLightBehind)
            {
                base.Draw(spriteBatch, ms);
            }
        }
    }
}
