/*
 * Table asset that maps item ids to flag sets of poison enhance types. CheckCanEnhance finds the
 * first entry for an item and tests whether its flags share any bit with the requested type.
 */
using System.Linq;
using UnityEngine;

namespace Undying
{
    [System.Serializable]
    public class PoisonEnhanceConfig
    {
        public ItemId itemId;
        public PoisonEnhanceType enhanceTypes;
    }
    
    [CreateAssetMenu(menuName = "Undying/Configs/PoisonEnhanceConfigTable")]
    public class PoisonEnhanceConfigTable : ScriptableObject
    {
        [SerializeField] PoisonEnhanceConfig[] configs;

        public bool CheckCanEnhance(string itemId,PoisonEnhanceType enhanceType)
        {
            var config = configs.FirstOrDefault(x => x.itemId.StringItemId == itemId);
            // An item with no entry, or with no bits in common with enhanceType, yields false.
            // Only the first matching entry is ever checked.
            return ((config != null) && (config.enhanceTypes & enhanceType) > 0);
        }
    }
}
