/*
 * An IEvent that carries only a name, which stays changeable after construction, and no arguments.
 */
using System;
using Undying.EventBus;

namespace Undying
{
    public class EmptyEvent : IEvent
    {
        public string Name { get; private set; }
        public int ArgCount { get { return 0; } }

        public EmptyEvent(string name)
        {
            this.Name = name;
        }

        public void SetName( string name )
        {
            this.Name = name;
        }

        /// <summary>
        /// With ArgCount at zero there is no valid index, so every call throws.
        /// </summary>
        public object GetArg(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
    }
}
