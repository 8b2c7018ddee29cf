/*
 * A household storage box and its slot type, where the box is either a breakable facility or a
 * fridge. Each slot holds one ItemInfo and is empty when that equals ItemInfo.Null. It also has
 * cold and lock flags, and only the lock decides availability. When isFridge is set,
 * UpdateEndurance decays edible items itself: it uses the cooling rate only when power remains,
 * the box is on and the slot is cold. Otherwise it hands the work to the base class with the
 * global rate. currentLevel drops by one per Break and the box counts as Fine while it stays above
 * zero.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Undying.Actor;
using Undying.Item;
using Undying.Service;

namespace Undying.Inventory
{
    /// <summary>
    /// Slot holding a single ItemInfo; an empty slot stores ItemInfo.Null rather than a null
    /// reference.
    /// </summary>
    [Serializable]
    public class HomeStorageBoxSlot : IItemSlot
    {
        public bool isColdSlot;
        [SerializeField] private ItemInfo item;
        public bool isLock;

        public ItemInfo Item
        {
            get { return item; }
        }

        public bool IsColdSlot
        {
            get { return isColdSlot; }
        }

        public void SetItem(ItemInfo _item)
        {
            this.item = _item;
        }

        public int GetCount()
        {
            return item.count;
        }

        public ItemInfo GetItem()
        {
            return item;
        }

        public bool IsLocked
        {
            get { return isLock; }
        }

        /// <summary>
        /// Temporary locking is never reported for this slot type; only isLock affects IsLocked and
        /// IsAvailable.
        /// </summary>
        public bool IsTempLocked
        {
            get { return false; }
        }

        #region IItemContainer

        public void SetLock(bool isLock)
        {
            this.isLock = isLock;
        }

        #endregion

        #region IItemSlot

        public string GetItemId()
        {
            return item.itemId;
        }

        /// <summary>
        /// Emptiness is value equality with ItemInfo.Null, so a slot must be reset to exactly that
        /// value to count as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return item.Equals(ItemInfo.Null);
        }

        public bool IsAvailable()
        {
            return !isLock;
        }

        public float GetEndurance()
        {
            return item.endurance;
        }

        #endregion
    }

    [Serializable]
    public class HomeStorageBox : StorageBoxBase<HomeStorageBoxSlot>, IDeviceActor
    {
        public int currentLevel = 0;

        public ItemInfo[] returnMaterialsWhenBroken;

        public string facilityNameTerm;

        public bool isFridge;

        public bool isOn;

        public float powerCostPerTick;

        /// <summary>
        /// FormerlySerializedAs lets values saved under the old field name load into this field.
        /// </summary>
        [FormerlySerializedAs("rateOfDecayInColdSlot")]
        public float rateOfDecayWhenCooling;

        public float rateOfDecayWhenNotCooling;

        #region IBreakableFacility

        #region IDeviceActor

        /// <summary>
        /// Fridges can never break; every other home box can.
        /// </summary>
        public bool Breakable
        {
            get { return !isFridge; }
        }

        public ItemInfo[] ReturnMaterialsWhenBroken
        {
            get { return returnMaterialsWhenBroken; }
        }

        #endregion

        /// <summary>
        /// Each Break lowers currentLevel by one with no lower bound, e.g. level 1 becomes 0 (not
        /// Fine), and a second Break makes it -1.
        /// </summary>
        public bool Fine
        {
            get { return currentLevel > 0; }
        }

        #region IFacility

        public string FacilityNameTerm
        {
            get { return facilityNameTerm; }
        }

        #endregion

        public void Break()
        {
            currentLevel--;
        }

        #endregion

        public override void UpdateEndurance(uint timeStamp, float globalRate)
        {
            if (isFridge)
            {
                // Only edible items decay here; non-edible items in a fridge keep their endurance.
                for (int i = 0; i < slots.Count; i++)
                {
                    HomeStorageBoxSlot itemSlot = slots[i];
                    if (!itemSlot.IsEmpty())
                    {
                        if (itemSlot.GetItem().GetPrototype().CheckExtType(ExtType.Edible))
                        {
                            // All three conditions must hold for the cooling rate: with power left
                            // and the box on, an edible item in a slot that is not cold still uses
                            // rateOfDecayWhenNotCooling.
                            var rate = ElectricityService.RemainPower > 0f &&
                                       isOn &&
                                       itemSlot.IsColdSlot
                                ? rateOfDecayWhenCooling
                                : rateOfDecayWhenNotCooling;
                            itemSlot.SetItem(FreshnessService.UpdateFoodDecay(itemSlot.GetItem(), timeStamp, rate));
                            slots[i] = itemSlot;
                        }
                    }
                }
            }
            else
            {
                // A non-fridge box decays edible items at the caller's globalRate, like any
                // storage box.
                base.UpdateEndurance(timeStamp, globalRate);
            }
        }

        /// <summary>
        /// Takes cost from the first slot with this item id whose endurance is strictly greater
        /// than cost; endurance 5 with cost 5 does not qualify and the search moves on. Returns
        /// false if no slot qualifies.
        /// </summary>
        public bool TryCostEndurence(string itemId, float cost)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                HomeStorageBoxSlot itemSlot = slots[i];
                if (itemSlot.GetItemId() == itemId)
                {
                    ItemInfo item = itemSlot.Item;
                    if (item.endurance > cost)
                    {
                        item.SetEndurance(item.endurance - cost);
                        itemSlot.SetItem(item);
                        return true;
                    }
                }
                slots[i] = itemSlot;
            }
            return false;
        }

        /// <summary>
        /// Returns the item in the first slot whose id matches, or ItemInfo.Null when none does.
        /// </summary>
        public ItemInfo GetItemInfo(string itemId)
        {
            for (int i = 0; i < slots.Count; i++)
            {
                HomeStorageBoxSlot itemSlot = this.slots[i];
                if (itemSlot.GetItemId() == itemId)
                {
                    return itemSlot.Item;
                }
            }
            return ItemInfo.Null;
        }

        /// <summary>
        /// A box that is off draws no power, whatever powerCostPerTick is set to.
        /// </summary>
        public float PowerCostPerTick
        {
            get { return isOn ? powerCostPerTick : 0; }
        }
    }
}
