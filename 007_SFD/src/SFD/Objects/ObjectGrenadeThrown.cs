/*
 * A thrown grenade whose fuse counts down 3000 ms on non-client owners. When the fuse ends, the
 * grenade either explodes through Destroy and OnDestroyObject or, about one time in twenty,
 * fizzles as a dud. Initialize enables updates, adds the grenade to the portal tracking list that
 * OnRemoveObject clears, and makes the body a damped bullet. Melee hits are ignored for the first
 * 100 ms and knock the grenade away after that, while shots and damaging explosions set it off at
 * once.
 */
using System.Collections.Generic;
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using Microsoft.Xna.Framework;
using SFD.Effects;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace SFD.Objects
{
    public class ObjectGrenadeThrown : ObjectData
    {
        /// <summary>
        /// Milliseconds left on the fuse; only non-client owners count it down.
        /// </summary>
        public float ExplosionTimer { get; set; }
        /// <summary>
        /// Follows the GrenadeThrown_Exploding property.
        /// </summary>
        bool drawOutlines = true;
        /// <summary>
        /// Melee grace period in milliseconds, counted down on every owner.
        /// </summary>
        float m_timeBeforeEnablePlayerHit = 100.0f;

        public ObjectGrenadeThrown(ObjectDataStartParams startParams) : base(startParams)
        {
            this.ExplosionTimer = 3000;
        }

        public override void Initialize()
        {
            EnableUpdateObject();
            this.GameWorld.PortalsObjectsToKeepTrackOf.Add(this);

            this.Body.SetAngularDamping(3.0f);
            // Bullet mode gives the fast-moving body continuous collision in Box2D, so it does not
            // tunnel through thin geometry.
            this.Body.SetBullet(true);
        }

        public override void OnRemoveObject()
        {
            // Balances the Add in Initialize, so removed grenades leave the portal list.
            this.GameWorld.PortalsObjectsToKeepTrackOf.Remove(this);
        }

        public override void MissileHitPlayer(Player player, MissileHitEventArgs e)
        {
            base.MissileHitPlayer(player, e);
            // Horizontal speed drops to 20% while vertical speed is kept, so (10, -3) becomes (2,
            // -3); spin also drops to 20%.
            this.Body.SetLinearVelocity(this.Body.GetLinearVelocity() * new Vector2(0.2f, 1.0f));
            this.Body.SetAngularVelocity(this.Body.GetAngularVelocity() * 0.2f);
        }

        public override void BeforePlayerMeleeHit(Player player, PlayerBeforeHitEventArgs e)
        {
            if (this.m_timeBeforeEnablePlayerHit > 0.0f)
            {
                // Cancelling here means a player's melee has no effect on a grenade that was just
                // thrown.
                e.Cancel = true;
            }
        }

        public override void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            float mult = 0.09f;
            float modifierX = Constants.RANDOM.NextFloat(-0.5f, 0.5f);
            float modifierRotation = Constants.RANDOM.NextFloat(-1f, 1f);

            // Weapon ID 11 with a punch gives the strong knock. The factor is 0.09 × 10 = 0.9, so
            // with direction 1 and no jitter the velocity is (14.4, 9.0).
            if (player.GetCurrentMeleeWeaponInUse().Properties.WeaponID == 11 && e.PlayerHitAction == PlayerHitAction.Punch)
            {
                Body.SetLinearVelocity(new Vector2(player.LastDirectionX * (16.0f + modifierX), (10.0f + modifierX)) * mult * 10.0f);
                Body.SetAngularVelocity(-(float)player.LastDirectionX * 6.0f + modifierRotation);

                // On non-client owners, the strong knock also turns the grenade into a debris
                // missile credited to the player.
                if (this.Tile.CanBeMissile && this.GameOwner != GameOwnerEnum.Client)
                {
                    this.GameWorld.AddMissileObject(this, ObjectMissileStatus.Debris, player);
                }
            }
            else
            {
                // The weaker knock, with the same numbers, gives (6.3, 7.2) and half the base
                // spin.
                Body.SetLinearVelocity(new Vector2(player.LastDirectionX * (7 + modifierX), (8 + modifierX)) * mult * 10);
                Body.SetAngularVelocity(-(float)player.LastDirectionX * 3 + modifierRotation);
            }

            // Every melee hit that gets this far counts as hitting something.
            e.HitSomething = true;
        }

        public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Explosions that deal no damage leave the grenade intact, so they do not set it
                // off.
                if (explosionData.SourceExplosionDamage > 0.0f)
                {
                    Destroy();
                }
            }
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                // Any projectile detonates it immediately, without base handling.
                Destroy();
            }
        }

        public override void SetProperties()
        {
            this.Properties.Add(ObjectPropertyID.GrenadeThrown_Exploding, ObjectPropertyID.NONE);
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.GrenadeThrown_Exploding)
            {
                this.drawOutlines = (bool)propertyChanged.Value;
            }
        }

        public override void UpdateObject(float ms)
        {
            m_timeBeforeEnablePlayerHit -= ms;

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                this.ExplosionTimer -= ms;
                if (this.ExplosionTimer <= 0.0f)
                {
                    // Updates stop first, so the fuse is resolved only once.
                    DisableUpdateObject();

                    // NextFloat() <= 0.05 makes about 5% of grenades duds. A dud does not explode
                    // on its own, but a shot or a damaging explosion still destroys it.
                    if (Constants.RANDOM.NextFloat() <= 0.05f)
                    {
                        EffectHandler.PlayEffect("GR_D", this.GetWorldPosition(), this.GameWorld);
                        SoundHandler.PlaySound("GrenadeDud", this.GameWorld);
                        // Marks the grenade as no longer exploding through its property.
                        this.Properties.Get(ObjectPropertyID.GrenadeThrown_Exploding).Value = false;
                    }
                    else
                    {
                        this.Destroy();
                    }
                }
            }
        }
        public override void OnDestroyObject()
        {
            // Every destruction explodes, whether it comes from the fuse, a shot or another
            // explosion.
            GameWorld.TriggerExplosion(this.GetWorldPosition(), 140f);
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            foreach (var decal in this.m_objectDecals)
            {
                Vector2 pos = (decal.HaveOffset) ? Body.GetWorldPoint(decal.LocalOffset) : Body.Position;
                Camera.ConvertBox2DToScreen(ref pos, out pos);

                float rotation;

                // Decals use the negated body angle and flip with the facing direction.
                rotation = -Body.GetAngle();

                spriteBatch.Draw(decal.Texture, pos, null, Color.Gray, rotation, decal.TextureOrigin, Camera.Zoom, this.m_faceDirectionSpriteEffect, 0);
            }
        }

        public override void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            base.ImpactHit(otherObject, e);

            // The impact sound and effect come from the tile's settings and play only on
            // non-server owners.
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound(Tile.ImpactSound, GetWorldPosition(), GameWorld);
                EffectHandler.PlayEffect(Tile.ImpactEffect, GetWorldPosition(), GameWorld);
            }
        }
    }
}
