namespace SFD
{
    using Microsoft.Xna.Framework;
    using Box2D.XNA;

    /// <summary>
    /// Carries the details of an impact that is about to apply: the two fixtures, the world contact
    /// point and normal, the damage and the cause. It also has a Cancel flag a handler can set to
    /// stop the hit. Cancel starts false, and every other property is fixed at construction.
    /// </summary>
    public class ImpactBeforeHitEventArgs
    {
        public bool Cancel { get; set; }

        public Vector2 WorldPoint { get; private set; }
        public Vector2 WorldNormal { get; private set; }
        public float ImpactDamage { get; private set; }

        public ImpactHitCause ImpactHitCause { get; private set; }

        public Fixture MyFixture { get; private set; }

        public Fixture OtherFixture { get; private set; }

        public ImpactBeforeHitEventArgs(Fixture myFixture, Fixture otherFixture, Vector2 worldPoint, Vector2 worldNormal, float impactDamage, ImpactHitCause impactHitCause)
        {
            this.Cancel = false;

            this.MyFixture = myFixture;
            this.OtherFixture = otherFixture;
            this.WorldPoint = worldPoint;
            this.WorldNormal = worldNormal;
            this.ImpactDamage = impactDamage;
            this.ImpactHitCause = impactHitCause;
        }
    }
}
