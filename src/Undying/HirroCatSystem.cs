/*
 * Runs the cat, storing all of its persistent state in GameWorldBase.Instance.CatSave through the
 * save_ properties. OnLoad plugs this instance's methods into CatService delegate slots, and
 * OnStartRunning takes the scene's CatSceneInfo from CatService and spawns the cat where the save
 * says it belongs. Every sixty ticks, once the saved timestamp has passed, the cat may wander to
 * another level in its group. On sleep, the food in the bowl is checked against randomly rolled,
 * saved food preferences to choose a reward item, which is dropped the next time the cat spawns.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Undying.World;
using Cinemachine;
using UnityEngine.AI;
using Undying.GameCharacter;
using Undying.GameCharacter.Performance;
using Undying.Item;
using Undying.GameData;
using System;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/HirroCatSystem")]
    public class HirroCatSystem : GameSystemBase
    {
        /// <summary>
        /// 好感度
        /// </summary>
        [SerializeField] float touchCatAffection = 5;
        /// <summary>
        /// 貓貓 預製物
        /// </summary>
        [SerializeField] AssetReferenceGameObject prefabCatRef;

        /// <summary>
        /// 餵食之前的 任務 ID
        /// </summary>
        [SerializeField] string taskId_feedHirro;
        /// <summary>
        /// Story task that must be passed before CanUseEmptyCatCage allows the empty cage.
        /// </summary>
        [SerializeField] string taskId_canPutCage;
        /// <summary>
        /// Scene ids where CanUseFullCatCage returns true; matching is exact, and an empty array
        /// allows no scene.
        /// </summary>
        [SerializeField] string[] sceneCanReleaseCats;

        /// <summary>
        /// 當前的 貓貓
        /// </summary>
        CatBehaviour currentCat;
        /// <summary>
        /// 當前的 貓貓場景資訊
        /// </summary>
        CatSceneInfo catSceneInfo;

        /// <summary>
        /// Level the cat has chosen to leave for; null or empty means no move is pending.
        /// TryCreateCatAtSceneLoad consumes it.
        /// </summary>
        private string save_targetMoveToLevel
        {
            get => GameWorldBase.Instance.CatSave.tempMoveToLevel;
            set => GameWorldBase.Instance.CatSave.tempMoveToLevel = value;
        }

        private bool save_CanTouchCatPerDay
        {
            get => GameWorldBase.Instance.CatSave.canTouchCatPerDay;
            set => GameWorldBase.Instance.CatSave.canTouchCatPerDay = value;
        }

        private bool save_firstPicked
        {
            get => GameWorldBase.Instance.CatSave.firstPicked;
            set => GameWorldBase.Instance.CatSave.firstPicked = value;
        }

        /// <summary>
        /// Creates and stores the set on first access, so callers never receive null.
        /// </summary>
        private HashSet<string> save_foodRecipes
        {
            get
            {
                if (GameWorldBase.Instance.CatSave.foodRecipes == null)
                {
                    GameWorldBase.Instance.CatSave.foodRecipes = new HashSet<string>();
                }

                return GameWorldBase.Instance.CatSave.foodRecipes;
            }
        }
        
        private ItemInfo save_catFood
        {
            get
            {
                var cat = GameWorldBase.Instance.CatSave;
                // Rebuilds a fresh ItemInfo from the three saved fields on every read.
                return ItemService.CreateItemInfo(cat.catFoodItemId, cat.catFoodCount
                                                    , cat.catFoodFresh);
            }
            set
            {
                var cat = GameWorldBase.Instance.CatSave;
                if (!value.Equals(ItemInfo.Null))
                {
                    cat.catFoodItemId = value.itemId;
                    // Endurance is narrowed to int for storage.
                    cat.catFoodCount = value.count;
                    // The cast truncates toward zero, so an endurance of 3.7 is saved as 3.
                    cat.catFoodFresh = (int)value.endurance;
                }
                else
                {
                    // Assigning ItemInfo.Null clears the id and zeroes count and freshness;
                    // save_haveCatFood then reports false.
                    cat.catFoodItemId = null;
                    cat.catFoodFresh = cat.catFoodCount = default(int);

                }
            }
        }

        private bool save_haveCatFood
        {
            get
            {
                // Food counts as present only when an item id is saved; count and freshness are
                // ignored.
                return !string.IsNullOrEmpty(GameWorldBase.Instance.CatSave.catFoodItemId);
            }
        }

        private bool save_canReturnCatFood
        {
            get => GameWorldBase.Instance.CatSave.canReturnCatFood;
            set => GameWorldBase.Instance.CatSave.canReturnCatFood = value;
        }

        /// <summary>
        /// Groups of levels the cat wanders between; lookups use the first group that lists the
        /// saved level.
        /// </summary>
        [SerializeField] CatLevelGroups[] _catLevelGroups;

        protected override void OnLoad()
        {
            EventService.Register(GameEvents.Sleep, OnSleep);
            RegistService();

            // filter_allFood is a HashSet, so repeated loads add no duplicates.
            SetAllFoodFilter();
        }

        protected override void OnStartRunning()
        {
            var gameSystem = GameWorldBase.Instance;
            // The new-food flag is reset every time the system starts running, before any spawn.
            gameSystem.CatSave.haveNewFoodInBowl = false;

            // The short circuit attempts a spawn only once scene info has been registered, and
            // registers the cat's animator only when a cat was actually spawned.
            if (TryRegistCatSceneInfo() && TryCreateCatAtSceneLoad())
            {
                catSceneInfo.RegistCatPerform(currentCat.GetAnimator);
            }

            // Called only to roll and save the food preferences if none are saved yet; the
            // returned set is discarded.
            GetCatFoodSetSave();
        }

        /// <summary>
        /// 觸發 貓貓 改變等級
        /// </summary>
        [SerializeField] Vector2 _changeSceneIntervalHours;

        protected override void OnUpdatePerSixtyTick()
        {
            // Guards the CatSave reads that follow.
            if (GameWorldBase.Instance == null)
            {
                return;
            }

            OnUpdate_CatChangeLevel();
        }

        protected override void OnUnload()
        {
            currentCat = null;
            catSceneInfo = null;
            // Clearing this slot makes the next scene supply its own CatSceneInfo before the cat
            // can be spawned there.
            CatService.GetCatSceneInfo = null;

            EventService.UnRegister(GameEvents.Sleep, OnSleep);

            DebugCurrentSave_CatFood.Clear();
        }

        private void RegistService()
        {
            // Each CatService slot is reassigned on every load, so the most recently loaded
            // instance handles all calls.
            CatService.PlaceCatImpl = PlaceCat;
            CatService.CatFirstFeededImpl = CatFirstFeeded;
            CatService.SummonCatImpl = SummonCat;
            CatService.CanUseEmptyCatCageImpl = CanUseEmptyCatCage;
            CatService.CanUseFullCatCageImpl = CanUseFullCatCage;
            CatService.PlacedEmptyCatCageImpl = PlacedEmptyCatCage;
            CatService.TryFirstCatchCatImpl = TryFirstCatchCat;
            CatService.SetCatAtLevelImpl = SetCatAtLevel;
            CatService.CheckCatInLevelGroupImpl = CheckCatAtLevelGroup;
            CatService.CheckTryExitLevelImpl = CheckTryExitLevel;
            CatService.ClearSaveTargetMoveToLevelImpl = ClearSaveTargetMoveToLevel;
            CatService.SetNewFoodImpl = SetNewFood;
            CatService.CheckHaveNewFoodImpl = CheckHaveNewFood;
            CatService.TryClearCatBowlImpl = TryClearCatBowl;
            CatService.RegistCineMachineImpl = RegistCineMachine;
            CatService.TouchCatAffectionImpl = TouchCatAffection;
            CatService.CanTouchCatPerDayImpl = CanTouchCatPerDay;
            CatService.GetCatFoodFilterImpl = GetCatFoodFilter;
            CatService.SetCatFoodImpl = SetCatFood;
            CatService.GetCatFoodImpl = GetCatFood;
            CatService.CheckHaveFoodImpl = CheckHaveFood;
            CatService.CheckCanReturnCatFoodImpl = CheckCanReturnCatFood;
            CatService.SetCanReturnCatFoodImpl = SetCanReurnCatFood;
            CatService.CheckCatLikeEatImpl = CheckCatLikeEat;
        }

        private void OnSleep(object[] args)
        {
            // Sleeping grants one new touch for the day and then decides the bowl's reward.
            save_CanTouchCatPerDay = true;
            RefreshSleepReward();
        }
        
        private bool CanUseEmptyCatCage()
        {
            return StorylineService.CheckTaskPassed(taskId_canPutCage, false);
        }

        private bool CanUseFullCatCage(string sceneId)
        {
            for (int i = 0; i < sceneCanReleaseCats.Length; i++)
            {
                if (sceneId == sceneCanReleaseCats[i])
                {
                    return true;
                }
            }
            return false;
        }

        private void PlacedEmptyCatCage()
        {
            if (currentCat != null)
            {
                // Fires the custom bubble talk only when a cat is spawned in the current scene.
                DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnTriggerCustomEvent, "CallCatComeCage");
            }
        }

        [SerializeField] YarnProgram placeCage_yarnProgram;
        [SerializeField] string placeCage_yarnNode;
        [SerializeField] bool DebugCreateCat;
        private void TryFirstCatchCat()
        {
            // Runs only until the first pick has been recorded. If no PerformanceSystem exists,
            // nothing is queued and the flag stays false, so a later call tries again.
            if (!save_firstPicked)
            {
                GameCharacter.Performance.CustomPerformance performance = new GameCharacter.Performance.CustomPerformance(() =>
                {
                    GameUI.Instance.Dialog.Show("Dialog_YarnConversation")
                    .SendData(new object[] { placeCage_yarnProgram
                                            , placeCage_yarnNode});
                    // The flag is set when the performance starts, that is, when the dialog opens.
                    save_firstPicked = true;
                },
                () =>
                {
                    // The performance completes once the conversation dialog is no longer shown.
                    return !GameUI.Instance.Dialog.IsShow("Dialog_YarnConversation");
                });

                if (PerformanceSystem.Instance != null)
                {
                    PerformanceSystem.Instance.AddPerformanceToQueue(performance);
                }
            }
           
        }
        
        private bool CatFirstFeeded()
        {
            return StorylineService.CheckTaskPassed(taskId_feedHirro, false);
        }

        

        private void ClearSaveTargetMoveToLevel()
        {
            save_targetMoveToLevel = null;
        }

        /// <summary>
        /// 場景讀取時，生成 貓貓 任何地方
        /// </summary>
        private bool TryCreateCatAtSceneLoad()
        {
            // Cases are checked in this order: a pending sleep reward, then the cat being saved in
            // this level, then a pending move. The method returns true only when a cat was
            // spawned.
            string reward = GameWorldBase.Instance.CatSave.haveSleepReward;
            Vector3 rewardPos;
            // A reward needs a reward point in this scene as well; without one, the reward stays
            // saved for a later load.
            if (!string.IsNullOrEmpty(reward) 
                && catSceneInfo.HaveSleepRewardPoint)
            {
                rewardPos = catSceneInfo.GetSleepRewardPos;
                
                string curLevel = LevelService.GetCurrentLevelId();
                SetCatAtLevel(curLevel);
                save_targetMoveToLevel = null;
                SpawnCat(rewardPos);

                // The drop is deferred to the performance queue, and the reward is cleared from
                // the save only when the performance runs. Its completion check returns true at
                // once.
                GameCharacter.Performance.CustomPerformance performance = new GameCharacter.Performance.CustomPerformance(() =>
                {
                    ItemService.DropItemAtCircleRandom(ItemService.CreateItemInfo(reward, 1)
                                                        ,rewardPos);
                    if (CharacterService.IsCodyExist())
                    {
                        DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.OnTriggerCustomEvent
                                    , "CatReturns");
                    }
                    
                    GameWorldBase.Instance.CatSave.haveSleepReward = null;
                    Service.EventService.TriggerCatReturnRewardEvent();
                },
                () =>
                {
                    return true;
                });

                if (PerformanceSystem.Instance != null)
                {
                    PerformanceSystem.Instance.AddPerformanceToQueue(performance);
                }

                return true;
            }

            // Cat already saved here: spawn at the scene's spawn point and drop any pending move.
            if (CheckCatAtCurrentLevel())
            {
                Vector3 initPos;
                initPos = catSceneInfo.GetCatSpawnPoint;

                
                SpawnCat(initPos);
                save_targetMoveToLevel = null;
                return true;
            }

            // Arriving from another level: catAtLevel still holds the previous level, so it is
            // read before SetCatAtLevel to pick the matching entrance.
            if (!string.IsNullOrEmpty(save_targetMoveToLevel))
            {
                string curLevel = LevelService.GetCurrentLevelId();
                if (save_targetMoveToLevel == curLevel)
                {
                    string from = GameWorldBase.Instance.CatSave.catAtLevel;
                    catSceneInfo.GetEntrancePoint(from, out Vector3 entrancePos);
                    SpawnCat(entrancePos);
                    SetCatAtLevel(save_targetMoveToLevel);
                    save_targetMoveToLevel = null;
                    return true;
                }
                else
                {
                    // The target is some other level, so the move completes off-screen by updating
                    // the save without a spawn.
                    SetCatAtLevel(save_targetMoveToLevel);
                    save_targetMoveToLevel = null;
                }
            }

            return false;
        }

        /// <summary>
        /// Schedules the next wander attempt at a random point between _changeSceneIntervalHours.x
        /// and .y hours of game time. For example, with now at 1000 s and a random value of 2.5
        /// hours, the interval is 9000 s and the stamp becomes 10000.
        /// </summary>
        private void SetNextChangeLevelTime()
        {
            uint time = TimeService.GetGameTotalSeconds();
            // The uint cast drops any fractional second.
            uint interval = (uint)(UnityEngine.Random.Range(_changeSceneIntervalHours.x, _changeSceneIntervalHours.y) * 60 * 60);
            time += interval;
            GameWorldBase.Instance.CatSave.changeSceneTimeStamp = time;
        }

        /// <summary>
        /// 放置 貓貓
        /// </summary>
        /// <param name="pos"></param>
        private void PlaceCat(Vector3 pos)
        {
            // Without scene info nothing is changed; only an error is logged.
            if (catSceneInfo == null)
            {
                Debug.LogError("No Cat Scene Info");
                return;
            }
            
            string levelId = LevelService.GetCurrentLevelId();

            SetCatAtLevel(levelId);
            // Placing restarts the wander timer from the current game time.
            SetNextChangeLevelTime();
            SpawnCat(pos);
            if (catSceneInfo != null)
            {
                catSceneInfo.InitCatBowl();
            }

            EventService.TriggerFreeCatEvent();
        }

        /// <summary>
        /// 召喚 貓貓
        /// </summary>
        private void SummonCat()
        {
            // Summoning does nothing when the cat is already saved in the current level.
            string catLevelId = GameWorldBase.Instance.CatSave.catAtLevel;
            string currentLevelId = LevelService.GetCurrentLevelId();

            if (catLevelId == currentLevelId)
            {
                return;
            }

            // The cat appears at the entrance that links to the level it was in. If there is no
            // such entrance, the save is left unchanged.
            if (catSceneInfo.GetEntrancePoint(catLevelId, out Vector3 pos))
            {
                SetCatAtLevel(currentLevelId);
                SpawnCat(pos);
            }
            else
            {
                Debug.LogError("No Entrance Point for " + catLevelId);
            }
        }

        private void SpawnCat(Vector3 spawnPos)
        {
            // WaitForCompletion blocks until the instance exists, so the cat is usable
            // immediately; it is parented under the scene info.
            CatBehaviour catBehaviour = Addressables.InstantiateAsync(prefabCatRef, catSceneInfo.transform)
                                            .WaitForCompletion().GetComponent<CatBehaviour>();

            // Snaps the position to the NavMesh within 5 units; when no point is found, the raw
            // position is used.
            if (NavMesh.SamplePosition(spawnPos, out NavMeshHit hit, 5f, NavMesh.AllAreas))
            {
                spawnPos = hit.position;
            }

            catBehaviour.transform.position = spawnPos;
            // Overwrites the previous reference; from here on, currentCat is the cat the rest of
            // the system controls.
            currentCat = catBehaviour;

            currentCat.InitCat(DebugCreateCat);
        }


        private CatLevelGroups GetCatCurrentLevelGroup()
        {
            // Returns null when the saved level belongs to no group.
            string levelId = GameWorldBase.Instance.CatSave.catAtLevel;
            foreach (var group in _catLevelGroups)
            {
                foreach (var level in group.containLevels)
                {
                    if (level == levelId)
                    {
                        return group;
                    }
                }
            }

            return null;
        }

        private bool CheckCatAtLevelGroup(CatService.CatLevelGroupType groupType)
        {
            // True when the saved level appears in any group of the requested type, including when
            // several groups share that type.
            string levelId = GameWorldBase.Instance.CatSave.catAtLevel;
            foreach (var group in _catLevelGroups)
            {
                if (group.groupType == groupType)
                {
                    foreach (var level in group.containLevels)
                    {
                        if (level == levelId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private bool CheckCatAtCurrentLevel()
        {
            string levelId = LevelService.GetCurrentLevelId();
            string catLevelId = GameWorldBase.Instance.CatSave.catAtLevel;
            return levelId == catLevelId;
        }

        /// <summary>
        /// 設定 貓貓 目前的關卡
        /// </summary>
        /// <param name="id"></param>
        private void SetCatAtLevel(string id)
        {
            GameWorldBase.Instance.CatSave.catAtLevel = id;
        }

        private void OnUpdate_CatChangeLevel()
        {
            // Both values are game-time seconds from TimeService.
            uint triggerTime = GameWorldBase.Instance.CatSave.changeSceneTimeStamp;
            uint nowTotalSecond = TimeService.GetGameTotalSeconds();

            if (nowTotalSecond >= triggerTime)
            {
                // When the cat's level has no group, CatTryChangeLevel returns before
                // rescheduling, so this fires again on every sixty-tick update.
                CatTryChangeLevel();
            }
        }


        /// <summary>
        /// 貓貓 試圖 改變等級
        /// </summary>
        private void CatTryChangeLevel()
        {
            // Captured before any SetCatAtLevel so it can still name the level the cat is leaving.
            string currentLevel = GameWorldBase.Instance.CatSave.catAtLevel;

            // 如果 貓貓 場景沒有 GROUP => 沒有 Available Level
            CatLevelGroups currentGroup = GetCatCurrentLevelGroup();
            // With no group there is nowhere to move, and no new time is scheduled.
            if (currentGroup == null)
            {
                return;
            }

            // 移動
            if (currentGroup.containLevels.Length > 1)
            {
                // The cat is not spawned in this scene, so it jumps directly. The pick can be the
                // same level; in a group of 3 the chance is 1 in 3.
                if (currentCat == null)
                {
                    int length = currentGroup.containLevels.Length;
                    int index = UnityEngine.Random.Range(0, length);
                    string toLevelId = currentGroup.containLevels[index];
                    SetCatAtLevel(toLevelId);

                    if (toLevelId == LevelService.GetCurrentLevelId())
                    {
                        Vector3 pos = Vector3.zero;

                        // Prefers the entrance that links to the old level and falls back to a
                        // random entrance.
                        if (catSceneInfo.GetEntrancePoint(currentLevel, out Vector3 targetPos))
                        {
                            pos = targetPos;
                        }
                        else
                        {
                            pos = catSceneInfo.GetRandomEntrancePoint().pointTrans.position;
                        }

                        SpawnCat(pos);
                    }


                }
                else
                {
                    // A spawned cat only records the exit it picked. The level changes later,
                    // through TryCreateCatAtSceneLoad or a caller that reads CheckTryExitLevel.
                    if (currentCat.FindAvailableExitPoint(catSceneInfo, out string targetLevel))
                    {
                        save_targetMoveToLevel = targetLevel;
                    }

                }
            
            }
            
            // 設定下次轉換時間，
            SetNextChangeLevelTime();
        }

        private string CheckTryExitLevel() { return save_targetMoveToLevel; }
        /// <summary>
        /// 發送 貓貓場景資訊 給 服務
        /// </summary>
        private bool TryRegistCatSceneInfo()
        {
            // The local variable shadows the field, so the field is assigned through this only
            // when the pattern match succeeds; a null or wrong type returns false.
            var catSceneInfo = CatService.GetCatSceneInfo;
            if (catSceneInfo is CatSceneInfo scene)
            {
                this.catSceneInfo = scene;
                this.catSceneInfo.InitCatBowl();
                return true;
            }
            return false;
        }

        [SerializeField] CatFoodSets foodSet_baseItems;
        /// <summary>
        /// Optional food sets; each one adds its own GetNumber of liked items on top of the base
        /// set.
        /// </summary>
        [SerializeField] CatFoodSets[] feedCat_randomSets;

        private void SetNewFood(bool haveNewFood)
        {
            GameWorldBase.Instance.CatSave.haveNewFoodInBowl = haveNewFood;
        }

        private bool CheckHaveNewFood()
        {
            return GameWorldBase.Instance.CatSave.haveNewFoodInBowl;
        }

        private void TryClearCatBowl(bool closeBowl=true)
        {
            // With closeBowl false, the bowl object stays enabled, but its food and new-food flag
            // are still cleared.
            if (closeBowl)
            {
                SetCatBowlEnable(false);
            }

            GameWorldBase.Instance.CatSave.haveNewFoodInBowl = false;
            save_catFood = ItemInfo.Null;

        }
        
        private void SetCatBowlEnable(bool enable)
        {
            // Does nothing when no scene info is registered or the scene has no bowl.
            if (catSceneInfo != null && catSceneInfo.HaveCatBowl)
            {
                catSceneInfo.EnableCatBowl(enable);
            }
        }
     

        private void RegistCineMachine(GameObject camera)
        {
            if (camera.TryGetComponent<CinemachineVirtualCamera>(out var vcam))
            {
                // Points the virtual camera at the spawned cat; currentCat must be set when this
                // is called.
                vcam.LookAt = currentCat.transform;
            }
        }

        private void TouchCatAffection()
        {
            // The daily touch is used up even when no affection is granted; affection needs both
            // the main player and the partner.
            save_CanTouchCatPerDay = false;
            if (CharacterService.MainPlayerExist && CharacterService.PartnerExist)
            {
                Debug.LogError("TouchCat");
                CodyService.ChangeCodyAffection(touchCatAffection);
            }
        }

        private bool CanTouchCatPerDay()
        {
            return save_CanTouchCatPerDay;
        }

        /// <summary>
        /// Union of every edible item across all food sets, filled once in OnLoad.
        /// </summary>
        HashSet<string> filter_allFood = new HashSet<string>();

        private HashSet<string> GetCatFoodFilter()
        {
            return filter_allFood;
        }

        private void SetAllFoodFilter()
        {
            foreach (var food in foodSet_baseItems._canEats)
            {
                filter_allFood.Add(food);
            }

            foreach (var set in feedCat_randomSets)
            {
                foreach (var food in set._canEats)
                {
                    filter_allFood.Add(food);
                }
            }
        }

        private bool CheckCatLikeEat(ItemInfo catFood)
        {
            // Uses the saved preferences, rolling them first if none are saved.
            HashSet<string> catSet = GetCatFoodSetSave();
            string itemId = catFood.itemId;
            return catSet.Contains(itemId);
        }

        private bool FindCatFoodSet(ItemInfo itemFood, out CatFoodSets set)
        {
            string itemId = itemFood.itemId;
            // The base set is searched first and then the random sets in order; the first set that
            // lists the item wins.
            if (foodSet_baseItems.CanEatThisItem(itemId))
            {
                set = foodSet_baseItems;
                return true;
            }

            foreach (var foodSet in feedCat_randomSets)
            {
                if (foodSet.CanEatThisItem(itemId))
                {
                    set = foodSet;
                    return true;
                }
            }

            set = null;
            return false;
        }

        [SerializeField] List<string> DebugCurrentSave_CatFood = new List<string>();

        private HashSet<string> GetCatFoodSetSave()
        {
            // Rolls only while the saved set is empty. For example, a base set with GetNumber 2
            // over 5 items contributes 2 distinct ids, and the random sets add theirs, with
            // duplicate ids merged by the HashSet.
            if (save_foodRecipes.Count == 0)
            {
                foreach (var itemId in foodSet_baseItems.GetRandomCanEats())
                {
                    save_foodRecipes.Add(itemId);
                }

                foreach (var foodSet in feedCat_randomSets)
                {
                    foreach(var itemId in foodSet.GetRandomCanEats())
                    {
                        save_foodRecipes.Add(itemId);
                    }
                }
            }

            return save_foodRecipes;
        }

        private void SetCatFood(ItemInfo catFood)
        {
            save_catFood = catFood;
        }

        private ItemInfo GetCatFood()
        {
            return save_catFood;
        }

        private bool CheckHaveFood()
        {
            return save_haveCatFood;
        }

        private bool CheckCanReturnCatFood()
        {
            return save_canReturnCatFood;
        }

        private void SetCanReurnCatFood(bool canReturn)
        {
            save_canReturnCatFood = canReturn;
        }

        private void RefreshSleepReward()
        {
            // Read before TryClearCatBowl, which clears the saved id.
            string foodId = GameWorldBase.Instance.CatSave.catFoodItemId;
            
            if (HaveFoodReward(out string rewardItemId))
            {
                GameWorldBase.Instance.CatSave.haveSleepReward = rewardItemId;
                TryClearCatBowl(false);
                
                int listCount = GameWorldBase.Instance.CatSave.triggerRewardFoodList.Count;
                GameWorldBase.Instance.CatSave.triggerRewardFoodList.Add(foodId);
                // The event fires only when Add changed the collection's count.
                if (GameWorldBase.Instance.CatSave.triggerRewardFoodList.Count != listCount)
                {
                    EventService.TriggerCatReturnRewardEvent();
                }
            }
            else
            {
                // After the first pick, uneaten food stays in the bowl and is flagged as
                // returnable instead of being cleared.
                if (save_firstPicked)
                {
                    if (!GetCatFood().Equals(ItemInfo.Null))
                    {
                        SetCanReurnCatFood(true);
                        return;
                    }
                }

                TryClearCatBowl(false);
            }
        }

        private bool HaveFoodReward(out string rewardItemId)
        {

            // A reward needs a level that allows rewards, food in the bowl, a liked food and a set
            // that lists it.
            if (CanSleepReward() && save_haveCatFood)
            {
                ItemInfo foodInfo = GetCatFood();

                if (CheckCatLikeEat(foodInfo)
                    && FindCatFoodSet(foodInfo, out var set))
                {
                    // A set with no return entries gives a null id, so no reward is left pending
                    // in the save.
                    set.ReturnItems(out rewardItemId);
                    return true;
                }
            }

            rewardItemId = null;
            return false;
        }

        private bool CanSleepReward()
        {
            string levelId = GameWorldBase.Instance.CatSave.catAtLevel;

            // Rewards are refused while the cat is saved at either of these two level ids.
            if (levelId == "City_Restaurant_01"
                || levelId == "InCage")
            {
                return false;
            }

            return true;
        }

       
    }
    #region 食物集

    /// <summary>
    /// Links a CatService group type to the level ids it contains; the wander logic only moves the
    /// cat within its group.
    /// </summary>
    [Serializable]
    public class CatLevelGroups
    {
        public CatService.CatLevelGroupType groupType;
        public string[] containLevels;
    }
    [Serializable]
    public class CatFoodSets
    {
        /// <summary>
        /// How many entries of _canEats GetRandomCanEats picks as liked; values above the array
        /// length are clamped.
        /// </summary>
        public int GetNumber;

        public string[] _canEats;
        /// <summary>
        /// Weighted reward choices drawn by ReturnItems.
        /// </summary>
        public ReturnSet[] _returnSets;

        [Serializable]
        public class ReturnSet
        {
            public string _returnItem;

            private List<string> ItemIds => System.Enum.GetNames(typeof(ItemIds)).ToList();

            /// <summary>
            /// Relative weight; only its share of the set's total matters.
            /// </summary>
            public float _weight = 1;
        }

        private List<string> ItemIds => System.Enum.GetNames(typeof(ItemIds)).ToList();

        public bool CanEatThisItem(string itemId)
        {
            return _canEats.Contains(itemId);
        }

        public bool ReturnItems(out string returnItem)
        {
            // Builds cumulative weights and normalizes them to the range 0 to 1. For example,
            // weights 1 and 3 give 0.25 and 1.0, so a random value of 0.4 picks the second item.
            float[] weightRange = new float[_returnSets.Length];
            float weightTotal = 0;
            for (int i = 0; i < _returnSets.Length; i++)
            {
                weightTotal += _returnSets[i]._weight;

                weightRange[i] = weightTotal;
            }

            for (int i = 0; i < _returnSets.Length; i++)
            {
                weightRange[i] /= weightTotal;
            }

            // Random.value can be 1.0, which still matches the last entry, because the comparison
            // is <=.
            float random = UnityEngine.Random.value;
            for (int i = 0; i < weightRange.Length; i++)
            {
                if (random <= weightRange[i])
                {
                    returnItem = _returnSets[i]._returnItem;
                    return true;
                }
            }

            returnItem = null;
            return false;

        }

        /// <summary>
        /// Samples without replacement: each pick is removed from the working list, so one call
        /// returns count distinct entries, for example 2 of 4 items.
        /// </summary>
        public List<string> GetRandomCanEats()
        {
            List<string> filterList = _canEats.ToList();
            List<string> resultList = new List<string>();
            int count = GetNumber;

            if (count > _canEats.Length)
            {
                Debug.LogError($"GetNewCatFoodSetError " +
                               $"GetCount {GetNumber}, " +
                               $"ListCount {_canEats.Length}");
                count = _canEats.Length;
            }


            for (int i = 0; i < count; i++)
            {
                int index = UnityEngine.Random.Range(0, filterList.Count);
                string drop = filterList[index];
                resultList.Add(drop);
                filterList.Remove(drop);
            }

            return resultList;

        }


    }
    #endregion
}
