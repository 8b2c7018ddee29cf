/*
 * Disassembly config asset whose output is one item picked at random by weight from itemConfig.
 * Duration, power cost and the bonus item are fixed inspector values returned as they are.
 * GetDisassembleOutput ignores its state argument and draws anew on each call.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Undying
{
    using Undying.Service;
    using UniTask = Cysharp.Threading.Tasks.UniTask;
    using System;
    using Undying.Item;

    [CreateAssetMenu(menuName = "Config/Disassemble/RandomDisassembleData")]
    public class RandomDisassembleData : DisassembleDataBase
    {
        [SerializeField] private string itemId;
        [SerializeField] private RandomDisassembleItemConfig[] itemConfig;
        [SerializeField] private ItemMaterial codyBonusItem;

        /// <summary>
        /// uint keeps the inspector value non-negative; the getter casts it to int.
        /// </summary>
        [SerializeField,Suffix("second")] private uint disassembleDuration = 20;
        [SerializeField] private uint powerCost;

        public string ItemId => itemId;

        private string[] ItemIds => Enum.GetNames(typeof(ItemIds));

        public override string GetId()
        {
            return itemId;
        }

        /// <summary>
        /// The weights are summed and a roll is taken in [0, total]. The entry whose running
        /// interval (start, start+weight] contains the roll wins. With weights 2, 3, 5 and a roll
        /// of 4, the first interval (0,2] misses, and the second, (2,5], is chosen.
        /// </summary>
        public override ItemInfo[] GetDisassembleOutput(int state)
        {
            float totalWeight = 0;
            for (int i = 0; i < itemConfig.Length; i++)
            {
                totalWeight += itemConfig[i].weight;
            }

            var random = UnityEngine.Random.Range(0,totalWeight);

            float currentWeight = 0;
            ItemInfo output = ItemInfo.Null;

            for (int i = 0; i < itemConfig.Length; i++)
            {
                var itemWeight = itemConfig[i];
                if (currentWeight < random && currentWeight + itemWeight.weight >= random)
                {
                    output = ItemService.CreateItemInfo(itemWeight.item.itemId,itemWeight.item.count);
                    break;
                }

                currentWeight += itemWeight.weight;
            }
            
            return new[]{output};
        }

        public override int GetDisassembleTime()
        {
            return (int)disassembleDuration;
        }

        public override int GetPowerCost()
        {
            return (int)powerCost;
        }

        public override ItemInfo GetBonusItem()
        {
            return ItemService.CreateItemInfo(codyBonusItem.itemId, codyBonusItem.count);
        }
    }
}
