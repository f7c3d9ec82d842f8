using System.Linq;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class TWeaponProperties : WeaponBaseProperties
    {
        public string AimStartSoundID { get; set; }
        public string DrawSoundID { get; set; }
        public string ThrowSoundID { get; set; }
        public string PrepareThrowSoundID { get; set; }
        public string PickupSoundID { get; set; }
        public string GrabAmmoSoundID { get; set; }

        /// <summary>
        /// ushort, so the valid range is 0 to 65535.
        /// </summary>
        public ushort MaxCarriedTotalThrowables { get; set; }
        public ushort NumberOfThrowables { get; set; } //max is 65535

        public Vector2 ThrowLocationOffset { get; set; } //The offset  applied to the player's aim position to calculate the final throw position
        public float ThrowPower { get; set; } //How hard to throw?
        public float ThrowExtraUp { get; set; } //How much extra "up" shold the weapon be thrown? 
        public string ThrowObjectID { get; set; } //The object ID of the object to be thrown.

        public float ThrowDeadlineTimer { get; set; } //Time in "MS" from activation to deadline.


        /// <summary>
        /// Sets throw defaults: power 9, extra up 3.5, deadline timer 0 and the player's default
        /// throw offset. Every sound and object ID starts as an empty string, not null.
        /// </summary>
        public TWeaponProperties(
            short weaponID,
            string name,
            string modelID,
            bool spawnsInSheath,
            WeaponCategory category
        ) : base(name, weaponID, modelID, spawnsInSheath, category, false)
        {
            this.ThrowLocationOffset = SFD.Player.THROW_DEFAULT_OFFSET;
            this.ThrowPower = 9f;
            this.ThrowExtraUp = 3.5f;
            this.ThrowDeadlineTimer = 0f;
            // Empty strings, not null, so string comparisons on these IDs never meet a null.
            this.GrabAmmoSoundID = "";
            this.ThrowObjectID = "";
            this.PickupSoundID = "";
            this.PrepareThrowSoundID = "";
            this.ThrowSoundID = "";
            this.DrawSoundID = "";
            this.AimStartSoundID = "";
        }
    }
}
