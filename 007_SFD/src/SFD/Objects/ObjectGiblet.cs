/*
 * A destructible gib with no replacement object and no debris. On non-server owners, creating it
 * starts a trail effect tied to its own object ID.
 */
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using Microsoft.Xna.Framework;
using SFD.Effects;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;
using Vector2 = Microsoft.Xna.Framework.Vector2;


namespace SFD.Objects
{
    public class ObjectGiblet : ObjectDestructible
    {
        public ObjectGiblet(ObjectDataStartParams startParams) : base(startParams, "", new string[0]) { }

        public override void Initialize()
        {
            base.Initialize();

            if (GameOwner != GameOwnerEnum.Server)
            {
                // The effect is given the object's ID together with a zero position, rather than a
                // world position.
                EffectHandler.PlayEffect("TR_SPR", Vector2.Zero, GameWorld, ObjectID, "TR_B", 5.0f);
            }
        }
    }
}
