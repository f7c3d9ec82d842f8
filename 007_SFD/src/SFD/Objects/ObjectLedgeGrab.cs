/*
 * Defines a ledge-grab tile that is drawn only while the world is in edit mode.
 */
namespace SFD.Objects
{
    public class ObjectLedgeGrab : ObjectData
    {
        public ObjectLedgeGrab(ObjectDataStartParams startParams) : base(startParams)
        {
        }

        public override void Initialize()
        {
            DoDraw = GameWorld.EditMode;
        }
    }
}
