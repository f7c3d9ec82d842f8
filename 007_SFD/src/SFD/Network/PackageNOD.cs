using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// A package of new object data sent to a loading client in one message, starting at StartIndex of the handled new objects
    /// </summary>
    public class PackageNOD
    {
        public int StartIndex { get; private set; }
        public List<NewObjectData> NODs { get; private set; }

        public PackageNOD(int startIndex)
        {
            this.StartIndex = startIndex;
            this.NODs = new List<NewObjectData>();
        }
    }
}
