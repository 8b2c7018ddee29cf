// Stand-in for UniTask's engine bridges: awaiting the engine's async operations and web requests.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null,
            PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation.isDone && !cancellationToken.IsCancellationRequested) return UniTask.CompletedTask;
            return PlayerLoop.Wait(() =>
            {
                progress?.Report(asyncOperation.progress);
                return asyncOperation.isDone;
            }, timing, cancellationToken);
        }

        public static UniTask.Awaiter GetAwaiter(this AsyncOperation asyncOperation) => asyncOperation.ToUniTask().GetAwaiter();

        // The request once its operation is done; the caller reads its error and result.
        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
            => ToRequest(asyncOperation).GetAwaiter();

        static async UniTask<UnityWebRequest> ToRequest(UnityWebRequestAsyncOperation asyncOperation)
        {
            await ((AsyncOperation)asyncOperation).ToUniTask();
            return asyncOperation.webRequest;
        }
    }
}
