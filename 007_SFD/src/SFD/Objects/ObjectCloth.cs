/*
 * Cloth-like objects play a coloured hit effect when shot, with the tint chosen by tile key. Rugs
 * and awnings get orange, the comfy chair light grey, the first Christmas present the fourth team
 * colour, and anything else white. The effect is skipped on the server.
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
using Color = Microsoft.Xna.Framework.Color;


namespace SFD.Objects
{
    public class ObjectCloth : ObjectData
    {
        public ObjectCloth(ObjectDataStartParams startParams) : base(startParams) { }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            base.ProjectileHit(projectile, e);

            Color color = Color.White;

            // Keys are matched exactly, so a variant such as RUG01 falls through to the white
            // default.
            switch (Tile.Key)
            {
                case "RUG00":
                case "AWNING00":
                    color = Color.FromNonPremultiplied(228, 92, 16, 255);
                    break;

                case "COMFYCHAIR00":
                    color = Color.FromNonPremultiplied(192, 192, 192, 255);
                    break;

                case "XMASPRESENT00":
                    color = Constants.COLORS.TEAM_4;
                    break;
            }

            if (GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("CL_H", GetWorldPosition(), GameWorld, color);
            }
        }

        public override void OnDestroyObject()
        {
            base.OnDestroyObject();
        }
    }
}
