using System;
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
    /// <summary>
    /// A command a character runs on a target: accepted, then completed or aborted.
    /// </summary>
    public interface ICharacterCommand
    {
        IPlayer Owner { get; }

        GameObject TargetGameObject { get; }

        bool Running { get; }

        bool Completed { get; }

        bool Aborted { get; }

        void SetAccept();

        void SetAborted();

        void SetComplete();

        void SetAbortCallback(Action action);
    }
}
