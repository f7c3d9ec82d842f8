using Box2D.XNA;

namespace SFD
{
    /// <summary>
    /// A position update received for a body, applied at the next world update
    /// </summary>
    public class ObjectPositionUpdateInfo
    {
        public Body body;
        public NetMessage.ObjectPositionUpdate.Data posData;

        public ObjectPositionUpdateInfo(Body body, NetMessage.ObjectPositionUpdate.Data posData)
        {
            this.body = body;
            this.posData = posData;
        }
    }
}
