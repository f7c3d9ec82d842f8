// Stand-in for Box2D.XNA DebugDraw: the drawing hooks the world calls; plain replacement written for this project from the game's calls, not Box2D.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Box2D.XNA
{
    /// <summary>Receives the world's debug drawing; a subclass draws it (every hook here draws nothing).</summary>
    public class DebugDraw
    {
        /// <summary>Font the game uses for debug text.</summary>
        public static SpriteFont _font;

        public DebugDrawFlags Flags;

        public virtual void DrawPolygon(Vector2[] vertices, int count, Color color)
        {
        }

        public virtual void DrawSolidPolygon(Vector2[] vertices, int count, Color color)
        {
            DrawPolygon(vertices, count, color);
        }

        public virtual void DrawCircle(Vector2 center, float radius, Color color)
        {
        }

        public virtual void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, Color color)
        {
            DrawCircle(center, radius, color);
        }

        public virtual void DrawSegment(Vector2 p1, Vector2 p2, Color color)
        {
        }

        public virtual void DrawTransform(ref Transform xf)
        {
            DrawSegment(xf.Position, xf.ToWorld(new Vector2(0.4f, 0f)), Color.Red);
            DrawSegment(xf.Position, xf.ToWorld(new Vector2(0f, 0.4f)), Color.Green);
        }

        public virtual void DrawAABB(ref AABB aabb, Color color)
        {
            Vector2[] vertices = new Vector2[]
            {
                aabb.lowerBound,
                new Vector2(aabb.upperBound.X, aabb.lowerBound.Y),
                aabb.upperBound,
                new Vector2(aabb.lowerBound.X, aabb.upperBound.Y),
            };
            DrawPolygon(vertices, 4, color);
        }
    }
}
