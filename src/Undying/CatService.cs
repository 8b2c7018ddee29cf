/*
 * Routes cat-related gameplay requests (placing, summoning and caging the cat, feeding, petting,
 * and tracking which level or area it is in) through public static delegate slots that another
 * system assigns. Each wrapper method forwards its arguments to the matching slot and tolerates an
 * unassigned slot. Actions then do nothing, bool queries answer false, reference queries return
 * null, and GetCatFood returns ItemInfo.Null. Two members work without a slot: InRestaurant
 * compares the current level id from LevelService with Lv_Restaurant, and GetCatWanderCenter reads
 * the GetCatSceneInfo object, falling back to the world origin when none is set.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Undying.Item;
using Undying.Service;

namespace Undying
{
    public static class CatService
    {
        /// <summary>
        /// Area groups passed to CheckCatInLevelGroup; which levels belong to each group is decided
        /// by whatever is assigned to CheckCatInLevelGroupImpl.
        /// </summary>
        public enum CatLevelGroupType
        {
            Restaurant,//餐厅区域
            Home,//家里（公寓）所有区域，包含猫笼子那，算了猫不会进楼梯
            Beach,//海滩
            Cage,//猫在笼子里
        }
        
        public static Action<Vector3> PlaceCatImpl;
        public static void PlaceCat(Vector3 pos)
        {
            PlaceCatImpl?.Invoke(pos);
        }
        
        public static Func<bool> CatFirstFeededImpl;
        public static bool CatFirstFeeded()
        {
            // The null check short-circuits, so an unassigned hook reads as false instead of
            // throwing. Every other bool query in this class follows the same pattern.
            return CatFirstFeededImpl != null && CatFirstFeededImpl();
        }
        
        
        public static Action SummonCatImpl;
        public static void SummonCat()
        {
            SummonCatImpl?.Invoke();
        }
        
        public static Func<bool> CanUseEmptyCatCageImpl;
        public static bool CanUseEmptyCatCage()
        {
            return CanUseEmptyCatCageImpl != null && CanUseEmptyCatCageImpl();
        }
        
        public static Action CatCageCatchCatImpl;
        public static void CatCageCatchCat()
        {
            CatCageCatchCatImpl?.Invoke();
        }
        
        public static Func<string, bool> CanUseFullCatCageImpl;
        public static bool CanUseFullCatCage(string sceneId)
        {
            return CanUseFullCatCageImpl != null && CanUseFullCatCageImpl(sceneId);
        }
        
        
        /// <summary>
        /// Shared static reference to the cage object with no wrapper around it. Nothing in this
        /// class assigns or clears it, so it keeps whatever value other code last stored.
        /// </summary>
        public static GameObject CatCageObject;
        
        public static Action PlacedEmptyCatCageImpl;
        public static void PlacedEmptyCatCage()
        {
            PlacedEmptyCatCageImpl?.Invoke();
        }
        
        public static Action TryFirstCatchCatImpl;
        public static void TryFirstCatchCat()
        {
            TryFirstCatchCatImpl?.Invoke();
        }
        
        public static Action<string> SetCatAtLevelImpl;
        public static void SetCatAtLevel(string levelId)
        {
            SetCatAtLevelImpl?.Invoke(levelId);
        }
        
        public const string Lv_Restaurant = "City_Restaurant_01";//猫在餐厅外面
        public const string Lv_InCage = "InCage";//猫笼子的id
        
        public static bool InRestaurant()
        {
            // Compares the player's current level, not the cat's location. It is true only when
            // LevelService reports exactly "City_Restaurant_01", using ordinal, case-sensitive
            // string equality.
            return LevelService.GetCurrentLevelId() == Lv_Restaurant;
        }
        
        public static Func<CatLevelGroupType, bool> CheckCatInLevelGroupImpl;
        public static bool CheckCatInLevelGroup(CatLevelGroupType groupType)
        {
            return CheckCatInLevelGroupImpl != null && CheckCatInLevelGroupImpl(groupType);
        }

        public static Func<string> CheckTryExitLevelImpl;
        public static string CheckTryExitLevel()
        {
            // Returns null when no hook is assigned, so callers must handle a null result.
            return CheckTryExitLevelImpl?.Invoke();
        }

        public static Action ClearSaveTargetMoveToLevelImpl;
        public static void ClearSaveTargetMoveToLevel()
        {
            ClearSaveTargetMoveToLevelImpl?.Invoke();
        }

        /// <summary>
        /// Evaluated on every read, so it always reflects whichever ICatSceneInfo is currently
        /// assigned. With GetCatSceneInfo unset, it yields (0, 0, 0).
        /// </summary>
        public static Vector3 GetCatWanderCenter
        {
            get
            {
                if (GetCatSceneInfo != null)
                    return GetCatSceneInfo.GetCatWanderCenter;
                return Vector3.zero;
            }
        }
        
        /// <summary>
        /// Scene-provided info object read by GetCatWanderCenter. Because it is a public field, any
        /// code can replace it or set it back to null.
        /// </summary>
        public static ICatSceneInfo GetCatSceneInfo;
        
        //食物相关
        public static Action<bool> SetNewFoodImpl;
        public static void SetNewFood(bool haveNewFood)
        {
            SetNewFoodImpl?.Invoke(haveNewFood);
        }
        
        public static Func<bool> CheckHaveNewFoodImpl;
        public static bool CheckHaveNewFood()
        {
            return CheckHaveNewFoodImpl != null && CheckHaveNewFoodImpl();
        }
        
        public static Action<ItemInfo> SetCatFoodImpl;
        public static void SetCatFood(ItemInfo catFood)
        {
            SetCatFoodImpl?.Invoke(catFood);
        }
        
        public static Func<ItemInfo> GetCatFoodImpl;
        public static ItemInfo GetCatFood()
        {
            // Unlike the bool wrappers, the fallback here is the ItemInfo.Null sentinel rather
            // than a language default, so callers can compare the result against it.
            return GetCatFoodImpl != null ? GetCatFoodImpl() : ItemInfo.Null;
        }

        public static Func<bool> CheckHaveFoodImpl;
        public static bool CheckHaveFood()
        {
            return CheckHaveFoodImpl != null && CheckHaveFoodImpl();
        }
        
        public static Action<bool> TryClearCatBowlImpl;
        /// <summary>
        /// closeBowl defaults to true, so a bare TryClearCatBowl() passes true to the hook.
        /// </summary>
        public static void TryClearCatBowl(bool closeBowl = true)
        {
            TryClearCatBowlImpl?.Invoke(closeBowl);
        }

        public static Action<GameObject> RegistCineMachineImpl;
        public static void RegistCineMachine(GameObject camera)
        {
            RegistCineMachineImpl?.Invoke(camera);
        }

        public static Action TouchCatAffectionImpl;
        public static void TouchCatAffection()
        {
            TouchCatAffectionImpl?.Invoke();
        }
        
        public static Func<bool> CanTouchCatPerDayImpl;
        public static bool CanTouchCatPerDay()
        {
            return CanTouchCatPerDayImpl != null && CanTouchCatPerDayImpl();
        }

        public static Func<HashSet<string>> GetCatFoodFilterImpl;
        public static HashSet<string> GetCatFoodFilter()
        {
            // Null when the hook is unassigned, so callers must check before iterating or calling
            // Contains.
            return GetCatFoodFilterImpl?.Invoke();
        }

        public static Func<bool> CheckCanReturnCatFoodImpl;
        public static bool CheckCanReturnCatFood()
        {
            return CheckCanReturnCatFoodImpl != null && CheckCanReturnCatFoodImpl();
        }

        public static Action<bool> SetCanReturnCatFoodImpl;
        public static void SetCanReturnCatFood(bool canReturn)
        {
            SetCanReturnCatFoodImpl?.Invoke(canReturn);
        }
        
        public static Func<ItemInfo, bool> CheckCatLikeEatImpl;
        public static bool CheckCatLikeEat(ItemInfo catFood)
        {
            return CheckCatLikeEatImpl != null && CheckCatLikeEatImpl(catFood);
        }
    }
}
