/*
 * Groups items into a fixed array of categories, each a Layers list, and defines one draw order
 * over them all: categories by index, then layers by index, then items in list order. The
 * enumerator walks that order lazily, GetIndexOfItem counts positions in it, and
 * CopyRenderCategoriesWithSelection rebuilds the same shape holding only a subset of the items.
 * Clear empties the layers of each category but keeps the categories themselves.
 */
using System.Collections;
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// The draw categories of a world (back to front), each with its layers of items.
    /// </summary>
    public class SFDRenderCategories<T> : IEnumerable<T>
    {
        public Layers<T>[] Categories { get; private set; }

        public SFDRenderCategories(int totalCategories, int layersInEachCategory)
        {
            this.Categories = new Layers<T>[totalCategories];
            for (int i = 0; i < totalCategories; i++)
            {
                this.Categories[i] = new Layers<T>(layersInEachCategory);
            }
        }

        public int Length
        {
            get { return this.Categories.Length; }
        }

        public Layers<T> this[int category]
        {
            get { return this.Categories[category]; }
        }

        /// <summary>
        /// Copies the layer structure with only the given items in it, in their draw order.
        /// </summary>
        public SFDRenderCategories<T> CopyRenderCategoriesWithSelection(List<T> selection)
        {
            // The set makes each membership test constant time; the order of the copied items
            // comes from the source layers, not from the selection list.
            HashSet<T> selected = new HashSet<T>(selection);
            // Each copied category starts with no layers, so the loop below recreates exactly as
            // many as the source has, each AddLayer(l) appending at the end.
            SFDRenderCategories<T> copy = new SFDRenderCategories<T>(this.Categories.Length, 0);
            for (int c = 0; c < this.Categories.Length; c++)
            {
                Layers<T> source = this.Categories[c];
                for (int l = 0; l < source.TotalLayers; l++)
                {
                    Layer<T> sourceLayer = source.GetLayer(l);
                    Layer<T> layer = copy.Categories[c].AddLayer(l);
                    layer.Name = sourceLayer.Name;
                    layer.IsLocked = sourceLayer.IsLocked;
                    layer.IsVisible = sourceLayer.IsVisible;
                    foreach (T item in sourceLayer.Items)
                    {
                        if (selected.Contains(item))
                        {
                            layer.Items.Add(item);
                        }
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// Gets the index of an item in the draw order of all items (categories back to front), or -1.
        /// </summary>
        public int GetIndexOfItem(T item, int category)
        {
            // Example: with 3 items in category 0, and the item at index 1 of layer 1 in category
            // 1 whose layer 0 holds 2 items, the result is 3 + 2 + 1 = 6.
            int index = 0;
            for (int c = 0; c < category; c++)
            {
                index += this.Categories[c].TotalItems;
            }
            Layers<T> layers = this.Categories[category];
            for (int l = 0; l < layers.TotalLayers; l++)
            {
                List<T> items = layers.GetLayer(l).Items;
                int i = items.IndexOf(item);
                if (i >= 0)
                {
                    return index + i;
                }
                index += items.Count;
            }
            // Only the given category is searched, so an item held in another category gives -1.
            return -1;
        }

        public void Clear()
        {
            for (int i = 0; i < this.Categories.Length; i++)
            {
                this.Categories[i].Clear();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int c = 0; c < this.Categories.Length; c++)
            {
                Layers<T> layers = this.Categories[c];
                for (int l = 0; l < layers.TotalLayers; l++)
                {
                    foreach (T item in layers.GetLayer(l).Items)
                    {
                        yield return item;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
