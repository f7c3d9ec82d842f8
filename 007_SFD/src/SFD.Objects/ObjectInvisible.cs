using Box2D.XNA;
using SFD.Tiles;
using SFD.Effects;
using SFD.Weapons;
using SFD.Weapons.Melee;
using SFD.Materials;
using SFD.Derbis;
using SFD.Projectiles;
using SFD.Tools;
using Microsoft.Xna.Framework;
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
    public class ObjectInvisible : ObjectTransparent
    {
        public ObjectInvisible(ObjectDataStartParams startParams) : base(startParams, 0.5f) { }

        public override void Initialize()
        {
            this.DoDraw = this.GameWorld.EditMode;
        }
    }
}
