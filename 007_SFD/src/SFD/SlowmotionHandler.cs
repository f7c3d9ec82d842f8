/*
 * Keeps the slowdown effects of one GameWorld and derives from them a world-wide speed modifier
 * and per-player factors. Each Progress call ages every effect and drops finished ones. It then
 * takes the lowest curve value as SlowmotionModifier and refreshes players through
 * UpdatePlayerSlowmotions. ImportantUpdate is raised on add and reset, and when the modifier jumps
 * by more than 0.04; within 100 ms of the last raise, a jump queues a delayed raise instead.
 * Nothing here clears the flag.
 */
using System;
using System.Collections.Generic;
using SFD;

namespace SFD
{
    public class SlowmotionHandler : NetMessageCount
    {
        public bool ImportantUpdate { get; set; }
        public float SlowmotionModifier { get; set; }
        public GameWorld GameWorld { get; private set; }
        private List<Slowmotion> m_slowmotions;
        private float m_queueImportantUpdate;
        private float m_lastImportantUpdate;

        public List<Slowmotion> GetSlowmotions()
        {
            return m_slowmotions;
        }

        /// <summary>
        /// Adopts the given list as the live one, so later Progress calls remove entries from the
        /// caller's list, and recomputes player factors at once.
        /// </summary>
        public void SetSlowmotions(List<Slowmotion> slowmotions)
        {
            m_slowmotions.Clear();
            m_slowmotions = null;
            m_slowmotions = slowmotions;
            UpdatePlayerSlowmotions();
        }

        public SlowmotionHandler(GameWorld gameWorld)
        {
            GameWorld = gameWorld;
            ImportantUpdate = false;
            SlowmotionModifier = 1.0f;
            m_slowmotions = new List<Slowmotion>();
        }

        public void Reset()
        {
            m_queueImportantUpdate = 0f;
            m_lastImportantUpdate = 0f;
            m_slowmotions.Clear();
            UpdatePlayerSlowmotions();
            ImportantUpdate = true;
        }

        /// <summary>
        /// Resets SlowmotionFactor on every player to 1, then lets each owned effect set both
        /// factors on its owner. Lower curve values give larger factors. At value 0.2, (1 - 0.2) *
        /// 0.25 = 0.2 gives SlowmotionFactor 1 / 0.8 = 1.25, and (1 - 0.2) * 0.5 = 0.4 gives
        /// SlowmotionProjectileFactor 1 / 0.6 ≈ 1.67. The first loop resets only SlowmotionFactor.
        /// </summary>
        public void UpdatePlayerSlowmotions()
        {
            for (int i = 0; i < GameWorld.Players.Count; i++)
            {
                GameWorld.Players[i].SlowmotionFactor = 1f;
            }

            for (int i = 0; i < m_slowmotions.Count; i++)
            {
                Slowmotion slowmotion = m_slowmotions[i];

                // Owner ID 0 means no owning player; such an effect still counts toward
                // SlowmotionModifier in Progress.
                if (slowmotion.PlayerOwnerID != 0)
                {
                    Player player = GameWorld.GetPlayer(slowmotion.PlayerOwnerID);

                    if (player != null)
                    {
                        float intensity = slowmotion.GetCurrentIntensity();
                        player.SlowmotionFactor = 1f / (1f - ((1f - intensity) * 0.25f));
                        player.SlowmotionProjectileFactor = 1f / (1f - ((1f - intensity) * 0.5f));
                    }
                }
            }
        }

        public void AddSlowmotion(Slowmotion slowmotion)
        {
            m_slowmotions.Add(slowmotion);
            UpdatePlayerSlowmotions();
            ImportantUpdate = true;
        }

        public void Progress(float ms)
        {
            float lastSlowMotion = SlowmotionModifier;
            // Sentinel above any curve value; if no effect is left, it stays above 999 and becomes
            // 1 below, which is normal speed.
            float currentSlowMotion = 9999f;

            if (m_slowmotions.Count > 0)
            {
                // Walks backwards so that RemoveAt does not skip the entry after a removed one.
                for (int i = m_slowmotions.Count - 1; i >= 0; i--)
                {
                    m_slowmotions[i].Update(ms);

                    if (m_slowmotions[i].IsOver())
                    {
                        m_slowmotions.RemoveAt(i);
                    }
                    else
                    {
                        // The strongest effect, the lowest value, wins; overlapping effects are
                        // not combined.
                        float intensity = m_slowmotions[i].GetCurrentIntensity();

                        if (intensity < currentSlowMotion)
                        {
                            currentSlowMotion = intensity;
                        }
                    }
                }

                UpdatePlayerSlowmotions();
            }

            if (currentSlowMotion > 999f)
            {
                currentSlowMotion = 1f;
            }

            // m_lastImportantUpdate counts down the 100 ms window after a raise. A jump inside
            // that window sets the queue timer to 101 minus the time left, so 30 ms left gives 71.
            m_lastImportantUpdate -= ms;
            SlowmotionModifier = currentSlowMotion;
            if (Math.Abs(SlowmotionModifier - lastSlowMotion) > 0.04f)
            {
                if (m_lastImportantUpdate > 0f)
                {
                    m_queueImportantUpdate = 101f - m_lastImportantUpdate;
                }
                else
                {
                    ImportantUpdate = true;
                    m_lastImportantUpdate = 100f;
                }
            }

            // Counts the delayed raise down each tick and sets ImportantUpdate once the timer
            // reaches zero or less.
            if (m_queueImportantUpdate > 0f)
            {
                m_queueImportantUpdate -= ms;
                if (m_queueImportantUpdate <= 0f)
                {
                    ImportantUpdate = true;
                }
            }
        }

        public void Dispose()
        {
            // Reset runs before GameWorld is cleared because UpdatePlayerSlowmotions reads
            // GameWorld.Players.
            Reset();
            GameWorld = null;
        }
    }
}
