/*
 * Empty abstract base for script objects; deriving from MarshalByRefObject means scripts in
 * another application domain use them through a proxy by reference, not as a copy.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class BaseObject : MarshalByRefObject
    {
    }
}
