/*
 * Flag set of camera modes: None is zero, so modes combine with bitwise or, for example Static |
 * Dynamic gives 3.
 */
using System;

namespace SFDGameScriptInterface
{
    [Flags]
    public enum CameraMode
    {
        None = 0,
        Static = 1,
        Dynamic = 2
    }
}
