/*
 * Adds and removes script callbacks; the Events classes pass themselves here through their
 * implicit conversion to CallbackDelegate.
 */
using System;

namespace SFDGameScriptInterface
{
    public abstract class IGameInternal : MarshalByRefObject
    {
        public abstract void AddCallback(Events.CallbackDelegate func);

        /// <summary>
        /// Stop passes a newly built delegate, but delegates with the same target and method
        /// compare equal, so it can match the one that was added.
        /// </summary>
        public abstract bool RemoveCallback(Events.CallbackDelegate func);
    }
}
