/*
 * Carries the player and throwable weapon for a deadline callback, plus an Action that starts as
 * Nothing and is the only property a receiver can overwrite.
 */
using System;
using Microsoft.Xna.Framework;

namespace SFD.Weapons
{
    public class TWeaponOnDeadlineArgs
    {
        public TWeaponDeadlineAction Action { get;  set; }
        public SFD.Player Player { get; private set; }
        public TWeapon ThrowableWeapon { get; private set; }

        public TWeaponOnDeadlineArgs(SFD.Player p, TWeapon tw)
        {
            this.Action = TWeaponDeadlineAction.Nothing;
            this.Player = p;
            this.ThrowableWeapon = tw;
        }
    }
}
