/*
 * Base for thrown weapons. It holds properties, visuals and a count of throwables left. Subclasses
 * supply Copy and may override the empty hooks for throwing, charging, dropping, deadlines and
 * sub-animation events. Drawn texture lookup and caching pass straight to the visuals, so those
 * must be set first.
 */
using Microsoft.Xna.Framework.Graphics;
using SFD.Objects;

namespace SFD.Weapons
{
    /// <summary>
    /// A thrown weapon (grenades, molotovs, mines...). Setup with properties and visuals like the other weapon types.
    /// </summary>
    public abstract class TWeapon : WeaponThrowableMissile
    {
        /// <summary>
        /// Set only through SetPropertiesAndVisuals. With the parameterless constructor, both stay
        /// null until a subclass calls it.
        /// </summary>
        public TWeaponProperties Properties { get; private set; }
        public TWeaponVisuals Visuals { get; private set; }

        /// <summary>
        /// Gets or sets the number of throwables left
        /// </summary>
        public ushort NumberOfThrowablesLeft { get; set; }

        /// <summary>
        /// The count is a ushort, so this is true only at exactly zero.
        /// </summary>
        public bool IsEmpty { get { return this.NumberOfThrowablesLeft <= 0; } }

        public TWeapon()
        {
        }

        public TWeapon(TWeaponProperties properties, TWeaponVisuals visuals)
        {
            this.SetPropertiesAndVisuals(properties, visuals);
        }

        protected void SetPropertiesAndVisuals(TWeaponProperties properties, TWeaponVisuals visuals)
        {
            this.Properties = properties;
            this.Visuals = visuals;
        }

        public abstract TWeapon Copy();

        /// <summary>
        /// Takes the throwables of the given weapon, capped at the maximum number of carried throwables.
        /// </summary>
        public void TakeSpareAmmo(TWeapon wpn)
        {
            // Only a weapon with the same WeaponID can give throwables. Any other weapon throws an
            // exception.
            if (wpn.Properties.WeaponID != this.Properties.WeaponID) { throw new System.Exception("Logic Error: TWeapon.TakeSpareAmmo(TWeapon), can't take throwables from '" + wpn.Properties.WeaponNameID + "' to '" + this.Properties.WeaponNameID + "'"); }

            // Summed as an int so two ushort counts cannot wrap. Example: 3 + 4 with a maximum of
            // 5 gives 5. The other weapon's count is not reduced.
            int total = this.NumberOfThrowablesLeft + wpn.NumberOfThrowablesLeft;
            if (total > this.Properties.MaxCarriedTotalThrowables)
            {
                total = this.Properties.MaxCarriedTotalThrowables;
            }
            this.NumberOfThrowablesLeft = (ushort)total;
        }

        public virtual void OnThrow(TWeaponOnThrowArgs e)
        {
        }

        public virtual void OnBeginCharge(TWeaponOnBeginChargeArgs e)
        {
        }

        public virtual void OnDrop(TWeaponOnThrowArgs e)
        {
        }

        public virtual void OnDeadline(TWeaponOnDeadlineArgs e)
        {
        }

        public virtual void OnSubAnimationEvent(Player player, AnimationEvent animationEvent, AnimationData animationData, int currentFrameIndex)
        {
        }

        /// <summary>
        /// Throws if Visuals was never set.
        /// </summary>
        public virtual Texture2D GetDrawnTexture(ref GetDrawnTextureArgs args)
        {
            return this.Visuals.GetDrawnTexture(ref args);
        }

        public virtual void CacheDrawnTextures(string[] postfixes)
        {
            this.Visuals.CacheDrawnTextures(postfixes);
        }
    }
}
