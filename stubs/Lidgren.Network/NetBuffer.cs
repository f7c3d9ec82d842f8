// Stand-in for Lidgren.Network: plain networking replacement over UDP sockets, written for this project.
// NetBuffer: a bit stream. Values are packed least significant bit first with no padding between them,
// and are read back in the order they were written.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lidgren.Network
{
    public class NetBuffer
    {
        #region Fields

        internal byte[] m_data;
        internal int m_bitLength;
        internal long m_readPosition;

        [StructLayout(LayoutKind.Explicit)]
        private struct SingleBits
        {
            [FieldOffset(0)]
            public float Single;
            [FieldOffset(0)]
            public uint UInt;
        }

        #endregion

        internal NetBuffer(int capacityBytes)
        {
            m_data = new byte[Math.Max(capacityBytes, 0)];
        }

        internal NetBuffer(byte[] data, int bitLength)
        {
            m_data = data;
            m_bitLength = bitLength;
        }

        #region Properties

        /// <summary>
        /// Data has only a getter here, unlike Lidgren.Network, where a different array can be
        /// assigned to the buffer.
        /// </summary>
        public byte[] Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// LengthBits has only a getter here, unlike Lidgren.Network, whose setter changes the bit
        /// length directly. This stub changes the length only through its own writes.
        /// </summary>
        public int LengthBits
        {
            get { return m_bitLength; }
        }

        public int LengthBytes
        {
            get { return (m_bitLength + 7) >> 3; }
        }

        /// <summary>
        /// Position has only a getter in this stub, unlike Lidgren.Network, where it can also be
        /// set, for example back to zero to read a message again.
        /// </summary>
        public long Position
        {
            get { return m_readPosition; }
        }

        internal long RemainingBits
        {
            get { return m_bitLength - m_readPosition; }
        }

        #endregion

        #region Bits

        private void EnsureBits(int bitLength)
        {
            int bytes = (bitLength + 7) >> 3;
            if (m_data == null)
            {
                m_data = new byte[Math.Max(bytes, 16)];
            }
            else if (m_data.Length < bytes)
            {
                byte[] data = new byte[Math.Max(bytes, m_data.Length * 2)];
                Buffer.BlockCopy(m_data, 0, data, 0, m_data.Length);
                m_data = data;
            }
        }

        internal void WriteBits(uint value, int numberOfBits)
        {
            EnsureBits(m_bitLength + numberOfBits);
            int position = m_bitLength;
            int done = 0;
            while (done < numberOfBits)
            {
                int byteIndex = position >> 3;
                int bitOffset = position & 7;
                int count = Math.Min(8 - bitOffset, numberOfBits - done);
                int mask = ((1 << count) - 1) << bitOffset;
                int part = (int)((value >> done) & ((1u << count) - 1)) << bitOffset;
                m_data[byteIndex] = (byte)((m_data[byteIndex] & ~mask) | part);
                position += count;
                done += count;
            }
            m_bitLength = position;
        }

        internal uint ReadBits(int numberOfBits)
        {
            if (numberOfBits > m_bitLength - m_readPosition)
            {
                throw new NetException("Trying to read past the end of the message (" + numberOfBits + " bits wanted, " + (m_bitLength - m_readPosition) + " left)");
            }
            long position = m_readPosition;
            uint value = 0;
            int done = 0;
            while (done < numberOfBits)
            {
                int byteIndex = (int)(position >> 3);
                int bitOffset = (int)(position & 7);
                int count = Math.Min(8 - bitOffset, numberOfBits - done);
                uint part = (uint)(m_data[byteIndex] >> bitOffset) & ((1u << count) - 1);
                value |= part << done;
                position += count;
                done += count;
            }
            m_readPosition = position;
            return value;
        }

        internal void WriteVariableUInt32(uint value)
        {
            while (value >= 0x80)
            {
                WriteBits((value & 0x7F) | 0x80, 8);
                value >>= 7;
            }
            WriteBits(value, 8);
        }

        internal uint ReadVariableUInt32()
        {
            uint value = 0;
            int shift = 0;
            while (true)
            {
                uint b = ReadBits(8);
                value |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0 || shift >= 28)
                {
                    return value;
                }
                shift += 7;
            }
        }

        internal void WriteInt64(long value)
        {
            WriteBits((uint)value, 32);
            WriteBits((uint)((ulong)value >> 32), 32);
        }

        internal long ReadInt64()
        {
            ulong low = ReadBits(32);
            ulong high = ReadBits(32);
            return (long)(low | (high << 32));
        }

        internal void WriteDouble(double value)
        {
            WriteInt64(BitConverter.DoubleToInt64Bits(value));
        }

        internal double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(ReadInt64());
        }

        /// <summary>
        /// Writes the given number of bits taken from the start of the data array
        /// </summary>
        internal void WriteBitsFrom(byte[] data, int numberOfBits)
        {
            int bytes = numberOfBits >> 3;
            if ((m_bitLength & 7) == 0)
            {
                EnsureBits(m_bitLength + numberOfBits);
                Buffer.BlockCopy(data, 0, m_data, m_bitLength >> 3, bytes);
                m_bitLength += bytes << 3;
            }
            else
            {
                for (int i = 0; i < bytes; i++)
                {
                    WriteBits(data[i], 8);
                }
            }
            int rest = numberOfBits & 7;
            if (rest > 0)
            {
                WriteBits(data[bytes], rest);
            }
        }

        #endregion

        #region Write

        public void Write(bool value)
        {
            WriteBits(value ? 1u : 0u, 1);
        }

        public void Write(byte value)
        {
            WriteBits(value, 8);
        }

        public void Write(sbyte value)
        {
            WriteBits((byte)value, 8);
        }

        public void Write(short value)
        {
            WriteBits((ushort)value, 16);
        }

        public void Write(ushort value)
        {
            WriteBits(value, 16);
        }

        public void Write(int value)
        {
            WriteBits((uint)value, 32);
        }

        public void Write(float value)
        {
            SingleBits bits = new SingleBits();
            bits.Single = value;
            WriteBits(bits.UInt, 32);
        }

        /// <summary>
        /// Writes the string as its UTF-8 byte count (7 bits a byte) followed by the bytes
        /// </summary>
        public void Write(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                WriteVariableUInt32(0);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteVariableUInt32((uint)bytes.Length);
            WriteBitsFrom(bytes, bytes.Length * 8);
        }

        /// <summary>
        /// Writes the bytes as they are, without a length
        /// </summary>
        public void Write(byte[] source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            WriteBitsFrom(source, source.Length * 8);
        }

        /// <summary>
        /// Writes value - min in the number of bits needed for max - min
        /// </summary>
        public void WriteRangedInteger(int min, int max, int value)
        {
            uint range = (uint)((long)max - min);
            int bits = NetUtility.BitsToHoldUInt(range);
            WriteBits((uint)((long)value - min), bits);
        }

        /// <summary>
        /// Writes the value's place between min and max (clamped) in the given number of bits
        /// </summary>
        public void WriteRangedSingle(float value, float min, float max, int numberOfBits)
        {
            double unit = ((double)value - min) / ((double)max - min);
            if (double.IsNaN(unit) || unit < 0.0)
            {
                unit = 0.0;
            }
            else if (unit > 1.0)
            {
                unit = 1.0;
            }
            ulong maxValue = (1UL << numberOfBits) - 1UL;
            WriteBits((uint)Math.Round(unit * maxValue), numberOfBits);
        }

        #endregion

        #region Read

        public bool ReadBoolean()
        {
            return ReadBits(1) != 0;
        }

        public byte ReadByte()
        {
            return (byte)ReadBits(8);
        }

        public sbyte ReadSByte()
        {
            return (sbyte)(byte)ReadBits(8);
        }

        public short ReadInt16()
        {
            return (short)(ushort)ReadBits(16);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadBits(16);
        }

        public int ReadInt32()
        {
            return (int)ReadBits(32);
        }

        public float ReadSingle()
        {
            SingleBits bits = new SingleBits();
            bits.UInt = ReadBits(32);
            return bits.Single;
        }

        public float ReadFloat()
        {
            return ReadSingle();
        }

        public byte[] ReadBytes(int numberOfBytes)
        {
            if ((long)numberOfBytes * 8 > m_bitLength - m_readPosition)
            {
                throw new NetException("Trying to read past the end of the message (" + numberOfBytes + " bytes wanted)");
            }
            byte[] result = new byte[numberOfBytes];
            if ((m_readPosition & 7) == 0)
            {
                Buffer.BlockCopy(m_data, (int)(m_readPosition >> 3), result, 0, numberOfBytes);
                m_readPosition += (long)numberOfBytes * 8;
            }
            else
            {
                for (int i = 0; i < numberOfBytes; i++)
                {
                    result[i] = (byte)ReadBits(8);
                }
            }
            return result;
        }

        public string ReadString()
        {
            uint byteCount = ReadVariableUInt32();
            if (byteCount == 0)
            {
                return string.Empty;
            }
            if ((long)byteCount * 8 > m_bitLength - m_readPosition)
            {
                throw new NetException("Trying to read a string past the end of the message (" + byteCount + " bytes wanted)");
            }
            return Encoding.UTF8.GetString(ReadBytes((int)byteCount));
        }

        /// <summary>
        /// Reads a string; false (and the position left as it was) if the message holds none
        /// </summary>
        public bool ReadString(out string result)
        {
            long start = m_readPosition;
            result = string.Empty;
            try
            {
                result = ReadString();
                return true;
            }
            catch (NetException)
            {
                m_readPosition = start;
                result = string.Empty;
                return false;
            }
        }

        public int ReadRangedInteger(int min, int max)
        {
            uint range = (uint)((long)max - min);
            int bits = NetUtility.BitsToHoldUInt(range);
            return (int)((long)min + ReadBits(bits));
        }

        public float ReadRangedSingle(float min, float max, int numberOfBits)
        {
            ulong maxValue = (1UL << numberOfBits) - 1UL;
            uint value = ReadBits(numberOfBits);
            return (float)(min + ((double)max - min) * value / maxValue);
        }

        #endregion
    }
}
