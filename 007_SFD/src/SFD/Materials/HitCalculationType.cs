namespace SFD.Materials
{
    /// <summary>
    /// How the damage of a hit on a material is calculated.
    /// </summary>
    public enum HitCalculationType
    {
        /// <summary>
        /// Material files name these values, matched ignoring case, so renaming a member breaks
        /// existing files.
        /// </summary>
        Fixed,
        Weight,
        WeightCap
    }
}
