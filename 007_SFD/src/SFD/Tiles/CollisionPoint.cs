/*
 * Value-type 2D point; Set changes it in place, so call it on a variable or an array element.
 */
namespace SFD
{
    public struct CollisionPoint
    {
        public float x, y;

        public void Set(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
