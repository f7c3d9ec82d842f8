/*
 * Defines the slow-motion powerup with weapon ID 16. Activating it plays the activation sound at
 * the player and hands the world's SlowmotionHandler a Slowmotion tagged with the player's ID. It
 * differs from the 5-second powerup only in its ID, name, texture and the second Slowmotion
 * argument, 10000f against 5000f.
 */
using Microsoft.Xna.Framework;
using SFD.Projectiles;
using SFD.Tiles;

namespace SFD.Weapons
{
	public class WpnSlowmo10 : PItem
	{
		public WpnSlowmo10()
		{
			PItemProperties wip = new PItemProperties(16, "10_Sec_Slomo", "ItemSlomo10", false, WeaponCategory.Supply);
            wip.PickupSoundID = "GetSlomo";
			wip.ActivateSoundID = "";

			PItemVisuals wiv = new PItemVisuals(Textures.GetTexture("SloMo10"));
			
			SetPropertiesAndVisuals(wip, wiv);
		}

		public WpnSlowmo10(PItemProperties properties, PItemVisuals visuals)
		{
			SetPropertiesAndVisuals(properties, visuals);
		}

		//Behaviour methods
		
		public override void OnActivation(Player player, PItem powerupItem)
		{
			SoundHandler.PlaySound(powerupItem.Properties.ActivateSoundID, player.Position, player.GameWorld);
			// All other Slowmotion arguments match WpnSlowmo5; only 10000f differs.
			player.GameWorld.SlowmotionHandler.AddSlowmotion(new Slowmotion(100f, 10000f, 1000f, 0.3f, player.GetID()));
		}

		public override PItem Copy()
		{
			// The new powerup is built from this instance's Properties and Visuals through the
			// two-argument constructor.
			WpnSlowmo10 newItem = new WpnSlowmo10(this.Properties, this.Visuals);
			return newItem;
		}
	}
}
