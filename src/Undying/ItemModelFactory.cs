/*
 * Builds an item's model from its item id: the prototype's model address is loaded as a prefab
 * instance, or null is returned when the id is empty or unknown.
 */
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public static class ItemModelFactory
    {
        public static GameObject CreateItemModel(string itemId)
        {
            if (string.IsNullOrEmpty(itemId))
                return null;
            var itemData = ItemService.GetItemPrototypeByItemId(itemId);
            if (itemData == null)
                return null;
            var address = itemData._Modelid;
            // Strips the ".prefab" suffix, so "Props/Box.prefab" becomes "Props/Box".
            if (address.EndsWith(".prefab"))
            {
                address = address[..^".prefab".Length];
            }
            return SF.SUtils.InstantiatePrefabAsset(address);
        }
    }
}
