/*
 * Records one contact between the player and a physics fixture during a bounce, and decides
 * whether the contact normal matches a surface normal of the fixture's shape. Callers set Fixture
 * and WorldNormal, then call CheckIsSurfaceNormal, which reads those, the shape and the body, and
 * writes IsSurfaceNormal; nothing here reads the other fields.
 */
using Microsoft.Xna.Framework;
using Box2D.XNA;

namespace SFD
{
    public class PlayerBounceContact
    {
        public Fixture Fixture;

        public Vector2 WorldPoint;
        public Vector2 PlayerPoint;

        public Vector2 WorldNormal;

        public Vector2 PlayerVelocity;
        public Vector2 PlayerVelocityNorm;

        public float PlayerVelocityLength;

        /// <summary>
        /// Result of CheckIsSurfaceNormal
        /// </summary>
        public bool IsSurfaceNormal;

        public bool IsStairBounce;

        /// <summary>
        /// Zeroes every vector and float; IsSurfaceNormal is left at its default of false.
        /// </summary>
        public PlayerBounceContact()
        {
            this.Fixture = null;

            this.WorldPoint = Vector2.Zero;
            this.PlayerPoint = Vector2.Zero;
            this.WorldNormal = Vector2.Zero;
            this.PlayerVelocity = Vector2.Zero;
            this.PlayerVelocityNorm = Vector2.Zero;

            this.PlayerVelocityLength = 0f;
            this.IsStairBounce = false;
        }

        /// <summary>
        /// Checks if the fixture is a surface normal (based on shape type) and sets the IsSurfaceNormal bool (true of false)
        /// </summary>
        public void CheckIsSurfaceNormal()
        {
            // With no fixture or no shape, IsSurfaceNormal keeps whatever value it already had.
            if (Fixture != null && Fixture.GetShape() != null)
            {
                bool result = false;

                // A circle counts as matching for any normal direction.
                if (Fixture.GetShape().ShapeType == ShapeType.Circle)
                {
                    result = true;
                }
                else if(Fixture.GetShape().ShapeType == ShapeType.Polygon && Fixture.GetBody() != null)
                {
                    // Other shape types, and polygons whose body is null, give false.
                    PolygonShape polygonShape = (PolygonShape)Fixture.GetShape();

                    //Get body rotation
                    float angle = Fixture.GetBody().GetAngle();

                    if (angle == 0f)
                    {
                        result = polygonShape.IsSurfaceNormal(WorldNormal);
                    }
                    else
                    {
                        // Box2D polygon shapes are defined in body-local coordinates, so the world
                        // normal is rotated back by the body angle before comparing; an angle of
                        // exactly zero skips this.
                        Vector2 normal = WorldNormal;
                        SFDMath.RotatePosition(ref normal, -angle, out normal);
                        result = polygonShape.IsSurfaceNormal(normal);
                    }
                }

                IsSurfaceNormal = result;
            }
        }
    }
}
