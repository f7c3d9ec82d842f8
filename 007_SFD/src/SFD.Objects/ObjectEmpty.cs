using System;
using Box2D.XNA;
using SFD.Tiles;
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
    public class ObjectEmpty : ObjectData
    {
        public ObjectEmpty(ObjectDataStartParams startParams) : base(startParams) { }

        public override void Draw(SpriteBatch spriteBatch, float ms)
        {
            throw new Exception("Error: ObjectEmpty can't be drawn");
        }

        public override void UpdateObject(float ms)
        {
            throw new Exception("Error: ObjectEmpty can't be updated");
        }
    }
}
