namespace SFDGameScriptInterface
{
    /// <summary>
    /// The accessors document the frequency modifier as a value from 0.0f to 1.0f.
    /// </summary>
    public abstract class IObjectSpawnWeaponArea : IObject
    {
        /// <returns>Value from 0.0f to 1.0f.</returns>
        public abstract float GetSpawnFrequencyModifier();

        /// <summary>
        /// Sets the spawn frequency.
        /// </summary>
        /// <param name="value">Value from 0.0f to 1.0f.</param>
        public abstract void SetSpawnFrequencyModifier(float value);
    }
}
