/*
 * Serializable RGBA colour of four bytes that scripts hand to the game. The three-channel
 * constructor always sets alpha to 255 (opaque), and White is 255,255,255,255.
 */
using System;

namespace SFDGameScriptInterface
{
    [Serializable]
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            A = 255;
        }

        public static Color White
        {
            get
            {
                return new Color(255, 255, 255);
            }
        }
    }
}
