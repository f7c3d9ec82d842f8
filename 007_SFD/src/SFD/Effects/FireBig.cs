using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Effects
{
    /// <summary>
    /// Contains a big flame covering the complete player
    /// </summary>
    public class FireBig : AnimatedEffect
    {
        /// <summary>
        /// The owner player of this fire
        /// </summary>
        private Player m_player;

        /// <summary>
        /// Creates a new big flame covering the specified player
        /// </summary>
        /// <param name="player">The player believed to be affected by a big fire</param>
        public FireBig(Player player)
            : base("FireBig", Vector2.Zero, Color.LightYellow, 1f, 0f)
        {
            m_player = player;
            // The position is taken from the player right away, so a draw before the first Update
            // appears on the player.
            this.WorldPosition = m_player.Position;
            this.Finished = false;
            this.DoDraw = true;
        }

        /// <summary>
        /// Updates the big flame
        /// </summary>
        /// <param name="elapsedSeconds">The elapsed seconds since last frame</param>
        public override void Update(float elapsedSeconds)
        {
            // The fire ends once the player is removed or stops burning. The animation is not
            // advanced on that update.
            if (m_player.IsRemoved || !m_player.BurningInferno)
            {
                this.Finished = true;
            }
            else
            {
                Box2D.XNA.AABB botAABB;
                m_player.GetAABBWhole(out botAABB);
                // The fire is recentred every update on the player's whole AABB, converted from
                // Box2D to world units.
                WorldPosition = Converter.ConvertBox2DToWorld(botAABB.GetCenter());
                base.Update(elapsedSeconds);
            }
        }
    }
}
