/*
 * Keeps a value clamped between zero and a maximum and counts the milliseconds since it last
 * changed. Callers change the value through CurrentValue or Fullness and advance the count through
 * Update.
 */
using System;

namespace SFD
{
    /// <summary>
    /// A value between zero and a maximum (health, energy, durability) that remembers how long ago it changed.
    /// </summary>
    public class BarMeter
    {
        private float m_maxValue;
        private float m_currentValue;

        public BarMeter(float maxValue, float currentValue)
        {
            this.SetData(maxValue, currentValue);
            // Starts at float.MaxValue so a new meter reads as long unchanged, not as just
            // modified.
            this.TimeSinceLastModified = float.MaxValue;
        }

        public void SetData(float maxValue, float currentValue)
        {
            // A negative maximum becomes 0 and the current value is clamped into 0..max; SetData
            // never resets TimeSinceLastModified.
            m_maxValue = Math.Max(0f, maxValue);
            m_currentValue = Math.Max(0f, Math.Min(m_maxValue, currentValue));
        }

        public float MaxValue { get { return m_maxValue; } }

        public float CurrentValue
        {
            get { return m_currentValue; }
            set
            {
                float newValue = Math.Max(0f, Math.Min(m_maxValue, value));
                // Only a real change resets the timer: on a meter with max 100 at 100, setting 150
                // clamps to 100 and keeps the count running.
                if (newValue != m_currentValue)
                {
                    this.TimeSinceLastModified = 0f;
                }
                m_currentValue = newValue;
            }
        }

        public float Fullness
        {
            // A zero maximum gives 0 instead of dividing by zero; 25 of 100 gives 0.25.
            get { return m_maxValue > 0f ? m_currentValue / m_maxValue : 0f; }
            set { this.CurrentValue = value * m_maxValue; }
        }

        public bool IsEmpty { get { return m_currentValue <= 0f; } }

        public bool IsFull { get { return m_currentValue >= m_maxValue; } }

        public float TimeSinceLastModified { get; private set; }

        public void Update(float ms)
        {
            // Stops adding once the sum would pass float.MaxValue, so the count never overflows to
            // infinity and stays at its starting value until a change.
            if (this.TimeSinceLastModified < float.MaxValue - ms)
            {
                this.TimeSinceLastModified += ms;
            }
        }

        /// <summary>
        /// Brightness to draw a damaged thing with: 1 when full, down to 0.5 when empty.
        /// </summary>
        public float GetDrawColorIntensity()
        {
            // Fullness 0.5 gives 0.75, and an empty meter gives 0.5.
            return 0.5f + 0.5f * this.Fullness;
        }
    }
}
