/*
 * Describes one fixed craft recipe, serialized inline: a target item with a count, the platform
 * strings it may be crafted on, up to four readable material slots, a time and two flags. Display
 * text comes from localization terms when they are set, and otherwise from the target item's own
 * name and description in the item service. Power is never required, because PowerCost is always
 * zero and ForceNeedPower is always false.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [Serializable]
    public class EmbedCraftData : ICraftData
    {
        [SerializeField] private string craftId;
        
        [SerializeField] private string     name;

        /// <summary>
        /// Keeps values that were saved under the old field name description when the asset loads.
        /// </summary>
        [FormerlySerializedAs("description")]
        [SerializeField] private string descriptionTerm;
        /// <summary>
        /// ItemService中ItemData的Name
        /// </summary>
        [SerializeField] private ItemDescription targetItem;
        
        [SerializeField] private string[] platforms;

        /// <summary>
        /// Only the first four entries are reachable, through Mat1 to Mat4, and those getters read
        /// mats.Length, so the array must not be null.
        /// </summary>
        [SerializeField] private ItemDescription[] mats;

        [SerializeField] private float timeConsumeMin;

        [SerializeField] private bool cooperate;
        
        [SerializeField] private bool ignoreCodyAbility;
        

        public string CraftId => craftId;

        /// <summary>
        /// A non-empty name is treated as a localization term; otherwise the target item's name is
        /// looked up by its id.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(name))
                    return LanguageService.GetTranslation(name);
                return Service.ItemService.GetItemName(targetItem.ItemId);
            }
        }

        public string Description => !string.IsNullOrEmpty(descriptionTerm) ? LanguageService.GetTranslation(descriptionTerm) : Service.ItemService.GetItemDescription(targetItem.ItemId);

        public (string, int) TargetItem => (targetItem.ItemId, targetItem.Count);

        public string[] Platforms => platforms;

        /// <summary>
        /// Each MatN and MatNNum pair returns the entry at index N-1, or an empty string and zero
        /// when mats is too short; with two materials, for example, Mat3 is empty and Mat3Num is 0.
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
        /// Exact, case-sensitive string match against the single target item id.
        /// </summary>
        public bool TargetItemContains(string itemId)
        {
            return targetItem.ItemId == itemId;
        }
    }
}
