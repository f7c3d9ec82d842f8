/*
 * Defines the laser-sight pickup, weapon ID 21, which fits a laser upgrade to one of the player's
 * ranged weapons. CheckDoPickup and OnPickup choose the target weapon by the same steps. They try
 * the ranged weapon in use, then the rifle slot, then the handgun slot, skipping the first two if
 * they already have a laser. CheckDoPickup allows the pickup only when the chosen weapon has no
 * laser. OnPickup sets the upgrade and syncs it, or queues the upgrade if no weapon qualifies.
 */
using SFD.Tiles;

namespace SFD.Weapons
{
	public class WpnLazer : HItem
	{
		public WpnLazer()
		{
			HItemProperties rwp = new HItemProperties(21, "Laser_Sight", "ItemLaserSight", false, WeaponCategory.Supply);
			rwp.GrabSoundID = "GetHealthLarge";

			HItemVisuals rwv = new HItemVisuals(Textures.GetTexture("LazerM"));

			this.Properties = rwp;
			this.Visuals = rwv;
		}

		public WpnLazer(HItemProperties properties, HItemVisuals visuals) : base(properties, visuals)
		{

		}

		public override void OnPickup(Player player, HItem instantPickupItem)
		{
			SoundHandler.PlaySound(instantPickupItem.Properties.GrabSoundID, player.Position, player.GameWorld);

			// If the weapon in use already has a laser, rw is cleared so the rifle slot is tried
			// next.
			RWeapon rw = player.GetCurrentRangedWeaponInUse();
			if (rw != null)
			{
				if (rw.LazerUpgrade > 0)
				{
					rw = null;
				}
			}
			if (rw == null)
			{
				rw = player.CurrentRifleWeapon;
				if (rw != null)
				{
					if (rw.LazerUpgrade > 0)
					{
						rw = null;
					}
				}
				if (rw == null)
				{
					// The handgun slot is taken even if it already has a laser; the check below
					// then rejects it.
					rw = player.CurrentHandgunWeapon;
				}
			}
			// Example: the weapon in use has a laser and the rifle has none, so the rifle gets
			// LazerUpgrade 1. If every candidate is null or already upgraded, the upgrade is
			// queued instead.
			if (rw != null && rw.LazerUpgrade == 0)
			{
				//Add lazer upgrade
				rw.LazerUpgrade = 1;
				player.SyncLazerUpgrade(rw);
			}
			else
			{
				//Queue lazer upgrade until one can actually grab one
				player.LazerUpgradeQueued = true;
			}
		}

		/// <summary>
		/// This must follow the same selection steps as OnPickup. With no ranged weapons at all, rw
		/// ends null and the pickup is refused.
		/// </summary>
		public override bool CheckDoPickup(Player player, HItem instantPickupItem)
		{
			bool doPickup = false;

			RWeapon rw = player.GetCurrentRangedWeaponInUse();
			if (rw != null)
			{
				if (rw.LazerUpgrade > 0)
				{
					rw = null;
				}
			}
			if (rw == null)
			{
				rw = player.CurrentRifleWeapon;
				if (rw != null)
				{
					if (rw.LazerUpgrade > 0)
					{
						rw = null;
					}
				}
				if (rw == null)
				{
					rw = player.CurrentHandgunWeapon;
				}
			}
			if (rw != null)
			{
				if (rw.LazerUpgrade == 0)
				{
					//Add lazer upgrade
					doPickup = true;
				}
				else
				{
					//Already has a Lazer upgrade
					doPickup = false;
				}
			}

			return doPickup;
		}

		public override HItem Copy()
		{
			WpnLazer newItem = new WpnLazer(this.Properties, this.Visuals);
			return newItem;
		}
	}
}
