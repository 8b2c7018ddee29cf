/*
 * Base for events with one typed argument. Subclasses supply the name, and GetArg returns that
 * argument whatever index is passed.
 */
using Undying.EventBus;

namespace Undying {
    public abstract class Event<T> : IEvent
    {
        private T _arg1;

        public abstract string Name { get; }
        public int ArgCount { get { return 1;} }

        public object GetArg(int index)
        {
            return _arg1;
        }
        

        public Event(T arg1)
        {
            _arg1 = arg1;
        }

    }
}
