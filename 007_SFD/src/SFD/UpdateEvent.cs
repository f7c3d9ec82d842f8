namespace SFD
{
    /// <summary>
    /// The updated object is passed untyped; handlers cast it themselves.
    /// </summary>
    public delegate void UpdateEvent(object obj);
}
