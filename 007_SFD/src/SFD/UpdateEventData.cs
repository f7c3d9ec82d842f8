/*
 * Pairs an UpdateEvent value with an arbitrary object payload in one value type.
 */
using System;

namespace SFD
{
    public struct UpdateEventData
    {
        public UpdateEvent UpdateEvent;
        public object Object;

        public UpdateEventData(UpdateEvent updateEvent, object obj)
        {
            UpdateEvent = updateEvent;
            this.Object = obj;
        }
    }
}
