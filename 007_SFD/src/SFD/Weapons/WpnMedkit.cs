using SFD.Objects;
using SFD.Tiles;

namespace SFD.Weapons
{
	/// <summary>
	/// Defines the large health pickup, weapon ID 14. It is taken only while the player's health
	/// Fullness is below 1, and picking it up plays the grab sound and adds 50 to current health.
	/// </summary>
	public class WpnMedkit : HItem
	{
		public WpnMedkit()
		{
			HItemProperties rwp = new HItemProperties(14, "+50", "ItemMedkit", false, WeaponCategory.Supply);
            rwp.GrabSoundID = "GetHealthLarge";
            
			HItemVisuals rwv = new HItemVisuals(Textures.GetTexture("Medkit"));

			this.Properties = rwp;
			this.Visuals = rwv;
		}

		public WpnMedkit(HItemProperties properties, HItemVisuals visuals) : base(properties, visuals)
		{

		}

		public override void OnPickup(Player player, HItem instantPickupItem)
		{
			SoundHandler.PlaySound(instantPickupItem.Properties.GrabSoundID, player.Position, player.GameWorld);
			// Adds 50 whatever the current value is; any cap comes from the Health object, not
			// from this method.
			player.Health.CurrentValue += 50.0f;
 		}

		public override bool CheckDoPickup(Player player, HItem instantPickupItem)
		{
			// At full health, Fullness 1.0, the medkit stays on the ground.
			return player.Health.Fullness < 1.0f;
		}

		public override HItem Copy()
		{
			WpnMedkit newItem = new WpnMedkit(this.Properties, this.Visuals);
			return newItem;
		}
	}
}
