using System.Collections.Generic;

using Lidgren.Network;

namespace SFD
{
    public static partial class NetMessage
    {
        /// <summary>
        /// Fire: Removes old fire that have cleanup
        /// </summary>
        public static partial class FireRemoveUpdate
        {
            /// <summary>Removed nodes and objects Ids</summary>
            public partial class Data
            {
                /// <summary>
                /// Both lists start empty so callers can add ids without a null check.
                /// </summary>
                public Data()
                {
                    this.RemovedFireNodes = new List<int>();
                    this.RemovedFireObjects = new List<int>();
                }
            }
        }
    }
}
