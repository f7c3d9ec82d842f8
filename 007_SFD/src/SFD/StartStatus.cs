/*
 * Lists three outcomes a start can end with: completed, restart required, or failed.
 */
namespace SFD
{
    public enum StartStatus
    {
        Completed,
        RestartRequired,
        Fail
    }
}
