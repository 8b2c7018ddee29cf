/*
 * Passes save load and export through two delegates that other code assigns; calling either method
 * before its delegate is set throws a NullReferenceException.
 */
using System;

namespace Undying.Inventory
{
    public static class BagSaveService
    {
        // 服务接口
        public static Action<RTD_Bag, IItemContainer> LoadBagSaveImpl;
        public static Func<IItemContainer, RTD_Bag> ExportBagSaveImpl;
        
        public static void LoadBagSave(RTD_Bag savedBag, IItemContainer bag)
        {
            LoadBagSaveImpl.Invoke(savedBag, bag);
        }

        public static RTD_Bag ExportBagSave(IItemContainer bag)
        {
           return ExportBagSaveImpl.Invoke(bag);
        }
    }
}
