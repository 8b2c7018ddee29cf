/*
 * Describes a craft recipe whose result is drawn at random from a weighted list of item materials,
 * with platform strings, up to four readable material slots, a time and two flags. Every read of
 * TargetItem draws again, and Name and Description fall back to the target item's text through
 * such a read. Power is never required, because PowerCost is always zero and ForceNeedPower is
 * always false.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Undying
{
    [Serializable]
    public class RandomItemCraftData : ICraftData
    {
        [SerializeField] private string craftId;

        [SerializeField] private string name;
        [SerializeField] private string description;
        [SerializeField] private WeightedList<ItemMaterial> targetItems;

        [SerializeField] private string[] platforms;

        [SerializeField] private ItemDescription[] mats;

        [SerializeField] private float timeConsumeMin;

        [SerializeField] private bool cooperate;
        
        [SerializeField] private bool ignoreCodyAbility;


        public string CraftId => craftId;

        /// <summary>
        /// A non-empty name is used as a localization term; otherwise the name comes from a fresh
        /// random draw, so two reads can name different items.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(name))
                    return LanguageService.GetTranslation(name);
                return Service.ItemService.GetItemName(TargetItem.Item1);
            }
        }

        /// <summary>
        /// Falls back in the same way as Name but makes its own draw, so the description need not
        /// match the name shown beside it.
        /// </summary>
        public string Description
        {
            get
            {
                if (!string.IsNullOrEmpty(description)) return LanguageService.GetTranslation(description);

                return Service.ItemService.GetItemDescription(TargetItem.Item1);
            }
        }

        /// <summary>
        /// RandomElement picks by the list's weights on every access, so a caller that needs one
        /// consistent result has to read TargetItem once and keep the tuple.
        /// </summary>
        public (string, int) TargetItem
        {
            get
            {
                var t = targetItems.RandomElement();
                return (t.ItemId, t.Count);
            }
        }

        public string[] Platforms => platforms;

        /// <summary>
        /// Uses the same indexing as the other MatN getters: entry N-1, or an empty string and zero
        /// when mats is shorter; one material, for example, leaves Mat2 empty and Mat2Num at 0.
        /// </summary>
        public string Mat1
        {
            get
            {
                if (mats.Length == 0) return String.Empty;
                return mats[0].ItemId;
            }
        }

        public int Mat1Num
        {
            get
            {
                if (mats.Length == 0) return 0;
                return mats[0].Count;
            }
        }

        public string Mat2
        {
            get
            {
                if (mats.Length <= 1) return String.Empty;
                return mats[1].ItemId;
            }
        }

        public int Mat2Num
        {
            get
            {
                if (mats.Length <= 1) return 0;
                return mats[1].Count;
            }
        }

        public string Mat3
        {
            get
            {
                if (mats.Length <= 2) return String.Empty;
                return mats[2].ItemId;
            }
        }

        public int Mat3Num
        {
            get
            {
                if (mats.Length <= 2) return 0;
                return mats[2].Count;
            }
        }

        public string Mat4
        {
            get
            {
                if (mats.Length <= 3) return String.Empty;

                return mats[3].ItemId;
            }
        }

        public int Mat4Num
        {
            get
            {
                if (mats.Length <= 3) return 0;
                return mats[3].Count;
            }
        }

        public float TimeConsumeMin => timeConsumeMin;

        public bool Cooperate => cooperate;

        public bool IgnoreCodyAbility => ignoreCodyAbility;

        public float PowerCost => 0;
        public bool ForceNeedPower => false;

        /// <summary>
        /// True when any entry in the weighted list has that item id, whatever its weight.
        /// </summary>
        public bool TargetItemContains(string itemId)
        {
            return targetItems.Any(x => x.value.itemId == itemId);
        }
    }
}
