// Stand-in for UniTask's Addressables bridge: awaiting an Addressables handle.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Cysharp.Threading.Tasks
{
    public static class AddressablesAsyncExtensions
    {
        // The handle's result once it is done; a failed handle throws its error, a destroyed owner cancels the wait.
        public static async UniTask<T> ToUniTask<T>(this AsyncOperationHandle<T> handle, MonoBehaviour owner = null,
            CancellationToken cancellationToken = default)
        {
            if (!handle.IsDone)
            {
                var token = cancellationToken;
                if (owner != null)
                {
                    token = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, owner.GetCancellationTokenOnDestroy()).Token;
                }
                await PlayerLoop.Wait(() => handle.IsDone, PlayerLoopTiming.Update, token);
            }
            if (handle.Status == AsyncOperationStatus.Failed)
            {
                throw handle.OperationException ?? new Exception("The operation failed.");
            }
            return handle.Result;
        }
    }
}
