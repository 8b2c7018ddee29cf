/*
 * Builds the in-hand equipment object for an item reference. Create reads the item's prototype
 * and, for weapon items only, calls CreateWeaponInstance. That method instantiates the item's
 * prefab under the parent and makes sure it carries a WeaponBehaviour set up with the owner and
 * weapon data. Item-bound weapons are then bound to the reference, and any item that is not a
 * weapon makes Create throw.
 */
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Undying
{
    public static class EquipmentInstanceFactory
    {
        const string equipment_path = "prefabs/equipments/ThrowEquipment";
        
        /// <summary>
        ///     创建武器实例
        /// </summary>
        public static WeaponBehaviour CreateWeaponInstance(GameObject owner, ItemReference itemReference, WeaponData weaponData, Transform parent)
        {
            // The prefab address is built from the item id, so an id of 1001 loads
            // .../ItemPrefabs/Prefab_1001.prefab; WaitForCompletion makes the load synchronous.
            var instance = Addressables.InstantiateAsync($"Assets/_GameAssets/Groups/Item/ItemPrefabs/Prefab_{itemReference.ItemId}.prefab", parent).WaitForCompletion();
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            ItemService.SetShiny(false, instance);

            if (instance.TryGetComponent<Collider>(out var c))
                c.enabled = false;

            var weaponBehaviour = instance.GetComponent<WeaponBehaviour>();
            // A behaviour already on the prefab is reused. Otherwise one is added by animation
            // type: Javelin, Bow and Staff get RangeWeaponBehaviour, Chainsaw gets
            // ChainsawWeaponBehaviour, and every other type gets MeleeWeaponBehaviour.
            if (weaponBehaviour != null)
                weaponBehaviour.enabled = true;
            else
                switch (weaponData.AnimaType)
                {
                    case WeaponAnimaType.Javelin:
                    case WeaponAnimaType.Bow:
                    case WeaponAnimaType.Staff:
                        weaponBehaviour = instance.AddComponent<RangeWeaponBehaviour>();
                        break;
                    case WeaponAnimaType.Chainsaw:
                        weaponBehaviour = instance.AddComponent<ChainsawWeaponBehaviour>();
                        break;
                    default:
                        weaponBehaviour = instance.AddComponent<MeleeWeaponBehaviour>();
                        break;
                }

            // 赋值
            weaponBehaviour.SetOwner(owner);
            weaponBehaviour.SetWeaponData(weaponData);

            return weaponBehaviour;
        }

        public static EquipmentInstance Create(GameObject owner, ItemReference itemRef, Transform parent)
        {
            var itemData = itemRef.GetItemInfo().GetPrototype();
            // A missing prototype returns null rather than throwing; only the non-weapon case
            // below throws.
            if (itemData == null) return null;
            EquipmentInstance equipment = null;
            {
                if (itemData.CheckExtType(ExtType.Weapon))
                {
                    var weaponIns = CreateWeaponInstance(owner, itemRef, itemData.GetWeaponData(), parent);
                    if (weaponIns is ItemBoundWeaponBehaviour boundWeaponIns)
                    {
                        boundWeaponIns.Bind(itemRef);
                    }

                    equipment = weaponIns;
                }
            }
            if (equipment == null) 
                throw new System.Exception("未能为" + itemRef.ItemId + "创建装备实例");
            
            return equipment;
        }
    }
}
