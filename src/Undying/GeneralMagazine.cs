/*
 * Tracks a weapon's loaded ammunition as a "BulletCount" mutable property on the weapon's item, so
 * the count is stored with the item and not in this component. Init must bind the weapon before
 * any property or method is used, because every one of them reads through it. Reload pulls ammo
 * items from the common inventory. CostBullet and CostItemBullet subtract rounds, and ClearBullet
 * sets the count to zero. ReturnBullets turns loaded rounds back into whole ammo items, then
 * clears the magazine. Capacity and rounds per item are chosen by item id, and the ammo item id
 * comes from the weapon database.
 */
using UnityEngine;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public class GeneralMagazine : MonoBehaviour
    {
        private ItemBoundWeaponBehaviour _weapon;

        public bool IsEmpty => BulletCount == 0;
        /// <summary>
        /// Read live from the item on every access, so it reflects changes made to the item
        /// elsewhere; a missing property counts as 0.
        /// </summary>
        public int BulletCount => GetItemBulletCount(_weapon.ItemRef.GetItemInfo());
        public bool IsFull => BulletCount == Capacity;
        public int Capacity => GetMagazineCapacity(_weapon.ItemRef.ItemId);
        /// <summary>
        /// Unknown item ids fall back to 7, the same capacity as the handgun entry.
        /// </summary>
        public static int GetMagazineCapacity(string itemId)
        {
            switch (itemId)
            {
                case "Item_Weapon_Melee_Chainsaw_T01":
                    return 40;
                case "Item_Weapon_Range_Handgun_T01":
                    return 7;
                case "Item_Weapon_Range_Shotgun_T01":
                    return 4;
                default:
                    return 7;
            }
        }
        public string BulletItemId => GetItemBulletItemId(_weapon.Item);

        public void Init(ItemBoundWeaponBehaviour weapon)
        {
            _weapon = weapon;
        }

        public static int GetItemBulletCount(ItemInfo item)
        {
            // An item that has never been reloaded has no BulletCount property, and that is
            // treated as an empty magazine.
            if (item.GetMutablePropertyValue("BulletCount") == null) return 0;
            return item.GetMutablePropertyValue("BulletCount").AsInt();
        }
        
        public static string GetItemBulletItemId(ItemInfo item)
        {
            // Returns null when the weapon has no database entry; BulletItemId then passes that
            // null on to the inventory calls in Reload and ReturnBullets.
            WeaponData data = SingletonData.WeaponDatabase.GetWeaponData(item.itemId);
            if (data == null)
                return null;
            return data.BulletId;
        }

        public void Reload()
        {
            if (!_weapon.ItemRef.IsValid())
            {
                return;
            }
            string bulletItemId = BulletItemId;
            int canProvideCount = InventoryService.CommonInventory.GetCanProvideCount(bulletItemId);
            
            ItemInfo weaponItemInfo = _weapon.ItemRef.GetItemInfo();
            // Creates the property with 0 on the first reload, so that the read below can succeed.
            if (!_weapon.ItemRef.TryGetMutablePropertyValue("BulletCount", out _))
            {
                _weapon.ItemRef.SetMutablePropertyValue("BulletCount",0);
            }
            if (!_weapon.ItemRef.TryGetMutablePropertyValue("BulletCount", out var property))
            {
                return;
            }
            var bulletCount = property.AsInt();
            var countPerItem = GetBulletCountPerItem(weaponItemInfo.itemId);
            // The number of ammo items to take is the missing rounds, rounded up to whole items
            // and capped by what the inventory can give. For example, a chainsaw holding 25 of 40
            // at 10 rounds per item takes ceil(15/10) = 2 items. That adds 20 rounds, and the
            // clamp below cuts the total to 40. A handgun holding 3 of 7 takes 4 items.
            int reloadCount = Mathf.Min(canProvideCount, Mathf.CeilToInt((float)(Capacity - bulletCount) / countPerItem));
            if (reloadCount > 0)
            {
                InventoryService.CommonInventory.TryProvideItem(bulletItemId, reloadCount,out ItemInfo _);
                int addBulletCount = countPerItem * reloadCount;
                _weapon.ItemRef.SetMutablePropertyValue("BulletCount", Mathf.Clamp(bulletCount + addBulletCount, 0, Capacity));
            }
        }

        public void CostBullet()
        {
            // No rounds are spent while the game is in the DatePlot state.
            if (GameStateService.CurrentGameState == GameState.DatePlot)
            {
                return;
            }
            
            if (!_weapon.ItemRef.IsValid())
            {
                return;
            }
            
            CostItemBullet(this._weapon.ItemRef.GetItemInfo());
        }

        public static void CostItemBullet(ItemInfo item, int count = 1)
        {
            // Static, so it works on any item's info and not only the bound weapon. The count is
            // capped at what is loaded: a request for 5 with 3 loaded leaves 0.
            var property = item.GetMutablePropertyValue("BulletCount");
            if (property == null)
            {
                return;
            }
            int bulletCount = property.AsInt();
            if (bulletCount > 0)
            {
                count=Mathf.Min(count, bulletCount);
                item.SetMutablePropertyValue("BulletCount", property.AsInt() - count);
                // Fires only when rounds were actually removed, so an empty or never-reloaded
                // weapon raises no Bag_Dirty event.
                EventService.Trigger("Bag_Dirty");
            }
        }

        public void ClearBullet()
        {
            if (GameStateService.CurrentGameState == GameState.DatePlot)
            {
                return;
            }

            if (!_weapon.ItemRef.IsValid())
            {
                return;
            }
            
            ItemInfo item = _weapon.ItemRef.GetItemInfo();
            var property = item.GetMutablePropertyValue("BulletCount");
            if (property == null)
            {
                return;
            }
            // Writes only when the count is above zero, so an already empty magazine is left
            // untouched.
            if (property.AsInt() > 0)
            {
                item.SetMutablePropertyValue("BulletCount", 0);
            }
        }
        
        private int GetBulletCountPerItem()
        {
            return GetBulletCountPerItem(_weapon.Item.itemId);
        }

        /// <summary>
        /// Only the chainsaw turns one ammo item into several rounds, with the count read from its
        /// config asset. Every other weapon uses one round per item.
        /// </summary>
        private static int GetBulletCountPerItem(string itemId)
        {
            switch (itemId)
            {
                case "Item_Weapon_Melee_Chainsaw_T01":
                    return SingletonData.ChainsawWeaponConfigAsset.Config.bulletCountPerGas;
                default:
                    return 1;
            }
        }
        
        public void ReturnBullets()
        {
            int countPerItem = GetBulletCountPerItem();

            // Integer division keeps only whole ammo items. For example, 25 rounds at 10 per item
            // returns 2 items.
            int countOfItem = BulletCount / countPerItem;
            
            if (countOfItem > 0)
            {
                var item = ItemService.CreateItemInfo(BulletItemId, countOfItem);

                // If the team inventory refuses the item, it is dropped at a random spot around
                // the main player's position.
                if (!InventoryService.TryReceiveTeamItem(item))
                {
                    ItemService.DropItemAtCircleRandom(item, CharacterService.MainPlayerPosition, 1);
                }
            }

            // Runs even when no whole item was returned, so rounds that don't add up to a full
            // item are discarded.
            ClearBullet();
        }
    }
}
