// RandomItemGenerator.cs

using System.Collections.Generic;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// Component that builds one ItemInfo from a uniformly chosen config, drawing a count up to
    /// countRange.y (the + 1 makes y reachable with integer bounds) and a float endurance up to
    /// enduranceRange.y + 1.
    /// </summary>
    public class RandomItemGenerator : MonoBehaviour
    {
        [SerializeField]
        private List<RandomItemConfig> configs;

        public ItemInfo Generate()
        {
            var config = RandomUtils.RandomSelect(configs);
            return ItemService.CreateItemInfo(config.itemId, UnityEngine.Random.Range(config.countRange.x, config.countRange.y + 1),
                UnityEngine.Random.Range(config.enduranceRange.x, config.enduranceRange.y + 1f));
        }
    }
}
