namespace SFDGameScriptInterface
{
    public class CreateTriggerArgs : TriggerArgs
    {
        public CreateTriggerArgs(BaseObject caller, BaseObject sender, BaseObject createdObject, bool enabled) : base(caller, sender, enabled)
        {
            CreatedObject = createdObject;
        }

        /// <summary>
        /// The object (or player) created by the caller
        /// </summary>
        public BaseObject CreatedObject { get; private set; }
    }
}
