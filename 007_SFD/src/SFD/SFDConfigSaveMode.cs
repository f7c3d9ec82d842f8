/*
 * Selects which part of the configuration to save, or All of it.
 */
namespace SFD
{
    public enum SFDConfigSaveMode
    {
        None,
        Settings,
        Controls,
        HostGameOptions,
        BrowserServerFilters,
        EditorSettings,
        LastConnectToIP,
        All
    }
}
