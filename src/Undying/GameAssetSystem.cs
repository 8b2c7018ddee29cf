/*
 * Keeps Addressables operation handles alive until unload: GameAssetService forwards each handle
 * it receives to RegisterAutoReleaseHandle, which appends it to a list. OnUnload then releases
 * every handle that is still valid and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;
using Undying.GameSystem;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Undying.Service;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/System/GameAssetSystem")]
    public class GameAssetSystem : GameSystemBase
    {
        private readonly List<AsyncOperationHandle> _handles = new List<AsyncOperationHandle>();
        protected override void OnLoad()
        {
            RegisterServiceImpl();
        }

        protected override void OnUnload()
        {
            foreach(var handle in _handles)
            {
                // Invalid handles, such as ones already released, are skipped rather than
                // released.
                if (handle.IsValid())
                {
                    Addressables.Release(handle);
                }
            }

            _handles.Clear();
        }

        private void RegisterServiceImpl()
        {
            GameAssetService.RegisterAutoReleaseHandleImpl = RegisterAutoReleaseHandle;
        }

        private void RegisterAutoReleaseHandle(AsyncOperationHandle handle)
        {
            _handles.Add(handle);
        }
    }
}
