using System;
using System.Collections.Generic;

namespace SFD.Parser
{
    /// <summary>
    /// One entry of a .sfdx file: "Property = Value;" or a block "Property(Value) { ... }" with its child nodes.
    /// </summary>
    public class DataNode
    {
        public DataNode(string property, string value)
        {
            this.Property = property;
            this.Value = value;
            this.ChildNodes = new List<DataNode>();
        }

        public string Property { get; private set; }
        public string Value { get; private set; }
        public List<DataNode> ChildNodes { get; private set; }

        public override string ToString()
        {
            return String.Format("{0} = {1}", this.Property, this.Value);
        }
    }
}
