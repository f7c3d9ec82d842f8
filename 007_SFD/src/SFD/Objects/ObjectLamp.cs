/*
 * Handles a breakable lamp: it briefly swaps to its damaged texture when hit, and breaks into a
 * separate damaged tile. The same damaged texture key (tile key plus "_D") serves both as the
 * flicker image and as the tile spawned on destruction. Effects and sounds run wherever GameOwner
 * is not Server, and the replacement tile is created wherever it is not Client. For the
 * STREETLAMP00 map object, melee goes through the fixture IDs instead of the base handling.
 */
namespace SFD.Objects
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using SFD;
    using SFD.Effects;
    using SFD.Projectiles;
    using SFD.Tiles;
    using System.Runtime.CompilerServices;

    public class ObjectLamp : ObjectData
    {
        /// <summary>
        /// Normal texture, taken from the tile in Initialize.
        /// </summary>
        private Texture2D texture;
        /// <summary>
        /// Damaged texture, shown only while a flicker is running.
        /// </summary>
        private Texture2D textureD;
        /// <summary>
        /// Texture that Draw actually uses; it is null until Initialize runs.
        /// </summary>
        private Texture2D drawTexture;
        /// <summary>
        /// Milliseconds left in the current flicker.
        /// </summary>
        private float flickerTimer;
        private Vector2 lightConeOrigin = Vector2.Zero;

        public ObjectLamp(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        /// <summary>
        /// For STREETLAMP00, hits on a fixture whose ID is the empty string are cancelled, and
        /// every other fixture is left for PlayerMeleeHit.
        /// </summary>
        public override void BeforePlayerMeleeHit(Player player, PlayerBeforeHitEventArgs e)
        {
            if (base.MapObjectID == "STREETLAMP00")
            {
                if (e.HitFixture.ID == "")
                {
                    e.Cancel = true;
                }
            }
            else
            {
                base.BeforePlayerMeleeHit(player, e);
            }
        }

        /// <summary>
        /// Only the fixture with ID "lamp" breaks a STREETLAMP00 by melee; other lamps use the base
        /// handling.
        /// </summary>
        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            if (base.MapObjectID == "STREETLAMP00")
            {
                if (e.HitFixture.ID == "lamp")
                {
                    e.HitSomething = true;
                    this.Destroy();
                }
            }
            else
            {
                base.PlayerMeleeHit(player, e);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // With a 50 ms flicker and 16 ms frames the timer reads 34, 18, 2, then -14, and the
            // next frame restores the normal texture, so the damaged image shows for about four
            // frames. At rest the timer only swings between 0 and -ms.
            if (this.flickerTimer < 0f)
            {
                this.drawTexture = this.texture;
                this.flickerTimer = 0f;
            }
            else
            {
                this.flickerTimer -= ms;
            }
            foreach (ObjectDecal decal in this.GetDecals())
            {
                Vector2 decalPosition = decal.HaveOffset ? base.Body.GetWorldPoint(decal.LocalOffset) : base.Body.Position;
                Camera.ConvertBox2DToScreen(ref decalPosition, out decalPosition);
                float rotation = -base.Body.GetAngle();
                spriteBatch.Draw(this.drawTexture, decalPosition, null, Color.Gray, rotation, decal.TextureOrigin, Camera.Zoom, base.m_faceDirectionSpriteEffect, 0f);
            }
        }

        /// <summary>
        /// Hit reactions call this to start a 50 ms flicker.
        /// </summary>
        private void Flicker()
        {
            this.flickerTimer = 50f;
            this.drawTexture = this.textureD;
        }

        public override void Initialize()
        {
            this.texture = base.Tile.Texture;
            // The damaged texture is looked up by the tile key plus "_D", the same key
            // OnDestroyObject spawns.
            this.textureD = Textures.GetTexture(base.Tile.Key + "_D");
            this.drawTexture = this.texture;
        }

        public override void OnDestroyObject()
        {
            if (base.GameOwner != GameOwnerEnum.Server)
            {
                Vector2 effectOffset = Vector2.Zero;
                if (base.Tile.Key == "STREETLAMP00")
                {
                    // For STREETLAMP00 the glass sound and effects are moved 32 units in Y from
                    // the object position.
                    effectOffset = new Vector2(0f, 32f);
                }
                SoundHandler.PlaySound("BreakGlass", this.GetWorldPosition() + effectOffset, base.GameWorld);
                EffectHandler.PlayEffect("EL", this.GetWorldPosition() + effectOffset, base.GameWorld);
                EffectHandler.PlayEffect("G_P", this.GetWorldPosition() + effectOffset, base.GameWorld);
                if (base.Tile.Key == "TABLELAMP00")
                {
                    EffectHandler.PlayEffect("CL_H", this.GetWorldPosition(), base.GameWorld, new object[] { new Color(0xac, 0x7c, 0) });
                    EffectHandler.PlayEffect("CL_H", this.GetWorldPosition(), base.GameWorld, new object[] { new Color(0xac, 0x7c, 0) });
                    EffectHandler.PlayEffect("CL_H", this.GetWorldPosition(), base.GameWorld, new object[] { new Color(0xac, 0x7c, 0) });
                }
            }
            if (base.GameOwner != GameOwnerEnum.Client)
            {
                // The broken tile keeps the pose and facing, and takes one eighth of the linear
                // and angular velocity.
                base.GameWorld.CreateTile(base.Tile.Key + "_D", this.GetWorldPosition(), this.GetAngle(), base.FaceDirection, (Vector2) (base.Body.GetLinearVelocity() / 8f), (float) (base.Body.GetAngularVelocity() / 8f));
            }
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // A projectile with strength left is handled here rather than by default. HitFlag is
            // set unless the projectile ID is 9 or 1, or the lamp is a table lamp.
            if (projectile.StrengthLeft > 0f)
            {
                e.CustomHandled = true;
                if (((projectile.Properties.ProjectileID != 9) && (projectile.Properties.ProjectileID != 1)) && (base.Tile.Key != "TABLELAMP00"))
                {
                    projectile.HitFlag = true;
                }
            }
            base.ProjectileHit(projectile, e);
            this.Flicker();
        }

        public override void TakeImpactDamage(float damage)
        {
            base.TakeImpactDamage(damage);
            this.Flicker();
        }
    }
}
