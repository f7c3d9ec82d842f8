/*
 * Details of a player's hit on an object. HitSomething starts false, and DefaultPlayerHit sets it
 * for any punch or kick. ShowDefaultEffects starts true for handlers to turn off. The action,
 * fixture, world point and damage are fixed at construction.
 */
namespace SFD
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;

    public class PlayerHitEventArgs
    {
        public bool HitSomething { get; set; }

        public PlayerHitAction PlayerHitAction { get; private set; }

        public Vector2 WorldPoint { get; private set; }

        public float ImpactDamage { get; private set; }

        public Fixture HitFixture { get; private set; }

        public bool ShowDefaultEffects { get; set; }

        public PlayerHitEventArgs(PlayerHitAction playerHitAction, Fixture hitFixture, Vector2 worldPoint, float impactDamage)
        {
            HitSomething = false;
            this.PlayerHitAction = playerHitAction;
            this.HitFixture = hitFixture;
            this.WorldPoint = worldPoint;
            this.ImpactDamage = impactDamage;
            ShowDefaultEffects = true;
        }
    }
}
