/*
 * An object that stays invulnerable through a 200 ms grace period and afterwards destroys itself
 * on any impact. Initialize switches off all damage and impact handling and enables updates.
 * UpdateObject turns impact handling on at 100 ms remaining and every damage type on at 0.
 * Contacts that the fixture filters reject are disabled.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace SFD.Objects
{
    public class ObjectBarrelWreck : ObjectExplosive
    {
        public ObjectBarrelWreck(ObjectDataStartParams startParams)
            : base(startParams, "", "MetalDebris00A", "MetalDebris00B", "MetalDebris00C")
        {
        }
        private float initTime = 200;

        public override void Initialize()
        {
            this.DoTakeProjectileDamage = false;
            this.DoTakeExplosionDamage = false;
            this.DoTakeImpactDamage = false;
            this.DoImpactHit = false;

            this.EnableUpdateObject();
            // Bullet mode makes Box2D use continuous collision for this body.
            this.Body.SetBullet(true);
            this.SetSmokeTime(3000);
        }

        public override void SolveImpactContactHit(Contact contact, ObjectData otherObject, Fixture myFixture, Fixture otherFixture, ref WorldManifold worldManifold, ref FixedArray2<PointState> pointStates, ref Manifold manifold)
        {
            Filter myFilter;
            myFixture.GetFilterData(out myFilter);
            Filter otherFilter;
            otherFixture.GetFilterData(out otherFilter);

            // A contact is dropped when this fixture's category is not in the other fixture's
            // mask, even if the other's category is in this mask.
            if ((myFilter.categoryBits & otherFilter.maskBits) == 0)
            {
                //Disable contact
                contact.SetEnabled(false);
                return;
            }

            base.SolveImpactContactHit(contact, otherObject, myFixture, otherFixture, ref worldManifold, ref pointStates, ref manifold);
        }

        public override void ImpactHit(ObjectData otherObject, ImpactHitEventArgs e)
        {
            if (this.GameOwner != GameOwnerEnum.Client && this.DoTakeImpactDamage)
            {
                this.Destroy();
            }
        }

        public override void UpdateObject(float ms)
        {
            // With 16 ms frames, impacts come on at the seventh frame (88 ms left) and all damage
            // at the thirteenth (-8). After that, -999 stops further checks.
            if (this.initTime > 0)
            {
                this.initTime -= ms;
                if (this.initTime <= 0)
                {
                    this.DoTakeProjectileDamage = true;
                    this.DoTakeExplosionDamage = true;
                    this.DoTakeImpactDamage = true;
                    this.DoImpactHit = true;
                    this.initTime = -999;
                }
                else if (this.initTime <= 100)
                {
                    this.DoImpactHit = true;
                    this.DoTakeImpactDamage = true;
                }
            }
            base.UpdateObject(ms);
        }
    }
}
