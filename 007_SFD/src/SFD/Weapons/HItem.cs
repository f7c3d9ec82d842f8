/*
 * Describes instant-pickup items and their data. A subclass decides in CheckDoPickup whether a
 * player may take the item and applies its effect in OnPickup. Copy builds a new item around the
 * same Properties and Visuals. HItemVisuals can resolve its texture by name through
 * Textures.GetTexture.
 */
using Microsoft.Xna.Framework.Graphics;
using SFD.Tiles;

namespace SFD.Weapons
{
	public abstract class HItem
	{
		public HItemProperties Properties { get; protected set; }
		public HItemVisuals Visuals { get; protected set; }

		public HItem()
		{

		}

		public HItem(HItemProperties properties, HItemVisuals visuals)
		{
			this.Properties = properties;
			this.Visuals = visuals;
		}

		public abstract void OnPickup(Player player, HItem instantPickupItem);

		public abstract bool CheckDoPickup(Player player, HItem instantPickupItem);

		public abstract HItem Copy();
	}

	public class HItemProperties : WeaponBaseProperties
	{
		public string GrabSoundID { get; set; }

		public HItemProperties(short weaponID, string name, string modelID, bool spawnsInSheath, WeaponCategory category)
			: base(name, weaponID, modelID, spawnsInSheath, category, false)
		{
			this.GrabSoundID = "";
		}
	}

	public class HItemVisuals
	{
		public Texture2D Model { get; private set; }

		public string ModelTextureName { get; private set; }

		public void SetModelTexture(string texture)
		{
			this.ModelTextureName = texture;
			this.Model = Textures.GetTexture(texture);
		}

		public HItemVisuals()
		{
			
		}

		/// <summary>
		/// This constructor takes the texture directly, so ModelTextureName stays null; only
		/// SetModelTexture sets the name and the texture together.
		/// </summary>
		public HItemVisuals(Texture2D model)
		{
			this.Model = model;
		}
	}
}
