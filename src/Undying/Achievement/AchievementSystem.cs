/*
 * Turns gameplay events and periodic checks into achievement progress. OnLoad creates the
 * persistent data layer from the achievement database and subscribes OnRecordCountReach, so
 * completions are logged and reported to the platform. It then registers the event handlers and
 * installs TriggerAchievement and AddGlobalAchievementRecord as the AchievementService and
 * PublicSaveService delegates; OnUnload removes the same handlers. Handlers read positional args,
 * filter on ids or character state, and add records through the data layer, either directly or via
 * AchievementService. OnUpdatePerSixtyTick polls survival days, hunger, thirst and Cody's time at
 * home, and also raises the saved skill point total.
 */
using System.Linq;
using UnityEngine;
using Undying.GameCharacter;
using Undying.GameCharacter.Enemy;
using Undying.GameCharacter.Player;
using Undying.GameSystem;
using Undying.Item;
using Undying.Save;
using Undying.Service;
using Undying.World;

namespace Undying.Achievement
{
    [CreateAssetMenu(menuName = "Undying/Systems/AchievementSystem")]
    public class AchievementSystem : GameSystemBase
    {
        /// <summary>
        /// Achievement configs: handed to the data layer on load and queried by OnWakeUp for the
        /// 100-day entry.
        /// </summary>
        [SerializeField]
        private AchievementDatabase database;

        /// <summary>
        /// Looked up by OnAnlingOrCodyCraft to tell whether a crafted food is hidden.
        /// </summary>
        [SerializeField]
        private FoodDatabase foodDatabase;

        /// <summary>
        /// Created anew in each OnLoad; every record add and count set in this class goes through
        /// it.
        /// </summary>
        private IAchievementDataLayer _dataLayer;

        /// <summary>
        /// In-memory count of zombie kills on poison-fog levels; it is reset on every load and
        /// never saved, so progress toward 50 restarts after each load.
        /// </summary>
        private int _killZombieCountInFog;

        /// <summary>
        /// Inspector inputs read only by the debug methods at the end of the class.
        /// </summary>
        [SerializeField]
        private string debugAchiId;

        [SerializeField]
        private string debugAchiDataId;

        [SerializeField]
        private int debugAchiDataCount;

        /// <summary>
        /// Every baseball bat variant listed here counts toward one shared kill achievement.
        /// </summary>
        private static string[] BaseballBatWeapons = new string[]
        {
            "Melee_Baseball_Bat_T01",
            "Melee_Baseball_Bat_Cody_T01",
            "Melee_Baseball_Bat_Cody_T02"
        };

        protected override void OnLoad()
        {
            _killZombieCountInFog = 0;
            // Must exist before any handler below can fire, since the handlers write through it.
            _dataLayer = new PersistentAchievementDataLayer(database);
            _dataLayer.OnRecordCountReach += OnRecordCountReach;

            // Each registration here has a matching UnRegister in OnUnload with the same event and
            // handler; a pair left unmatched would keep this system receiving events after unload.
            EventService.Register("UseFood", OnUseFood);
            EventService.Register("GetSymptom", OnGetSymptom);
            EventService.Register("KillEnemy", OnKillEnemy);
            EventService.Register("PlayWithPartner", OnPlayWithPartner);
            EventService.Register("HealSymptom", OnHealSymptom);
            EventService.Register("CodyLeaveHome", OnCodyLeaveHome);
            EventService.Register(GameEvents.AttackSuccess, OnAttackSuccess);
            EventService.Register(GameEvents.Reassure, OnReassure);
            EventService.Register(GameEvents.Sleep, OnSleep);
            EventService.Register("SkillLearn", OnAbilityLearn);
            EventService.Register("FoundHiddenItemPoint", OnFoundSearchPoint);
            EventService.Register("RabbitNestWatering", OnRabbitNestWatering);
            EventService.Register("CodyFishing", OnCodyFishing);
            EventService.Register("CodyCraft", OnCodyCraft);
            EventService.Register("FixBackyardTarget", OnFixBackyardTarget);
            EventService.Register("GameOver", OnGameOver);
            EventService.Register("PushEnemy", OnPushEnemy);
            EventService.Register("BearKillBear", OnBearKillBear);
            EventService.Register("CodyOpenLock", OnCodyOpenLock);
            EventService.Register("MendItem", OnMendItem);
            EventService.Register("AnlingCraft", OnAnlingOrCodyCraft);
            // CodyCraft is registered twice with different handlers, so one Cody craft feeds both
            // the craft tallies and the hidden-food check.
            EventService.Register("CodyCraft", OnAnlingOrCodyCraft);
            EventService.Register("WakeUp", OnWakeUp);
            EventService.Register("Trade", OnTrade);
            EventService.Register("FreeCat", OnFreeCat);
            EventService.Register("CatReturnReward", OnCatReturnReward);
            EventService.Register("PickDriftItem", OnPickDriftItem);
            EventService.Register("AnlingGather", OnAnyOneGather);
            EventService.Register("CodyGather", OnAnyOneGather);

            // Routes other systems' AchievementService triggers and global record adds to this
            // instance.
            AchievementService.TriggerAchievementImpl = TriggerAchievement;
            PublicSaveService.AddAchievementRecordImpl = AddGlobalAchievementRecord;
        }

        protected override void OnUnload()
        {
            // UnRegister must receive the same event name and handler method as the matching
            // Register call for the removal to match.
            EventService.UnRegister("UseFood", OnUseFood);
            EventService.UnRegister("GetSymptom", OnGetSymptom);
            EventService.UnRegister("KillEnemy", OnKillEnemy);
            EventService.UnRegister("PlayWithPartner", OnPlayWithPartner);
            EventService.UnRegister("HealSymptom", OnHealSymptom);
            EventService.UnRegister("CodyLeaveHome", OnCodyLeaveHome);
            EventService.UnRegister(GameEvents.AttackSuccess, OnAttackSuccess);
            EventService.UnRegister(GameEvents.Reassure, OnReassure);
            EventService.UnRegister(GameEvents.Sleep, OnSleep);
            EventService.UnRegister("SkillLearn", OnAbilityLearn);
            EventService.UnRegister("FoundHiddenItemPoint", OnFoundSearchPoint);
            EventService.UnRegister("RabbitNestWatering", OnRabbitNestWatering);
            EventService.UnRegister("CodyFishing", OnCodyFishing);
            EventService.UnRegister("CodyCraft", OnCodyCraft);
            EventService.UnRegister("FixBackyardTarget", OnFixBackyardTarget);
            EventService.UnRegister("GameOver", OnGameOver);
            EventService.UnRegister("PushEnemy", OnPushEnemy);
            EventService.UnRegister("BearKillBear", OnBearKillBear);
            EventService.UnRegister("CodyOpenLock", OnCodyOpenLock);
            EventService.UnRegister("MendItem", OnMendItem);
            EventService.UnRegister("AnlingCraft", OnAnlingOrCodyCraft);
            EventService.UnRegister("CodyCraft", OnAnlingOrCodyCraft);
            EventService.UnRegister("WakeUp", OnWakeUp);
            EventService.UnRegister("Trade", OnTrade);
            EventService.UnRegister("FreeCat", OnFreeCat);
            EventService.UnRegister("CatReturnReward", OnCatReturnReward);
            EventService.UnRegister("PickDriftItem", OnPickDriftItem);
            EventService.UnRegister("AnlingGather", OnAnyOneGather);
            EventService.UnRegister("CodyGather", OnAnyOneGather);
        }

        protected override void OnUpdatePerSixtyTick()
        {
            // Main and partner values swap depending on which character is the main player, so the
            // selfless check below compares whoever is playing against the companion.
            float mainHunger = 0f;
            float mainThirsty = 0f;
            float partnerHunger = 0f;
            float partnerThirsty = 0f;

            if (WorldService.GetMainPlayerType() == MemberType.Anling)
            {
                mainHunger = AnlingService.GetAttributeNormalizedValue("Hunger");
                mainThirsty = AnlingService.GetAttributeNormalizedValue("Thirsty");
                partnerHunger = CodyService.GetAttributeNormalizedValue("Hunger");
                partnerThirsty = CodyService.GetAttributeNormalizedValue("Thirsty");
            }
            else
            {
                mainHunger = CodyService.GetAttributeNormalizedValue("Hunger");
                mainThirsty = CodyService.GetAttributeNormalizedValue("Thirsty");
                partnerHunger = AnlingService.GetAttributeNormalizedValue("Hunger");
                partnerThirsty = AnlingService.GetAttributeNormalizedValue("Thirsty");
            }

            int day = TimeService.GetCurrentDay();
            uint hour = TimeService.GetCurrentHour();

            // Polled on every sixty-tick update, so each milestone is triggered on every poll from
            // hour 8 of its day until that day ends, not just once.
            switch (day)
            {
                case 10:
                    if (hour >= 8)
                        TriggerAchievement("Ach_Alive_10Days");
                    break;
                case 20:
                    if (hour >= 8)
                        TriggerAchievement("Ach_Alive_20Days");
                    break;
                case 30:
                    if (hour >= 8)
                        TriggerAchievement("Ach_Alive_30Days");
                    break;
                case 40:
                    if (hour >= 8)
                        TriggerAchievement("Ach_Alive_40Days");
                    break;
                case 50:
                    if (hour >= 8)
                        TriggerAchievement("Ach_Alive_50Days");
                    break;
                case 60:
                    if (hour >= 8)
                        TriggerAchievement("Ach_Alive_60Days");
                    break;
            }

            // 每存活10天获得一个技能点，最多6个
            uint skillPoint = ((GameWorldBase.Instance.timeTick - 28800u) / TimeService.SecondsPerDay + 1u) / 10u;
            // Using the current total as the minimum means the saved points never go down here,
            // and 6 caps them.
            PublicSave.Instance.skillPt = Mathf.Clamp((int)skillPoint, PublicSave.Instance.skillPt, 6);

            // Requires exactly zero normalized hunger and thirst for the main player while the
            // partner's two values are both above 0.9.
            if (mainHunger == 0f && mainThirsty == 0f && partnerHunger > 0.9 && partnerThirsty > 0.9)
            {
                TriggerAchievement("Ach_Anling_Selfless");
            }

            // Checks Cody directly, whichever character is the main player.
            if (CodyService.GetAttributeNormalizedValue("Hunger") == 0f && CodyService.GetAttributeNormalizedValue("Thirsty") == 0f)
            {
                TriggerAchievement("Ach_Cody_NoHungerNoThirsty");
            }

            // Adds 60 per poll while Cody stays home. The before/after test fires only on the poll
            // that crosses SecondsPerDay, for example from SecondsPerDay - 30 to SecondsPerDay +
            // 30; later polls start at or above the threshold, and the counter is not reset here.
            if (CodyService.StayHome)
            {
                uint before = GameWorldBase.Instance.cody.codyStayHomeTime;
                GameWorldBase.Instance.cody.codyStayHomeTime += 60u;
                uint after = GameWorldBase.Instance.cody.codyStayHomeTime;
                if (before < TimeService.SecondsPerDay && after >= TimeService.SecondsPerDay)
                {
                    TriggerAchievement("Ach_Cody_LeaveCody24Hour");
                }
            }
        }

        /// <summary>
        /// Single entry for local triggers; also installed as
        /// AchievementService.TriggerAchievementImpl.
        /// </summary>
        private void TriggerAchievement(string achievementId)
        {
            _dataLayer.AddRecord(achievementId);
        }

        /// <summary>
        /// Installed as PublicSaveService.AddAchievementRecordImpl. It writes to the public save's
        /// record library, saves immediately, and returns the count that AddRecord reports.
        /// </summary>
        private int AddGlobalAchievementRecord(string achievementId)
        {
            int count = PublicSave.Instance.achievementRecordLibrary.AddRecord(achievementId);
            PublicSaveService.Save();
            return count;
        }

        /// <summary>
        /// Args are the food id, then the eater's name; only Anling eating food that ItemService
        /// flags as decayed counts.
        /// </summary>
        private void OnUseFood(object[] args)
        {
            string foodId = args[0] as string;
            if (args[1] as string == "Anling" && ItemService.CheckIsDecayFood(foodId))
            {
                TriggerAchievement("Ach_Anling_EatRottenFoodTotality");
            }
        }

        private void OnGetSymptom(object[] args)
        {
            TriggerAchievement("Ach_Anling_SymptomTotality");
        }

        /// <summary>
        /// Args are the destroyed object, then the weapon id. The checks below run independently,
        /// so one kill can add to several achievements.
        /// </summary>
        private void OnKillEnemy(object[] args)
        {
            IDestructible destructible = args[0] as IDestructible;
            string weaponId = args[1] as string;

            // A null or unlisted weapon id matches nothing here or in the switch below.
            if (BaseballBatWeapons.Contains(weaponId))
            {
                TriggerAchievement("Ach_Anling_BaseballBatKillTotality");
            }

            // Counts when the main player's HP is at 1 or below at the moment of the kill.
            if (((IPlayer)CharacterService.GetMainPlayer()).GetAttributeValue("Hp") <= 1f)
            {
                TriggerAchievement("Ach_Fight_LastHpKill");
            }

            if (PoisonFogService.CheckCurrentLevelHasPoisonFog())
            {
                IEnemyController enemy = destructible as IEnemyController;
                // Incrementing stops at 50, so the trigger fires once per load. Kill 50 takes the
                // count from 49 to 50 and fires it, and later kills fail the < 50 test.
                if (enemy != null && enemy.GetEnemyType == EnemyType.Zombie && _killZombieCountInFog < 50)
                {
                    _killZombieCountInFog++;
                    if (_killZombieCountInFog >= 50)
                    {
                        AchievementService.TriggerAchievement("Ach_Fight_PoisonFogNZombieHerd_50Kill");
                    }
                }
            }

            if (destructible is EvilVineBehaviour)
            {
                AchievementService.TriggerAchievement("Ach_Fight_PoisonVine_20Kill");
            }

            // Exact id match; only these weapon ids have per-weapon kill tallies.
            switch (weaponId)
            {
                case "Melee_Knife_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_KnifeKillTotality");
                    break;
                case "Melee_Crowbar_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_CrowbarKillTotality");
                    break;
                case "Melee_Axe_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_AxeKillTotality");
                    break;
                case "Melee_Metal_Pipe_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_PipeKillTotality");
                    break;
                case "Range_Handgun_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_HandgunKillTotality");
                    break;
                case "Range_Shotgun_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_ShotgunKillTotality");
                    break;
                case "Melee_WarSword_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_WarSwordKillTotality");
                    break;
                case "Range_Slingshot_T01":
                    AchievementService.TriggerAchievement("Ach_Cody_SlingshotKillTotality");
                    break;
                case "Melee_MadHand_T01":
                    AchievementService.TriggerAchievement("Ach_Anling_BareHandKillTotality");
                    break;
            }

            // Each dungeon kill adds a record to all four tiered achievements at once.
            if (DungeonService.InDungeon)
            {
                AchievementService.TriggerAchievement("Ach_Dungeon_500EnemiesKilledTotality");
                AchievementService.TriggerAchievement("Ach_Dungeon_100EnemiesKilledTotality");
                AchievementService.TriggerAchievement("Ach_Dungeon_50EnemiesKilledTotality");
                AchievementService.TriggerAchievement("Ach_Dungeon_10EnemiesKilledTotality");
            }
        }

        private void OnPlayWithPartner(object[] args)
        {
            // Counts only when the partner is Cody.
            if (CharacterService.GetPartnerPlayer() is ICody)
            {
                TriggerAchievement("Ach_Anling_AccompanyCody");
            }
        }

        private void OnHealSymptom(object[] args)
        {
            TriggerAchievement("Ach_Anling_HealSymtomTotality");
        }

        private void OnCodyLeaveHome(object[] args)
        {
            TriggerAchievement("Ach_Anling_AwayHome");
        }

        private void OnAttackSuccess(object[] args)
        {
            // Args are the attacker, then the target. Only a mad Anling main player hitting Cody
            // counts.
            IAttacker attacker = args[0] as IAttacker;
            IAttackTarget target = args[1] as IAttackTarget;
            IMainPlayerAnling anling = attacker as IMainPlayerAnling;
            if (anling != null && anling.IsMad && target is ICody)
            {
                TriggerAchievement("Ach_Anling_HurtCody");
            }
        }

        private void OnReassure(object[] args)
        {
            TriggerAchievement("Ach_Anling_PacifyCody");
        }

        private void OnSleep(object[] args)
        {
            // Counts only when Anling is in the DeadWeak special state with progress above 0.9 at
            // sleep time.
            DeadWeak deadWeak = GameWorldBase.Instance.anling.SpecialState as DeadWeak;
            if (deadWeak != null && deadWeak.Progress > 0.9f)
            {
                TriggerAchievement("Ach_Anling_LastOneWeakness");
            }
        }

        /// <summary>
        /// Only three ability ids count, each toward its own achievement; the early returns skip
        /// the remaining comparisons once one matches.
        /// </summary>
        private void OnAbilityLearn(object[] args)
        {
            string abilityId = args[0] as string;
            if (abilityId == "Craft_Robot")
            {
                TriggerAchievement("Ach_Cody_LearnTopSkillCraft");
                return;
            }

            if (abilityId == "Survival_Traveling_ShortCut")
            {
                TriggerAchievement("Ach_Cody_LearnTopSkillSurvival");
                return;
            }

            if (abilityId == "Combat_Shooting_Rapid")
            {
                TriggerAchievement("Ach_Cody_LearnTopSkillFight");
            }
        }

        private void OnFoundSearchPoint(object[] args)
        {
            // Unboxing cast: args[0] must be a boxed SearchPointType or this throws. Every find
            // counts toward the total, and enemy-type points also add to their own achievement.
            SearchPointType pointType = (SearchPointType)args[0];
            TriggerAchievement("Ach_Cody_FindSearchPointTotality");
            if (pointType == SearchPointType.Enemy)
            {
                TriggerAchievement("Ach_Cody_FindEnemyHiddenItem");
            }
        }

        private void OnRabbitNestWatering(object[] args)
        {
            TriggerAchievement("Ach_Cody_WaterRabbitHoleTotality");
        }

        private void OnCodyFishing(object[] args)
        {
            TriggerAchievement("Ach_Cody_FishingTotality");
        }

        private void OnCodyCraft(object[] args)
        {
            // Each food item id is recorded in the public save on its first craft, so crafting the
            // same food again adds nothing to the food-type tally. Every craft still adds to the
            // general craft tally below.
            string itemId = args[0] as string;
            if (ItemService.GetItemPrototypeByItemId(itemId).Booktag == "food" && !PublicSave.Instance.CheckTheFoodHasBeenCrafted(itemId))
            {
                PublicSave.Instance.RecordCraftFoodType(itemId);
                TriggerAchievement("Ach_Cody_CraftFoodTotality");
            }

            TriggerAchievement("Ach_Cody_CraftTotality");
        }

        private void OnFixBackyardTarget(object[] args)
        {
            TriggerAchievement("Ach_Cody_FixBackyardTarget");
        }

        private void OnGameOver(object[] args)
        {
            // Counts any game over whose current level maps to a location other than
            // Location_Home.
            if (GameLocationService.GetLocationIdByLevelId(LevelService.GetCurrentLevelId()) != "Location_Home")
            {
                TriggerAchievement("Ach_Fight_DeathOutside");
            }
        }

        private void OnPushEnemy(object[] args)
        {
        }

        private void OnBearKillBear(object[] args)
        {
        }

        private void OnCodyOpenLock(object[] args)
        {
            TriggerAchievement("Ach_Cody_UnlockTotality");
        }

        private void OnMendItem(object[] args)
        {
            // args[0] names who mended the item; only Cody counts.
            if (args[0] as string == "Cody")
            {
                TriggerAchievement("Ach_Cody_FixItemTotality");
            }
        }

        /// <summary>
        /// Runs for both Anling and Cody crafts. A food item that the food database marks as hidden
        /// triggers only once per item id, because the id is then recorded in the public save and
        /// this check skips it on later crafts.
        /// </summary>
        private void OnAnlingOrCodyCraft(object[] args)
        {
            string itemId = args[0] as string;
            if (ItemDataExtension.CheckExtType(ItemService.GetItemPrototypeByItemId(itemId), ExtType.Food))
            {
                FoodData foodData = foodDatabase.GetFoodData(itemId);
                if (foodData != null && foodData.HiddenFood && !PublicSaveService.CheckHiddenFoodIsRecorded(itemId))
                {
                    TriggerAchievement("Ach_Anling_HiddenFood_2");
                    PublicSaveService.RecordHiddenFood(itemId);
                }
            }
        }

        private IAchievementDataLayer GetAchievementDataLayer()
        {
            return _dataLayer;
        }

        /// <summary>
        /// Handler for the data layer's OnRecordCountReach event: logs the id under the Achievement
        /// label and reports it to the platform.
        /// </summary>
        private void OnRecordCountReach(string id)
        {
            LogService.Log("达成成就: " + id, new LogLabelType[] { LogLabelType.Achievement });
            AchievementService.AchievementSuccess_ToPlatform(id);
        }

        /// <summary>
        /// In Survival mode each wake-up sets the 100-day record to the current day number, rather
        /// than adding to it, so the count follows the in-game day.
        /// </summary>
        private void OnWakeUp(object[] args)
        {
            if (GameStateService.CurrentGameMode == GameModeType.Survival)
            {
                int day = TimeService.GetCurrentDay();
                AchievementConfig config = database.FindAchievementConfig("Ach_Alive_100Days");
                _dataLayer.SetRecordCount(config.id, day);
            }
        }

        private void OnTrade(object[] args)
        {
            // args[0] is the NPC id; only trades with this one NPC count.
            string npcId = args[0] as string;
            Debug.Log("NpcId:" + npcId);
            if (npcId == "NPC_Male_David")
            {
                TriggerAchievement("Ach_Trade_WanderingMerchant");
            }
        }

        private void OnFreeCat(object[] args)
        {
            TriggerAchievement("Ach_Cat_Free");
        }

        private void OnCatReturnReward(object[] args)
        {
            TriggerAchievement("Ach_Cat_ReturnReward");
        }

        private void OnPickDriftItem(object[] args)
        {
            TriggerAchievement("Ach_Pick_DriftItem");
        }

        /// <summary>
        /// Counts poisoned plant gathers per type in the public save's blackboard and saves after
        /// each increment. Once all three counts reach 10, the check fires on every gather. For
        /// example, counts of 10, 10, 9 plus a herb gather become 10, 10, 10 and fire it, and later
        /// gathers of any item fire it again.
        /// </summary>
        private void OnAnyOneGather(object[] args)
        {
            void SetIntAndSave(string key, int value)
            {
                PublicSave.Instance.blackboard.SetInt(key, value);
                PublicSaveService.Save();
            }

            string itemId = args[0] as string;
            string mushroomKey = "GatherPoisonedMushroomCount";
            string wildgreenKey = "GatherPoisonedWildgreenCount";
            string herbKey = "GatherPoisonedHerbCount";

            if (itemId == "Item_Material_PoisonedMushroom_T01")
            {
                int count = PublicSave.Instance.blackboard.GetInt(mushroomKey);
                count++;
                SetIntAndSave(mushroomKey, count);
            }
            else if (itemId == "Item_Material_PoisonedWildgreen_T01")
            {
                int count = PublicSave.Instance.blackboard.GetInt(wildgreenKey);
                count++;
                SetIntAndSave(wildgreenKey, count);
            }
            else if (itemId == "Item_Material_PoisonedHerb_T01")
            {
                int count = PublicSave.Instance.blackboard.GetInt(herbKey);
                count++;
                SetIntAndSave(herbKey, count);
            }

            if (PublicSave.Instance.blackboard.GetInt(mushroomKey) >= 10
                && PublicSave.Instance.blackboard.GetInt(wildgreenKey) >= 10
                && PublicSave.Instance.blackboard.GetInt(herbKey) >= 10)
            {
                AchievementService.TriggerAchievement("Ach_Item_GetPoisonPlants");
            }
        }

        /// <summary>
        /// Sends the inspector-set id straight to the platform, skipping the data layer's record
        /// counts.
        /// </summary>
        private void DebugSendToPt()
        {
            AchievementService.AchievementSuccess_ToPlatform(debugAchiId);
        }

        private void DebugUpdateData()
        {
            AchievementService.UpdateRecord(debugAchiDataId, debugAchiDataCount);
        }

        private void ClearData()
        {
            AchievementService.Platform_Achievement_DataClear();
        }

        private void ClearAchieve()
        {
            AchievementService.Platform_Achievement_AllClear();
        }
    }
}
