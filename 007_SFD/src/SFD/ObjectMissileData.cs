/*
 * Keeps per-object missile state: last position, contact time, status (Debris at creation), a hit
 * cooldown, and the players it has hit, each keyed to a world time.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SFD
{
    internal class ObjectMissileData
    {
        internal Vector2 PrevPosition { get; set; }
        internal float ContactTime { get; set; }
        internal Dictionary<Player, float> HitPlayers { get; set; }
        internal ObjectMissileStatus Status { get; set; }
        internal float HitCooldown { get; set; }
        internal bool OnHitCooldown
        {
            get
            {
                // True only while HitCooldown is above 0. This class only sets it to 0.4 or 0, so
                // any countdown is not done here.
                return this.HitCooldown > 0f;
            }
        }

        internal void ResetHitCooldown()
        {
            this.HitCooldown = 0f;
        }

        internal void SetHitCooldown()
        {
            this.HitCooldown = 0.4f;
        }

        /// <summary>
        /// Writes the current ElapsedTotalTime for the player. A repeat call moves that timestamp
        /// forward instead of adding a duplicate key.
        /// </summary>
        internal void IgnorePlayer(Player player)
        {
            if (this.HitPlayers.ContainsKey(player))
            {
                this.HitPlayers[player] = player.GameWorld.ElapsedTotalTime;
            }
            else
            {
                this.HitPlayers.Add(player, player.GameWorld.ElapsedTotalTime);
            }
        }

        public ObjectMissileData()
        {
            this.HitPlayers = new Dictionary<Player, float>();
            this.Status = ObjectMissileStatus.Debris;
            this.PrevPosition = Vector2.Zero;
            this.ContactTime = 0;
            this.HitCooldown = 0f;
        }
    }
}
