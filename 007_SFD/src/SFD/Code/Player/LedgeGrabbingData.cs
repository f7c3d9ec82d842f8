/*
 * Holds what a player is grabbing on a ledge: the object, body, fixture and polygon shape, the
 * indexes of the vertex and its normal within that shape, the vertex in body-local coordinates,
 * and the horizontal grab direction. The constructor runs Clear, so a new instance starts empty.
 */
using Microsoft.Xna.Framework;
using SFD.Code.Player;
using SFD.Objects;
using Box2D.XNA;

namespace SFD.Code.Player
{
    public class LedgeGrabbingData
    {
        public ObjectData ObjectData;
        public Body Body;
        public Fixture Fixture;
        public PolygonShape FixtureShape;
        public byte FixtureIndex;
        public byte VertexIndex;
        public byte VertexNormalIndex;
        public Vector2 LocalVertexPoint;
        public int GrabDirectionX;

        public LedgeGrabbingData()
        {
            this.Clear();
        }

        internal void Clear()
        {
            this.ObjectData = null;
            this.Body = null;
            this.Fixture = null;
            this.FixtureShape = null;
            this.FixtureIndex = 0;
            this.VertexIndex = 0;
            this.LocalVertexPoint = Vector2.Zero;
            this.GrabDirectionX = 0;
            this.VertexNormalIndex = 0;
        }

        /// <summary>
        /// The vertex is stored in body-local coordinates, so this follows the body as it moves or
        /// rotates. It returns the zero vector while no body is set, for example after Clear.
        /// </summary>
        public Vector2 WorldVertexPoint { get {
            if (this.Body == null) return Vector2.Zero;
            return this.Body.GetWorldPoint(this.LocalVertexPoint);
        } }
    }
}
