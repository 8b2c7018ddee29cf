/*
 * Looks up how many bag slots each upgrade item grants. Init indexes the asset's serialized list
 * by item id string and must run before TryGetBagUpgradeConfig. Entries are written by indexer
 * assignment, so a repeated id keeps its last entry instead of throwing.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/BagUpgradeConfigAsset")]
    public class BagUpgradeConfigAsset : ScriptableObject
    {
        [SerializeField] private BagUpgradeConfig config;
        private Dictionary<string, BagUpgradeConfig.BagUpgradeItemConfig> _configDic;

        public void Init() {
            _configDic = new Dictionary<string, BagUpgradeConfig.BagUpgradeItemConfig>();

            foreach (var c in config.bagUpgradeItemConfigs) {
                _configDic[c.itemId.StringItemId] = c;
            }
        }

        public bool TryGetBagUpgradeConfig(string itemId,
            out BagUpgradeConfig.BagUpgradeItemConfig bagUpgradeConfig) {
            // An unknown id returns false with a null config rather than throwing.
            if (_configDic.TryGetValue(itemId, out var value)) {
                bagUpgradeConfig = value;
                return true;
            }

            bagUpgradeConfig = null;
            return false;
        }
    }

    [Serializable]
    public class BagUpgradeConfig
    {
        [Serializable]
        public class BagUpgradeItemConfig
        {
            public ItemId itemId;
            public int slotCount;
        }

        public BagUpgradeItemConfig[] bagUpgradeItemConfigs;
    }
}
