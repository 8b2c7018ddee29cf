/*
 * Defines the kinds of objective the tracking system can hold and how each one renders its HUD
 * title and checklist. TrackingBase supplies an empty title and description, plus the completed
 * and canceled flags set by OnComplete and OnCancel. Most subclasses build the description from
 * item requirements, printing each item's name with its held and required counts, bold, and
 * colored once the held count reaches the requirement. The upgrade and craft tracks read their
 * requirements from the singleton databases on every call, so the checklist follows the current
 * data instead of a snapshot.
 */
using System.Collections.Generic;
using System.Text;
using Undying.GameCharacter;
using Undying.Item;
using Undying.Service;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    /// <summary>
    /// Subclasses override only what they display; a subclass that overrides nothing shows an empty
    /// title and an empty description.
    /// </summary>
    public abstract class TrackingBase
    {
        public bool completed;
        public bool canceled;
        public virtual string GetTrackTitle()
        {
            return string.Empty;
        }
        public virtual string GetTrackDescription()
        {
            return string.Empty;
        }

        /// <summary>
        /// These flags are only ever set to true here; nothing shown resets them, so a track object
        /// once completed or canceled stays marked that way.
        /// </summary>
        public virtual void OnComplete()
        {
            completed = true;
        }
        
        public virtual void OnCancel()
        {
             canceled = true;
        }
    }
    [System.Serializable]
    public class GeneralTracking : TrackingBase
    {
        public string title;
        public string reason;

        public List<ItemMaterial> trackItems = new List<ItemMaterial>();
        
        /// <summary>
        /// The title is resolved through ItemService.GetItemName, so it is expected to be an item
        /// id; only the title is overridden, and the description stays the base empty string.
        /// </summary>
        public override string GetTrackTitle()
        {
            return ItemService.GetItemName(title);
        }
    }


    [System.Serializable]
    public class EnhanceTracking : TrackingBase
    {
        public string title;
        public string reason;

        public List<ItemMaterial> trackItems = new List<ItemMaterial>();
        
        private StringBuilder _str;
        /// <summary>
        /// Created on first use and then reused; each GetTrackDescription call clears it first, so
        /// text from earlier calls never carries over.
        /// </summary>
        private StringBuilder StrBuilder
        {
            get
            {
                if (_str == null)
                {
                    _str = new StringBuilder();
                }
                return _str;
            }
        }
        public override string GetTrackTitle()
        {
            return ItemService.GetItemName(title);
        }
        public override string GetTrackDescription()
        {
            StrBuilder.Clear();
            foreach (var item in trackItems)
            {
                // The level is read for each item; in either AnLing house level the count query
                // gets AnLing_House_L1 as its only extra argument, so both floors count against
                // the same scope.
                var level = LevelService.GetCurrentLevelId();
                int heldCount = 0;
                if (level == "AnLing_House_L1" || level == "AnLing_House_L2")
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId, new string[]{ "AnLing_House_L1"});
                }
                else
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId);
                }
                StrBuilder.Append(ItemService.GetItemName(item.itemId));
                // Holding 2 of a required 5 gives "   <b>2/5</b>"; holding 5 or more gives the
                // same text wrapped in a color tag.
                StrBuilder.Append(heldCount >= item.count ? $"   <color=#70AD47><b>{heldCount}/{item.count}</b></color>" : $"   <b>{heldCount}/{item.count}</b>");
                StrBuilder.Append("\n");
            }
            return StrBuilder.ToString();
        }
    }

    [System.Serializable]
    public class SkillTracking : TrackingBase
    {
        /// <summary>
        /// FormerlySerializedAs lets data stored under the field name "reason" load into skillId.
        /// </summary>
        [FormerlySerializedAs("reason")] public string skillId;
        
        
        private StringBuilder _str;
        private StringBuilder StrBuilder
        {
            get
            {
                if (_str == null)
                {
                    _str = new StringBuilder();
                }
                return _str;
            }
        }
        public override string GetTrackTitle()
        {
             return LanguageService.GetTranslation(skillId);
        }
        public override string GetTrackDescription()
        {
            StrBuilder.Clear();
            // Each condition description from the skill becomes one line, in the order CodyService
            // returns them.
            var conditions = CodyService.GetSkill(skillId).GetConditionDescriptions();
            foreach (var item in conditions)
            {
                StrBuilder.Append(item);
                StrBuilder.Append("\n");
            }

            return StrBuilder.ToString();
        }
    }
    
    [System.Serializable]
    public class UpgradeTracking : TrackingBase
    {
        public string PlatformId => platformId;
        [SerializeField]
        private string platformId;
        private StringBuilder _str;
        [SerializeField]
        private ConsumeItemData[] items;
        
        /// <summary>
        /// Looks the platform up in the database on every read instead of caching it, so
        /// GetTrackingItems and the title always use current data.
        /// </summary>
        private CraftPlatformData _data => SingletonData.CraftPlatformDatabase.GetData(PlatformId);
        private StringBuilder StrBuilder
        {
            get
            {
                if (_str == null)
                {
                    _str = new StringBuilder();
                }
                return _str;
            }
        }

        public UpgradeTracking(string platId, ConsumeItemData[] items = null)
        {
            platformId = platId;
            this.items = items;
        }

        public override string GetTrackTitle()
        {
            var data = SingletonData.CraftPlatformDatabase.GetData(PlatformId);
            // When the platform has no database row, the raw PlatformId is passed to the
            // translator instead of the row's _Name.
            return data != null ? LanguageService.GetTranslation(data._Name) : LanguageService.GetTranslation(PlatformId);
        }

        public override string GetTrackDescription()
        {
            StrBuilder.Clear();
            var materials = GetTrackingItems();
            // GetTrackingItems returns null when there is neither a database row nor constructor
            // items, and in that case the description is empty.
            if (materials == null)
            {
                return string.Empty;
            }

            foreach (var item in materials)
            {
                var level = LevelService.GetCurrentLevelId();
                int heldCount = 0;
                if (level == "AnLing_House_L1" || level == "AnLing_House_L2")
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId, new string[]{ "AnLing_House_L1"});
                }
                else
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId);
                }
                StrBuilder.Append(ItemService.GetItemName(item.itemId));
                StrBuilder.Append(heldCount >= item.count ? $"   <color=#70AD47><b>{heldCount}/{item.count}</b></color>" : $"   <b>{heldCount}/{item.count}</b>");
                StrBuilder.Append("\n");
            }
            return StrBuilder.ToString();
        }

        public ItemMaterial[] GetTrackingItems()
        {
            // Database materials take precedence; the items passed to the constructor are used
            // only when PlatformId has no row.
            if (_data != null)
            {
                return _data.GetUpgradeMaterials();
            }

            if (items != null)
            {
                var result = new List<ItemMaterial>();
                for (int i = 0; i < items.Length; i++)
                {
                    // Each ConsumeItemData becomes an ItemMaterial whose count is consumeCount, so
                    // an entry consuming 3 yields a requirement of 3.
                    result.Add(new ItemMaterial(items[i].itemId, items[i].consumeCount));
                }

                return result.ToArray();
            }

            return null;
        }
    }

    [System.Serializable]
    public class StorageUpgradeTracking : TrackingBase
    {
        public string PlatformId => platformId;
        [SerializeField]
        private string platformId;
        private StringBuilder _str;
        [SerializeField]
        private ConsumeItemData[] items;
        private CraftPlatformData _data => SingletonData.CraftPlatformDatabase.GetData(PlatformId);

        private StringBuilder StrBuilder
        {
            get
            {
                if (_str == null)
                {
                    _str = new StringBuilder();
                }

                return _str;
            }
        }

        public StorageUpgradeTracking(string platId, ConsumeItemData[] items = null)
        {
            platformId = platId;
            this.items = items;
        }
        public override string GetTrackTitle()
        {
            var data = SingletonData.CraftPlatformDatabase.GetData(PlatformId);
            // Unlike UpgradeTracking, the fallback returns PlatformId untranslated.
            return data != null ? LanguageService.GetTranslation(data._Name) : PlatformId;
        }
        public override string GetTrackDescription()
        {
            StrBuilder.Clear();
            var materials = GetTrackingItems();
            if (materials == null)
            {
                return string.Empty;
            }

            foreach (var item in materials)
            {
                var level = LevelService.GetCurrentLevelId();
                int heldCount = 0;
                if (level == "AnLing_House_L1" || level == "AnLing_House_L2")
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId, new string[]{ "AnLing_House_L1"});
                }
                else
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId);
                }
                StrBuilder.Append(ItemService.GetItemName(item.itemId));
                StrBuilder.Append(heldCount >= item.count ? $"   <color=#70AD47><b>{heldCount}/{item.count}</b></color>" : $"   <b>{heldCount}/{item.count}</b>");
                StrBuilder.Append("\n");
            }
            return StrBuilder.ToString();
        }
        /// <summary>
        /// Uses the same precedence as UpgradeTracking: the database row first, then the
        /// constructor items, otherwise null.
        /// </summary>
        public ItemMaterial[] GetTrackingItems()
        {
            if (_data != null)
            {
                return _data.GetUpgradeMaterials();
            }

            if (items != null)
            {
                var result = new List<ItemMaterial>();
                for (int i = 0; i < items.Length; i++)
                {
                    result.Add(new ItemMaterial(items[i].itemId, items[i].consumeCount));
                }

                return result.ToArray();
            }

            return null;
        }
    }
    [System.Serializable]
    public class PlatformUpgradeOptionTracking : TrackingBase
    {
    }
    [System.Serializable]
    public class CraftTracking : TrackingBase
    {
        public string ItemId => itemId;
        [SerializeField]
        private string itemId;
        private StringBuilder _str;
        public CraftTracking(string itemId)
        {
            this.itemId = itemId;
        }

        private StringBuilder StrBuilder
        {
            get
            {
                if (_str == null)
                {
                    _str = new StringBuilder();
                }

                return _str;
            }
        }
        public override string GetTrackTitle()
        {
            return ItemService.GetItemName(this.ItemId);
        }
        public override string GetTrackDescription()
        {
            StrBuilder.Clear();
            var materials = GetTrackingItems();
            if (materials == null)
            {
                return string.Empty;
            }

            foreach (var item in materials)
            {
                var level = LevelService.GetCurrentLevelId();
                int heldCount = 0;
                if (level == "AnLing_House_L1" || level == "AnLing_House_L2")
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId, new string[]{ "AnLing_House_L1"});
                }
                else
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId);
                }
                StrBuilder.Append(ItemService.GetItemName(item.itemId));
                StrBuilder.Append(heldCount >= item.count ? $"   <color=#70AD47><b>{heldCount}/{item.count}</b></color>" : $"   <b>{heldCount}/{item.count}</b>");
                StrBuilder.Append("\n");
            }
            return StrBuilder.ToString();
        }
        public ItemMaterial[] GetTrackingItems()
        {
            // Up to four material slots are read in order, and slots with empty names are skipped:
            // with Mat1 and Mat3 set and Mat2 empty, the result holds Mat1 and then Mat3.
            var data = SingletonData.CraftDatabase.GetCraftDataByItemId(this.ItemId);
            if (data != null)
            {
                var result = new List<ItemMaterial>();
                if (!string.IsNullOrEmpty(data.Mat1))
                {
                    result.Add(new ItemMaterial(data.Mat1, data.Mat1Num));
                }

                if (!string.IsNullOrEmpty(data.Mat2))
                {
                    result.Add(new ItemMaterial(data.Mat2, data.Mat2Num));
                }

                if (!string.IsNullOrEmpty(data.Mat3))
                {
                    result.Add(new ItemMaterial(data.Mat3, data.Mat3Num));
                }
                
                if (!string.IsNullOrEmpty(data.Mat4))
                {
                    result.Add(new ItemMaterial(data.Mat4, data.Mat4Num));
                }

                return result.ToArray();
            }
            else
            {
                // An item without a craft row yields an empty array rather than null, so the
                // description loop appends nothing.
                return System.Array.Empty<ItemMaterial>();
            }
        }
    }

    [System.Serializable]
    public class PlayerCarTracking : TrackingBase
    {
        public string ItemId => itemId;
        [SerializeField]
        private string itemId;

        private StringBuilder _str;
        [SerializeField]
        private List<ItemInfo> items;
        [SerializeField]
        private string title;
        public List<ItemInfo> Items => items;
        public string Title => title;
        /// <summary>
        /// The list is stored by reference rather than copied, so later changes made to it by the
        /// caller appear in this track's checklist.
        /// </summary>
        public PlayerCarTracking(List<ItemInfo> items, string title)
        {
            this.items = items;
            this.title = title;
        }
        private StringBuilder StrBuilder
        {
            get
            {
                if (_str == null)
                {
                    _str = new StringBuilder();
                }
                return _str;
            }
        }
        public override string GetTrackTitle()
        {
            return LanguageService.GetTranslation(title);
        }
        public override string GetTrackDescription()
        {
            StrBuilder.Clear();
            var materials = GetTrackingItems();
            foreach (var item in materials)
            {
                var level = LevelService.GetCurrentLevelId();
                int heldCount = 0;
                if (level == "AnLing_House_L1" || level == "AnLing_House_L2")
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId, new string[]{ "AnLing_House_L1"});
                }
                else
                {
                    heldCount = InventoryService.GetInventoryItemCount(item.itemId);
                }
                StrBuilder.Append(ItemService.GetItemName(item.itemId));
                StrBuilder.Append(heldCount >= item.count ? $"   <color=#70AD47><b>{heldCount}/{item.count}</b></color>" : $"   <b>{heldCount}/{item.count}</b>");
                StrBuilder.Append("\n");
            }
            return StrBuilder.ToString();
        }
        /// <summary>
        /// Builds a new array on every call, copying itemId and count from each ItemInfo in list
        /// order.
        /// </summary>
        public ItemMaterial[] GetTrackingItems()
        {
            var result = new List<ItemMaterial>();
            for (int i = 0; i < this.Items.Count; i++)
            {
                result.Add(new ItemMaterial(this.Items[i].itemId, this.Items[i].count));
            }
            return result.ToArray();
        }
    }

    [System.Serializable]
    public class MendTracking : TrackingBase
    {
        public string title;
        public string subtitle;
        public string reason;
        /// <summary>
        /// Always returns an empty array, and the class overrides neither title nor description.
        /// </summary>
        public ItemMaterial[] GetTrackingItems()
        {
            return System.Array.Empty<ItemMaterial>();
        }
    }
}
