using System;

namespace SFDGameScriptInterface
{
    /// <summary>
    /// An area in world coordinates (Y points up: Top is above Bottom)
    /// </summary>
    [Serializable]
    public struct Area
    {
        public float Top;
        public float Left;
        public float Bottom;
        public float Right;

        public Area(float top, float left, float bottom, float right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        /// <summary>
        /// Swaps the sides where needed so that Left &lt;= Right and Bottom &lt;= Top
        /// </summary>
        public void Normalize()
        {
            if (Left > Right)
            {
                float left = Left;
                Left = Right;
                Right = left;
            }
            if (Bottom > Top)
            {
                float bottom = Bottom;
                Bottom = Top;
                Top = bottom;
            }
        }
    }
}
