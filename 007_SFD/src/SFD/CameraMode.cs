/*
 * Flag set of camera modes: NONE and None both equal zero, and LockedOnPlayer adds bit 4 beyond
 * Static and Dynamic.
 */
using System;

namespace SFD
{
    [Flags]
    public enum CameraMode
    {
        NONE = 0,
        None = NONE,
        Static = 1,
        Dynamic = 2,
        LockedOnPlayer = 4
    }
}
