/*
 * An editor-only transparent object: it is drawn only while the game world is in edit mode, and
 * that choice is fixed when Initialize runs.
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
