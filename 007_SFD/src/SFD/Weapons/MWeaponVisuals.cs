/*
 * Keeps a melee weapon's textures, each set by name and loaded through Tiles.Textures, plus the
 * names of its attack animations. The drawn texture also goes into a postfix lookup under the
 * empty key, and further variants are cached by appending postfixes to its name. GetDrawnTexture
 * picks the throwing texture first, then a postfix match, then the plain drawn texture. Call
 * SetDrawnTexture before CacheDrawnTextures, because the cache builds its names from
 * DrawnTextureName.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace SFD.Weapons
{
    public class MWeaponVisuals : WeaponBaseVisuals
    {
        public Texture2D Model { get; private set; }
        public String ModelTextureName { get; private set; }
        public void SetModelTexture(String texture)
        {
            this.ModelTextureName = texture;
            this.Model = Tiles.Textures.GetTexture(texture);
        }

        public Texture2D Holster { get; private set; }
        public String HolsterTextureName { get; private set; }
        public void SetHolsterTexture(String texture)
        {
            this.HolsterTextureName = texture;
            this.Holster = Tiles.Textures.GetTexture(texture);
        }

        public Texture2D Sheathed { get; private set; }
        public String SheathedTextureName { get; private set; }
        public void SetSheathedTexture(String texture)
        {
            this.SheathedTextureName = texture;
            this.Sheathed = Tiles.Textures.GetTexture(texture);
        }

        public Texture2D Drawn { get; private set; }
        public String DrawnTextureName { get; private set; }
        public void SetDrawnTexture(String texture)
        {
            this.DrawnTextureName = texture;
            this.Drawn = Tiles.Textures.GetTexture(texture);

            // Registered under the empty postfix so a lookup with no postfix returns this texture;
            // calling again overwrites the entry instead of throwing.
            if (!this.mdicDrawnTextures.ContainsKey(""))
            {
                this.mdicDrawnTextures.Add("", this.Drawn);
            }
            else
            {
                this.mdicDrawnTextures[""] = this.Drawn;
            }

            // The throwing texture falls back to the drawn one only if none was set yet; to use a
            // separate throwing texture, set it after this call.
            if (String.IsNullOrEmpty(this.ThrowingTextureName))
            {
                this.SetThrowingTexture(texture);
            }
        }

        public Texture2D Throwing { get; private set; }
        public String ThrowingTextureName { get; private set; }
        public void SetThrowingTexture(String texture)
        {
            this.ThrowingTextureName = texture;
            this.Throwing = Tiles.Textures.GetTexture(texture);
        }

        protected Dictionary<String, Texture2D> mdicDrawnTextures = new Dictionary<String, Texture2D>();

        public Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            if(args.InThrowingMode)
            {
                return this.Throwing;
            }

            Texture2D tDrawnTexture = null;
            // A null Postfix makes TryGetValue throw ArgumentNullException; an unknown postfix
            // falls through to Drawn.
            if (this.mdicDrawnTextures.TryGetValue(args.Postfix, out tDrawnTexture))
            {
                return tDrawnTexture;
            }

            return this.Drawn;
        }

        public virtual void CacheDrawnTextures(String[] postfixes)
        {
            foreach(String tPostfix in postfixes)
            {
                // Dictionary.Add throws if a postfix is already present, including the empty one
                // SetDrawnTexture registers or one cached by an earlier call. For DrawnTextureName
                // "AxeD" and postfix "X", this loads "AxeDX".
                this.mdicDrawnTextures.Add(tPostfix, Tiles.Textures.GetTexture(this.DrawnTextureName + tPostfix));
            }
        }

        public String AnimBlockUpper { get; set; }

        public String AnimMeleeAttack1 { get; set; }

        public String AnimMeleeAttack2 { get; set; }

        public String AnimMeleeAttack3 { get; set; }

        public MWeaponVisuals()
            : base()
        {
            
        }
    }
}
