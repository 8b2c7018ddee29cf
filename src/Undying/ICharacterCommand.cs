using System;

namespace Undying
{
    /// <summary>
    /// A command a character runs, which can be aborted.
    /// </summary>
    public interface ICharacterCommand
    {
        bool Running { get; }
        void SetAborted();
        void SetAbortCallback(Action action);
    }
}
