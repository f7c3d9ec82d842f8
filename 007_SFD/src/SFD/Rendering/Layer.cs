using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// A named layer of items, drawn in list order.
    /// </summary>
    public class Layer<T>
    {
        public List<T> Items { get; private set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool IsLocked { get; set; }
        public bool IsVisible { get; set; }

        public Layer()
        {
            this.Items = new List<T>();
            this.Name = "";
            this.IsLocked = false;
            this.IsVisible = true;
        }
    }
}
