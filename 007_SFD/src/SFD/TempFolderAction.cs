namespace SFD
{
    /// <summary>
    /// Selects what ProcessTempFolder does with the "./temp" folder.
    /// </summary>
    public enum TempFolderAction
    {
        DeleteIfEmpty,
        DeleteAll,
        MoveAll
    }
}
