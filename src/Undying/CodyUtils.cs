/*
 * Decides whether Cody may equip a given item reference. Items without an equip slot are rejected.
 * Each slot then applies its own rule: main hand accepts only the slingshot, with endurance left
 * if it wears out. Missiles need missile permission, with extra handling for ammo and scrap. Hats
 * are never allowed, and armour needs endurance left. Cases that fall out of the switch are
 * finally rejected if Cody already has that exact item equipped.
 */
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class CodyUtils
    {
        public static bool CheckCodyCanEquipItem(Cody cody, ItemReference itemRef)
        {
            var itemId = itemRef.ItemId;

            var slotType = ItemService.GetItemEquipSlotType(itemId);
            if (!slotType.HasValue)
            {
                return false;
            }
            
            // Marks items that wear out, whose endurance must stay above zero to be equippable.
            var isEndureItem = ItemService.GetItemPrototypeByItemId(itemId).CheckWithEndurance();
            if (slotType.HasValue)
                switch (slotType.Value)
                {
                    case EquipmentSlotType.MainHand:
                        
                        bool isEquippableWeapon = true;
                        // The check compares against one slingshot ID, so any other main-hand item
                        // is refused.
                        isEquippableWeapon = itemRef.ItemId == "Item_Weapon_Range_Slingshot_T01";
                        
                            if (isEndureItem && itemRef.Endurance <= 0)
                            {
                                isEquippableWeapon = false;
                            }

                        if (!isEquippableWeapon)
                        {
                            return false;
                        }

                        break;
                    
                    case EquipmentSlotType.Missile:
                        if (!CodyService.CanEquipMissile)
                        {
                            return false;
                        }

                        // The three listed ammo types return true right away and skip the
                        // already-equipped check at the end.
                        if (itemId == "Item_Weapon_Ammo_Slingshot_IronAmmo" || 
                            itemId == "Item_Weapon_Ammo_Slingshot_FlourAmmo" || 
                            itemId == "Item_Weapon_Ammo_Slingshot_Snowball")
                        {
                            return true;
                        }
                        
                        // Scrap needs its own permission. Other missile items that pass fall
                        // through to the already-equipped check.
                        if (itemId == "Item_Material_Scrap_T01" && !CodyService.CanEquipScrap)
                        {
                            return false;
                        }
                        break;
                    
                    case EquipmentSlotType.Hat:
                        return false;
                    
                    // Armour returns from inside the switch, so it never reaches the
                    // already-equipped check.
                    case EquipmentSlotType.Armor:
                        if (isEndureItem && itemRef.Endurance <= 0)
                        {
                            return false;
                        }

                        return true;
                }

            // This is reached by main hand, by missile items other than the listed ammo, and by
            // any slot type the switch does not name.
            if (cody.CheckItemIsEquipped(itemRef))
            {
                return false;
            }
            
            return true;
        }
    }
}
