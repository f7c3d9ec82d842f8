/*
 * Details of a player's hit action that is about to land: the action, the hit fixture, the world
 * point and the damage. A handler sets Cancel to stop it. Cancel starts false, and everything else
 * is fixed at construction.
 */
namespace SFD
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;

    public class PlayerBeforeHitEventArgs
    {
        public bool Cancel { get; set; }

        public PlayerHitAction PlayerHitAction { get; private set; }

        public Vector2 WorldPoint { get; private set; }

        public float ImpactDamage { get; private set; }

        public Fixture HitFixture { get; private set; }

        public PlayerBeforeHitEventArgs(PlayerHitAction playerHitAction, Fixture hitFixture, Vector2 worldPoint, float impactDamage)
        {
            this.Cancel = false;
            this.PlayerHitAction = playerHitAction;
            this.HitFixture = hitFixture;
            this.WorldPoint = worldPoint;
            this.ImpactDamage = impactDamage;
        }
    }
}
