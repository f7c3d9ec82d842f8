using Microsoft.Xna.Framework.Graphics;

namespace SFD.Projectiles
{
	/// <summary>
	/// Gameplay numbers for one projectile kind, fixed by its ID.
	/// </summary>
	public class ProjectileProperties
	{
		public float InitialSpeed { get; set; }

		public short ProjectileID { get; private set; }

		public float PlayerDamage { get; set; }

		public float ObjectDamage { get; set; }

		public float CritChance { get; set; }

		public float CritDamage { get; set; }

		public float Strength { get; set; }

		public float PlayerForce { get; set; }

		public float ObjectForce { get; set; }

		public float DodgeChance { get; set; }

		public bool CanBeAbsorbedOrBlocked { get; set; }

		/// <summary>
		/// Sets only the ID, a dodge chance of 0.9 and absorbable/blockable. Speed, damage and
		/// force stay 0.
		/// </summary>
		public ProjectileProperties(short id)
		{
			this.ProjectileID = id;
			DodgeChance = 0.9F;
			CanBeAbsorbedOrBlocked = true;
		}

		/// <summary>
		/// The arguments come in a different order from the properties, with strength second.
		/// </summary>
		public ProjectileProperties(short id, float speed, float strength, float playerDamage, float objectDamage, float critChance, float critDamage, float playerForce, float objectForce)
		{
			this.ProjectileID = id;
			this.InitialSpeed = speed;
			this.Strength = strength;
			this.PlayerDamage = playerDamage;
			this.ObjectDamage = objectDamage;
			this.CritChance = critChance;
			this.CritDamage = critDamage;
			this.PlayerForce = playerForce;
			// Object force is scaled on input, so 0.4 becomes 0.016.
			this.ObjectForce = objectForce * 0.04F;
			DodgeChance = 0.9F;
			CanBeAbsorbedOrBlocked = true;
		}

	}
}
