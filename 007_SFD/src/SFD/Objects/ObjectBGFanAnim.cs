/*
 * Spins each of the object's decals about its own origin as a background animation, drawing only
 * the decals and skipping the base draw. All decals share one angle, which grows with frame time,
 * so they turn together.
 */
using Box2D.XNA;
using SFD.Tiles;
using SFD.Effects;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using Microsoft.Xna.Framework;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;
using Color = Microsoft.Xna.Framework.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace SFD.Objects
{
    public class ObjectBGFanAnim : ObjectData
    {
        float rotation;
        public ObjectBGFanAnim(ObjectDataStartParams startParams) : base(startParams) { }
        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // The angle advances 0.0075 radians per millisecond drawn, so 1000 ms adds 7.5
            // radians. It only advances while the object is being drawn.
            rotation += ms * 0.0075f;
            foreach (var decal in this.m_objectDecals)
            {
                Vector2 pos = (decal.HaveOffset) ? Body.GetWorldPoint(decal.LocalOffset) : Body.Position;
                Camera.ConvertBox2DToScreen(ref pos, out pos);
                spriteBatch.Draw(decal.Texture, pos, null, Color.Gray, rotation, decal.TextureOrigin, Camera.Zoom, SpriteEffects.None, 0f);
            }
        }
    }
}
