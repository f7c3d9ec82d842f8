namespace SFD.Objects
{
    /// <summary>
    /// A wooden crate: breaks like other wooden objects; melee queries pass it by.
    /// </summary>
    public class ObjectCrate : ObjectWooden
    {
        /// <summary>
        /// Adds no state of its own; all setup happens in the base constructor.
        /// </summary>
        public ObjectCrate(ObjectDataStartParams startParams)
            : base(startParams)
        {
        }
    }
}
