/*
 * Wraps an ObjectPropertyInstance so a caller can hook its value-changing and value-changed events
 * without holding the instance's other members.
 */
namespace SFD
{
    /// <summary>
    /// A property instance seen through the events a caller hooks on it.
    /// </summary>
    public class ObjectPropertyCustom
    {
        private ObjectPropertyInstance m_instance;

        public ObjectPropertyCustom(ObjectPropertyInstance instance)
        {
            m_instance = instance;
        }

        public ObjectPropertyInstance Instance { get { return m_instance; } }

        /// <summary>
        /// Adding and removing go straight to the wrapped instance, so handlers live on the
        /// instance and stay after this wrapper is dropped.
        /// </summary>
        public event ObjectPropertyInstanceValueChangingEvent ObjectPropertyInstanceValueChangingEvent
        {
            add { m_instance.ObjectPropertyInstanceValueChangingEvent += value; }
            remove { m_instance.ObjectPropertyInstanceValueChangingEvent -= value; }
        }

        public event ObjectPropertyInstanceValueChangedEvent ObjectPropertyInstanceValueChangedEvent
        {
            add { m_instance.ObjectPropertyInstanceValueChangedEvent += value; }
            remove { m_instance.ObjectPropertyInstanceValueChangedEvent -= value; }
        }

        /// <summary>
        /// Null converts to null, not to an empty wrapper; each conversion makes a new wrapper, but
        /// wrappers of one instance share its handlers.
        /// </summary>
        public static implicit operator ObjectPropertyCustom(ObjectPropertyInstance instance)
        {
            return instance == null ? null : new ObjectPropertyCustom(instance);
        }
    }
}
