/*
 * Holds the player and throwable weapon handed to a begin-charge callback; both are set once in
 * the constructor.
 */
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class TWeaponOnBeginChargeArgs
    {
        public SFD.Player Player { get; private set; }
        public TWeapon ThrowableWeapon { get; private set; }

        public TWeaponOnBeginChargeArgs(SFD.Player p, TWeapon tw)
        {
            this.Player = p;
            this.ThrowableWeapon = tw;
        }
    }
}
