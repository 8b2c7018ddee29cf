using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace SF
{
    /// <summary>
    /// Loads and instantiates the game's addressable assets by path.
    /// </summary>
    public class SAssetsManager
    {
        public static SAssetsManager Instance => PureSingleton<SAssetsManager>.Instance;

        public AsyncOperationHandle<T> LoadAsset<T>(string path)
        {
            return Addressables.LoadAssetAsync<T>(path);
        }

        /// <summary>
        /// Instantiates the prefab at path under parent and waits for it.
        /// </summary>
        public GameObject Instantiate(string path, Transform parent = null)
        {
            return Addressables.InstantiateAsync(path, parent).WaitForCompletion();
        }

        /// <summary>
        /// Instantiates the prefab at path under parent once it has loaded.
        /// </summary>
        public UniTask<GameObject> InstantiateAsync(string path, Transform parent = null)
        {
            return Addressables.InstantiateAsync(path, parent).ToUniTask();
        }
    }
}
