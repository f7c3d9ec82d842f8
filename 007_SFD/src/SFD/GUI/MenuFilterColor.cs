/*
 * Cycles a menu tint color through orange, blue, cyan and green, starting at green. Each call to
 * UpdateFilterColor takes elapsed milliseconds and counts down a five-second hold. After the hold
 * it has DoColorTransition step the stored channels toward the current target until FilterColor
 * matches it exactly. It then moves to the next target and restarts the hold, and FilterColor
 * returns the in-between color while a fade is running.
 */
using Microsoft.Xna.Framework;

namespace SFD.GUI
{
    class MenuFilterColor
    {
        /// <summary>
        /// Gets the filter color used to render the menu with.
        /// </summary>
        /// <value>The color of the filter.</value>
        public Color FilterColor
        {
            get
            {
                // The channels always hold whole numbers, because they start at byte values and
                // either move by whole byte steps or are clamped to byte values, so the int casts
                // drop nothing.
                return new Color((int)r, (int)g, (int)b);
            }
        }

        /// <summary>
        /// Updates the filter color.
        /// </summary>
        /// <param name="elapsed">The elapsed time in milliseconds.</param>
        public void UpdateFilterColor(float elapsed)
        {
            float seconds = elapsed / 1000;

            // The timer keeps falling below zero during a fade and is only reset to 5 once a
            // target is reached.
            if (filterTimer <= 0)
            {
                switch (filterColorId)
                {
                    case 0:
                        DoColorTransition(this.FilterColor, Color.Orange, seconds);
                        // This equality check can succeed only because DoColorTransition clamps
                        // each channel to exactly the target value.
                        if (this.FilterColor == Color.Orange)
                        {
                            filterColorId = 1;
                            filterTimer = 5;
                        }
                        break;
                    case 1:
                        DoColorTransition(this.FilterColor, Color.Blue, seconds);
                        if (this.FilterColor == Color.Blue)
                        {
                            filterColorId = 2;
                            filterTimer = 5;
                        }
                        break;
                    case 2:
                        DoColorTransition(this.FilterColor, Color.Cyan, seconds);
                        if (this.FilterColor == Color.Cyan)
                        {
                            filterColorId = 3;
                            filterTimer = 5;
                        }
                        break;
                    case 3:
                        DoColorTransition(this.FilterColor, Color.Green, seconds);
                        if (this.FilterColor == Color.Green)
                        {
                            // Green wraps back to id 0, so the four-color cycle repeats
                            // indefinitely.
                            filterColorId = 0;
                            filterTimer = 5;
                        }
                        break;
                }
            }

            filterTimer -= seconds;
        }

        /// <summary>
        /// Starting at 5 holds the initial green for five seconds before the first fade to orange.
        /// </summary>
        float filterTimer = 5;
        int filterColorId = 0;

        /// <summary>
        /// The channels are floats but track byte values, and they start at green, the last color
        /// in the cycle.
        /// </summary>
        float r = Color.Green.R;
        float g = Color.Green.G;
        float b = Color.Green.B;

        private void DoColorTransition(Color oldColor, Color newColor, float seconds)
        {
            // Each channel moves by (byte)(seconds * 100) per call; for example, 16 ms elapsed
            // gives 0.016 s, times 100 is 1.6, truncated to a step of 1.
            float colorTransitionRate = 100;

            // Direction is chosen separately per channel by comparing the current and target
            // values; a channel already equal to the target is left alone, and a step that
            // overshoots is clamped to the target.
            if (newColor.R > oldColor.R)
            {
                r = r + (byte)(seconds * colorTransitionRate);
                if (r >= newColor.R)
                {
                    r = newColor.R;
                }
            }
            if (newColor.G > oldColor.G)
            {
                g = g + (byte)(seconds * colorTransitionRate);
                if (g >= newColor.G)
                {
                    g = newColor.G;
                }
            }
            if (newColor.B > oldColor.B)
            {
                b = b + (byte)(seconds * colorTransitionRate);
                if (b >= newColor.B)
                {
                    b = newColor.B;
                }
            }

            if (newColor.R < oldColor.R)
            {
                r = r - (byte)(seconds * colorTransitionRate);
                if (r <= newColor.R)
                {
                    r = newColor.R;
                }
            }
            if (newColor.G < oldColor.G)
            {
                g = g - (byte)(seconds * colorTransitionRate);
                if (g <= newColor.G)
                {
                    g = newColor.G;
                }
            }
            if (newColor.B < oldColor.B)
            {
                b = b - (byte)(seconds * colorTransitionRate);
                if (b <= newColor.B)
                {
                    b = newColor.B;
                }
            }
        }
    }
}
