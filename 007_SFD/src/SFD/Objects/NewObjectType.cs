namespace SFD
{
    /// <summary>
    /// Kinds of world changes the server sends to clients as NewObjectData (kept below 16: sent as a ranged integer 0-15).
    /// </summary>
    public enum NewObjectType
    {
        Generic = 0,
        CreateTile = 1,
        CreatePlayer = 2,
        Remove = 3,
        RemoveObject = Remove,
        Destroy = 5,
        DestroyObject = Destroy,
        PropertyUpdate = 7,
        GroupSpawnSync = 8,
        GameWorldInformation = 9,
        SetAllowedCameraModes = 10,
        SetCurrentCameraMode = 11
    }
}
