/*
 * Models one timed slowdown as a speed curve. The value falls linearly from 1 to Intensity over
 * FadeInTime, holds at Intensity for ActiveTime, then rises back to 1 over FadeOutTime. Update
 * advances Progress by elapsed milliseconds, GetCurrentIntensity samples the curve at that point,
 * and IsOver reports when all three phases have elapsed.
 */
using System;

namespace SFD
{
    public class Slowmotion
    {
        public float FadeInTime;
        public float ActiveTime;
        public float FadeOutTime;
        public float Intensity;
        public float Progress;
        public int PlayerOwnerID;

        public Slowmotion()
        {
            FadeInTime = 0f;
            ActiveTime = 0f;
            FadeOutTime = 0f;
            Intensity = 0f;
            Progress = 0f;
            PlayerOwnerID = 0;
        }

        public Slowmotion(float fadeIn, float active, float fadeOut, float intensity, int playerOwnerID)
        {
            FadeInTime = fadeIn;
            ActiveTime = active;
            FadeOutTime = fadeOut;
            Intensity = intensity;
            Progress = 0f;
            PlayerOwnerID = playerOwnerID;
        }

        public void Update(float ms)
        {
            Progress += ms;
        }

        /// <summary>
        /// Turns the curve value into how far the effect has gone toward its target: 0 at normal
        /// speed and 1 at Intensity. With Intensity 0.2 and a curve value of 0.6, (1 - 0.6) / (1 -
        /// 0.2) = 0.5.
        /// </summary>
        public float GetCurrentIntensityInPercentage()
        {
            if (Intensity > 0f)
            {
                float maxIntensity = 1f - Intensity;
                float currentIntensity = 1f - GetCurrentIntensity();
                return currentIntensity / maxIntensity;
            }
            else
            {
                return 1f;
            }
        }

        public float GetCurrentIntensity()
        {
            if (Progress < FadeInTime)
            {
                // With FadeInTime 100, Intensity 0.2 and Progress 50, the result is 1 - 0.5 * 0.8
                // = 0.6.
                return 1.0f - (Progress / FadeInTime * (1f - Intensity));
            }
            else if (Progress < FadeInTime + ActiveTime)
            {
                return Intensity;
            }
            else
            {
                return Intensity + (Progress - FadeInTime - ActiveTime) / FadeOutTime * (1f - Intensity);
            }
        }

        public bool IsOver()
        {
            return Progress >= (FadeInTime + ActiveTime + FadeOutTime);
        }
    }
}
