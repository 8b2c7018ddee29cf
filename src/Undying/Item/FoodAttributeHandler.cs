/*
 * Item property handler that turns a food item's recovery values and bonuses into a list of
 * displayable attributes. Handle looks up the food data for the item, then routes each value
 * through HandleAttribute. HandleAttribute appends an entry only when a config exists for that
 * attribute id and the value's magnitude clears the config's threshold. Base recovery values and
 * bonuses go in as separate entries, so one id can appear twice in the list.
 */
using System;
using System.Collections.Generic;
using Undying.Service;
using UnityEngine;
using Object = UnityEngine.Object;
//食物属性处理器

namespace Undying.Item
{
    [CreateAssetMenu(menuName = "Undying/Item/FoodAttributeHandler")]
    public class FoodAttributeHandler : ItemPropertyHandlerBase
    {
        /// <summary>
        /// With every threshold at zero, any nonzero value is shown, whether it is positive or
        /// negative.
        /// </summary>
        [SerializeField] private List<AttributeConfig> configs =
            new List<AttributeConfig>()
            {
                // 核心属性配置
                new AttributeConfig() { attributeId = "Hp", threshold = 0.0f },
                new AttributeConfig() { attributeId = "Health", threshold = 0.0f },
                new AttributeConfig() { attributeId = "Hunger", threshold = 0.0f },
                new AttributeConfig() { attributeId = "Thirsty", threshold = 0.0f },
                new AttributeConfig() { attributeId = "Virus", threshold = 0.0f },
                new AttributeConfig() { attributeId = "ActionValue", threshold = 0.0f },
            };


        [SerializeField] private FoodDatabase foodDatabase;


        public override void Handle(string itemId, List<ItemAttribute> attributes)
        {
            // Items that are not food leave the attribute list untouched.
            if (!ItemService.GetItemPrototypeByItemId(itemId).CheckExtType(ExtType.Food)) return;

            var foodData = foodDatabase.GetFoodData(itemId);

            if (foodData == null)
            {
                return;
            }

            // The display ids here ("Hp", "Health", "Hunger", "Thirsty", "Virus") must match
            // attributeId entries in configs; an id with no entry adds nothing.
            HandleAttribute(ItemService.GetHpRecoverValue(itemId, foodData).Item1, "Hp", attributes);
            HandleAttribute(ItemService.GetHealthRecoverValue(itemId, foodData).Item1, "Health", attributes);
            HandleAttribute(ItemService.GetHungryRecoverValue(itemId, foodData).Item1, "Hunger", attributes);
            HandleAttribute(ItemService.GetThirstyRecoverValue(itemId, foodData).Item1, "Thirsty", attributes);
            HandleAttribute(foodData.ContructVirus, "Virus", attributes);

            // Bonus entries are added after all base entries and flagged isBonus, so callers can
            // tell them apart from the base value for the same id.
            HandleAttribute(foodData.BonusHP, "Hp", attributes, true);
            HandleAttribute(foodData.BonusHealth, "Health", attributes, true);
            HandleAttribute(foodData.BonusSatiety, "Hunger", attributes, true);
            HandleAttribute(foodData.BonusWaterContent, "Thirsty", attributes, true);
        }

        private void HandleAttribute(float value, string attributeId, List<ItemAttribute> attributes,
            bool isBonus = false)
        {
            var config = configs.Find(x => x.attributeId == attributeId);
            if (config == null)
            {
                return;
            }

            // Uses the magnitude so negative effects show too: a value of -2 with threshold 0
            // gives 2 > 0 and is added, while a value of exactly 0 is never added.
            if (Mathf.Abs(value) > config.threshold)
            {
                attributes.Add(new ItemAttribute
                {
                    attributeId = attributeId,
                    value = value,
                    isBonus = isBonus,
                });
            }
        }


        [Serializable]
        public class AttributeConfig
        {
            public string attributeId; // 引用属性枚举
            public float threshold; // 显示阈值
        }
    }
}
