/*
 * Keeps the items of one draw category as an ordered list of layers, each holding its own item
 * list. Add grows the list with empty layers up to the target index, so an item can be placed into
 * a layer that does not exist yet, while InsertLayer turns an index past the end into an append.
 * TotalItems sums every layer on each read.
 */
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// An ordered list of layers (index 0 is drawn first).
    /// </summary>
    public class Layers<T>
    {
        private List<Layer<T>> m_layers;

        public Layers(int totalLayers)
        {
            m_layers = new List<Layer<T>>(totalLayers);
            for (int i = 0; i < totalLayers; i++)
            {
                m_layers.Add(new Layer<T>());
            }
        }

        public int TotalLayers
        {
            get { return m_layers.Count; }
        }

        public int TotalItems
        {
            get
            {
                int total = 0;
                for (int i = 0; i < m_layers.Count; i++)
                {
                    total += m_layers[i].Items.Count;
                }
                return total;
            }
        }

        public Layer<T> GetLayer(int layerIndex)
        {
            return m_layers[layerIndex];
        }

        /// <summary>
        /// Adds the item on top of the given layer, creating the missing layers below it.
        /// </summary>
        public void Add(T item, int layerIndex)
        {
            // Example: with 2 layers, Add(item, 4) first creates empty layers 2, 3 and 4.
            while (m_layers.Count <= layerIndex)
            {
                m_layers.Add(new Layer<T>());
            }
            m_layers[layerIndex].Items.Add(item);
        }

        public bool Remove(T item)
        {
            for (int i = 0; i < m_layers.Count; i++)
            {
                // Removes only the first match, searching from layer 0, so an item held twice
                // stays in its later place.
                if (m_layers[i].Items.Remove(item))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts a new empty layer at the given index.
        /// </summary>
        public Layer<T> AddLayer(int layerIndex)
        {
            Layer<T> layer = new Layer<T>();
            this.InsertLayer(layerIndex, layer);
            return layer;
        }

        public void InsertLayer(int layerIndex, Layer<T> layer)
        {
            if (layerIndex > m_layers.Count)
            {
                layerIndex = m_layers.Count;
            }
            m_layers.Insert(layerIndex, layer);
        }

        public void RemoveLayer(int layerIndex)
        {
            m_layers.RemoveAt(layerIndex);
        }

        public void RemoveLayer(Layer<T> layer)
        {
            m_layers.Remove(layer);
        }

        public void Clear()
        {
            for (int i = 0; i < m_layers.Count; i++)
            {
                m_layers[i].Items.Clear();
            }
            // Empties each layer's list before dropping the layers, so Layer objects still held
            // elsewhere are left empty too.
            m_layers.Clear();
        }
    }
}
