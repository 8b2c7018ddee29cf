/*
 * Stores each command registration as a closure that calls the handler's matching overload. When
 * the console sets CommandAddHandler, the stored closures run in the order they were added and the
 * queue is emptied. Registrations made after that go straight to the handler.
 */
using System;
using System.Collections.Generic;

namespace Undying.Service
{
    /// <summary>
    /// Registers the game's debug commands with the debug console. Commands added before the
    /// console system has set CommandAddHandler are kept and handed over when it does.
    /// </summary>
    public static class DebugCommandService
    {
        private static ICommandAddHandler _commandAddHandler;
        private static readonly List<Action<ICommandAddHandler>> _pending = new List<Action<ICommandAddHandler>>();

        public static Func<bool> CheckConsoleOpenedImpl;

        public static ICommandAddHandler CommandAddHandler
        {
            get => _commandAddHandler;
            // Setting null clears the handler but leaves the queue alone, so later registrations
            // queue again until the next non-null handler replays them.
            set
            {
                _commandAddHandler = value;
                if (value == null)
                {
                    return;
                }

                foreach (var add in _pending)
                {
                    add(value);
                }

                // The queue is cleared after the replay so a later handler never receives these
                // commands a second time.
                _pending.Clear();
            }
        }

        public static bool CheckConsoleOpened()
        {
            // Returns false while no console system is attached.
            return CheckConsoleOpenedImpl != null && CheckConsoleOpenedImpl();
        }

        public static void AddCommand(string command, string description, Action method)
        {
            Add(handler => handler.AddCommand(command, description, method));
        }

        public static void AddCommand<T>(string command, string description, Action<T> method)
        {
            Add(handler => handler.AddCommand(command, description, method));
        }

        public static void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method)
        {
            Add(handler => handler.AddCommand(command, description, method));
        }

        public static void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method)
        {
            Add(handler => handler.AddCommand(command, description, method));
        }

        /// <summary>
        /// Decides at call time: if a handler is present, it gets the command at once; otherwise
        /// the command waits in _pending.
        /// </summary>
        private static void Add(Action<ICommandAddHandler> add)
        {
            if (_commandAddHandler != null)
            {
                add(_commandAddHandler);
            }
            else
            {
                _pending.Add(add);
            }
        }
    }
}
