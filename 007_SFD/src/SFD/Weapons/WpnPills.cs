using SFD.Objects;
using SFD.Tiles;

namespace SFD.Weapons
{
	/// <summary>
	/// Defines the small health pickup, weapon ID 13. It is taken only while the player's health
	/// Fullness is below 1, and picking it up plays the small-health sound and adds 25 to current
	/// health.
	/// </summary>
	public class WpnPills : HItem
	{
		public WpnPills()
		{
			HItemProperties rwp = new HItemProperties(13, "+25", "ItemPills", false, WeaponCategory.Supply);
            rwp.GrabSoundID = "GetHealthSmall";
            
			HItemVisuals rwv = new HItemVisuals(Textures.GetTexture("Pills"));

			this.Properties = rwp;
			this.Visuals = rwv;
		}

		public WpnPills(HItemProperties properties, HItemVisuals visuals) : base(properties, visuals)
		{

		}

		public override void OnPickup(Player player, HItem instantPickupItem)
		{
			SoundHandler.PlaySound(instantPickupItem.Properties.GrabSoundID, player.Position, player.GameWorld);
 			// Adds 25 whatever the current value is; any cap comes from the Health object, not
 			// from this method.
 			player.Health.CurrentValue += 25.0f;
 		}

		public override bool CheckDoPickup(Player player, HItem instantPickupItem)
		{
			// At full health, Fullness 1.0, the pills stay on the ground.
			return player.Health.Fullness < 1.0f;
		}

		public override HItem Copy()
		{
			WpnPills newItem = new WpnPills(this.Properties, this.Visuals);
			return newItem;
		}
	}
}
