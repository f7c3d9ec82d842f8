/*
 * Holds a ranged weapon's textures, each set by name and loaded through Textures.GetTexture, along
 * with its animation names and aim values. Drawn texture variants are cached in a dictionary keyed
 * by postfix, with "" mapped to the plain drawn texture. GetDrawnTexture returns the throwing
 * texture in throwing mode, otherwise a cached postfix variant, and otherwise the plain drawn
 * texture. Setting the drawn texture also fills in the throwing texture, but only while no
 * throwing texture name is set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.Weapons
{
    /// <summary>
    /// Contains the visuals of a ranged weapon: its textures and the player animations used while it is drawn.
    /// </summary>
    public class RWeaponVisuals : WeaponBaseVisuals
    {
        public Texture2D Model { get; private set; }
        public string ModelTextureName { get; private set; }
        public void SetModelTexture(string texture)
        {
            this.ModelTextureName = texture;
            this.Model = Textures.GetTexture(texture);
        }

        public Texture2D Drawn { get; private set; }
        public string DrawnTextureName { get; private set; }
        public void SetDrawnTexture(string texture)
        {
            this.DrawnTextureName = texture;
            this.Drawn = Textures.GetTexture(texture);
            // Maps the empty postfix to the plain drawn texture. Entries cached earlier for other
            // postfixes are kept.
            this.mdicDrawnTextures[""] = this.Drawn;
            if (string.IsNullOrEmpty(this.ThrowingTextureName))
            {
                this.SetThrowingTexture(texture);
            }
        }

        public Texture2D Sheathed { get; private set; }
        public string SheathedTextureName { get; private set; }
        public void SetSheathedTexture(string texture)
        {
            this.SheathedTextureName = texture;
            this.Sheathed = Textures.GetTexture(texture);
        }

        public Texture2D Holster { get; private set; }
        public string HolsterTextureName { get; private set; }
        public void SetHolsterTexture(string texture)
        {
            this.HolsterTextureName = texture;
            this.Holster = Textures.GetTexture(texture);
        }

        public Texture2D Throwing { get; private set; }
        public string ThrowingTextureName { get; private set; }
        public void SetThrowingTexture(string texture)
        {
            this.ThrowingTextureName = texture;
            this.Throwing = Textures.GetTexture(texture);
        }

        public Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            // Throwing mode takes priority over any postfix.
            if (args.InThrowingMode)
            {
                return this.Throwing;
            }

            Texture2D texture = null;
            // A null or uncached postfix falls back to the plain drawn texture.
            if (args.Postfix != null && this.mdicDrawnTextures.TryGetValue(args.Postfix, out texture))
            {
                return texture;
            }

            return this.Drawn;
        }

        public virtual void CacheDrawnTextures(string[] postfixes)
        {
            foreach (string postfix in postfixes)
            {
                // Each variant is loaded as DrawnTextureName followed by the postfix and replaces
                // any earlier entry. SetDrawnTexture must therefore run first.
                this.mdicDrawnTextures[postfix] = Textures.GetTexture(this.DrawnTextureName + postfix);
            }
        }

        public string AnimManualAim { get; set; }
        public string AnimManualAimStart { get; set; }
        public string AnimUpperHipfire { get; set; }
        public float AnimFireArmLength { get; set; }
        public float RecoilDistance { get; set; }

        protected Dictionary<string, Texture2D> mdicDrawnTextures = new Dictionary<string, Texture2D>();

        public RWeaponVisuals()
            : base()
        {
            this.Model = null;
            this.Drawn = null;
            // A default of 0.5 applies unless it is set later.
            this.RecoilDistance = 0.5f;
        }
    }
}
