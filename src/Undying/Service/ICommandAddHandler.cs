using System;

namespace Undying.Service
{
    /// <summary>
    /// The debug console that takes the game's debug commands.
    /// </summary>
    public interface ICommandAddHandler
    {
        void AddCommand(string command, string description, Action method);
        void AddCommand<T>(string command, string description, Action<T> method);
        void AddCommand<T1, T2>(string command, string description, Action<T1, T2> method);
        void AddCommand<T1, T2, T3>(string command, string description, Action<T1, T2, T3> method);
    }
}
