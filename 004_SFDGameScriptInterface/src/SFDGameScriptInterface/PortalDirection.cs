/*
 * Two portal directions, left or right.
 */
namespace SFDGameScriptInterface
{
    public enum PortalDirection
    {
        Left,
        Right
    }
}
