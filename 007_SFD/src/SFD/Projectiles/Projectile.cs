/*
 * Base type for every projectile kind. It keeps position, velocity with its unit direction, the
 * owner, hit results and slow-motion trace state, and subclasses override motion, speed, hit
 * filtering, hit handling, drawing and extra network data. Collision code sweeps the projectile
 * with GetAABB and GetRayCastInput, which cover GetSpeed() times cover_s (in Box2D units, scaled
 * by CatchUpSpeedModifier) along Direction. Hits are routed to HitObject or HitPlayer: the object
 * default only plays material effects off the server, while the player default deals damage off
 * the client. GameWorld must be assigned before drawing, hitting, reading GameOwner or reading
 * SlowmotionFactor, because all of them dereference it.
 */
using System.IO;
using System.Web;
using System.Xml.Linq;
using System;
using SFD.Tiles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD;
using SFD.Weapons;
using Box2D.XNA;
using SFD.States;
using SFD.Effects;

namespace SFD.Projectiles
{
    public abstract class Projectile : NetMessageCount
    {
        #region Slowmotion bullet particles
        /// <summary>
        /// World distance between consecutive "BST_S" effects spawned along a bullet's path while
        /// the slow-motion trace is active.
        /// </summary>
        protected const float BULLET_SLOWMO_TRACE_DISTANCE = 16f;
        /// <summary>
        /// Amount the shared start offset advances for each newly traced bullet, wrapped modulo the
        /// trace distance, so trails of successive bullets are staggered.
        /// </summary>
        protected const float BULLET_SLOWMO_TRACE_OFFSETS = 10f;
        /// <summary>
        /// At or below this slow motion modifier the slow-motion trace and effects are drawn; above
        /// it the normal stretched trace is drawn.
        /// </summary>
        protected const float BULLET_SLOWMO_TRESHOLD = 0.6f;
        /// <summary>
        /// Static, so it is shared by every projectile. Starting from 0, successive bullets get
        /// offsets 10, 4, 14, 8, then 2 is raised to 4, and the cycle repeats from 4.
        /// </summary>
        protected static float m_slowmoBulletTraceNextOffset;
        #endregion

        #region Members
        /// <summary>
        /// Written only by the Velocity setter, so it always holds the unit vector of the last
        /// velocity assigned.
        /// </summary>
        private Vector2 m_direction = Vector2.Zero;
        private Vector2 m_velocity = Vector2.Zero;

        //Multiplayer
        private NetMessageCount m_netMessageClient;
        /// <summary>
        /// Created lazily on first access and kept for the projectile's lifetime.
        /// </summary>
        internal NetMessageCount NetMessageClient { get { if(m_netMessageClient == null) m_netMessageClient = new NetMessageCount(); return m_netMessageClient; } }
        internal bool ImportantUpdate { get; set; }
        internal volatile bool SyncFromClient = false;

        //Players
        private Player m_playerOwner;
        #endregion

        #region Properties
        public ProjectileProperties Properties { get; protected set; }
        public ProjectileVisuals Visuals { get; protected set; }

        //Player
        public int PlayerOwnerID { get; set; }
        /// <summary>
        /// Only an ID of exactly 0 returns null. The -1 set by the two-argument constructor still
        /// goes through GameWorld.GetPlayer. The cached player is looked up again whenever its ID
        /// no longer matches PlayerOwnerID.
        /// </summary>
        public Player PlayerOwner
        {
            get
            {
                if (PlayerOwnerID == 0)
                    return null;

                if (m_playerOwner == null || m_playerOwner.GetID() != PlayerOwnerID)
                {
                    m_playerOwner = GameWorld.GetPlayer(PlayerOwnerID);
                }
                return m_playerOwner;
            }
        }

        //Positioning
        public Vector2 Position { get; set; }
        public float NextDeflectionValue { get; set; }
        public Vector2 Direction { get { return m_direction; } }
        /// <summary>
        /// Returns 1 only for a strictly positive X; a zero or negative X gives -1.
        /// </summary>
        public int LastDirectionX { get { return (m_direction.X > 0.0f) ? 1 : -1; } }
        /// <summary>
        /// Setting velocity also recomputes Direction, so subclasses that change Velocity each
        /// update (gravity) also bend the travel direction used for sweeps and drawing.
        /// </summary>
        public Vector2 Velocity { get { return m_velocity; } set { m_velocity = value; m_direction = Vector2.Normalize(value); } }

        //Object information
        public int ObjectIDToIgnore { get; set; }

        //After a hit, these values are set
        public int HitObjectID { get; set; }
        public string HitFixtureID { get; set; }
        public int HitFixtureIndex { get; set; }
        public Vector2 HitNormal { get; set; }

        //World and hits
        public int WorldID
        {
            get;
            internal set;
        }
        public bool HitFlag { get; set; }
        public bool RemovedFlag { get; set; }

        //Values
        public float DistanceTraveled { get; set; }
        /// <summary>
        /// Multiplies the sweep length in GetAABB and GetRayCastInput. constructBase resets it to
        /// 1.
        /// </summary>
        public float CatchUpSpeedModifier { get; set; }
        /// <summary>
        /// The owner's projectile factor times the world's ProjectileUpdateModifier. With no owner,
        /// the world modifier is used alone.
        /// </summary>
        public virtual float SlowmotionFactor 
        {
            get
            {
                return PlayerOwner == null ? 1f * this.GameWorld.ProjectileUpdateModifier : PlayerOwner.SlowmotionProjectileFactor * this.GameWorld.ProjectileUpdateModifier; 
            }
        }
        /// <summary>
        /// Starts at Properties.Strength in both parameterized constructors.
        /// </summary>
        public float StrengthLeft { get; set; }

        //Used for tunneling
        public bool CheckTunneling { get; set; }
        public Vector2 TunnelingPosition { get; set; }
        /// <summary>
        /// Carried over to copies by CopyBaseValuesFrom and cleared by constructBase.
        /// </summary>
        public Fixture PreviouslyOverlapFixture { get; set; }
        /// <summary>
        /// Hit state seen at the last draw. Drawing happens while HitFlag is false, plus exactly
        /// one more time on the frame it changes.
        /// </summary>
        protected bool m_lastHitState = false;

        public float WaitTime { get; set; }

        public bool InWater { get; set; }
        internal float OutboundsWaterDistanceTraveled { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs no constructBase and leaves every value at its type default. Subclass parameterless
        /// constructors fill in Visuals and Properties themselves.
        /// </summary>
        public Projectile()
        {

        }

        /// <summary>
        /// Owner and world IDs start at -1 and the projectile sits at the origin until the caller
        /// positions it.
        /// </summary>
        public Projectile(ProjectileProperties properties, ProjectileVisuals visuals)
        {
            Properties = properties;
            Visuals = visuals;

            PlayerOwnerID = -1;

            Position = Vector2.Zero;
            Velocity = Vector2.Zero;

            this.WorldID = -1;

            StrengthLeft = properties.Strength;
            RemovedFlag = false;

            constructBase();
        }

        /// <summary>
        /// Velocity magnitude is the direction's length times InitialSpeed. For example, direction
        /// (1,0) with InitialSpeed 1200 gives velocity (1200,0).
        /// </summary>
        public Projectile(ProjectileProperties properties, ProjectileVisuals visuals, int playerIDOwner, Vector2 position, Vector2 direction, int worldID)
        {
            Properties = properties;
            Visuals = visuals;

            PlayerOwnerID = playerIDOwner;

            Position = position;
            Velocity = direction * properties.InitialSpeed;

            this.WorldID = worldID;

            StrengthLeft = properties.Strength;
            RemovedFlag = false;

            constructBase();
        }

        /// <summary>
        /// Runs last in both parameterized constructors, resetting hit, tunneling and water state
        /// and setting CatchUpSpeedModifier to 1.
        /// </summary>
        private void constructBase()
        {
            this.HitFlag = false;
            this.DistanceTraveled = 0.0f;
            this.CatchUpSpeedModifier = 1.0f;
            this.ObjectIDToIgnore = 0;
            this.HitObjectID = 0;
            this.HitFixtureID = "";
            this.HitFixtureIndex = -1;
            this.ImportantUpdate = false;
            this.PreviouslyOverlapFixture = null;
            this.InWater = false;
            this.OutboundsWaterDistanceTraveled = 0f;
        }

        /// <summary>
        /// Every Copy override calls this after constructing the new instance. Hit state,
        /// DistanceTraveled and StrengthLeft are not copied; the constructor has already reset them
        /// from Properties.
        /// </summary>
        public void CopyBaseValuesFrom(Projectile projectile)
        {
            this.PlayerOwnerID = projectile.PlayerOwnerID;
            this.Position = projectile.Position;
            this.Velocity = projectile.Velocity;
            this.WorldID = projectile.WorldID;
            this.GameWorld = projectile.GameWorld;
            this.PreviouslyOverlapFixture = projectile.PreviouslyOverlapFixture;
        }

        #endregion

        #region Slow Motion - Effect Values
        protected Vector2 m_slowmoStartPosition = Vector2.Zero;
        protected Vector2 m_slowmoLastEffectPosition = Vector2.Zero;
        protected float m_slowmoColorWhiteOscillation = 0.0f;
        protected float m_slowmoColorWhiteOscillationDirection = 1f;
        #endregion

        #region Basics
        /// <summary>
        /// Default bullet draw functionality, with slowmo
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="ms"></param>
        private void defaultDraw(SpriteBatch spriteBatch, float ms)
        {
            // True while not hit, and once more on the frame HitFlag flips, so the last position
            // is still drawn.
            if (m_lastHitState != this.HitFlag || !this.HitFlag)
            {
                m_lastHitState = this.HitFlag;

                // The normal trace also draws when the projectile has not moved since its
                // slow-motion trail began.
                if (this.GameWorld.SlowmotionHandler.SlowmotionModifier > BULLET_SLOWMO_TRESHOLD || m_slowmoStartPosition == this.Position)
                {
                    float maxLength = this.Visuals.BulletTraceLength;
                    // The trace grows with distance up to BulletTraceLength. With a length of 40
                    // and 10 traveled, the x-scale is 10/40 times Camera.Zoom times effectiveZoom.
                    float width = this.DistanceTraveled < maxLength ? this.DistanceTraveled : maxLength;
                    // Stretches the texture's width to BulletTraceLength. For example, a length of
                    // 40 with a 20-pixel-wide texture gives 2.
                    float effectiveZoom = (float)this.Visuals.BulletTraceLength / this.Visuals.BulletTraceTexture.Width;

                    spriteBatch.Draw(
                        this.Visuals.BulletTraceTexture, //texture,
                        Camera.ConvertWorldToScreen(this.Position), //position,
                        null, //source rect
                        this.GameWorld.SlowmotionHandler.SlowmotionModifier > BULLET_SLOWMO_TRESHOLD ? Constants.COLORS.GRAY : new Microsoft.Xna.Framework.Color(Constants.COLORS.GRAY.R / 3 * 2, Constants.COLORS.GRAY.G / 3 * 2, Constants.COLORS.GRAY.B / 3 * 2, Constants.COLORS.GRAY.B / 3 * 2),
                        this.GetAngle(), //angle
                        this.Visuals.BulletTraceOrigin, //origin
                        new Vector2(width / maxLength * Camera.Zoom * effectiveZoom, Camera.Zoom), //scale
                        SpriteEffects.None,
                        0.0f //layer depth
                        );
                }

                if (this.GameWorld.SlowmotionHandler.SlowmotionModifier <= BULLET_SLOWMO_TRESHOLD)
                {
                    // Ping-pongs between 0 and 100 by elapsed ms. At 95 rising with ms 16 it
                    // reaches 111, reflects to 89 and starts falling.
                    m_slowmoColorWhiteOscillation += ms * m_slowmoColorWhiteOscillationDirection;
                    if (m_slowmoColorWhiteOscillation > 100.0f)
                    {
                        m_slowmoColorWhiteOscillation = 100.0f - (m_slowmoColorWhiteOscillation % 100.0f);
                        m_slowmoColorWhiteOscillationDirection *= -1;
                    }
                    if (m_slowmoColorWhiteOscillation < 0.0f)
                    {
                        m_slowmoColorWhiteOscillation = -m_slowmoColorWhiteOscillation % 100.0f;
                        m_slowmoColorWhiteOscillationDirection *= -1;
                    }

                    // Maps the oscillation 0..100 to a gray shade of 0.15..1.0.
                    float colorShade = 0.15f + (m_slowmoColorWhiteOscillation * 0.01f * 0.85f);
                    Color color = new Color(colorShade, colorShade, colorShade, 255);

                    //Projectile line image, unit length needs to be 1.0f
                    spriteBatch.Draw(this.Visuals.BulletTraceSlowmoTexture, Camera.ConvertWorldToScreen(this.Position), null, color, this.GetAngle(), this.Visuals.BulletTraceSlowmoOrigin, new Vector2(Camera.Zoom, Camera.Zoom), SpriteEffects.None, 0.0f);

                    // A zero start position marks the first slow-motion frame. The trail origin is
                    // placed behind the bullet by the shared offset, then the offset advances for
                    // the next bullet.
                    if (m_slowmoStartPosition == Vector2.Zero)
                    {
                        //Start effects
                        m_slowmoStartPosition = this.Position;
                        m_slowmoLastEffectPosition = this.Position - m_slowmoBulletTraceNextOffset * this.Direction;
                        m_slowmoBulletTraceNextOffset = (m_slowmoBulletTraceNextOffset + BULLET_SLOWMO_TRACE_OFFSETS) % BULLET_SLOWMO_TRACE_DISTANCE;

                        //Minimum trace length
                        if (m_slowmoBulletTraceNextOffset > 0.0f && m_slowmoBulletTraceNextOffset < 4.0f)
                        {
                            m_slowmoBulletTraceNextOffset = 4.0f;
                        }

                        SFD.Effects.EffectHandler.PlayEffect("BST_S", this.Position, this.GameWorld, this.Direction.X, this.Direction.Y);
                    }

                    // Spawns one effect per full 16 units since the last one. From 40 units it
                    // spawns 2, the last position moves 32, and 8 carries to later frames.
                    Vector2 startToEndDir = this.Position - m_slowmoLastEffectPosition;
                    if (startToEndDir.X != 0.0f || startToEndDir.Y != 0.0f)
                    {
                        float length = SFDMath.CalcSafeLength(startToEndDir);
                        int numberOfEffects = (int)(length / BULLET_SLOWMO_TRACE_DISTANCE);
                        if (numberOfEffects > 0)
                        {
                            startToEndDir.Normalize();
                            for (int i = 0; i < numberOfEffects; i++)
                            {
                                m_slowmoLastEffectPosition += startToEndDir * BULLET_SLOWMO_TRACE_DISTANCE;
                                SFD.Effects.EffectHandler.PlayEffect("BST_S", m_slowmoLastEffectPosition, this.GameWorld, this.Direction.X, this.Direction.Y);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The box spans the swept segment from the current position, in Box2D units, padded by
        /// 0.005 on each side.
        /// </summary>
        public void GetAABB(out AABB aabb, float cover_s)
        {
            Vector2 rayBegin = Converter.WorldToBox2D(this.Position);
            Vector2 rayEnd = rayBegin + this.Direction * Converter.WorldToBox2D(GetSpeed() * cover_s) * this.CatchUpSpeedModifier;

            //The Epsilon value, if vertical or horizontal collisions are missed; increase this value
            aabb = default(AABB);
            AABB.Create(ref aabb, rayBegin, rayEnd, 0.005f); 
        }

        public void GetRayCastInput(out RayCastInput rayCastInput, float cover_s)
        {
            // Starts 0.002 behind the position and extends 0.004 past the sweep length, so the
            // segment overlaps the swept path by 0.002 at both ends.
            rayCastInput.p1 = Converter.WorldToBox2D(this.Position) - this.Direction * 0.002f; //Initial offset best I've found to handle the disappearing bullet near wall corners
            rayCastInput.p2 = rayCastInput.p1 + this.Direction * (Converter.WorldToBox2D(GetSpeed() * cover_s) * CatchUpSpeedModifier + 0.004f); //Epsilon value added for wider catches
            rayCastInput.maxFraction = 1.0f;
        }

        /// <summary>
        /// Negated atan2 of Direction. For example, direction (0,1) gives -π/2.
        /// </summary>
        public float GetAngle()
        {
            return -(float)System.Math.Atan2((float)this.Direction.Y, (float)this.Direction.X);
        }
        #endregion

        #region Virtual functions
        public abstract Projectile Copy();

        public virtual void Update(float ms)
        {
        }

        /// <summary>
        /// Default filter: only fixtures flagged ProjectileHit stop the projectile.
        /// </summary>
        public virtual bool CheckProjectileHit(ObjectData od, Fixture fixture)
        {
            return fixture.ProjectileHit;
        }

        public virtual float AdjustSpeed()
        {
            return 1.0f;
        }

        public virtual void HitObject(ObjectData objectData, ProjectileHitEventArgs e)
        {
            DefaultHitObject(objectData, e);
        }

        public virtual void BeforeHitObject(ProjectileHitEventArgs args)
        {

        }

        /// <summary>
        /// Constant speed by default. Gravity-affected subclasses return the current velocity
        /// length instead.
        /// </summary>
        public virtual float GetSpeed()
        {
            return this.Properties.InitialSpeed;
        }

        /// <summary>
        /// Visual and audio only, run anywhere except the server. Nothing happens when the hit
        /// fixture has no material. In water the material effect is skipped but the sound still
        /// plays.
        /// </summary>
        private void DefaultHitObject(ObjectData objectData, ProjectileHitEventArgs e)
        {
            if (objectData.GameOwner != GameOwnerEnum.Server)
            {
                bool effectSpawn = InWater == false;

                SFD.Materials.Material material = objectData.Tile.GetTileFixtureMaterial(HitFixtureIndex);

                if (material != null)
                {
                    // We don't want to spawn the effect if the hitobject was just inside water (...or partially)
                    if (effectSpawn) 
                        EffectHandler.PlayEffect(material.Hit.Projectile.HitEffect, Position, objectData.GameWorld);

                    SoundHandler.PlaySound(material.Hit.Projectile.HitSound, objectData.GameWorld);

                    SFD.Effects.EffectHandler.PlayEffect("BulletHit", this.Position, this.GameWorld);
                }
            }
        }

        public virtual void HitPlayer(Player player, ObjectData playerObjectData)
        {
            DefaultHitPlayer(player, playerObjectData);
        }

        public virtual void OutsideWorld()
        {

        }

        public virtual bool RemoveWhenOutsideWorld()
        {
            return true;
        }

        /// <summary>
        /// Runs anywhere except a client. Damage is applied first, then the player tile's material
        /// sound and effects are played.
        /// </summary>
        protected void DefaultHitPlayer(Player player, ObjectData playerObjectData)
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                player.TakeProjectileDamage(this);
                
                SoundHandler.PlaySound(playerObjectData.Tile.Material.Hit.Projectile.HitSound, this.GameWorld);
                
                SFD.Effects.EffectHandler.PlayEffect(playerObjectData.Tile.Material.Hit.Projectile.HitEffect, this.Position, this.GameWorld);
                
                SFD.Effects.EffectHandler.PlayEffect("BulletHit", this.Position, this.GameWorld);
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch, float ms)
        {
            defaultDraw(spriteBatch, ms);
        }

        public virtual void FiredByWeapon(RWeapon weapon) { }

        /// <summary>
        /// Queues the projectile on the world's removal list and sets HitFlag, so it draws once
        /// more and then stops.
        /// </summary>
        public void Remove()
        {
            this.GameWorld.RemovedProjectiles.Add(this);
            this.HitFlag = true;
        }

        #endregion

        #region Multiplayer controls
        public GameWorld GameWorld { get; internal set; }
        /// <summary>
        /// Reads through GameWorld, so the world must be set first.
        /// </summary>
        public GameOwnerEnum GameOwner { get { return GameWorld.GameOwner; } }
        /// <summary>
        /// Null means the projectile sends no extra payload; ReadAdditionalData and
        /// HandleDataMessage are the matching receive-side hooks.
        /// </summary>
        public virtual byte[] WriteAdditionalData()
        {
            return null;
        }

        public virtual void ReadAdditionalData(byte[] bytes)
        {

        }

        public virtual bool HandleDataMessage(NetMessage.ProjectileUpdate.Data dataPacket)
        {
            return false;
        }
        #endregion
    }
}
