using System.Collections.Generic;
using UnityEngine;

namespace Undying.Item
{
    /// <summary>
    /// Food effects looked up by the food's item id.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Database/FoodDatabase")]
    public class FoodDatabase : ScriptableObject
    {
        [SerializeField] private List<FoodData> foods = new List<FoodData>();

        private Dictionary<string, FoodData> _foodDic;

        public void InitDatabase()
        {
            _foodDic = new Dictionary<string, FoodData>();
            foreach (var food in foods)
            {
                if (food != null && !string.IsNullOrEmpty(food.FoodId))
                {
                    _foodDic[food.FoodId] = food;
                }
            }
        }

        /// <summary>
        /// Null when the item is not a food.
        /// </summary>
        public FoodData GetFoodData(string itemId)
        {
            if (_foodDic == null)
            {
                InitDatabase();
            }

            return itemId != null && _foodDic.TryGetValue(itemId, out var data) ? data : null;
        }
    }
}
