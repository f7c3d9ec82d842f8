/*
 * A display name paired with a value; ObjectPropertyItem keeps lists of these as allowed choices,
 * and ToString returns the name.
 */
namespace SFD
{
    public class ObjectPropertyValue
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public ObjectPropertyValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
