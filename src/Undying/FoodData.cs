using UnityEngine;

namespace Undying
{
    /// <summary>
    /// What eating one food does: its attribute changes, the bonuses and the buff it gives.
    /// </summary>
    [CreateAssetMenu(menuName = "Undying/Item/FoodData")]
    public class FoodData : ScriptableObject
    {
        public string FoodId;
        public float HP;
        public float Health;
        public float Satiety;
        public float WaterContent;
        public float FeelsTemperature;
        public float MoveSpeed;
        public float Emotion;
        public float ContructVirus;
        public float BonusHP;
        public float BonusHealth;
        public float BonusSatiety;
        public float BonusWaterContent;
        public string BufferId;
        public bool HiddenFood;
    }
}
