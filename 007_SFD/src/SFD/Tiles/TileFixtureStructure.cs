/*
 * Describes one collision fixture of a tile: its collision filter bits, its shape as polygon
 * points or a circle, its mass, its material and its per-fixture interaction flags. The
 * constructor sets the defaults that fixtures start from. Copy builds an independent duplicate
 * with its own material copy, collision point array and circle instance.
 */
using SFD.Materials;

namespace SFD
{
    public class TileFixtureStructure
    {
        public ushort categoryBits;
        public ushort maskBits;
        public ushort aboveBits;
        public short groupIndex;
        public string id;
        public Material material;
        public CollisionPoint[] collisionPoints;
        public CirclePoint circlePoint;
        public float mass;

        public bool isCloud;
        public float cloudRotation;
        public bool kickable;
        public bool kickableTop;
        public bool punchable;
        public bool blockMelee;
        public bool blockFire;
        public bool projectileHit;
        public bool absorbProjectile;
        public float objectStrength;

        /// <summary>
        /// Defaults are no collision bits, no shape, mass 0 and object strength 9999, and every
        /// interaction flag is true except isCloud.
        /// </summary>
        public TileFixtureStructure()
        {
            this.categoryBits = 0;
            this.maskBits = 0;
            this.aboveBits = 0;
            this.groupIndex = 0;
            this.isCloud = false;
            this.kickable = true;
            this.kickableTop = true;
            this.punchable = true;
            this.blockMelee = true;
            this.blockFire = true;
            this.id = "";
            this.material = null;
            // Set to an empty array rather than null, so Copy can read Length without a null
            // check.
            this.collisionPoints = new CollisionPoint[0];
            this.circlePoint = null;
            this.mass = 0;
            this.projectileHit = true;
            this.absorbProjectile = true;
            this.objectStrength = 9999;
            this.cloudRotation = 0;
        }
        public TileFixtureStructure Copy()
        {
            TileFixtureStructure fs = new TileFixtureStructure();
            fs.aboveBits = this.aboveBits;
            fs.categoryBits = this.categoryBits;
            fs.groupIndex = this.groupIndex;
            fs.maskBits = this.maskBits;
            // A null material stays null in the copy; otherwise the copy gets its own
            // Material.Copy.
            if (this.material != null)
            {
                fs.material = this.material.Copy();
            }
            else
            {
                fs.material = null;
            }
            fs.isCloud = this.isCloud;
            fs.cloudRotation = this.cloudRotation;
            fs.kickable = this.kickable;
            fs.kickableTop = this.kickableTop;
            fs.punchable = this.punchable;
            fs.blockMelee = this.blockMelee;
            fs.blockFire = this.blockFire;
            fs.absorbProjectile = this.absorbProjectile;
            fs.projectileHit = this.projectileHit;
            fs.objectStrength = this.objectStrength;

            fs.id = this.id;
            fs.mass = this.mass;
            // CollisionPoint is a struct, so calling Set on an array element writes into the new
            // array directly.
            fs.collisionPoints = new CollisionPoint[this.collisionPoints.Length];
            for(int i=0; i<fs.collisionPoints.Length; i++)
            {
                fs.collisionPoints[i].Set(collisionPoints[i].x, collisionPoints[i].y);
            }
            // A null circle stays null in the copy; otherwise a new CirclePoint is created, so the
            // two fixtures never share one.
            if (circlePoint != null)
            {
                fs.circlePoint = new CirclePoint();
                fs.circlePoint.Set(circlePoint.x, circlePoint.y, circlePoint.r);
            }
            return fs;
        }
    }
}
