/*
 * Extension that finds an item's weapon data by removing "Item_Weapon_" from its id and looking up
 * the remainder in the weapon database.
 */
using System;
using Undying.Item;
using UnityAtomsCustom;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Undying
{
    public static class ItemDataExtensionWeapon
    {
        public static WeaponData GetWeaponData(this Item.ItemData itemData)
        {
            // Replace removes the text anywhere in the id; for example, "Item_Weapon_Sword"
            // becomes "Sword".
            var key = (itemData.GetItemId()).Replace("Item_Weapon_", string.Empty);
            var data = SingletonData.WeaponDatabase.GetData(key);
            if (data == null)
            {
                Debug.LogError("获取武器数据失败,key:"+key);
                return null;
            }
            return data;
        }
    }
}
