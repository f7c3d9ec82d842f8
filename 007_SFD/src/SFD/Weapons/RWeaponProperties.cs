/*
 * Holds the tuning data for a ranged weapon: magazine and ammo limits, cooldowns, burst settings,
 * muzzle and laser offsets, sound and effect IDs, and the projectile it fires. Setting
 * ProjectileID also resolves the matching Projectile from ProjectileDatabase, so the two stay
 * paired. The short constructor fills in defaults for the fields a weapon then sets one by one.
 * The long constructor takes most values as arguments and fixes the rest to defaults.
 */
using Microsoft.Xna.Framework;
using SFD.Projectiles;

namespace SFD.Weapons
{
	/// <summary>
	/// Ranged Weapon Properties
	/// </summary>
	public class RWeaponProperties : WeaponBaseProperties
	{
		public ushort MaxMagsInWeapon { get; set; }
		public ushort MaxRoundsInMag { get; set; }
		/// <summary>
		/// Computed on each read and never stored. With the defaults, 1 mag of 6 rounds gives 6.
		/// The product is an int cast back to ushort, so a product above 65535 wraps around: 300
		/// mags of 300 rounds gives 90000, which becomes 24464.
		/// </summary>
		public ushort MaxRoundsInWeapon { get { return (ushort)(this.MaxMagsInWeapon * this.MaxRoundsInMag); } }
		public ushort MaxCarriedSpareMags { get; set; }
		public ushort StartMags { get; set; }
		public float AccuracyDeflection { get; set; }
		public ushort BurstRoundsToFire { get; set; }
		public ushort BurstCooldown { get; set; }
		public ushort CooldownBeforePostAction { get; set; }
		public ushort CooldownAfterPostAction { get; set; }
		public ushort ExtraAutomaticCooldown { get; set; } //Extra weapon cooldown time when using projectiles of the type "automatic" (closeShot)
		public ushort ProjectilesEachBlast { get; set; }
		public Vector2 MuzzlePosition { get; set; }
        public Vector2 LazerPosition { get; set; }
		public string MuzzleEffectTextureID { get; set; }
		public string BlastSoundID { get; set; }
		public string DrawSoundID { get; set; }
		public string AimStartSoundID { get; set; }
		public string GrabAmmoSoundID { get; set; }
		public string OutOfAmmoSoundID { get; set; }

		/// <summary>
		/// Stays -1 until ProjectileID is assigned, as in the short constructor.
		/// </summary>
		private short m_projectileID = -1;
		public short ProjectileID
		{
			get { return m_projectileID; }
			// Assigning the ID is the only way to change Projectile, because its setter is
			// private. Each assignment runs a fresh ProjectileDatabase lookup.
			set
			{
				m_projectileID = value;
				this.Projectile = ProjectileDatabase.GetProjectile(this.ProjectileID);
			}
		}

		public Projectile Projectile { get; private set; }

        [System.Obsolete("This will be obsolete with the new system")]
		public string ReloadSoundID { get; set; }
		public string ShellID { get; set; }

		public bool ClearRoundsOnReloadStart { get; set; }
		public Vector2 CursorAimOffset { get; set; }
		//Cooldown added each time a player adds a bullet while reloading
		public float ReloadPostCooldown { get; set; }

		/// <summary>
		/// Leaves ProjectileID at -1 and Projectile unresolved, with StartMags,
		/// CooldownAfterPostAction and MuzzlePosition at their zero values and AimStartSoundID
		/// null. A weapon built this way must assign those members itself. Most sound IDs start as
		/// empty strings.
		/// </summary>
		public RWeaponProperties(short weaponID, string name, string modelID, bool spawnsInSheath, WeaponCategory category) : base(name, weaponID, modelID, spawnsInSheath, category, false)
		{
			this.MaxMagsInWeapon          = 1;
			this.MaxRoundsInMag           = 6;
			this.MaxCarriedSpareMags      = 2;
			this.CooldownBeforePostAction = 100;
			this.ExtraAutomaticCooldown   = 200;
			this.ProjectilesEachBlast     = 1;
			this.AccuracyDeflection       = 0f;

			this.ClearRoundsOnReloadStart = true;
			this.CursorAimOffset          = Vector2.Zero;
			this.ReloadPostCooldown       = 0f;
			
			this.ShellID				  = "";
			this.ReloadSoundID			  = "";
			this.OutOfAmmoSoundID		  = "";
			this.DrawSoundID			  = "";
			this.BlastSoundID			  = "";
			this.MuzzleEffectTextureID	  = "";
			this.GrabAmmoSoundID		  = "";

			this.BurstCooldown = 0;
			this.BurstRoundsToFire = 0;
		}

		/// <summary>
		/// The cooldown argument maps to CooldownBeforePostAction, and automaticCooldown maps to
		/// ExtraAutomaticCooldown.
		/// </summary>
		public RWeaponProperties(short weaponId, string name, ushort maxMagsInWeapon, ushort maxRoundsInMag, ushort maxCarriedSpareMags, ushort startMags, short pumpActionId, ushort cooldown, ushort automaticCooldown, ushort projectilesEachBlast, short projectileId, string shellId, float accuracyDeflection, Vector2 muzzlePosition, string muzzleEffectTextureId, string blastSoundId, string drawSoundId, string grabAmmoSoundId, string outOfAmmoSoundId, string modelId, bool spawnsInSheath, WeaponCategory category)
			: base(name, weaponId, modelId, spawnsInSheath, category, false)
		{
			this.MaxMagsInWeapon          = maxMagsInWeapon;
			this.MaxRoundsInMag           = maxRoundsInMag;
			this.MaxCarriedSpareMags      = maxCarriedSpareMags;
			this.StartMags                = startMags;
			this.CooldownBeforePostAction = cooldown;
			this.ExtraAutomaticCooldown   = automaticCooldown;
			this.ProjectilesEachBlast     = projectilesEachBlast;
			this.ProjectileID             = projectileId;
			this.ShellID                  = shellId;
			this.AccuracyDeflection       = accuracyDeflection;
			this.MuzzlePosition           = muzzlePosition;
			this.MuzzleEffectTextureID    = muzzleEffectTextureId;
			this.BlastSoundID             = blastSoundId;
			this.DrawSoundID              = drawSoundId;
			this.GrabAmmoSoundID          = grabAmmoSoundId;
			this.OutOfAmmoSoundID         = outOfAmmoSoundId;
			this.Projectile				  = ProjectileDatabase.GetProjectile(this.ProjectileID);
			
			// This constructor has no parameters for these members, so every weapon built through
			// it gets the same values as the short constructor.
			this.CooldownAfterPostAction = 0;
			this.ClearRoundsOnReloadStart = true;
			this.CursorAimOffset = Vector2.Zero;
			this.ReloadPostCooldown = 0f;
			this.BurstCooldown = 0;
			this.BurstRoundsToFire = 0;
		}
	}
}
