/*
 * Converts between the script interface's Vector2 and Area types and the XNA Vector2 and Box2D
 * AABB used internally, copying one component at a time. Area's Left and Right become the AABB's X
 * bounds, and its Bottom and Top become the Y bounds.
 */
namespace SFD
{
    public static class Extensions
    {
        public static Microsoft.Xna.Framework.Vector2 ToXNAVector2(this SFDGameScriptInterface.Vector2 value)
        {
            return new Microsoft.Xna.Framework.Vector2(value.X, value.Y);
        }

        public static SFDGameScriptInterface.Vector2 ToSFDVector2(this Microsoft.Xna.Framework.Vector2 value)
        {
            return new SFDGameScriptInterface.Vector2(value.X, value.Y);
        }

        public static Box2D.XNA.AABB ToBox2DAABB(this SFDGameScriptInterface.Area area)
        {
            Box2D.XNA.AABB aabb = new Box2D.XNA.AABB();
            aabb.lowerBound.X = area.Left;
            aabb.upperBound.X = area.Right;
            aabb.lowerBound.Y = area.Bottom;
            aabb.upperBound.Y = area.Top;
            return aabb;
        }

        public static SFDGameScriptInterface.Area ToScriptArea(this Box2D.XNA.AABB aabb)
        {
            // The arguments go as upper Y, lower X, lower Y, upper X, which is the reverse of the
            // mapping in ToBox2DAABB.
            return new SFDGameScriptInterface.Area(aabb.upperBound.Y, aabb.lowerBound.X, aabb.lowerBound.Y, aabb.upperBound.X);
        }
    }
}
