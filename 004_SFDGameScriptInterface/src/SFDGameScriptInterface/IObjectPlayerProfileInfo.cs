/*
 * Object that exposes a single IProfile through a read-only getter.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectPlayerProfileInfo : IObject
    {
        public abstract IProfile GetProfile();
    }
}
