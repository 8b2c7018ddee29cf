/*
 * ScriptableObject holding named groups of item ids, with lookups by group id or by member item.
 * Each lookup scans the groups array in order and takes the first match. The icon and default-item
 * lookups treat each group's first item as its representative.
 */
using System;
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;

//物品组数据库

namespace Undying.Item
{
    [CreateAssetMenu(menuName = "Undying/Configs/ItemGroupDatabase")]
    public class ItemGroupDatabase : ScriptableObject
    {
        [Serializable]
        public class ItemGroup
        {
            public string groupId; //物品组ID
            public string groupNameTerm; //物品组名称
            public string groupDescTerm;
            public string[] itemList = Array.Empty<string>();
        }

        public ItemGroup[] groups;

        public string[] GetGroupItems(string groupId)
        {
            foreach (var group in groups)
            {
                if (group.groupId == groupId)
                {
                    // Returns a copy so callers cannot change the asset's own array. An unknown
                    // group id yields an empty array instead of null.
                    var items = new string[group.itemList.Length];
                    group.itemList.CopyTo(items, 0);
                    return items;
                }
            }

            return Array.Empty<string>();
        }

        /// <summary>
        /// item是否在某个组里
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public bool ItemIsInItemGroup(string itemId, out string groupId)
        {
            // groupId stays null when the item is in no group. If the item sits in several groups,
            // the earliest group in the array wins.
            groupId = null;
            foreach (var group in groups)
            {
                foreach (var groupItemId in group.itemList)
                {
                    if (groupItemId == itemId)
                    {
                        groupId = group.groupId;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 队列里面每个组的第一个物品
        /// </summary>
        /// <returns></returns>
        public (string, string)[] GetGroupsAndDefaultItem()
        {
            var result = new List<(string, string)>();
            foreach (var group in groups)
            {
                // Reads the first item directly, so every group must list at least one item or
                // this throws.
                result.Add((group.groupId, group.itemList[0]));
            }

            return result.ToArray();
        }

        /// <summary>
        /// 获取物品组图标
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public Sprite GetGroupIcon(string groupId)
        {
            foreach (var group in groups)
            {
                if (group.groupId == groupId)
                {
                    // The group with id "Water" uses a dedicated icon from ItemService instead of
                    // its first item's icon. An unknown group id returns null.
                    if (group.groupId == "Water")
                    {
                        return ItemService.GetWaterGroupIcon();
                    }

                    return ItemService.GetItemIcon(group.itemList[0]);
                }
            }

            return null;
        }
    }
}
