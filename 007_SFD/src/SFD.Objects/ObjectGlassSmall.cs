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
using CustomExtensions;


namespace SFD.Objects
{
    public class ObjectGlassSmall : ObjectData
    {
        public ObjectGlassSmall(ObjectDataStartParams startParams) : base(startParams) { }

        float time = 100.0f; // Takes some time before you can hit the glass

        public override void Initialize()
        {
            this.DoTakeProjectileDamage = false;
            this.DoTakeExplosionDamage = false;
            EnableUpdateObject();
        }

        public override void UpdateObject(float ms)
        {
            if (this.time > 0.0f)
            {
                this.time -= ms;
                if (this.time <= 0.0f)
                {
                    this.DoTakeProjectileDamage = true;
                    this.DoTakeExplosionDamage = true;
                    this.DoImpactHit = true;
                    this.time = -999.0f;

                    DisableUpdateObject();
                }
                this.CustomData = time;
            }

            base.UpdateObject(ms);
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("G_P", this.GetWorldPosition(), this.GameWorld);
                SoundHandler.PlaySound("BreakGlassSmall", GetWorldPosition(), GameWorld);
            }
        }
    }
}
