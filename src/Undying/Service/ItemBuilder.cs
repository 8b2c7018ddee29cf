/*
 * Collects item settings through chained setters and turns them into a new ItemInfo in Build.
 * Callers set a prototype, either directly or by item id through ItemService, then count,
 * endurance, quality, time stamp and guid; each setter returns the same builder so the calls
 * chain. Build fills in defaults for values that were not set: a fresh Guid string, maximum
 * endurance and an empty property list. Clear puts every field back to its unset value so one
 * instance can be reused between builds, which ItemService.StartBuild relies on.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Undying;
using Undying.Item;

namespace Undying.Service
{
    public class ItemBuilder
    {
        private ItemData _prototype;
        private int _count;
        /// <summary>
        /// -1 marks endurance as unset; Build then uses the item's maximum endurance instead.
        /// </summary>
        private float _endurance = -1;
        private QualityType qualityType;
        private uint timeStamp;
        private string guid;


        public void Init()
        {
        }

        /// <summary>
        /// Resets every field to its unset value; without this a reused builder would carry the
        /// previous item's settings into the next Build.
        /// </summary>
        public void Clear()
        {
            _prototype = null;
            _count = 0;
            _endurance = -1;
            qualityType = QualityType.Regular;
            timeStamp = 0;
            guid = null;
        }

        public ItemBuilder SetPrototype(ItemData prototype)
        {
            _prototype = prototype;
            return this;
        }

        public ItemBuilder SetItemId(string itemId)
        {
            _prototype = ItemService.GetItemPrototypeByItemId(itemId);
            return this;
        }

        public ItemBuilder SetCount(int count)
        {
            _count = count;
            return this;
        }

        public ItemBuilder SetEndurance(float endurance)
        {
            _endurance = endurance;
            return this;
        }

        public ItemBuilder SetQualityType(QualityType qualityType)
        {
            this.qualityType = qualityType;
            return this;
        }

        public ItemBuilder SetTimeStamp(uint timeStamp)
        {
            this.timeStamp = timeStamp;
            return this;
        }

        public ItemBuilder SetGUID(string guid)
        {
            this.guid = guid;
            return this;
        }

        public ItemInfo Build()
        {
            var itemInfo = new ItemInfo();
            // Without a prototype no item id is known, so Build returns ItemInfo.Null rather than
            // a partly filled item.
            if (_prototype == null)
            {
                return ItemInfo.Null;
            }

            itemInfo.itemId = _prototype.GetItemId();

            // A null or empty guid means none was supplied, so each such build gets a new unique
            // one.
            if (string.IsNullOrEmpty(guid))
            {
                var newGuid = Guid.NewGuid();
                itemInfo.serializableGuid = newGuid.ToString();
            }
            else
            {
                itemInfo.serializableGuid = guid;
            }

            itemInfo.count = _count;
            // Max endurance is looked up for a single unit (count 1), independent of the stack
            // count set on this builder.
            var maxEndurance = ItemService.GetMaxEndurance(new ItemInfo()
                { itemId = _prototype.GetItemId(), count = 1 });
            // Supplied endurance is clamped to [0, max]: with max 100, 150 becomes 100; a negative
            // value such as the default -1 counts as unset and yields 100.
            if (_endurance >= 0)
                itemInfo.endurance = Mathf.Clamp(_endurance, 0, maxEndurance);
            else
                itemInfo.endurance = maxEndurance;
            itemInfo.qualityType = qualityType;
            itemInfo.timeStamp = timeStamp;
            itemInfo.mutableProperties = new();

            // This one item id starts with a current value of 0 and a maximum of 10, stored as
            // mutable properties.
            if (itemInfo.itemId == "Item_Tools_Toy_Robot_T01")
            {
                itemInfo.mutableProperties.Add(new PropertyData()
                    { key = ItemService.PROPERTY_Key_CurrentValue, value = 0f });
                itemInfo.mutableProperties.Add(new PropertyData()
                    { key = ItemService.PROPERTY_Key_MaxValue, value = 10f });
            }

            return itemInfo;
        }
    }
}
