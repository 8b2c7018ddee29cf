/*
 * Rolls a weighted drop table count times and turns the tally into item infos, one per distinct
 * item id. A count of zero or less yields an empty array.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying {
    public static class OutputGenerateHelper {
        public static ItemInfo[] GetOutputsFromWeightedDropConfig(WeightedValue<ItemMaterial>[] configs, int count) {

            Dictionary<string, int> min_map = new Dictionary<string, int>();
            for (int i = 0; i < count; i++) {
                WeightedValue<ItemMaterial> choose = WeightedValue<ItemMaterial>.RandomSelectOne(configs);
                // Picks of the same id add up, so choosing an entry of count 2 three times gives
                // one stack of 6.
                if (min_map.TryGetValue(choose.value.itemId, out int ocount)) {
                    min_map[choose.value.itemId] = ocount + choose.value.count;
                }
                else {
                    min_map[choose.value.itemId] = choose.value.count;
                }
            }
            return min_map
                .Select(pair => ItemService.CreateItemInfo(pair.Key, pair.Value))
                .ToArray();
        }
    }
}
