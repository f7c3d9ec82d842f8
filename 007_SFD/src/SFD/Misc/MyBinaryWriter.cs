using System;
using System.IO;

namespace SFD
{
    /// <summary>
    /// BinaryWriter for map and property data: writes a Guid as its 16 bytes.
    /// </summary>
    public class MyBinaryWriter : BinaryWriter
    {
        public MyBinaryWriter(Stream output)
            : base(output)
        {
        }

        public void Write(Guid value)
        {
            Write(value.ToByteArray());
        }
    }
}
