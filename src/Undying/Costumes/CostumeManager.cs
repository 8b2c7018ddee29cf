/*
 * Loads, caches and instantiates costume prefabs for the two playable characters, and keeps the
 * live costume selections in step with the public save. One instance survives scene loads, and
 * Init must run before use so both configs are deserialized and the selections are loaded. Prefabs
 * load synchronously through Addressables and are cached by costume id; CreateCostumeInstance
 * spawns copies of them on a chosen layer. Registered agents re-attach the current selection after
 * every load or save. ReleaseCostumePrefabCache frees cached prefabs that neither character is
 * wearing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Linq;
using Undying.Service;

namespace Undying.Costumes
{
    // 主要处理换装相关资源管理
    public class CostumeManager : MonoBehaviour
    {
        static CostumeManager s_instance;

        /// <summary>
        /// Clears the singleton at subsystem registration so a play session started without a
        /// domain reload does not keep a reference to a destroyed manager.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Reload()
        {
            s_instance = null;
        }

        public static CostumeManager Instance
        {
            get { return s_instance; }
        }
        
        [SerializeField]
        private CostumesConfig _anlingConfig;
        [SerializeField]
        private CostumesConfig _codyConfig;

        public static readonly List<string> AdditionalUnlockedCostumes = new List<string>();

        private Dictionary<string, GameObject> _prefabLoaded = new Dictionary<string, GameObject>();

        public CharacterCostumes AnlingCostumes = new CharacterCostumes();
        public CharacterCostumes CodyCostumes = new CharacterCostumes();

        private void Awake()
        {
            // A second manager destroys itself, so the first one keeps ownership of the cache and
            // the selections.
            if (s_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void Init()
        {
            // Both configs are deserialized before the selections load, because loading notifies
            // agents at once and they spawn costumes through these configs.
            _anlingConfig.OnAfterDeserialize();
            _codyConfig.OnAfterDeserialize();
            LoadCharacterCostumes();
        }

        /// <summary>
        /// The agent list is static, so agents can register from Awake whether or not the manager
        /// exists yet; StaticInit empties it at subsystem registration.
        /// </summary>
        private static List<CostumeTargetAgent> s_agents = new List<CostumeTargetAgent>();
        
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void StaticInit()
        {
            s_agents.Clear();
        }

        public static void AddAgent(CostumeTargetAgent agent)
        {
            // A duplicate registration is ignored, so each agent is re-dressed once per load or
            // save.
            if(!s_agents.Contains(agent))
                s_agents.Add(agent);
        }

        public static void RemoveAgent(CostumeTargetAgent agent)
        {
            s_agents.Remove(agent);
        }

        /// <summary>
        /// Each registered agent re-attaches the manager's current selection for its own character
        /// type.
        /// </summary>
        static void NotifyAllAgents()
        {
            for (int i = 0; i < s_agents.Count; i++)
            {
                s_agents[i].AttachCurrent();
            }
        }

        public CostumesConfig GetCostumesConfig(CostumeCharacterType charType)
        {
            switch (charType)
            {
                case CostumeCharacterType.Anling:
                    return _anlingConfig;
                case CostumeCharacterType.Cody:
                    return _codyConfig;
            }
            // Any other character type falls back to the Anling config.
            return _anlingConfig;
        }

        void LoadCostumePrefab(CostumeCharacterType charType, string costumeId)
        {
	        // The cache is keyed by costume id only, not by character.
	        if(!_prefabLoaded.ContainsKey(costumeId))
            {
                var config = charType == CostumeCharacterType.Anling ? _anlingConfig : _codyConfig;
                var info = config.GetInfo(costumeId);
                var asset = info.PrefabAsset;

                // When the runtime key is invalid nothing is cached, and GetCostumePrefab returns
                // null for that id.
                if (asset.RuntimeKeyIsValid())
                {
                    if (asset.Asset == null)
                    {
                        // WaitForCompletion blocks until the load finishes so the prefab can be
                        // used right away; an asset that is already loaded is reused.
                        asset.LoadAssetAsync<GameObject>().WaitForCompletion();
                    }

                    GameObject go = asset.Asset as GameObject;
                    _prefabLoaded[costumeId] = go;
                }
            }
        }

        GameObject GetCostumePrefab(CostumeCharacterType charType, string costumeId)
        {
            LoadCostumePrefab(charType, costumeId);
            if (_prefabLoaded.ContainsKey(costumeId))
                return _prefabLoaded[costumeId];
            return null;
        }

        public void ReleaseCostumePrefabCache()
        {
            // The keys are copied first because entries are removed inside the loop.
            var cacheKeys = _prefabLoaded.Keys.ToList();
            for (int i = 0; i < cacheKeys.Count; i++)
            {
                var cacheKey = cacheKeys[i];
                // Ids worn by either character stay cached. For example, if Anling wears "A01_H",
                // that entry survives and an id nobody wears is released and removed.
                if(cacheKey != AnlingCostumes.HeadId && 
                   cacheKey != AnlingCostumes.BodyId && 
                   cacheKey != AnlingCostumes.SuitId && 
                   cacheKey != CodyCostumes.HeadId && 
                   cacheKey != CodyCostumes.BodyId && 
                   cacheKey != CodyCostumes.SuitId)
                {
                    Addressables.Release<GameObject>(_prefabLoaded[cacheKey]);
                    _prefabLoaded.Remove(cacheKey);
                }
            }
        }

        void Debug_ShowPrefabCache()
        {
            foreach (var keyValuePair in _prefabLoaded)
            {
                Debug.Log("cache key=" + keyValuePair.Key);
            }
        }

        public CostumeInstance CreateCostumeInstance(CostumeCharacterType charType, string costumeId, int layer)
        {
            var config = charType == CostumeCharacterType.Anling ? _anlingConfig : _codyConfig;
            var info = config.GetInfo(costumeId);
            // Returns null when the entry has no prefab reference or the prefab fails to load;
            // agents then fall back to the default part.
            if (info.PrefabAsset == null)
                return null;
            var prefab = GetCostumePrefab(charType, costumeId);
            if (prefab == null)
                return null;
            var costumeObj = Object.Instantiate(prefab);
            // GetComponentsInChildren includes the root, so the whole copy moves to the given
            // layer, which is the calling agent's own layer.
            var trans = costumeObj.GetComponentsInChildren<Transform>();
            for (int i = 0; i < trans.Length; i++)
            {
                trans[i].gameObject.layer = layer;
            }

            return new CostumeInstance(info, costumeObj);
        }
        
        /// <summary>
        /// Overwrites both selections from the public save and then re-dresses every registered
        /// agent.
        /// </summary>
        public void LoadCharacterCostumes()
        {
            AnlingCostumes.Load(PublicSave.Instance.AnlingCostumes);
            CodyCostumes.Load(PublicSave.Instance.CodyCostumes);
            NotifyAllAgents();
        }

        /// <summary>
        /// Writes both selections into the public save, persists it through SaveService, then
        /// re-dresses every registered agent.
        /// </summary>
        public void SaveCharacterCostumes()
        {
            PublicSave.Instance.AnlingCostumes = AnlingCostumes.Save();
            PublicSave.Instance.CodyCostumes = CodyCostumes.Save();
            SaveService.PublicSave();
            NotifyAllAgents();
        }
    }
}
