using System;

namespace SFDGameScriptInterface
{
    public class TriggerArgs : MarshalByRefObject
    {
        public TriggerArgs(BaseObject caller, BaseObject sender, bool handled)
        {
            Caller = caller;
            Sender = sender;
            Handled = handled;
        }

        /// <summary>
        /// The object whose script method is run
        /// </summary>
        public BaseObject Caller { get; private set; }

        /// <summary>
        /// The object that triggered the caller
        /// </summary>
        public BaseObject Sender { get; private set; }

        /// <summary>
        /// Set to true to stop the caller from triggering its target objects
        /// </summary>
        public bool Handled { get; set; }
    }
}
