/*
 * Bundles what a throw callback receives: the throwing player, the throwable weapon, the thrown
 * object's data, its deadline timer value and whether it was activated. All of these are fixed at
 * construction because every setter is private.
 */
using Microsoft.Xna.Framework;
using SFD.Objects;

namespace SFD.Weapons
{
    public class TWeaponOnThrowArgs
    {
        public SFD.Player Player { get; private set; }
        public TWeapon ThrowableWeapon { get; private set; }
        public ObjectData ThrowableObjectData { get; private set; }
        public float ThrowableDeadlineTimer { get; private set; }
        public bool ThrowableIsActivated { get; private set; }
        
        public TWeaponOnThrowArgs(SFD.Player p, TWeapon tw, ObjectData tod, float tdt, bool tia)
        {
            this.Player = p;
            this.ThrowableWeapon = tw;
            this.ThrowableObjectData = tod;
            this.ThrowableDeadlineTimer = tdt;
            this.ThrowableIsActivated = tia;
        }
    }
}
