/*
 * Small glass objects are protected for a short grace period after they appear. Initialize turns
 * off projectile and explosion damage and enables updates. UpdateObject counts down 100 ms, then
 * turns both back on along with impact hits and stops updating. Destruction plays a glass particle
 * effect and a break sound on non-server owners.
 */
using Box2D.XNA;
using SFD.Tiles;
using SFD.Weapons;
using SFD.Materials;
using SFD.Projectiles;
using SFD.Effects;
using Microsoft.Xna.Framework;
using System.CodeDom;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SFDGameScriptInterface;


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
                    // Setting the time to -999 stops the countdown branch from ever running again.
                    this.time = -999.0f;

                    DisableUpdateObject();
                }
                // CustomData mirrors the remaining time on every update and ends at -999.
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
