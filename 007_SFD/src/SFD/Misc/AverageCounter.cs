namespace SFD
{
    /// <summary>
    /// Class for calculation of an average value.
    /// The average is based on the previous 5 inserted values.
    /// </summary>
    public class AverageCounter
    {
        private float m_data0;
        private float m_data1;
        private float m_data2;
        private float m_data3;
        private float m_data4;
        /// <summary>
        /// The first value goes into slot 1, and the index then wraps 1,2,3,4,0,1,...
        /// </summary>
        private int m_currIndex = 1;

        /// <summary>
        /// Adds a new value to the calculation. 
        /// The average is based on the last 5 values
        /// </summary>
        /// <param name="value">Value to add</param>
        public void AddValue(float value)
        {
            switch (m_currIndex)
            {
                case 0:
                    m_data0 = value;
                    break;
                case 1:
                    m_data1 = value;
                    break;
                case 2:
                    m_data2 = value;
                    break;
                case 3:
                    m_data3 = value;
                    break;
                case 4:
                    m_data4 = value;
                    break;
            }
            // Wraps the index into the range 0..4, so each new value overwrites the oldest slot.
            m_currIndex = (m_currIndex + 1) % 5;
        }

        /// <summary>
        /// Returns the average value
        /// </summary>
        public float GetValue()
        {
            // Always divides by 5. Until five values have been added, unfilled slots count as
            // zero: after one value of 10, the result is 2.
            return (m_data0 + m_data1 + m_data2 + m_data3 + m_data4) / 5f;
        }
    }
}
