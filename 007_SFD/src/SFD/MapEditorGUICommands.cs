namespace SFD
{
    /// <summary>
    /// What a MapEditorCommands.GUICommand asks the map editor window to show (first argument of the command).
    /// </summary>
    public enum MapEditorGUICommands
    {
        UpdateWorldName,
        UpdateActionText,
        UpdateGroupEditLabel,
        UpdateGUIButtons,
        ShowProperties,
        LayerSelect,
        LayerSync,
        LayerShow,
        LayerAdd,
        LayerRemove
    }
}
