/*
 * Bazooka rocket that drifts along a table of small random turn rates and that a player can hit
 * and ride, steering it left or right. Any non-client owner decides boarding, hopping between
 * rockets, collisions and explosions, and fills m_dataBytes, which WriteAdditionalData sends and
 * ReadAdditionalData decodes on the other side. That buffer holds either 41 bytes (ten drift
 * floats plus a half-strength flag) or one steering byte while ridden. Each Update scales time by
 * the ride speed, spawns trail effects off the server, picks a drift rate by distance travelled,
 * swaps in steering while ridden, and rotates Velocity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Weapons;
using SFD.Effects;
using SFD.Fire;

namespace SFD.Projectiles
{
    public class ProjectileBazooka : Projectile
    {
        /// <summary>
        /// Damage passed to every TriggerExplosion call in this class: the ten-second ride limit,
        /// collisions between riders, object hits and GoKaboomy.
        /// </summary>
        internal const float EXPLOSION_DAMAGE = 100f;

        /// <summary>
        /// Length of the drift table; the full-table message is this times four float bytes plus
        /// one flag byte, 41 bytes.
        /// </summary>
        private const int TOTAL_RANDOM_INDEXES = 10;
        private const float PLAYER_BURNING_ROCKER_RIDING_RADIUS = 10f;
        /// <summary>
        /// Milliseconds over which a fresh ride ramps from 20% to full ride speed; see Update and
        /// AdjustSpeed.
        /// </summary>
        private const float ROCKET_RIDE_STARTUP_TIME = 1000f;

        /// <summary>
        /// Countdown in speed-scaled milliseconds to the next trail effect; it starts at zero, so
        /// the first non-server Update spawns one.
        /// </summary>
        private float m_nextTraceSpawn = 0f;

        /// <summary>
        /// Angle added to the velocity per scaled millisecond this tick, taken from the drift table
        /// or from steering.
        /// </summary>
        private float m_currentDirectionChange;

        /// <summary>
        /// Set by a weapon with a laser upgrade; scales drift by 0.27 instead of 0.55 and travels
        /// as the last byte of the table message.
        /// </summary>
        private bool m_halfRandom;
        /// <summary>
        /// Drift rates in [-0.002, 0.002], refilled by the owner every 300 scaled ms while unridden
        /// and copied to clients through ReadAdditionalData.
        /// </summary>
        private float[] m_randomDirectionChanges;

        /// <summary>
        /// Outgoing extra data, shared by RandomizeList and UpdateSteering; whichever ran last
        /// decides its length and content.
        /// </summary>
        private byte[] m_dataBytes;

        /// <summary>
        /// Raw, unscaled milliseconds since the current rider boarded; zeroed whenever there is no
        /// rider.
        /// </summary>
        private float m_rocketRideTime;
        private float m_rocketRideSpeedPercentage;
        /// <summary>
        /// Steering state; UpdateSteering and ReadAdditionalData leave at most one of the two set,
        /// while the local rider's keys are copied as they are.
        /// </summary>
        private bool m_isLeftPressed;
        private bool m_isRightPressed;

        /// <summary>
        /// Players recently knocked off this rocket; HitPlayer lets them pass through until Update
        /// sees them more than 8 units away. Null until first used through
        /// DisabledRocketRidingPlayers.
        /// </summary>
        private List<Player> m_disabledRocketRidingPlayers;

        /// <summary>
        /// Cached rider; on the server this field is authoritative, elsewhere GetRocketRidePlayer
        /// revalidates it against the players' RocketRideProjectileWorldID.
        /// </summary>
        private Player m_playerRocketRiding;
        /// <summary>
        /// Countdown in scaled ms to the next drift table refill.
        /// </summary>
        private float m_nextRandomize = 300f;

        public ProjectileBazooka()
            : base()
        {
            // The same rocket texture serves as both the normal and the slow-motion visual.
            this.Visuals = new ProjectileVisuals(Tiles.Textures.GetTexture("BazookaRocket"), Tiles.Textures.GetTexture("BazookaRocket"));
            this.Properties = new ProjectileProperties((short)17, 490f, 0f, 10f, 10f, 0f, 0f, 15f, 0.5f);
            this.Properties.DodgeChance = 0f;
            this.Properties.CanBeAbsorbedOrBlocked = false;
        }

        /// <summary>
        /// Time multiplier for this rocket: unridden rockets run at full rate, ridden ones at 0.45
        /// times the ramp. Example: 500 ms into a ride the ramp is 0.2 + 0.8 × 0.5 = 0.6, giving
        /// 0.27.
        /// </summary>
        public override float AdjustSpeed()
        {
            if (GetRocketRidePlayer() != null)
            {
                return 0.45f * m_rocketRideSpeedPercentage;
            }
            else
            {
                return 1f;
            }
        }

        /// <summary>
        /// A ridden rocket ignores slow motion; otherwise only half of the slowdown applies, so a
        /// modifier of 0.2 gives 1 − 0.8 × 0.5 = 0.6.
        /// </summary>
        public override float SlowmotionFactor
        {
            get
            {
                if (GetRocketRidePlayer() != null)
                {
                    return 1f;
                }
                else
                {
                    return 1f - (1f - this.GameWorld.SlowmotionHandler.SlowmotionModifier) * 0.5f;
                }
            }
        }

        public override void Update(float ms)
        {
            Player rocketRidePlayer = this.GetRocketRidePlayer();
            if (rocketRidePlayer != null)
            {
                // Ride time grows with raw ms, before the speed scaling below, so the ramp and the
                // 10 s limit run on real time.
                this.m_rocketRideTime += ms;
                if (this.m_rocketRideTime < ROCKET_RIDE_STARTUP_TIME)
                {
                    this.m_rocketRideSpeedPercentage = 0.2f + 0.8f * (this.m_rocketRideTime / ROCKET_RIDE_STARTUP_TIME);
                }
                else
                {
                    this.m_rocketRideSpeedPercentage = 1.0f;
                }
                // The rider's own machine becomes the source of this rocket's sync;
                // HandleDataMessage returns this flag.
                this.SyncFromClient = rocketRidePlayer.IsLocal;
            }
            else
            {
                this.m_rocketRideTime = 0f;
                this.SyncFromClient = false;
                // Catch-up speed is reset only on the server and only while unridden.
                if (this.GameOwner == GameOwnerEnum.Server)
                {
                    this.CatchUpSpeedModifier = 1f;
                }
            }

            // From here on, trail timing, drift refill and rotation all use speed-scaled time.
            ms *= this.AdjustSpeed();

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                this.m_nextTraceSpawn -= ms;
                if (this.m_nextTraceSpawn <= 0f)
                {
                    // A ridden rocket draws its trail 3 units behind its position along the flight
                    // direction.
                    Vector2 traceOffset = (rocketRidePlayer != null) ? (-this.Direction * 3f) : Vector2.Zero;
                    if (Constants.EFFECT_LEVEL > 1)
                    {
                        EffectHandler.PlayEffect("TR_S", this.Position + traceOffset, this.GameWorld);
                    }
                    EffectHandler.PlayEffect("TR_F", this.Position + traceOffset, this.GameWorld);
                    // The trail interval is 10 ms at effect level 3 and 20 ms otherwise; the TR_S
                    // effect only plays above level 1.
                    if (Constants.EFFECT_LEVEL == 3)
                    {
                        this.m_nextTraceSpawn = 10f;
                    }
                    else
                    {
                        this.m_nextTraceSpawn = 20f;
                    }
                }
            }

            // Moves to the next table entry every 10 units of distance; see GetIndex.
            int index = this.GetIndex();

            // Default turn rate: the table entry scaled by 0.27 or 0.55, e.g. 0.002 × 0.55 =
            // 0.0011 per scaled ms; steering below may replace it. The table must already exist,
            // allocated by FiredByWeapon or ReadAdditionalData.
            this.m_currentDirectionChange = this.m_randomDirectionChanges[index] * (this.m_halfRandom ? 0.27f : 0.55f);

            if (this.GameOwner != GameOwnerEnum.Client)
            {
                if (this.m_playerRocketRiding == null)
                {
                    // Only unridden rockets re-roll their drift; a ridden rocket keeps its table
                    // and sends steering bytes instead.
                    this.m_nextRandomize -= ms;
                    if (this.m_nextRandomize <= 0f)
                    {
                        this.RandomizeList();

                        this.m_nextRandomize = 300f;
                    }
                }
                else if (this.m_rocketRideTime >= 10000f)
                {
                    // After 10 seconds of riding the owner ends the ride: a burning rider first
                    // sets off a fireplosion, then the rider is gibbed and unlinked, the rocket
                    // explodes, and Update returns before steering and rotation.
                    this.CheckTriggerFireplosion(this.m_playerRocketRiding);
                    this.m_playerRocketRiding.Gib();
                    this.m_playerRocketRiding.RocketRideProjectileWorldID = 0;
                    this.m_playerRocketRiding = null;
                    this.GameWorld.TriggerExplosion(Position, EXPLOSION_DAMAGE, true);
                    this.HitFlag = true;
                    return;
                }

                if (this.m_disabledRocketRidingPlayers != null)
                {
                    // Pruned back to front so RemoveAt does not skip entries; comparing squared
                    // lengths with 8 × 8 = 64 avoids a square root.
                    for (int j = this.m_disabledRocketRidingPlayers.Count - 1; j >= 0; j--)
                    {
                        if ((this.m_disabledRocketRidingPlayers[j].Position - this.Position).LengthSquared() > 8f * 8f)
                        {
                            this.m_disabledRocketRidingPlayers.RemoveAt(j);
                        }
                    }
                }
            }

            // Steering only runs for a live rider; a dead rider leaves the drift rate in place.
            if (rocketRidePlayer != null && !rocketRidePlayer.IsDead)
            {
                // On the owner side the rider's last movement sets steering and m_dataBytes; on
                // the rider's own client the keys are read directly, and a change in either key
                // requests an important update. Remote clients keep what ReadAdditionalData set.
                if (rocketRidePlayer.GameOwner != GameOwnerEnum.Client)
                {
                    this.UpdateSteering();
                }
                else if (rocketRidePlayer.IsLocal)
                {
                    bool isLeftPressed = rocketRidePlayer.VirtualKeyboard.PressingKey(VIRTUAL_KEY.K_AIM_RUN_LEFT, false);
                    bool isRightPressed = rocketRidePlayer.VirtualKeyboard.PressingKey(VIRTUAL_KEY.K_AIM_RUN_RIGHT, false);
                    if (isLeftPressed != this.m_isLeftPressed || isRightPressed != this.m_isRightPressed)
                    {
                        this.ImportantUpdate = true;
                    }
                    this.m_isLeftPressed = isLeftPressed;
                    this.m_isRightPressed = isRightPressed;
                }

                // Exactly one key turns the rocket at a fixed 0.018 per scaled ms, left positive;
                // both or neither hold it straight, overriding the drift.
                if (this.m_isLeftPressed ^ this.m_isRightPressed)
                {
                    this.m_currentDirectionChange = (this.m_isLeftPressed ? 0.018f : -0.018f);
                }
                else
                {
                    this.m_currentDirectionChange = 0f;
                }
            }

            Vector2 steeredVelocity = this.Velocity;
            // Rotates the velocity by rate times scaled ms; e.g. at full ride speed a 16 ms tick
            // scales to 7.2 ms, so steering turns it by 0.018 × 7.2 = 0.1296.
            SFDMath.RotatePosition(ref steeredVelocity, this.m_currentDirectionChange * ms, out steeredVelocity);
            this.Velocity = steeredVelocity;
        }

        /// <summary>
        /// Only a burning rider causes a fireplosion, which plays on every owner; fire nodes are
        /// added only by non-client owners, at the rider's position in Box2D units, carrying 0.16
        /// of the body's velocity or none without a body.
        /// </summary>
        private void CheckTriggerFireplosion(Player player)
        {
            if (player.Burning)
            {
                this.GameWorld.TriggerFireplosion(player.Position, 10f);
                if (this.GameOwner != GameOwnerEnum.Client)
                {
                    this.GameWorld.FireGrid.AddFireNodes(Converter.ConvertWorldToBox2D(player.Position), 3f, 0.5f, 22, FireNodeTypeEnum.Molotov, (player.WorldBody != null) ? (player.WorldBody.GetLinearVelocity() * 0.16f) : Vector2.Zero);
                }
            }
        }

        /// <summary>
        /// Forgets the rider and ride time only; the caller must reset the player's
        /// RocketRideProjectileWorldID, as HitPlayer does.
        /// </summary>
        public void RemoveRocketRidePlayer()
        {
            this.m_playerRocketRiding = null;
            this.m_rocketRideTime = 0f;
        }

        /// <summary>
        /// The server trusts its own field. Other owners keep the cache while that player still
        /// points at this rocket's WorldID and is not removed; otherwise they scan all players and
        /// cache the first match, or return null.
        /// </summary>
        public Player GetRocketRidePlayer()
        {
            if (this.GameOwner == GameOwnerEnum.Server)
            {
                return this.m_playerRocketRiding;
            }
            if (this.m_playerRocketRiding != null && this.m_playerRocketRiding.RocketRideProjectileWorldID == this.WorldID && !this.m_playerRocketRiding.IsRemoved)
            {
                return this.m_playerRocketRiding;
            }
            this.m_playerRocketRiding = null;
            foreach (Player player in this.GameWorld.Players)
            {
                if (player.RocketRideProjectileWorldID == this.WorldID)
                {
                    this.m_playerRocketRiding = player;
                    return this.m_playerRocketRiding;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared buffer as is: 41 drift bytes, a single steering byte, or null before
        /// either was filled.
        /// </summary>
        public override byte[] WriteAdditionalData()
        {
            return this.m_dataBytes;
        }

        public override void ReadAdditionalData(byte[] bytes)
        {
            // Allocated here too, so a client that only receives data still has a table for
            // Update.
            if (this.m_randomDirectionChanges == null)
            {
                this.m_randomDirectionChanges = new float[TOTAL_RANDOM_INDEXES];
            }
            // A one-byte message is steering; it is ignored when this machine's player rides, so
            // incoming data does not override local keys. 40 means left, 10 right, and any other
            // value clears both.
            if (bytes != null && bytes.Length == 1)
            {
                Player rocketRidePlayer = this.GetRocketRidePlayer();
                if (rocketRidePlayer != null && rocketRidePlayer.IsLocal)
                {
                    return;
                }
                this.m_isLeftPressed = false;
                this.m_isRightPressed = false;
                if (bytes[0] == (byte)40)
                {
                    this.m_isLeftPressed = true;
                    return;
                }
                if (bytes[0] == (byte)10)
                {
                    this.m_isRightPressed = true;
                    return;
                }
            }
            else
            {
                // Only a full 41-byte message is decoded, mirroring RandomizeList: floats at
                // offsets 0, 4, …, 36 and the half-strength flag in byte 40. Any other length
                // leaves the table unchanged.
                if (bytes != null && bytes.Length == this.m_randomDirectionChanges.Length * 4 + 1)
                {
                    for (int i = 0; i < this.m_randomDirectionChanges.Length; i++)
                    {
                        this.m_randomDirectionChanges[i] = BitConverter.ToSingle(bytes, i * 4);
                    }
                    this.m_halfRandom = (bytes[bytes.Length - 1] == (byte)1);
                }
            }
        }

        /// <summary>
        /// True only while the rider is local on this machine, the flag set in Update.
        /// </summary>
        public override bool HandleDataMessage(NetMessage.ProjectileUpdate.Data dataPacket)
        {
            return this.SyncFromClient;
        }

        /// <summary>
        /// Maps the rider's last movement to steering; any other movement value leaves the steering
        /// state unchanged.
        /// </summary>
        private void UpdateSteering()
        {
            if (this.m_playerRocketRiding != null)
            {
                switch (this.m_playerRocketRiding.VirtualKeyboardLastMovement)
                {
                    case PlayerMovement.Left:
                        this.UpdateSteering(true, false);
                        break;
                    case PlayerMovement.Right:
                        this.UpdateSteering(false, true);
                        break;
                    case PlayerMovement.Idle:
                        this.UpdateSteering(false, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Both keys count as neither. The one-byte message is rewritten and an important update
        /// requested only when the state changed or the buffer does not hold one byte yet, as right
        /// after boarding while it still has the 41-byte table.
        /// </summary>
        private void UpdateSteering(bool isLeftPressed, bool isRightPressed)
        {
            bool wasLeftPressed = this.m_isLeftPressed;
            bool wasRightPressed = this.m_isRightPressed;
            if (isLeftPressed ^ isRightPressed)
            {
                this.m_isLeftPressed = isLeftPressed;
                this.m_isRightPressed = isRightPressed;
            }
            else
            {
                this.m_isLeftPressed = false;
                this.m_isRightPressed = false;
            }
            
            if (wasLeftPressed != this.m_isLeftPressed || wasRightPressed != this.m_isRightPressed || this.m_dataBytes == null || this.m_dataBytes.Length != 1)
            {
                if (this.m_dataBytes == null || this.m_dataBytes.Length != 1)
                {
                    this.m_dataBytes = new byte[1];
                }
                if (this.m_isLeftPressed)
                {
                    this.m_dataBytes[0] = (byte)40;
                }
                else if (this.m_isRightPressed)
                {
                    this.m_dataBytes[0] = (byte)10;
                }
                else
                {
                    this.m_dataBytes[0] = (byte)0;
                }
                this.ImportantUpdate = true;
            }
        }

        /// <summary>
        /// Rolls ten new drift rates and stores each float's four bytes at i × 4, with the
        /// half-strength flag last, reusing the buffer when it is already 41 bytes. The update is
        /// flagged important only while unridden.
        /// </summary>
        private void RandomizeList()
        {
            if (this.m_randomDirectionChanges == null)
            {
                this.m_randomDirectionChanges = new float[TOTAL_RANDOM_INDEXES];
            }

            if (this.m_dataBytes == null || this.m_dataBytes.Length != this.m_randomDirectionChanges.Length * 4 + 1)
            {
                this.m_dataBytes = new byte[this.m_randomDirectionChanges.Length * 4 + 1];
            }

            for (int i = 0; i < this.m_randomDirectionChanges.Length; i++)
            {
                this.m_randomDirectionChanges[i] = Constants.RANDOM.NextFloat(-0.002f, 0.002f);
                var changeBytes = BitConverter.GetBytes(m_randomDirectionChanges[i]);
                this.m_dataBytes[i * 4] = changeBytes[0];
                this.m_dataBytes[i * 4 + 1] = changeBytes[1];
                this.m_dataBytes[i * 4 + 2] = changeBytes[2];
                this.m_dataBytes[i * 4 + 3] = changeBytes[3];
            }
            this.m_dataBytes[this.m_dataBytes.Length - 1] = ((this.m_halfRandom) ? ((byte)1) : ((byte)0));

            this.ImportantUpdate = (this.m_playerRocketRiding == null);
        }

        /// <summary>
        /// Draws while the rocket is unhit and on the first frame it is hit; once m_lastHitState
        /// has recorded the hit, later frames draw nothing. The sprite rotates by the flight angle
        /// around a point 2 pixels from its left edge, vertically centred, scaled by camera zoom.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            if (!this.m_lastHitState || !this.HitFlag)
            {
                this.m_lastHitState = this.HitFlag;
                spriteBatch.Draw(this.Visuals.BulletTraceTexture, Camera.ConvertWorldToScreen(this.Position), null, Constants.COLORS.GRAY, this.GetAngle(), new Vector2(2f, (float)(this.Visuals.BulletTraceTexture.Height / 2)), Camera.Zoom, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// The flag is set before RandomizeList so the first table sent already carries it; a null
        /// weapon leaves it off.
        /// </summary>
        public override void FiredByWeapon(RWeapon weapon)
        {
            if (weapon != null && weapon.LazerUpgrade > 0)
            {
                this.m_halfRandom = true;
            }
            this.RandomizeList();
        }

        /// <summary>
        /// The cast truncates DistanceTraveled before dividing: 137.8 gives 137 / 10 = 13 and 13 %
        /// 10 = 3, so the table repeats every 100 units.
        /// </summary>
        private int GetIndex()
        {
            return (int)this.DistanceTraveled / 10 % this.m_randomDirectionChanges.Length;
        }

        /// <summary>
        /// Ridden rockets are kept when they leave the world; OutsideWorld then removes their
        /// rider.
        /// </summary>
        public override bool RemoveWhenOutsideWorld()
        {
            return this.GetRocketRidePlayer() == null;
        }

        /// <summary>
        /// Only non-client owners remove the rider and unlink both sides.
        /// </summary>
        public override void OutsideWorld()
        {
            if (this.GameOwner != GameOwnerEnum.Client && this.m_playerRocketRiding != null)
            {
                this.m_playerRocketRiding.Remove();
                this.m_playerRocketRiding.RocketRideProjectileWorldID = 0;
                this.m_playerRocketRiding = null;
            }
        }

        /// <summary>
        /// Created on first use so HitPlayer on another rocket can add to it; Update reads the
        /// field directly and skips a null list.
        /// </summary>
        private List<Player> DisabledRocketRidingPlayers
        {
            get
            {
                if (this.m_disabledRocketRidingPlayers == null)
                {
                    this.m_disabledRocketRidingPlayers = new List<Player>();
                }
                return this.m_disabledRocketRidingPlayers;
            }
        }

        /// <summary>
        /// Clients always clear HitFlag, so players never stop the rocket there. On the owner, a
        /// recently dropped player passes through; an unridden rocket boards a free player or takes
        /// one riding another rocket; a ridden rocket hitting a different player gibs both,
        /// explodes both rockets and removes them. Its own rider, or a player already linked to it,
        /// passes through.
        /// </summary>
        public override void HitPlayer(Player player, ObjectData playerObjectData)
        {
            if (this.GameOwner != GameOwnerEnum.Client)
            {
                if (this.DisabledRocketRidingPlayers.Contains(player))
                {
                    this.HitFlag = false;
                    return;
                }
                if (this.m_playerRocketRiding == null)
                {
                    if (player.RocketRideProjectileWorldID == 0)
                    {
                        this.m_playerRocketRiding = player;
                        player.RocketRideProjectileWorldID = this.WorldID;
                        player.BeginRocketRide(this);
                        player.ImportantUpdate = true;
                        // Boarding starts a slow-motion effect and seeds the one-byte steering
                        // message from the player's current movement.
                        this.GameWorld.SlowmotionHandler.AddSlowmotion(new Slowmotion(0f, 700f, 800f, 0.2f, 0));
                        this.UpdateSteering();
                        this.ImportantUpdate = true;
                        return;
                    }
                    if (player.RocketRideProjectileWorldID != this.WorldID && player.RocketRideProjectile != null)
                    {
                        // The player's current rocket is cast to a bazooka; it marks the player
                        // disabled so it cannot grab them back within 8 units, drops the rider and
                        // returns to drifting with a fresh table. BeginRocketRide is not called
                        // for this hop.
                        ProjectileBazooka projectileBazooka = (ProjectileBazooka)player.RocketRideProjectile;
                        projectileBazooka.DisabledRocketRidingPlayers.Add(player);
                        projectileBazooka.RemoveRocketRidePlayer();
                        projectileBazooka.RandomizeList();
                        player.RocketRideProjectileWorldID = this.WorldID;
                        this.m_playerRocketRiding = player;
                        this.UpdateSteering();
                        this.ImportantUpdate = true;
                        return;
                    }
                }
                else
                {
                    if (this.m_playerRocketRiding != player)
                    {
                        // Read before gibbing, so the other rider's rocket can still be found and
                        // exploded.
                        Projectile rocketRideProjectile = player.RocketRideProjectile;
                        this.CheckTriggerFireplosion(this.m_playerRocketRiding);
                        this.m_playerRocketRiding.Gib();
                        player.Gib();
                        if (rocketRideProjectile != null)
                        {
                            this.CheckTriggerFireplosion(player);
                            this.GameWorld.TriggerExplosion(rocketRideProjectile.Position, EXPLOSION_DAMAGE, true);
                            rocketRideProjectile.HitFlag = true;
                            this.GameWorld.RemovedProjectiles.Add(rocketRideProjectile);
                        }
                        this.GameWorld.TriggerExplosion(this.Position, EXPLOSION_DAMAGE, true);
                        this.HitFlag = true;
                        this.GameWorld.RemovedProjectiles.Add(this);
                        return;
                    }
                }
            }
            this.HitFlag = false;
        }

        /// <summary>
        /// Explodes at the current position, with a fireplosion first if the rider burns; it does
        /// not gib the rider, set HitFlag or remove the rocket.
        /// </summary>
        public void GoKaboomy()
        {
            if (this.m_playerRocketRiding != null)
            {
                this.CheckTriggerFireplosion(this.m_playerRocketRiding);
            }
            this.GameWorld.TriggerExplosion(this.Position, EXPLOSION_DAMAGE, true);            
        }

        public override void HitObject(ObjectData objectData, ProjectileHitEventArgs e)
        {
            base.HitObject(objectData, e);
            // Padlocks and the listed lamps, weak pulley and dove still get the base handling but
            // are marked custom-handled and do not stop the rocket.
            if (objectData.MapObjectID.StartsWith("PADLOCK") || objectData.MapObjectID == "LAMP00" || objectData.MapObjectID == "LAMP01" || objectData.MapObjectID == "PULLEY00WEAK" || objectData.MapObjectID == "HANGINGLAMP00" || objectData.MapObjectID == "DOVE00")
            {
                e.CustomHandled = true;
                this.HitFlag = false;
            }
            if (this.GameOwner != GameOwnerEnum.Client && this.HitFlag)
            {
                // The explosion is placed 2 units back along the flight direction, and the rider
                // is moved 4 units back before being gibbed; the rider link itself stays set.
                this.GameWorld.TriggerExplosion(this.Position - this.Direction * 2f, EXPLOSION_DAMAGE, true);
                if (this.m_playerRocketRiding != null)
                {
                    this.m_playerRocketRiding.Position = this.Position - this.Direction * 4f;
                    this.CheckTriggerFireplosion(this.m_playerRocketRiding);
                    this.m_playerRocketRiding.Gib();
                }
            }
        }
        
        /// <summary>
        /// Used by Copy: takes ready Properties and Visuals instead of loading textures.
        /// </summary>
        public ProjectileBazooka(ProjectileProperties pp, ProjectileVisuals pv) : base(pp, pv) {}

        /// <summary>
        /// Builds the copy around this rocket's own Properties and Visuals objects, then copies
        /// base state; fields declared in this class, such as the drift table and rider, are not
        /// set here.
        /// </summary>
        public override Projectile Copy()
        {
            Projectile project = new ProjectileBazooka(this.Properties, this.Visuals);
            project.CopyBaseValuesFrom(this);
            return project;
        }
    }
}
