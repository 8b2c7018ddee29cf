/*
 * Wraps craft data as a selectable option, forwarding recipe fields and adding display text.
 */
using Undying.Service;
namespace Undying
{
    public class CraftOption : ICraftOption
    {
        public ICraftData craftData;
        public string requiredSkill;
        public int requiredLevel;
        public string RecipeId => craftData.CraftId;
        public int RequiredLevel => requiredLevel;
        /// <summary>
        /// Falls back to the target item's name when the data name is empty, and appends the yield
        /// when more than one item is made. Example: name Bandage with count 3 gives "Bandage  +3".
        /// </summary>
        public string GetTitle()
        {
            string text = craftData.Name;
            if (string.IsNullOrEmpty(text))
            {
                text = ItemService.GetItemName(TargetItem.Item1);
            }
            if (TargetItem.Item2 > 1)
            {
                text += $"  +{TargetItem.Item2}";
            }
            return text;
        }
        public string GetDescription()
        {
            string text = craftData.Description;
            // Only this recipe's description is treated as a format string, filled with the
            // antidote config's health limit increase.
            if (craftData.CraftId == "Craft_RandomItem_Antidote")
            {
                text = string.Format(text, SingletonData.MedicineAntidoteConfigAsset.IncreaseHpLimit);
            }
            return text;
        }
        public (string, int) TargetItem => craftData.TargetItem;
        public string Mat1 => craftData.Mat1;
        public int Mat1Num => craftData.Mat1Num;
        public string Mat2 => craftData.Mat2;
        public int Mat2Num => craftData.Mat2Num;
        public string Mat3 => craftData.Mat3;
        public int Mat3Num => craftData.Mat3Num;
        public bool ForceNeedPower => craftData.ForceNeedPower;
        public bool Cooperate => craftData.Cooperate;
        /// <summary>
        /// Options built from this class are never one-off, never plants, and use the default time
        /// factor.
        /// </summary>
        public bool OnlyOne => false;
        public UseTimeFactor TimeFactor => UseTimeFactor.Default;
        public bool IsPlant => false;
    }
}
