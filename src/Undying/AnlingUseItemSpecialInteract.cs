/*
 * Offers the madness potion when the main player is Anling, and applies it as a timed buff.
 * CheckInteract hides it when the player cannot use items, is already mad or is weak. OnInteract
 * adds the buff and spends one potion, and reports consumed for every item id.
 */
using Undying.Buff;
using Undying.GameCharacter;
using Undying.Inventory;
using Undying.Service;

namespace Undying
{
    public class AnlingUseItemSpecialInteract : ItemInteractBase
    {
        public override (bool show, string name) CheckInteract(ItemReference itemRef)
        {
            var player = CharacterService.GetMainPlayer();
            // A main player that is not Anling never gets this option.
            if (player is IAnling anling)
            {
                if (!player.CanUseItem)
                {
                    return (false, string.Empty);
                }

                if (itemRef.ItemId == "Item_Medicine_MadnessPotion_T01")
                {
                    if (anling.IsMad || player.IsWeak)
                    {
                        return (false, string.Empty);
                    }

                    var usePrefix = Language.GetTheTranslation("UI/Inventory/Use");
                    return (true, Language.GetTheTranslation("Anling") + " " + usePrefix);
                }
            }
            return (false, string.Empty);
        }

        public override (bool show, bool consumed) OnInteract(ItemReference itemRef)
        {
            var itemId = itemRef.ItemId;
            switch (itemId)
            {
                //疯狂药剂
                case "Item_Medicine_MadnessPotion_T01":
                    // The instance from BuffService is cast to CharacterBuffBase. remainTime 7200
                    // matches two hours in the units where the delay medicine uses 3600 per hour.
                    var madnessPotionBuff = BuffService.GetBuffInstance("MadnessPotionBuff") as CharacterBuffBase;
                    madnessPotionBuff.remainTime = 7200;
                    AnlingService.AddBuff(madnessPotionBuff);
            
                    itemRef.ChangeCount(-1);
                    break;
            }

            // Returned for any item id, including ids the switch does not handle.
            return (true, true);
        }
    }
}
