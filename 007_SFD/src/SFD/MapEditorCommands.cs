namespace SFD
{
    /// <summary>
    /// Commands the game world queues for the map editor (GameSFD.MapEditorCommand), read by StateEditor.
    /// </summary>
    public enum MapEditorCommands
    {
        GUICommand
    }
}
