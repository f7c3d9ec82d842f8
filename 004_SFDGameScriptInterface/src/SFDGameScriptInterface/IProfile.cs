/*
 * Read-only name and Gender, passed by reference across remoting with a lease that never expires.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class IProfile : MarshalByRefObject
    {
        public abstract String Name { get; }

        public abstract Gender Gender { get; }

        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
