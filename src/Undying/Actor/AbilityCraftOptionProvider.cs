/*
 * Supplies skill-gated craft options: GetOptions maps each config to a CraftOption whose
 * requiredSkill is cleared once CodyService reports that skill unlocked, and GetSkillIdForItem
 * finds the skill tied to a target item.
 */
using System;
using System.Linq;
using Undying.GameCharacter;
using Undying.Item;
using UnityEngine;

namespace Undying.Actor
{
    [CreateAssetMenu(menuName = "Undying/Configs/AbilityCraftOptionProvider")]
    public class AbilityCraftOptionProvider : CraftOptionProvider
    {
        [Serializable]
        public class ConfigItem
        {
            public string skillId;
            public  EmbedCraftData craftData;
        }

        [SerializeField] ConfigItem[] configs;
        [SerializeField] string gameDataId;
        public override CraftOption[] GetOptions(ICraftPlatform craftPlatform)
        {
            return configs.Select(x => new CraftOption
            {
                craftData = x.craftData,
                requiredSkill = CodyService.CheckSkillUnlocked(x.skillId) ? string.Empty : x.skillId,
            }).ToArray();
        }

        /// <summary>
        /// Scans configs in array order and returns the skill of the first one whose craft data
        /// targets the item, or an empty string if none does.
        /// </summary>
        public string GetSkillIdForItem(string itemId)
        {
            foreach (var config in configs)
            {
                if(config.craftData.TargetItemContains(itemId))
                {
                    return config.skillId;
                }
            }

            return string.Empty;
        }
    }
}
