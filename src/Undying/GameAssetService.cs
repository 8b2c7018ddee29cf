using System;
using Undying.GameSystem;
using Undying.Service;

namespace Undying
{
    /// <summary>
    /// The game's shared assets; the asset system assigns the *Impl delegates.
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
