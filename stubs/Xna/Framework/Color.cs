// Stand-in for XNA 4.0 Color (packed RGBA, R in the low byte, as XNA): plain replacement written for this project.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private uint m_packedValue;

        public Color(int r, int g, int b)
        {
            m_packedValue = Pack(r, g, b, 255);
        }

        public Color(int r, int g, int b, int a)
        {
            m_packedValue = Pack(r, g, b, a);
        }

        public Color(float r, float g, float b)
        {
            m_packedValue = Pack(ToByte(r), ToByte(g), ToByte(b), 255);
        }

        public Color(float r, float g, float b, float a)
        {
            m_packedValue = Pack(ToByte(r), ToByte(g), ToByte(b), ToByte(a));
        }

        public Color(Vector3 vector)
        {
            m_packedValue = Pack(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), 255);
        }

        public Color(Vector4 vector)
        {
            m_packedValue = Pack(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W));
        }

        private static int ToByte(float value)
        {
            if (float.IsNaN(value))
            {
                return 0;
            }
            return (int)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f);
        }

        private static int Clamp(int value)
        {
            return value < 0 ? 0 : (value > 255 ? 255 : value);
        }

        private static uint Pack(int r, int g, int b, int a)
        {
            return (uint)Clamp(r) | ((uint)Clamp(g) << 8) | ((uint)Clamp(b) << 16) | ((uint)Clamp(a) << 24);
        }

        private static Color FromPacked(uint value)
        {
            Color c = new Color();
            c.m_packedValue = value;
            return c;
        }

        public byte R
        {
            get { return (byte)m_packedValue; }
            set { m_packedValue = (m_packedValue & 0xFFFFFF00u) | value; }
        }

        public byte G
        {
            get { return (byte)(m_packedValue >> 8); }
            set { m_packedValue = (m_packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)(m_packedValue >> 16); }
            set { m_packedValue = (m_packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte A
        {
            get { return (byte)(m_packedValue >> 24); }
            set { m_packedValue = (m_packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        public uint PackedValue
        {
            get { return m_packedValue; }
            set { m_packedValue = value; }
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public static Color FromNonPremultiplied(int r, int g, int b, int a)
        {
            return new Color(r * a / 255, g * a / 255, b * a / 255, a);
        }

        public static Color operator *(Color value, float scale)
        {
            return new Color((int)(value.R * scale), (int)(value.G * scale), (int)(value.B * scale), (int)(value.A * scale));
        }

        public static bool operator ==(Color a, Color b)
        {
            return a.m_packedValue == b.m_packedValue;
        }

        public static bool operator !=(Color a, Color b)
        {
            return a.m_packedValue != b.m_packedValue;
        }

        public bool Equals(Color other)
        {
            return m_packedValue == other.m_packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return m_packedValue.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }

        #region Named colours
        /// <summary>
        /// Only these named colours exist here, while XNA's Color has the full set of web colour
        /// names.
        /// </summary>
        public static Color Transparent { get { return FromPacked(0u); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color DarkGray { get { return new Color(169, 169, 169); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color DarkRed { get { return new Color(139, 0, 0); } }
        public static Color Green { get { return new Color(0, 128, 0); } }
        public static Color DarkGreen { get { return new Color(0, 100, 0); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
        public static Color ForestGreen { get { return new Color(34, 139, 34); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color LightYellow { get { return new Color(255, 255, 224); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color Magenta { get { return new Color(255, 0, 255); } }
        public static Color Cyan { get { return new Color(0, 255, 255); } }
        public static Color DarkViolet { get { return new Color(148, 0, 211); } }
        #endregion
    }
}
