using SFD.Objects;
using System;
using System.Collections.Generic;

namespace SFD
{
    internal class GroupInfo
    {
        /// <summary>
        /// Group marker
        /// </summary>
        public ObjectGroupMarker Marker { get; set; }

        /// <summary>
        /// Objects connected to the marker
        /// </summary>
        public List<ObjectData> Objects { get; set; }

        /// <summary>
        /// Initializes a new instance of a GroupInfo class
        /// </summary>
        public GroupInfo()
        {
            // Objects starts as an empty list, so callers can add to it without a null check.
            this.Objects = new List<ObjectData>();
        }

        /// <summary>
        /// Returns the group label containing the custom id name if available
        /// </summary>
        public string GroupLabel
        {
            // With no marker, the label is an empty string. Otherwise it is the group id, plus a
            // space and the custom name when one is set. For example, id 3 with name "Door" gives
            // "3 Door".
            get
            {
                if (this.Marker == null)
                {
                    return "";
                }
                else
                {
                    string result = this.Marker.GroupID.ToString();
                    if (!String.IsNullOrEmpty(this.Marker.CustomIDName))
                    {
                        result += " " + this.Marker.CustomIDName;
                    }
                    return result;
                }
            }
        }
    }
}
