/*
 * Plays the small break sound and the "W_P" wood effect when a small wooden object is destroyed.
 * It does this only on non-server owners, and it spawns no debris.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Box2D.XNA;

using SFD.Code;
using SFD;
using SFD.Effects;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Projectiles;
using SFD.States;
using SFD.Materials;
using SFD.Objects;

namespace SFD.Objects
{
    public class ObjectWoodenSmall : ObjectData
    {
        public ObjectWoodenSmall(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("BreakSmall", this.GetWorldPosition(), this.GameWorld);
                SFD.Effects.EffectHandler.PlayEffect("W_P", this.GetWorldPosition(), this.GameWorld);
            }
        }
    }
}
