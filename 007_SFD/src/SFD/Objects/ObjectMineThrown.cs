/*
 * Runs a thrown mine through a timed life cycle stored in the Mine_Status property: unarmed,
 * arming, armed, triggered, then either exploding or turning into a dud. Only the server or
 * single-player side advances the cycle, and it does so by writing the property.
 * PropertyValueChanged copies each new value into m_status and resets the blink state, so later
 * updates and draws follow the stored status. While armed, the mine checks the world's
 * trigger-mine list by distance. Once triggered, it waits a short delay and then either goes dud
 * or calls Destroy, whose OnDestroyObject raises the explosion.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Projectiles;

namespace SFD.Objects
{
    public class ObjectMineThrown : ObjectData
    {
        private Texture2D m_normalTexture;
        private Texture2D m_blinkTexture;
        /// <summary>
        /// Mirrors the Mine_Status property; any value that UpdateObject's switch does not handle
        /// makes updates do nothing.
        /// </summary>
        private int m_status; // 0 = not armed, 1 = arming, 2 = armed, 3 = triggered, -1 = dud
        private bool m_blink;
        /// <summary>
        /// Counts down to the next blink toggle. It is reset to zero on every status change, so a
        /// new phase toggles on its first update.
        /// </summary>
        private float m_blinkTimer;
        /// <summary>
        /// Milliseconds left until the mine is armed. The arming status begins once this drops to
        /// 500, so the first 2000 ms tick and blink and the last 500 ms are silent.
        /// </summary>
        private float m_armTimer = 2500f;
        private float m_explosionTimer = 300f; // 0.3 sec delay after being triggered
        /// <summary>
        /// Compared against Box2D body positions, so it is in Box2D units rather than world units.
        /// </summary>
        private float m_triggerDistance = 0.625f;
        /// <summary>
        /// Starts at 100 ms for the unarmed blink and drops to 10 ms once triggered; nothing raises
        /// it again.
        /// </summary>
        private float m_blinkInterval = 100f;

        public ObjectMineThrown(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void Initialize()
        {
            // Registering for updates is what drives the timer-based status changes in
            // UpdateObject.
            EnableUpdateObject();

            // Stays in the portal tracking list until OnRemoveObject takes it out, so the two
            // calls must stay paired.
            GameWorld.PortalsObjectsToKeepTrackOf.Add(this);

            Body.SetFixedRotation(true);
            Body.SetAngularVelocity(0f);
            // Fixed rotation stops the body from spinning, and bullet mode turns on Box2D
            // continuous collision for the fast thrown body.
            Body.SetBullet(true);

            // Reading the stored status lets a mine created with a non-zero status resume that
            // phase instead of starting unarmed.
            m_status = (int)Properties.Get(ObjectPropertyID.Mine_Status).Value;

            m_normalTexture = SFD.Tiles.Textures.GetTexture("MineM");
            m_blinkTexture = SFD.Tiles.Textures.GetTexture("MineMBlink");
        }

        public override void OnRemoveObject()
        {
            GameWorld.PortalsObjectsToKeepTrackOf.Remove(this);
        }

        public override void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            if (GameOwner != GameOwnerEnum.Client)
            {
                // Only explosions that deal damage destroy the mine, which detonates it through
                // OnDestroyObject; zero-damage blasts leave it in place.
                if (explosionData.SourceExplosionDamage > 0)
                {
                    Destroy();
                }
            }
        }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            // Any projectile hit destroys and so detonates the mine in every phase, including
            // before arming and after a dud.
            if (GameOwner != GameOwnerEnum.Client)
            {
                Destroy();
            }
        }

        public override void SetProperties()
        {
            Properties.Add(ObjectPropertyID.Mine_Status, ObjectPropertyID.NONE);
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            // Only the status property is handled; it is the path by which status writes reach
            // m_status.
            switch ((ObjectPropertyID)propertyChanged.Base.PropertyID)
            {
                case ObjectPropertyID.Mine_Status:
                    m_status = (int)Properties.Get(ObjectPropertyID.Mine_Status).Value;
                    m_blink = false;
                    m_blinkTimer = 0;
                    // The triggered phase toggles every 10 ms, so the 300 ms before detonation
                    // show as a rapid flash.
                    if (m_status == 3)
                    {
                        m_blinkInterval = 10f;
                    }
                    break;
            }
        }

        public override void UpdateObject(float ms)
        {
            switch (m_status)
            {
                case 0: // Not armed
                case 1: // Arming
                    {
                        // The arm timer keeps counting through the arming status, so status 2
                        // arrives 2500 ms after the mine starts, whatever happens at 500.
                        m_armTimer -= ms;
                        if (m_status == 0)
                        {
                            if (m_blinkTimer <= 0f)
                            {
                                m_blink = !m_blink;
                                // Adding the interval instead of assigning it keeps the cadence
                                // steady when a frame overshoots; for example, -20 becomes 80 with
                                // the 100 ms interval.
                                m_blinkTimer += m_blinkInterval;
                                if (m_blink)
                                {
                                    SoundHandler.PlaySound("MineTick", GameWorld);
                                }
                            }
                            m_blinkTimer -= ms;
                        }
                        if (GameOwner != GameOwnerEnum.Client) // Server or single player
                        {
                            // Both checks run in the same update, so a long frame that takes the
                            // timer below zero writes 1 and then 2, and the mine ends up armed.
                            if (m_armTimer <= 500f)
                            {
                                Properties.Get(ObjectPropertyID.Mine_Status).Value = 1;
                            }
                            if (m_armTimer <= 0f)
                            {
                                Properties.Get(ObjectPropertyID.Mine_Status).Value = 2;
                            }
                        }
                    }
                    break;
                case 2: // Armed
                    {
                        if (GameOwner != GameOwnerEnum.Client) // Server or single player
                        {
                            // Any live trigger object within m_triggerDistance of the mine's
                            // centre moves the mine to the triggered status. For example, one 0.5
                            // units away does.
                            foreach (ObjectData triggerMine in GameWorld.TriggerMineObjectsToKeepTrackOf)
                            {
                                if (!triggerMine.IsDisposed)
                                {
                                    float distance = Vector2.Distance(Body.GetPosition(), triggerMine.Body.GetPosition());
                                    if (distance <= m_triggerDistance)
                                    {
                                        Properties.Get(ObjectPropertyID.Mine_Status).Value = 3;
                                        SoundHandler.PlaySound("MineTrigger", GameWorld);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case 3: // Triggered
                    {
                        // Blinking runs on every side, while only the server or single-player side
                        // counts down the detonation delay.
                        if (m_blinkTimer <= 0f)
                        {
                            m_blink = !m_blink;
                            m_blinkTimer += m_blinkInterval;
                        }
                        m_blinkTimer -= ms;
                        if (GameOwner != GameOwnerEnum.Client) // Server or single player
                        {
                            m_explosionTimer -= ms;
                            if (m_explosionTimer <= 0f)
                            {
                                // 5% chance to fail
                                if (Constants.RANDOM.NextFloat() <= 0.05f)
                                {
                                    EffectHandler.PlayEffect("GR_D", GetWorldPosition(), GameWorld); // Dud explosion
                                    SoundHandler.PlaySound("GrenadeDud", GameWorld);
                                    // The dud value has no case in the switch, so the mine stays
                                    // as an inert object that a projectile or explosion can still
                                    // destroy.
                                    Properties.Get(ObjectPropertyID.Mine_Status).Value = -1;
                                }
                                else
                                {
                                    Destroy();
                                }
                                // Updates stop after either outcome, so the delay is not evaluated
                                // again.
                                DisableUpdateObject();
                            }
                        }
                    }
                    break;
            }
        }

        public override void OnDestroyObject()
        {
            // The explosion is raised from the destroy hook, so the delay expiry, projectile hits
            // and explosion hits all detonate the mine the same way at its current position.
            GameWorld.TriggerExplosion(GetWorldPosition(), 140f);
        }

        public override void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            base.ImpactHit(otherObject, e);

            // Skipped when running as the server, so the impact sound and effect play on clients
            // and in single player.
            if (GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound(Tile.ImpactSound, GetWorldPosition(), GameWorld);
                EffectHandler.PlayEffect(Tile.ImpactEffect, GetWorldPosition(), GameWorld);
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            Texture2D texture = m_blink ? m_blinkTexture : m_normalTexture;

            // The physics position is pushed along the velocity by the world's leftover step
            // factor before conversion, so the sprite follows the body between physics steps.
            Vector2 pos = Body.Position;
            pos += GameWorld.DrawingBox2DSimulationTimestepOver * Body.GetLinearVelocity();
            Camera.ConvertBox2DToScreen(ref pos, out pos);

            // The origin is the texture centre, so the sprite is centred on the body; the blink
            // texture replaces the normal one whenever m_blink is set.
            spriteBatch.Draw(texture, pos, null, Color.Gray, GetAngle(), new Vector2(texture.Width / 2, texture.Height / 2), Camera.ZoomUpscaled, m_faceDirectionSpriteEffect, 0.0f);
        }
    }
}
