using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Weapons.Melee;
using SFD.Materials;
using SFD.Derbis;
using SFD.Projectiles;
using SFD.Tools;
using Microsoft.Xna.Framework;
using SFD.Effects;
using SFD.Weapons.Firearm;
using SFD.Misc;
using SFD.Weapons.Projectile;
using System.CodeDom;
using SFD.Network;
using SFD.Messages;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFD.Particles;
using SFD.GameModes;
using SFD.Casings;
using SFDGameScriptInterface;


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
                EffectHandler.PlayEffect("TR_SPR", Vector2.Zero, GameWorld, ObjectID, "TR_B", 5.0f);
            }
        }
    }
}
