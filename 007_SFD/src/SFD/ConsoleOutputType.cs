/*
 * Message kinds for the console, most of which get their own drawing colour.
 */
namespace SFD
{
    public enum ConsoleOutputType
    {
        Information,
        Warning,
        Error,
        Loading,
        GameStatus,
        PlayerAction,
        Script,
        TextureLookup
    }
}
