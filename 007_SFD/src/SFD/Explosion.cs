using Box2D.XNA;
using Microsoft.Xna.Framework;

namespace SFD
{
    public class Explosion
    {
        /// <summary>
        /// Direction from the explosion's centre towards the hit fixture
        /// </summary>
        public Vector2 ExplosionForceDirection { get; private set; }
        /// <summary>
        /// The fixture that was hit by the explosion
        /// </summary>
        public Fixture HitFixture { get; private set; }
        /// <summary>
        /// How much of the explosion hit the fixture (1 at the centre, less further out)
        /// </summary>
        public float ExplosionImpactPercentage { get; private set; }
        /// <summary>
        /// Damage of the whole explosion
        /// </summary>
        public float SourceExplosionDamage { get; internal set; }

        public Explosion(Vector2 direction, Vector2 hitPosition, Fixture hitFixture, float impactPercentage, Vector2 sourcePosition, float sourceRadius, float sourceDamage)
        {
            this.ExplosionForceDirection = direction;
            this.HitFixture = hitFixture;
            this.ExplosionImpactPercentage = impactPercentage;
            this.SourceExplosionDamage = sourceDamage;
        }
    }
}
