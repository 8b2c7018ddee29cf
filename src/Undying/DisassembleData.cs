/*
 * One disassembly recipe asset: up to four output items, each with a separate count for three
 * states, plus time, power cost and a bonus item. GetDisassembleOutput chooses the count column
 * for the requested state and drops empty slots. The other overrides return the raw fields, with
 * power truncated to an int.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SF;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [Serializable]
    [CreateAssetMenu(menuName = "Data/DisassembleData")]
    public class DisassembleData : DisassembleDataBase
    {
        public string item_id;     
        public string role;      
        public string item_name;
        public bool two_person;
        
        /// <summary>
        /// Naming is count_&lt;slot&gt;_&lt;state&gt;: e.g. count_2_3 is how many item_2 are given
        /// when the state is 3.
        /// </summary>
        public int count_1_1;        
        public int count_2_1;        
        public int count_3_1;        
        public int count_4_1;        
        
        public int count_1_2;        
        public int count_2_2;        
        public int count_3_2;        
        public int count_4_2;

        public int count_1_3;        
        public int count_2_3;        
        public int count_3_3;        
        public int count_4_3;      
        
        public int ap;
        public int time;
        public string bonus_item;
        public int bonus_item_cout;        
             
        public string item_1;        
        public string item_2;        
        public string item_3;        
        public string item_4;
        
        public float power;

        /// <summary>
        /// A null item_id becomes an empty string, so callers never receive null.
        /// </summary>
        public override string GetId()
        {
            return item_id??"";
        }

        /// <summary>
        /// Builds a composite key by joining with underscores; e.g. ("a", "b", 2) gives "a_b_2".
        /// </summary>
        public static string GetId(string _itemId, string _role, int _abilityLevel)
        {
            return $"{_itemId}_{_role}_{_abilityLevel}";
        }

        public bool IsCooperate => two_person;
        
        public override ItemInfo[] GetDisassembleOutput(int state)
        {
            // Keeps slot order and skips any slot whose id is null or empty or whose count is 0 or
            // less, so the result can be an empty array.
            ItemInfo[] GetOutput(string itemId1, int count1, string itemId2, int count2, string itemId3, int count3, string itemId4, int count4)
            {
                List<ItemInfo> itemInfos = new List<ItemInfo>();
                if (!string.IsNullOrEmpty(itemId1) && count1 > 0)
                    itemInfos.Add(ItemService.CreateItemInfo(itemId1, count1));

                if (!string.IsNullOrEmpty(itemId2) && count2 > 0)
                    itemInfos.Add(ItemService.CreateItemInfo(itemId2, count2));

                if (!string.IsNullOrEmpty(itemId3) && count3 > 0)
                    itemInfos.Add(ItemService.CreateItemInfo(itemId3, count3));

                if (!string.IsNullOrEmpty(itemId4) && count4 > 0)
                    itemInfos.Add(ItemService.CreateItemInfo(itemId4, count4));
                return itemInfos.ToArray();
            }

            ItemInfo[] outInfos = null;
            // States 1 to 3 select their own count columns. Any other value, e.g. 0 or 4, falls
            // back to the state-1 counts.
            switch (state)
            {
                case 1:
                    outInfos = GetOutput(item_1, count_1_1, item_2, count_2_1, item_3, count_3_1, item_4, count_4_1);
                    break;
                case 2:
                    outInfos = GetOutput(item_1, count_1_2, item_2, count_2_2, item_3, count_3_2, item_4, count_4_2);
                    break;
                case 3:
                    outInfos = GetOutput(item_1, count_1_3, item_2, count_2_3, item_3, count_3_3, item_4, count_4_3);
                    break;
                default:
                    outInfos = GetOutput(item_1, count_1_1, item_2, count_2_1, item_3, count_3_1, item_4, count_4_1);
                    break;
            }

            return outInfos;
        }

        public override int GetDisassembleTime()
        {
            return time;
        }

        public override int GetPowerCost()
        {
            // The cast truncates toward zero; e.g. a power of 2.9 costs 2.
            return (int)power;
        }

        public override ItemInfo GetBonusItem()
        {
            // Unlike the outputs, no check is made here for an empty id or a zero count.
            return ItemService.CreateItemInfo(bonus_item, bonus_item_cout);
        }

    }
   
}
