/*
 * Mutable circle data: center x, y and radius r, assigned together by Set.
 */
namespace SFD
{
    public class CirclePoint
    {
        public float x, y, r;
        public void Set(float x, float y, float r)
        {
            this.x = x;
            this.y = y;
            this.r = r;
        }
    }
}
