using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SFD.Objects;
using SFD.Projectiles;
using SFD.Tiles;
using SFD.States;

namespace SFD.Weapons
{
    /// <summary>
    /// Contains so called visuals and visual behavior for a weapon. These share the common
    /// functionality needed to draw a weapon that can be added/changed per weapon
    /// </summary>
    public class TWeaponVisuals : WeaponBaseVisuals
    {
        /// <summary>
        /// Gets the model texture
        /// </summary>
        public Texture2D Model { get; private set; }
        /// <summary>
        /// Gets the model texture name
        /// </summary>
        public string ModelTextureName { get; private set; }
        /// <summary>
        /// Sets the model texture
        /// </summary>
        /// <param name="texture">Texture name</param>
        public void SetModelTexture(string texture)
        {
            ModelTextureName = texture;
            Model = Textures.GetTexture(texture);
        }

        /// <summary>
        /// Gets the drawn texture
        /// </summary>
        public Texture2D Drawn { get; private set; }
        /// <summary>
        /// Gets the drawn texture name
        /// </summary>
        public string DrawnTextureName { get; private set; }
        /// <summary>
        /// Sets the drawn texture. The throwing texture uses the same one unless one is specified
        /// </summary>
        /// <param name="texture"></param>
        public void SetDrawnTexture(string texture)
        {
            // The indexer stores Drawn under the empty postfix and overwrites any earlier entry,
            // so calling this again replaces it without throwing. GetDrawnTexture then returns
            // Drawn for an empty postfix.
            this.DrawnTextureName = texture;
            this.Drawn = Textures.GetTexture(texture);

            //Set default throwing texture if one is not already set
            mdicDrawnTextures[""] = this.Drawn;
            // A throwing texture set before this call is kept. SetThrowingTexture called
            // afterwards overrides the default taken from here.
            if (string.IsNullOrEmpty(this.ThrowingTextureName))
            {
                SetThrowingTexture(texture);
            }
        }

        /// <summary>
        /// Get the throwing texture
        /// </summary>
        public Texture2D Throwing { get; private set; }
        /// <summary>
        /// Gets the throwing texture name
        /// </summary>
        public string ThrowingTextureName { get; private set; }
        /// <summary>
        /// Sets the throwing texture
        /// </summary>
        /// <param name="texture">Texture name</param>
        public void SetThrowingTexture(string texture)
        {
            this.ThrowingTextureName = texture;
            this.Throwing = Textures.GetTexture(texture);
        }

        /// <summary>
        /// Gets the drawn texture
        /// </summary>
        /// <param name="args">Throwing mode and texture postfix</param>
        /// <returns></returns>
        public Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            // Throwing mode takes precedence over any postfix.
            if (args.InThrowingMode)
            {
                return this.Throwing;
            }

            Texture2D texture = null;
            // An unknown postfix falls back to Drawn. A null postfix makes Dictionary throw
            // ArgumentNullException.
            if (this.mdicDrawnTextures.TryGetValue(args.Postfix, out texture))
            {
                return texture;
            }

            return this.Drawn;
        }

        /// <summary>
        /// Caches the drawn textures with the given postfixes. The DrawnTextureName is the prefix.
        /// </summary>
        /// <param name="postfixes">Postfix string array</param>
        public virtual void CacheDrawnTextures(string[] postfixes)
        {
            // Call this after SetDrawnTexture, because each texture name is DrawnTextureName plus
            // the postfix. For example, "GrenadeT" with postfix "X" loads "GrenadeTX".
            foreach (string postixes in postfixes)
            {
                // Add throws on a duplicate key. That includes the empty postfix, which
                // SetDrawnTexture has already stored.
                this.mdicDrawnTextures.Add(postixes, Textures.GetTexture(this.DrawnTextureName + postixes));
            }
        }

        /// <summary>
        /// The animation of the upper part of the player when aiming manually
        /// </summary>
        public string AnimManualAim { get; set; }
        /// <summary>
        /// The animation of the upper part of the player when starting to aim manually
        /// </summary>
        public string AnimManualAimStart { get; set; }

        /// <summary>
        /// Contains the drawn texture for each texture postifx
        /// </summary>
        protected Dictionary<string, Texture2D> mdicDrawnTextures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// The textures stay null until their setters run.
        /// </summary>
        public TWeaponVisuals()
            : base()
        {
            this.Model = null;
            this.Drawn = null;
        }
    }
}
