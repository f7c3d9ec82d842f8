/*
 * Portal object with separate enter and exit PortalDirection settings and a link to another
 * IObjectPortal as its destination.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectPortal : IObject
    {
        public abstract PortalDirection GetEnterDirection();

        public abstract void SetEnterDirection(PortalDirection value);

        public abstract PortalDirection GetExitDirection();

        public abstract void SetExitDirection(PortalDirection value);

        public abstract IObjectPortal GetDestinationPortal();

        public abstract void SetDestinationPortal(IObjectPortal portal);
    }
}
