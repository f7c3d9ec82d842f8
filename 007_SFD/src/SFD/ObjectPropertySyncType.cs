/*
 * Whether an object property stays unsynced or is synced over TCP.
 */
namespace SFD
{
    public enum ObjectPropertySyncType
    {
        Unsynced,
        SyncedTCP
    }
}
