/*
 * Plain data for a missile hit: the surface normal of the hit and its position in Box2D space.
 */
using Microsoft.Xna.Framework;

namespace SFD
{
    public class MissileHitEventArgs
    {
        public Vector2 HitNormal;
        public Vector2 HitBox2DPosition;
    }
}
