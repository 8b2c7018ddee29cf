// Stand-in for UnityEngine.AddressableAssets: Addressables over an in-memory catalogue (filled through StandIn.Catalog), and asset references.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type)
            : base($"No Location found for Key={key}, Type={type?.Name}")
        {
        }
    }

    public static class Addressables
    {
        // The operations that made instances, so that releasing the instance releases its handle.
        static readonly Dictionary<GameObject, Operation> instances = new Dictionary<GameObject, Operation>();

        static object KeyOf(object key) => key is AssetReference r ? r.RuntimeKey : key;

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var k = KeyOf(key);
            return new AsyncOperationHandle<TObject>(new Operation(() => StandIn.Catalog.Find(k, typeof(TObject))));
        }

        /// <summary>
        /// trackHandle is ignored: every instance made here is recorded in instances, so releasing
        /// it always releases its operation, whereas in Unity that happens only when trackHandle is
        /// true.
        /// </summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false,
            bool trackHandle = true)
        {
            var k = KeyOf(key);
            Operation op = null;
            op = new Operation(() =>
            {
                var prefab = (GameObject)StandIn.Catalog.Find(k, typeof(GameObject));
                var go = Object.Instantiate(prefab, parent, instantiateInWorldSpace);
                instances[go] = op;
                return go;
            });
            return new AsyncOperationHandle<GameObject>(op);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation, Transform parent = null,
            bool trackHandle = true)
        {
            var k = KeyOf(key);
            Operation op = null;
            op = new Operation(() =>
            {
                var prefab = (GameObject)StandIn.Catalog.Find(k, typeof(GameObject));
                var go = Object.Instantiate(prefab, position, rotation, parent);
                instances[go] = op;
                return go;
            });
            return new AsyncOperationHandle<GameObject>(op);
        }

        // Loads a catalogued scene as an empty scene by the engine's scene manager.
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true,
            int priority = 100)
        {
            var k = KeyOf(key);
            return new AsyncOperationHandle<SceneInstance>(new Operation(() =>
            {
                var sceneName = StandIn.Catalog.SceneName(k);
                // With activateOnLoad false the scene is never loaded here and priority is
                // ignored, unlike Unity, which loads the scene and holds back only its activation
                // until ActivateAsync.
                if (activateOnLoad) SceneManager.LoadScene(sceneName, loadMode);
                return new SceneInstance { name = sceneName, mode = loadMode };
            }));
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle handle, bool autoReleaseHandle = true)
        {
            var loaded = handle.Result is SceneInstance s ? s : default;
            return new AsyncOperationHandle<SceneInstance>(new Operation(() =>
            {
                if (loaded.Scene.IsValid()) SceneManager.UnloadForAddressables(loaded.Scene);
                if (autoReleaseHandle && handle.op != null) handle.op.Released = true;
                return loaded;
            }));
        }

        public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(AsyncOperationHandle<SceneInstance> handle, bool autoReleaseHandle = true)
            => UnloadSceneAsync((AsyncOperationHandle)handle, autoReleaseHandle);

        public static void Release(AsyncOperationHandle handle)
        {
            if (handle.op == null) return;
            handle.op.Released = true;
            if (handle.op.Result is GameObject go && instances.Remove(go)) Object.Destroy(go);
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        // Releasing an asset releases nothing more here: the catalogue keeps its assets.
        public static void Release<TObject>(TObject obj)
        {
            if (obj is GameObject go && instances.ContainsKey(go)) ReleaseInstance(go);
        }

        /// <summary>
        /// Private here, unlike Unity's public Addressables.ReleaseInstance, so callers reach it
        /// only through Release of the instance itself.
        /// </summary>
        static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null || !instances.TryGetValue(instance, out var op)) return false;
            instances.Remove(instance);
            op.Released = true;
            Object.Destroy(instance);
            return true;
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        [SerializeField] string m_SubObjectName;
        AsyncOperationHandle handle;

        public AssetReference()
        {
        }

        public AssetReference(string guid)
        {
            m_AssetGUID = guid ?? "";
        }

        public string AssetGUID => m_AssetGUID;
        public virtual object RuntimeKey => string.IsNullOrEmpty(m_SubObjectName) ? m_AssetGUID : $"{m_AssetGUID}[{m_SubObjectName}]";

        public string SubObjectName
        {
            get => m_SubObjectName;
            set => m_SubObjectName = value;
        }

        public AsyncOperationHandle OperationHandle => handle;
        public bool IsDone => handle.IsDone;
        public virtual Object Asset => handle.IsValid() ? handle.Result as Object : null;

        public bool IsValid() => handle.IsValid();
        /// <summary>
        /// Valid only when the key is registered in the catalogue, where Unity checks only that the
        /// GUID part of the key is well formed.
        /// </summary>
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID) && StandIn.Catalog.Contains(RuntimeKey);

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            if (handle.IsValid()) throw new Exception($"Attempting to load AssetReference that has already been loaded. Handle is exposed through getter OperationHandle");
            var h = Addressables.LoadAssetAsync<TObject>(RuntimeKey);
            handle = h;
            return h;
        }

        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
        {
            var h = Addressables.LoadSceneAsync(RuntimeKey, loadMode, activateOnLoad, priority);
            handle = h;
            return h;
        }

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
            => Addressables.InstantiateAsync(RuntimeKey, parent, instantiateInWorldSpace);

        public virtual AsyncOperationHandle<GameObject> InstantiateAsync(Vector3 position, Quaternion rotation, Transform parent = null)
            => Addressables.InstantiateAsync(RuntimeKey, position, rotation, parent);

        public virtual void ReleaseAsset()
        {
            if (!handle.IsValid()) return;
            Addressables.Release(handle);
            handle = default;
        }

        public override string ToString() => "[" + m_AssetGUID + "]";
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }

        public new TObject Asset => base.Asset as TObject;

        public virtual AsyncOperationHandle<TObject> LoadAssetAsync() => LoadAssetAsync<TObject>();
    }

    [Serializable]
    public class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }

    [Serializable]
    public class AssetReferenceSprite : AssetReferenceT<Sprite>
    {
        public AssetReferenceSprite(string guid) : base(guid)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        internal static void UnloadForAddressables(Scene scene) => Unload(scene);
    }
}

namespace StandIn
{
    // The in-memory catalogue that Addressables loads from: the host or a test registers assets (and scenes) under keys.
    public static class Catalog
    {
        static readonly Dictionary<object, UnityEngine.Object> assets = new Dictionary<object, UnityEngine.Object>();
        static readonly Dictionary<object, string> scenes = new Dictionary<object, string>();

        public static void Register(object key, UnityEngine.Object asset) => assets[key] = asset;

        // A scene address such as "Assets/Scenes/Level.unity" loads the scene named "Level" unless another name is given.
        public static void RegisterScene(object key, string sceneName = null)
            => scenes[key] = sceneName ?? System.IO.Path.GetFileNameWithoutExtension(key.ToString());

        public static void Clear()
        {
            assets.Clear();
            scenes.Clear();
        }

        internal static bool Contains(object key) => key != null && (assets.ContainsKey(key) || scenes.ContainsKey(key));

        internal static UnityEngine.Object Find(object key, Type type)
        {
            if (key != null && assets.TryGetValue(key, out var a) && a != null)
            {
                if (type.IsInstanceOfType(a)) return a;
                if (a is UnityEngine.GameObject go && typeof(UnityEngine.Component).IsAssignableFrom(type) && go.GetComponent(type) is UnityEngine.Object c) return c;
            }
            throw new UnityEngine.AddressableAssets.InvalidKeyException(key, type);
        }

        internal static string SceneName(object key)
        {
            if (key != null && scenes.TryGetValue(key, out var n)) return n;
            throw new UnityEngine.AddressableAssets.InvalidKeyException(key, typeof(SceneInstance));
        }
    }
}
