/*
 * Defines the slow-motion powerup with weapon ID 15. Activating it plays the activation sound at
 * the player and hands the world's SlowmotionHandler a Slowmotion tagged with the player's ID. It
 * matches WpnSlowmo10 except for its ID, name, texture and the second Slowmotion argument, 5000f
 * here.
 */
using Microsoft.Xna.Framework;
using SFD.Projectiles;
using SFD.Tiles;

namespace SFD.Weapons
{
	public class WpnSlowmo5 : PItem
	{
		public WpnSlowmo5()
		{

			PItemProperties wip = new PItemProperties(15, "5_Sec_Slomo", "ItemSlomo5", false, WeaponCategory.Supply);

            wip.PickupSoundID = "GetSlomo";
			wip.ActivateSoundID = "";

			PItemVisuals wiv = new PItemVisuals(Textures.GetTexture("SloMo5"));
			
			SetPropertiesAndVisuals(wip, wiv);
		}

		public WpnSlowmo5(PItemProperties properties, PItemVisuals visuals)
		{
			SetPropertiesAndVisuals(properties, visuals);
		}

		//Behaviour methods
		
		public override void OnActivation(Player player, PItem powerupItem)
		{
			SoundHandler.PlaySound(powerupItem.Properties.ActivateSoundID, player.Position, player.GameWorld);
			// The player ID passed last ties the slow motion to the activating player.
			player.GameWorld.SlowmotionHandler.AddSlowmotion(new Slowmotion(100f, 5000f, 1000f, 0.3f, player.GetID()));
		}

		public override PItem Copy()
		{
			// The new powerup is built from this instance's Properties and Visuals through the
			// two-argument constructor.
			WpnSlowmo5 newItem = new WpnSlowmo5(this.Properties, this.Visuals);
			return newItem;
		}
	}
}
