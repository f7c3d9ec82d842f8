/*
 * Holds the object's damage, fire, hit, activation and squeeze-pressure state. Every Take*Damage
 * entry point first checks its own Do* flag. Most then ignore damage below the material's
 * threshold for that kind of damage, and each scales the damage by the material's modifier before
 * the shared TakeDamage lowers Health. Fire also drives IgnitionValue, BurnTime and SmokeTime and
 * registers the object with the world's fire grid. The hit hooks are virtual: most pass to the
 * shared ObjectDataMethods defaults, and some are empty for subclasses to fill. Gibbing pressure
 * is summed per frame in a twelve-slot ring so callers can ask for the lowest pressure over recent
 * frames.
 */
using System;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Projectiles;

namespace SFD
{
    public partial class ObjectData
    {
        #region Hit flags
        public bool Destructable { get; set; }
        public bool DoImpactHit { get; set; }
        public bool DoFireHit { get; set; }
        public bool DoExplosionHit { get; set; }
        public bool DoTakeImpactDamage { get; set; }
        public bool DoTakePlayerImpactDamage { get; set; }
        public bool DoTakeProjectileDamage { get; set; }
        public bool DoTakeExplosionDamage { get; set; }
        public bool DoTakeFireDamage { get; set; }
        public bool DoMergeProjectileHitsForStaticTiles { get; set; }
        public bool Kickable { get; set; }
        public bool IgnoreBounceChecks { get; set; }
        public bool BreakOnStagger { get; set; }
        public bool BreakOnDive { get; set; }
        public bool InstaGibPlayer { get; set; }
        public bool ClientSyncDisableAnglePositionClippingCheck { get; set; }
        public bool ClientSyncEnableContactsOnDestroyedByPlayerImpact { get; set; }
        public int IgnoreKickVelocityForPlayerID { get; set; }
        public float ImpactTresholdValue { get; set; }
        public float ImpactDamageTresholdValue { get; set; }
        public float LastClientHealthCheck { get; set; }
        #endregion

        #region Damage
        /// <summary>
        /// Lowers the object's health by damage scaled with its material; an object at zero health is destroyed (not on clients: the server tells them).
        /// </summary>
        private void TakeDamage(float damage, float modifier)
        {
            // Damage is ignored when it is zero or negative, when the object cannot be destroyed,
            // or when its removal has already begun, so an object is not destroyed twice.
            if (!this.Destructable || damage <= 0f || this.TerminationInitiated)
            {
                return;
            }
            // Example: damage 20 with a material modifier of 0.5 takes 10 from Health.
            this.Health.CurrentValue -= damage * modifier;
            // Client copies can reach zero health without being destroyed. The destruction happens
            // only where the game owner is not a client.
            if (this.Health.IsEmpty && this.GameOwner != GameOwnerEnum.Client)
            {
                this.Destroy();
            }
        }

        public virtual void TakeImpactDamage(float damage)
        {
            if (!this.DoTakeImpactDamage)
            {
                return;
            }
            // Impact damage has no threshold check; any positive impact reaches TakeDamage.
            // Without a tile the modifier is 1.
            float modifier = this.Tile != null ? this.Tile.Material.Resistance.Impact.Modifier : 1f;
            this.TakeDamage(damage, modifier);
        }

        public virtual void TakePlayerImpactDamage(float damage)
        {
            if (!this.DoTakePlayerImpactDamage)
            {
                return;
            }
            // Damage strictly below the threshold is ignored and damage equal to it passes.
            // Without a tile there is no threshold.
            if (this.Tile != null && damage < this.Tile.Material.Resistance.PlayerImpact.Threshold)
            {
                return;
            }
            float modifier = this.Tile != null ? this.Tile.Material.Resistance.PlayerImpact.Modifier : 1f;
            this.TakeDamage(damage, modifier);
        }

        public virtual void TakeProjectileDamage(Projectile projectile)
        {
            if (!this.DoTakeProjectileDamage)
            {
                return;
            }
            // The damage comes from the projectile's ObjectDamage property, not from the hit
            // itself.
            float damage = projectile.Properties.ObjectDamage;
            if (this.Tile != null && damage < this.Tile.Material.Resistance.Projectile.Threshold)
            {
                return;
            }
            float modifier = this.Tile != null ? this.Tile.Material.Resistance.Projectile.Modifier : 1f;
            this.TakeDamage(damage, modifier);
        }

        public virtual void TakeExplosionDamage(float damage)
        {
            if (!this.DoTakeExplosionDamage)
            {
                return;
            }
            if (this.Tile != null && damage < this.Tile.Material.Resistance.Explosion.Threshold)
            {
                return;
            }
            float modifier = this.Tile != null ? this.Tile.Material.Resistance.Explosion.Modifier : 1f;
            this.TakeDamage(damage, modifier);
        }

        /// <summary>
        /// Heat from fire: raises the ignition value; an object past its material's fire threshold starts to burn, and burning hurts.
        /// </summary>
        public virtual void TakeFireDamage(float damage, float igniteValue)
        {
            if (!this.CanTakeFireDamage)
            {
                return;
            }
            float threshold = this.Tile != null ? this.Tile.Material.Resistance.Fire.Threshold : 0f;
            float modifier = this.Tile != null ? this.Tile.Material.Resistance.Fire.Modifier : 1f;
            // The ignition gain is scaled by the same fire modifier as the damage. Example:
            // igniteValue 10 with modifier 2 adds 20.
            this.Fire.IgnitionValue += igniteValue * modifier;
            // Example: threshold 50 and an ignition value of 40 that rises to 60 starts burning. A
            // threshold of 0 means the material never burns, only smokes.
            if (this.CanBurn && this.Fire.IgnitionValue >= threshold && threshold > 0f)
            {
                // Math.Max only ever lengthens a running burn or smoke time; it never cuts one
                // short.
                this.Fire.BurnTime = Math.Max(this.Fire.BurnTime, 5000f);
                this.Fire.SmokeTime = Math.Max(this.Fire.SmokeTime, 3000f);
            }
            else if (this.Fire.IgnitionValue > 0f)
            {
                // Heat that is not enough to ignite still makes the object smoke for at least
                // 1000.
                this.Fire.SmokeTime = Math.Max(this.Fire.SmokeTime, 1000f);
            }
            this.TakeDamage(damage, modifier);
        }

        public virtual bool CanTakeFireDamage
        {
            get { return this.DoTakeFireDamage && this.Destructable && !this.TerminationInitiated; }
        }

        public virtual bool CanBurn
        {
            // Burning also needs everything CanTakeFireDamage needs, so an indestructible object
            // or one being removed never burns.
            get { return this.Tile != null && this.Tile.Material.Resistance.Fire.Threshold > 0f && this.CanTakeFireDamage; }
        }

        public virtual void SetMaxFire()
        {
            if (!this.CanBurn)
            {
                return;
            }
            // Raising the ignition to at least the threshold puts the object in the same state
            // TakeFireDamage calls burning.
            this.Fire.IgnitionValue = Math.Max(this.Fire.IgnitionValue, this.Tile.Material.Resistance.Fire.Threshold);
            this.Fire.BurnTime = Math.Max(this.Fire.BurnTime, 5000f);
            this.Fire.SmokeTime = Math.Max(this.Fire.SmokeTime, 3000f);
            this.StartTrackingFireValues();
        }

        public virtual void ClearFire()
        {
            this.Fire.IgnitionValue = 0f;
            this.Fire.BurnTime = 0f;
            this.Fire.SmokeTime = 0f;
        }

        public void SetSmokeTime(int time)
        {
            // Unlike the fire paths, this sets the smoke time exactly and can shorten it.
            this.Fire.SmokeTime = time;
            this.StartTrackingFireValues();
        }

        public bool TrackingFireValues { get; set; }

        public void StartTrackingFireValues()
        {
            // Registers the object with the world's fire grid only when the world has a fire grid
            // and the object is not disposed.
            if (this.GameWorld != null && this.GameWorld.FireGrid != null && !this.IsDisposed)
            {
                this.GameWorld.FireGrid.StartTrackFireValues(this);
            }
        }
        #endregion

        #region Hits
        public virtual void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            if (this.DoImpactHit)
            {
                ObjectDataMethods.DefaultImpactHit(this, otherObject, e);
            }
        }

        public virtual void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            ObjectDataMethods.DefaultProjectileHit(this, projectile, e);
        }

        public virtual void BeforeExplosionHit(Explosion explosionData, ExplosionBeforeHitEventArgs e)
        {
            if (!this.DoExplosionHit)
            {
                // Cancelling here, before the hit is applied, stops an object without
                // DoExplosionHit from being affected by the explosion.
                e.Cancel = true;
            }
        }

        public virtual void ExplosionHit(Explosion explosionData, ExplosionHitEventArgs e)
        {
            if (this.DoExplosionHit)
            {
                ObjectDataMethods.DefaultExplosionHit(this, explosionData, e);
            }
        }

        public virtual void BeforePlayerMeleeHit(Player player, PlayerBeforeHitEventArgs e)
        {
        }

        public virtual void PlayerMeleeHit(Player player, PlayerHitEventArgs e)
        {
            ObjectDataMethods.DefaultPlayerHit(this, player, e);
        }

        public virtual void MissileHitPlayer(Player player, MissileHitEventArgs e)
        {
            ObjectDataMethods.DefaultMissileHitPlayer(this, player, e);
        }

        public float GetMissileHitPlayerDamage(Player player)
        {
            return ObjectDataMethods.DefaultGetMissileHitPlayerDamage(this, player);
        }

        public virtual void SolveImpactContactHit(Contact contact, ObjectData otherObject, Fixture myFixture, Fixture otherFixture, ref WorldManifold worldManifold, ref FixedArray2<PointState> pointStates, ref Manifold manifold)
        {
        }

        public virtual void SensorBeginContact(Contact contact, Fixture fixture, Fixture otherFixture)
        {
        }

        public virtual void SensorEndContact(Contact contact, Fixture fixture, Fixture otherFixture)
        {
        }

        public void PlayImpactEffect(ImpactHitEventArgs e)
        {
            if (this.Tile == null || this.GameWorld == null)
            {
                return;
            }
            // Effect and sound are separate: a tile can have either one, both or neither.
            if (!string.IsNullOrEmpty(this.Tile.ImpactEffect))
            {
                EffectHandler.PlayEffect(this.Tile.ImpactEffect, e.WorldPoint, this.GameWorld);
            }
            if (!string.IsNullOrEmpty(this.Tile.ImpactSound))
            {
                SoundHandler.PlaySound(this.Tile.ImpactSound, e.WorldPoint, this.GameWorld);
            }
        }
        #endregion

        #region Activation
        public virtual bool Activateable { get; set; }
        public virtual bool ActivateableHighlightning { get; set; }
        public float ActivateRange { get; set; }

        public virtual void Activate(ObjectData sender)
        {
        }

        public virtual ObjectData GetActivateableHighlightObject()
        {
            // By default the object highlights itself. The member is virtual, so a subclass can
            // return a different object.
            return this;
        }
        #endregion

        #region Gibbing
        /// <summary>
        /// Ring buffer of summed pressure for the last 12 distinct frame numbers.
        /// m_gibbPressureFrameIndex points at the newest slot.
        /// </summary>
        private float[] m_gibbPressureFrames = new float[12];
        private int m_gibbPressureLastFrame = -1;
        private int m_gibbPressureFrameIndex;

        /// <summary>
        /// Pressure put on the object in a gibbing frame (a body squeezed between others); kept for the last 12 frames.
        /// </summary>
        public void AddGibbFramePressure(float pressure, int frame)
        {
            // A new frame number moves to the next slot and zeroes it; repeated calls in the same
            // frame add to one slot. Example: frame 100 with 3 and then 2 gives a slot of 5. Frame
            // 101 starts the next slot.
            if (frame != m_gibbPressureLastFrame)
            {
                m_gibbPressureLastFrame = frame;
                // A skipped frame number still advances only one slot, so the slots count frames
                // that had pressure, not elapsed frames.
                m_gibbPressureFrameIndex = (m_gibbPressureFrameIndex + 1) % m_gibbPressureFrames.Length;
                m_gibbPressureFrames[m_gibbPressureFrameIndex] = 0f;
            }
            m_gibbPressureFrames[m_gibbPressureFrameIndex] += pressure;
        }

        public void ClearGibbFramePressure()
        {
            Array.Clear(m_gibbPressureFrames, 0, m_gibbPressureFrames.Length);
            // Resetting the last frame makes the next call open a fresh slot, even if it carries
            // the same frame number as before.
            m_gibbPressureLastFrame = -1;
        }

        private float GetMinimalGibbPressure(int frames)
        {
            float min = float.MaxValue;
            for (int i = 0; i < frames; i++)
            {
                // Walks back from the newest slot, and adding the length keeps the index
                // non-negative. Example: index 1 and i=2 give (1-2+12)%12 = 11.
                int index = (m_gibbPressureFrameIndex - i + m_gibbPressureFrames.Length) % m_gibbPressureFrames.Length;
                min = Math.Min(min, m_gibbPressureFrames[index]);
            }
            return min;
        }

        /// <summary>
        /// Lowest pressure of the last three frames: pressure that lasts, not a single spike.
        /// </summary>
        public float MinimalGibbPressure { get { return this.GetMinimalGibbPressure(3); } }

        /// <summary>
        /// Lowest pressure over the whole ring. Slots that have not been filled since a clear still
        /// hold 0, so this stays 0 until all 12 are filled.
        /// </summary>
        public float MinimalGibbPressureLast12Frames { get { return this.GetMinimalGibbPressure(12); } }
        #endregion
    }
}
