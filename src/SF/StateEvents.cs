using System;

namespace SF
{
    /// <summary>
    /// Fires a state's events in time order as its play time advances, each once per play; a
    /// looping set fires again on each new loop.
    /// </summary>
    public class StateEvents<TEvent, TCharacter> : IStateEvents where TEvent : StateEvent
    {
        private TCharacter _character;
        private Action<TEvent, TCharacter> _handler;
        private TEvent[] _events = Array.Empty<TEvent>();
        private bool[] _fired = Array.Empty<bool>();
        private bool _loop;

        public void SetCharacter(TCharacter character)
        {
            _character = character;
        }

        public void SetEventsHandler(Action<TEvent, TCharacter> handler)
        {
            _handler = handler;
        }

        public void InitData(bool loop, TEvent[] events)
        {
            _loop = loop;
            _events = events ?? Array.Empty<TEvent>();
            Array.Sort(_events, (a, b) => a._time.CompareTo(b._time));
            _fired = new bool[_events.Length];
        }

        /// <summary>
        /// Makes every event ready to fire again.
        /// </summary>
        public void initEvents()
        {
            Array.Clear(_fired, 0, _fired.Length);
        }

        public void updateEvents(float playTime, bool newLoop)
        {
            if (newLoop && _loop)
            {
                initEvents();
            }

            for (int i = 0; i < _events.Length; i++)
            {
                if (_fired[i] || _events[i] == null || _events[i]._time > playTime)
                {
                    continue;
                }

                _fired[i] = true;
                _handler?.Invoke(_events[i], _character);
            }
        }
    }
}
