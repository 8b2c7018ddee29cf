/*
 * Tracks a character command through a one-way lifecycle: once accepted it is Running, and it then
 * ends as either Completed or Aborted. Each Set method checks the current state first, so repeated
 * or out-of-order calls do nothing. Subclasses hook in through the virtual Before, After and On
 * methods.
 */
using System;
using Undying.GameCharacter.Player;
using UnityEngine;

namespace Undying
{
    public abstract class CharacterCommandBase : ICharacterCommand
    {
        protected CharacterCommandState CommandState;
        public IPlayer Owner { get; private set; }
        private Action onAbort;

        protected CharacterCommandBase(IPlayer owner, GameObject targetGameObject)
        {
            this.Owner = owner;
            this.TargetGameObject = targetGameObject;
        }

        public virtual bool Running
        {
            get => CommandState == CharacterCommandState.Running;
        }

        public virtual bool Completed
        {
            get => CommandState == CharacterCommandState.Completed;
        }

        public virtual bool Aborted
        {
            get => CommandState == CharacterCommandState.Aborted;
        }
        
        public virtual GameObject TargetGameObject { get; private set; }

        protected virtual void BeforeAccept()
        {
        }

        protected virtual void AfterAccept()
        {
        }

        protected virtual void OnComplete()
        {
        }

        /// <summary>
        /// A subclass that overrides this must call the base, or the callback stored by
        /// SetAbortCallback never fires.
        /// </summary>
        protected virtual void OnAbort()
        {
            onAbort?.Invoke();
        }

        public void SetAccept()
        {
            if (CommandState == CharacterCommandState.NotAccepted)
            {
                // BeforeAccept runs while the state is still NotAccepted; AfterAccept runs after
                // it has become Running.
                BeforeAccept();
                this.CommandState = CharacterCommandState.Running;
                AfterAccept();
            }
        }

        public void SetAborted()
        {
            if (CommandState == CharacterCommandState.Running)
            {
                // The state changes before OnAbort runs, so a SetAborted or SetComplete call made
                // from inside the hook is ignored.
                this.CommandState = CharacterCommandState.Aborted;
                this.OnAbort();
            }
        }

        public void SetComplete()
        {
            if (CommandState == CharacterCommandState.Running)
            {
                this.CommandState = CharacterCommandState.Completed;
                this.OnComplete();
            }
        }

        public void SetAbortCallback(Action action)
        {
            // Replaces any earlier callback instead of adding to it.
            onAbort = action;
        }
    }
}
