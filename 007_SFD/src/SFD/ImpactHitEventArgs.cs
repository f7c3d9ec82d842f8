namespace SFD
{
    using Box2D.XNA;
    using Microsoft.Xna.Framework;


    /// <summary>
    /// Read-only details of an impact that has happened. ObjectDataMethods builds one for a missile
    /// hitting a player, with real fixtures and Box2DSimulation as the cause. It builds another for
    /// a player hit, with null fixtures, a zero normal and ServerPlayerEvent as the cause, so the
    /// fixtures can be null.
    /// </summary>
    public class ImpactHitEventArgs
    {
        public Vector2 WorldPoint { get; private set; }

        public Vector2 WorldNormal { get; private set; }

        public float ImpactDamage { get; private set; }

        public ImpactHitCause ImpactHitCause { get; private set; }

        public Fixture MyFixture { get; private set; }

        public Fixture OtherFixture { get; private set; }

        public ImpactHitEventArgs(Fixture myFixture, Fixture otherFixture, Vector2 worldPoint, Vector2 worldNormal, float impactDamage, ImpactHitCause impactHitCause)
        {
            this.MyFixture = myFixture;
            this.OtherFixture = otherFixture;
            this.WorldPoint = worldPoint;
            this.WorldNormal = worldNormal;
            this.ImpactDamage = impactDamage;
            this.ImpactHitCause = impactHitCause;
        }
    }
}
