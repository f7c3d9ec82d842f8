// Stand-in for XNA 4.0 GameServiceContainer: plain replacement written for this project.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            // An existing entry is overwritten; XNA throws ArgumentException for a type that is
            // already added.
            m_services[type] = provider;
        }

        public void RemoveService(Type type)
        {
            m_services.Remove(type);
        }

        public object GetService(Type serviceType)
        {
            object service;
            m_services.TryGetValue(serviceType, out service);
            return service;
        }
    }
}
