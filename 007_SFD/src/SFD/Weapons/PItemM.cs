/*
 * Describes powerup items built on WeaponThrowableMissile. Their Properties and Visuals have
 * private setters, so a subclass constructor must hand them over through SetPropertiesAndVisuals.
 * OnActivation applies the powerup's effect to a player. Copy returns a new powerup of the same
 * kind. PItemProperties carries the activation and pickup sound IDs.
 */
using SFD.Objects;
using SFD.Tiles;

namespace SFD.Weapons
{
	public abstract class PItem : WeaponThrowableMissile
	{
		public PItemProperties Properties { get; private set; }
		public PItemVisuals Visuals { get; private set; }

		public PItem()
		{
		}

        protected void SetPropertiesAndVisuals(PItemProperties properties, PItemVisuals visuals)
		{
			this.Properties = properties;
			this.Visuals = visuals;
		}

		public abstract void OnActivation(Player player, PItem powerupItem);

		public abstract PItem Copy();
	}

	public class PItemProperties : WeaponBaseProperties
	{
		public string ActivateSoundID { get; set; }
		public string PickupSoundID { get; set; }

		public PItemProperties(short weaponID, string name, string modelID, bool spawnsInSheath, WeaponCategory category)
			: base(name, weaponID, modelID, spawnsInSheath, category, false)
		{
			// Both sound IDs start as empty strings rather than null, so a powerup that never sets
			// one still passes a non-null ID.
			this.ActivateSoundID = "";
			this.PickupSoundID = "";
		}
	}

	public class PItemVisuals
	{
		public Microsoft.Xna.Framework.Graphics.Texture2D Model { get; private set; }

		public string ModelTextureName { get; private set; }

		public void SetModelTexture(string texture)
		{
			this.ModelTextureName = texture;
			this.Model = Textures.GetTexture(texture);
		}

		public PItemVisuals()
		{
			
		}

		/// <summary>
		/// Only the texture is stored here, so ModelTextureName stays null unless SetModelTexture
		/// is called later.
		/// </summary>
		public PItemVisuals(Microsoft.Xna.Framework.Graphics.Texture2D model)
		{
			this.Model = model;
		}
	}
}
