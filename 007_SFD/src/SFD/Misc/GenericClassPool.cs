/*
 * Keeps released objects on a stack so GetFreeItem can hand them out again before it calls the
 * factory given to the constructor. A hash set mirrors the stack so that FlagFreeItem can ignore
 * an item that is already waiting in the pool. Clear empties both together.
 */
using System;
using System.Collections.Generic;

namespace SFD
{
    /// <summary>
    /// Reuses instances: GetFreeItem hands out a freed item (or creates one), FlagFreeItem gives it back.
    /// </summary>
    public class GenericClassPool<T> where T : class
    {
        private Func<T> m_createInstance;
        private Stack<T> m_freeItems = new Stack<T>();
        private HashSet<T> m_freeSet = new HashSet<T>();

        public GenericClassPool(Func<T> createInstance)
        {
            m_createInstance = createInstance;
        }

        public T GetFreeItem()
        {
            if (m_freeItems.Count > 0)
            {
                T item = m_freeItems.Pop();
                m_freeSet.Remove(item);
                return item;
            }
            return m_createInstance();
        }

        public void FlagFreeItem(T item)
        {
            // A null item is dropped. So is one already in the free set, so flagging it twice
            // still pushes it only once.
            if (item != null && m_freeSet.Add(item))
            {
                m_freeItems.Push(item);
            }
        }

        public void Clear()
        {
            m_freeItems.Clear();
            m_freeSet.Clear();
        }
    }
}
