/*
 * Paper stack object built on the destructible base, adding no behaviour of its own.
 */
namespace SFD.Objects
{
    using SFD;
    using SFD.Tiles;

    public class ObjectPaperStack : ObjectDestructible
    {
        public ObjectPaperStack(ObjectDataStartParams startParams) : base(startParams, "", new string[0])
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }
    }
}
