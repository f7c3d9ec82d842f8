/*
 * Measures updates per second: each Update call adds to a running count, and once a call comes at
 * least a second after the window start, the count including that call is divided by the elapsed
 * seconds, rounded into UPS, and the window restarts. Update(int) does the same for a batch of
 * updates.
 */
using System;

namespace SFD
{
    internal class RunCounter
    {
        public RunCounter()
        {
            this.m_prevUpdate = DateTime.Now;
            this.m_prevUPS = 0;
            this.m_countingUPS = 0;
        }

        public void Update()
        {
            DateTime timeNow = DateTime.Now;
            float totalSeconds = (float)timeNow.Subtract(this.m_prevUpdate).TotalSeconds;
            if (totalSeconds < 1f)
            {
                this.m_countingUPS++;
            }
            else
            {
                // Example: 59 earlier calls plus this one over 1.02 s gives 60 / 1.02 ≈ 58.8,
                // stored as 59. UPS stays 0 until the first window closes.
                this.m_prevUPS = (int)Math.Round((double)((float)(this.m_countingUPS + 1) / totalSeconds));
                this.m_countingUPS = 0;
                this.m_prevUpdate = timeNow;
            }
        }

        public void Update(int updateCount)
        {
            DateTime timeNow = DateTime.Now;
            float totalSeconds = (float)timeNow.Subtract(this.m_prevUpdate).TotalSeconds;
            if (totalSeconds < 1f)
            {
                this.m_countingUPS += updateCount;
            }
            else
            {
                this.m_prevUPS = (int)Math.Round((double)(((float)this.m_countingUPS + (float)updateCount) / totalSeconds));
                this.m_countingUPS = 0;
                this.m_prevUpdate = timeNow;
            }
        }

        public int UPS
        {
            get
            {
                return this.m_prevUPS;
            }
        }

        private DateTime m_prevUpdate;
        private int m_prevUPS;
        private int m_countingUPS;
    }
}
