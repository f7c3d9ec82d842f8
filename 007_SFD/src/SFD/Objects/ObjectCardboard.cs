/*
 * Cardboard objects play paper effects when shot or destroyed, and can explode when destroyed.
 * Some Christmas presents are also flagged at random through a hidden property.
 * PropertyValueChanged copies the explode-when-destroyed property into a field that
 * OnDestroyObject reads, so the property must be set before destruction for the explosion to
 * happen.
 */
using System;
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
    public class ObjectCardboard : ObjectData
    {
        /// <summary>
        /// Mirrors the ExplodeWhenDestroyed property and stays false until that property changes.
        /// </summary>
        bool m_doExplodeWhenDestroyed;
        public ObjectCardboard(ObjectDataStartParams startParams) : base(startParams) { }

        public override void ProjectileHit(Projectile projectile, ProjectileHitEventArgs e)
        {
            base.ProjectileHit(projectile, e);

            if (this.GameOwner != GameOwnerEnum.Server)
            {
                EffectHandler.PlayEffect("W_P", this.GetWorldPosition(), this.GameWorld);
            }
        }

        public override void SetProperties()
        {
            // Registers the hidden flag that Initialize may set for presents.
            this.Properties.Add(ObjectPropertyID.Common_hidden_bool_01, ObjectPropertyID.NONE);
        }

        public override void Initialize()
        {
            // Only the non-client side rolls the flag, and only for tiles whose key begins with
            // XMASPRESENT.
            if (this.GameOwner != GameOwnerEnum.Client && Tile.Key.StartsWith("XMASPRESENT"))
            {
                // If NextFloat returns values in [0, 1), about one present in four gets the flag.
                if (Constants.RANDOM.NextFloat() >= 0.75f)
                {
                    Properties.Get(ObjectPropertyID.Common_hidden_bool_01).Value = true;
                }
            }
        }

        public override void PropertyValueChanged(ObjectPropertyInstance propertyChanged)
        {
            if (propertyChanged.Base.PropertyID == (int)ObjectPropertyID.ExplodeWhenDestroyed)
            {
                this.m_doExplodeWhenDestroyed = (bool)propertyChanged.Value;
            }
        }

        public override void OnDestroyObject()
        {
            if (this.GameOwner != GameOwnerEnum.Server)
            {
                SoundHandler.PlaySound("Break", this.GetWorldPosition(), this.GameWorld);
                EffectHandler.PlayEffect("W_P", GetWorldPosition(), this.GameWorld);
                EffectHandler.PlayEffect("CL_H", GetWorldPosition(), this.GameWorld, Color.FromNonPremultiplied(248, 216, 120, 255));
            }

            // Unlike the effects above, which the server skips, the explosion check runs on every
            // owner.
            if (m_doExplodeWhenDestroyed)
            {
                GameWorld.TriggerExplosion(this.GetWorldPosition(), 100.0f);
            }
        }
    }
}
