/*
 * Starts an awaitable lazy task as the command is accepted. When the task ends, the command is
 * marked completed, or aborted if the token source was cancelled or the task threw.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.GameCharacter.Player;
using UnityEngine;

namespace Undying
{
    public class GeneralCommand : CharacterCommandBase
    {
        public GeneralCommand(IPlayer owner, GameObject targetGameObject) : base(owner, targetGameObject)
        {
        }

        public string CommandType { get; set; }
        public AsyncLazy LazyTask { get; set; }

        public CancellationTokenSource CancelTokenSource { get; set; }

        protected override void BeforeAccept()
        {
            base.BeforeAccept();
            DoTaskAsync().Forget();
        }

        private async UniTask DoTaskAsync()
        {
            try
            {
                await LazyTask;
                // The yield makes sure the result is applied after SetAccept has set the state to
                // Running. Otherwise a LazyTask that had already finished would continue inside
                // BeforeAccept, and SetComplete would be ignored.
                await UniTask.Yield();
                if (CancelTokenSource is { IsCancellationRequested: true })
                {
                    SetAborted();
                    return;
                }
                SetComplete();
            }
            catch (Exception)
            {
                SetAborted();
                throw;
            }
            
        }

        protected override void OnAbort()
        {
            base.OnAbort();
            this.CancelTokenSource?.Cancel();
        }
    }
}
