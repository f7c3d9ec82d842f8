/*
 * A placeholder object type that must never be drawn or updated. Both Draw and UpdateObject throw,
 * so callers must keep it out of the draw pass and never enable its updates.
 */
using System;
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
