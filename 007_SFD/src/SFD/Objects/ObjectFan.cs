/*
 * Draws a spinning rotor over fan objects. Initialize picks the rotor texture from the tile key,
 * and Draw turns the rotor about its centre a little each frame after drawing the body.
 */
using Box2D.XNA;
using SFD.Tiles;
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
    public class ObjectFan : ObjectData
    {
        Texture2D rotor;
        float rotation;

        public ObjectFan(ObjectDataStartParams startParams) : base(startParams) { }

        public override void Initialize()
        {
            // Only BGFAN00 and BGFANBIG00 get a rotor; any other key leaves it null.
            switch (Tile.Key)
            {
                case "BGFAN00":
                    rotor = Textures.GetTexture("BGFAN00ANIM");
                    break;
                case "BGFANBIG00":
                    rotor = Textures.GetTexture("BGFANBIG00ANIM");
                    break;
                default:
                    break;
            }
        }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            // With no rotor, the method returns before base.Draw, so the fan body is not drawn
            // either.
            if (rotor == null) return;

            // The rotor turns 0.005 radians per millisecond, which is 5 radians per second of
            // drawing.
            rotation += ms * 0.005f;

            base.Draw(spriteBatch, ms);

            Vector2 pos = Body.Position;
            Camera.ConvertBox2DToScreen(ref pos, out pos);

            // The rotor is drawn 10% larger than the camera zoom. Integer halving puts the origin
            // at 16 for a 33-pixel side.
            spriteBatch.Draw(rotor, pos, null, Color.Gray, rotation, new Vector2(rotor.Width / 2, rotor.Height / 2), Camera.Zoom * 1.1f, SpriteEffects.None, 0);
        }
    }
}
