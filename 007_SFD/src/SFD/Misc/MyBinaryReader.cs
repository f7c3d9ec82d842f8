using System;
using System.IO;

namespace SFD
{
    /// <summary>
    /// BinaryReader for map and property data, with the Guid written by MyBinaryWriter.
    /// </summary>
    public class MyBinaryReader : BinaryReader
    {
        public MyBinaryReader(Stream input)
            : base(input)
        {
        }

        public Guid ReadGuid()
        {
            byte[] bytes = ReadBytes(16);
            if (bytes.Length != 16)
            {
                throw new EndOfStreamException("Unable to read a Guid beyond the end of the stream.");
            }
            return new Guid(bytes);
        }
    }
}
