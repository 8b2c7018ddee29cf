using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Undying
{
    /// <summary>
    /// The game's loaded assets: handles registered here are released by the asset system,
    /// which assigns the *Impl delegates.
    /// </summary>
    public static class GameAssetService
    {
        public static Action<AsyncOperationHandle> RegisterAutoReleaseHandleImpl;

        public static void RegisterAutoReleaseHandle(AsyncOperationHandle handle)
        {
            RegisterAutoReleaseHandleImpl?.Invoke(handle);
        }
    }
}
