/*
 * Runs an interactable, upgradable bed. It binds to saved Bed data, and the bed's level picks one
 * entry of upgradeStages for the wake hour, the upgrade materials, the platform data and the title
 * key. SleepToAwakeTime works out the minutes until that wake hour and starts an async sequence
 * that darkens the screen and prepares both players. The sequence then enters a dream, plays an
 * intercom performance before reloading, or just reloads the current level at the sleep spawn
 * point. A SleepEvent set beforehand through SetSleepEvent picks the branch and is cleared when
 * the sequence ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bolt;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Undying;
using Undying.GameCharacter.Performance;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Service;
using Undying.World;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using Undying.Interaction;

namespace Undying.Actor
{
    public class BedBehaviour : MonoActorBehaviour<Bed>, IInteractTarget, IBed
    {
        /// <summary>
        /// Only read back through MinSleepTime; the sleep length itself comes from the wake hour,
        /// not from this value.
        /// </summary>
        [SerializeField] private float minSleepTimeInMinute = 60;
        /// <summary>
        /// Spawn point name used both when entering a dream and when reloading the level after
        /// sleep.
        /// </summary>
        [SerializeField] private string sleepSpawnPoint;
        
        /// <summary>
        /// Invoked inside Sleep after the screen is dark and both players have run PreSleep, before
        /// any level change.
        /// </summary>
        [SerializeField] private UnityEvent beforeSleep;
        
        /// <summary>
        /// 可升级参数
        /// </summary>
        [SerializeField] private List<UpgradableStage> upgradeStages = new List<UpgradableStage>();
        
        /// <summary>
        /// 标题文本
        /// </summary>
        [SerializeField] private string titleTerm;
        
        /// <summary>
        /// 固定UI Target的锚点
        /// </summary>
        [SerializeField] private Transform fixAnchor;

        /// <summary>
        /// Parent for the instantiated intercom performance; the bed's own transform is used when
        /// this is left empty.
        /// </summary>
        [SerializeField] private Transform performanceParent;

        /// <summary>
        /// Saved state set by Bind; every level read and Upgrade go through it, so Bind must run
        /// first.
        /// </summary>
        private Bed _bed;
        
        /// <summary>
        /// Branch for the next sleep; null means a plain level reload.
        /// </summary>
        private SleepEvent _sleepEvent;

        /// <summary>
        /// Reset to false when a sleep sequence finishes.
        /// </summary>
        public bool isSleeping = false;
        public override void Bind(Bed actor)
        {
            _bed = actor;
        }

        /// <summary>
        /// A fresh bed starts at level 0, the first entry of upgradeStages.
        /// </summary>
        public override Bed Get_NewActor()
        {
            return new Bed()
            {
                ActorIdHash = GetActorId(),
                SerializeIdBytes = GetSerializedId(),
                level = 0
            };
        }

        public bool Available => true;
        public float InteractDistance => 10;
        public int Priority => 0;

        public string GetDialogTitle()
        {
            return LanguageService.GetTranslation(GetTitleKey(GetCurrentLevel()));
        }

        /// <summary>
        /// Every path of the switch replaces the titleTerm value, so only the level decides the
        /// key. Levels other than 1 and 2 fall to the default, so 0, -1 or 3 all give
        /// Interact_Bed_Simple.
        /// </summary>
        public string GetTitleKey(int indexLevel)
        {
            string targetTitle = titleTerm;
            switch (indexLevel)
            {
                case 0:
                default:
                    targetTitle = "Interact_Bed_Simple";
                    break;
                case 1:
                    targetTitle = "Interact_Bed";
                    break;
                case 2:
                    targetTitle = "Interact_Bed_Advanced";
                    break;
            }
            return targetTitle;
        }

        public Vector3 GetOperationTipPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Never converts to another type: target is null and the result is false.
        /// </summary>
        public bool TryCast<T>(out T target) where T : class
        {
            target = null;
            return false;
        }

        public float MinSleepTime => minSleepTimeInMinute;

        /// <summary>
        /// awakeTime is an hour of the day from the current level's stage; the level must be a
        /// valid index into upgradeStages.
        /// </summary>
        public uint GetAwakeTime()
        {
            return upgradeStages[GetCurrentLevel()].awakeTime;
        }

        /// <summary>
        /// t0到0点 +  6:00 t0
        /// </summary>
        /// <returns></returns>
        public float CalculateSleepTimeInMinutes()
        {
            // Day minutes run from 0 to 1439. Before the stage's wake minute the wake time is taken as
            // today; otherwise sleep runs through midnight. For example, at 1380 with awakeTime 6:
            // 360 + 60 = 420 minutes.
            uint time = TimeService.GetDayTotalMinutes();
            if (time < GetAwakeTime() * 60)
            {
                uint awake = GetAwakeTime() * 60;
                return awake - time;
            }
            else
            {
                int awake = (int)(GetAwakeTime() * 60);
                uint secondsToDayEnd = (uint)(1440u - time);
                return awake + secondsToDayEnd;
            }
        }

        public GameObject Entity => gameObject;
        /// <summary>
        /// Anchor for UI targets: fixAnchor when assigned, otherwise the bed's own transform.
        /// </summary>
        public Transform Anchor
        {
            get
            {
                if (fixAnchor != null)
                {
                    return fixAnchor;
                }

                return transform;
            }
        }

        /// <summary>
        /// Key for the next level's title; at level 2 it asks for level 3, which falls to the
        /// default key.
        /// </summary>
        public string UpgradeWindowTitleTerm => GetTitleKey(GetCurrentLevel() + 1);

        public string FixInteractId => "InteractData_Upgrade_Plat_StorageBox";
        
        public string UpgradeInteractId => "InteractData_Upgrade_Plat_StorageBox";

        public int GetCurrentLevel()
        {
            return _bed.level;
        }

        /// <summary>
        /// The highest level is the last stage index: with three stages it is 2, and with none it
        /// is -1.
        /// </summary>
        public int GetMaxLevel()
        {
            return upgradeStages.Count- 1;
        }

        /// <summary>
        /// Raises the level by one with no clamp; IsMaxLevel is the check to use first, since later
        /// stage lookups index by this level.
        /// </summary>
        public void Upgrade()
        {
            _bed.level++;
        }

        public string GetUpgradeDataId()
        {
            return upgradeStages[GetCurrentLevel()].upgradeData._Platformid;
        }

        /// <summary>
        /// A stage's materials are what it costs to move from that level to the next.
        /// </summary>
        public List<ItemMaterial> GetUpgradeMaterials(int level)
        {
            return upgradeStages[level].nextLevelMaterials;
        }

        public void PlayUpgradeSound(bool play,Vector3 pos, int progress = 0)
        {
        }

        /// <summary>
        /// async void, so callers cannot await it. The state switches to Sleep first, and the rest
        /// of the setup runs only after the darkening completes.
        /// </summary>
        private async void Sleep(float minutes)
        {
            GameStateService.ChangeGameState(GameState.Sleep);
            await UIService.DarkScreen();
            EventService.TriggerSleepEvent();
            
            var mainPlayer = CharacterService.GetMainPlayer();
            mainPlayer?.PreSleep();
            var partner = CharacterService.GetPartnerPlayer();
            partner?.PreSleep();

            // Clears anling's special state before sleeping.
            if (GameWorldBase.Instance.anling.SpecialState != null)
            {
                GameWorldBase.Instance.anling.SpecialState = null;
            }

            beforeSleep?.Invoke();

            // The level id is captured before branching, so the reload uses the same id as both
            // source and destination.
            var levelId = LevelService.GetCurrentLevelId();
            
            switch (_sleepEvent)
            {
                // Dream branch: records the sleep and moves into the dream named by the event's
                // DreamId.
                case DreamSleepEvent dreamSleepEvent:
                    SleepService.SetSleep(minutes, LevelService.GetCurrentLevelId());
                    GameStateService.ChangeGameState(GameState.Sleep);
                    LevelService.GoToDream(levelId, sleepSpawnPoint, dreamSleepEvent.DreamId);
                    break;
                case IntercomSleepEvent intercomSleepEvent:
                    // Intercom branch: the performance is instantiated synchronously through
                    // WaitForCompletion and queued as a Bolt performance from its FlowMachine. The
                    // screen is lit again before waiting on it.
                    GameStateService.ChangeGameState(GameState.PerformanceManager);
                    var assetRef = intercomSleepEvent.Performance;
                    var parent = performanceParent != null ? performanceParent : transform;
                    var asset = Addressables.InstantiateAsync(assetRef.asset, parent).WaitForCompletion();
                    CustomPerformance performance = BoltPerformance.EnqueueBoltPerformance(asset.GetComponent<FlowMachine>());

                    await UIService.ExitDarkScreen();

                    var cancelToken = gameObject.GetCancellationTokenOnDestroy();
                    // Polls performance.Completed on TimeUpdate timing; the token ties the wait to
                    // the lifetime of the bed's GameObject.
                    await UniTask.WaitUntil(() => performance.Completed, PlayerLoopTiming.TimeUpdate, cancelToken);

                    // If the bed's object is destroyed during the performance, no sleep is
                    // recorded and the level is not reloaded.
                    if (cancelToken.IsCancellationRequested)
                    {
                        break;
                    }
                        
                    // Only after the performance is the sleep recorded, the player shown again and
                    // the level reloaded at the sleep spawn point.
                    SleepService.SetSleep(minutes, LevelService.GetCurrentLevelId());
                    GameStateService.ChangeGameState(GameState.Sleep);
                    CharacterService.ShowPlayer();
                    LevelService.GotoLevelFromSameLocation(levelId, sleepSpawnPoint, levelId, sleepSpawnPoint);
                    break;
                default:
                    // Plain sleep: record it, enter the Sleep state and reload the current level
                    // at the spawn point.
                    SleepService.SetSleep(minutes, LevelService.GetCurrentLevelId());
                    GameStateService.ChangeGameState(GameState.Sleep);
                    LevelService.GotoLevelFromSameLocation(levelId, sleepSpawnPoint, levelId, sleepSpawnPoint);
                    break;
            }
            
            // The event applies to one sleep only; the next sleep takes the default branch unless
            // SetSleepEvent is called again.
            _sleepEvent = null;
            isSleeping = false;
        }

        /// <summary>
        /// Starts the sleep sequence and returns without waiting for it to finish.
        /// </summary>
        public void SleepToAwakeTime()
        {
            float minutes = CalculateSleepTimeInMinutes();
            Sleep(minutes);
        }
        
        /// <summary>
        /// Must be called before SleepToAwakeTime for the event to shape that sleep.
        /// </summary>
        public void SetSleepEvent(SleepEvent sleepEvent)
        {
            _sleepEvent = sleepEvent;
        }
        
        public bool IsMaxLevel => GetCurrentLevel() >= GetMaxLevel();

        public string NextLevelBedId
        {
            // Id of the next level's bed: level 0 gives bed_1. Null once the bed is at max level.
            get
            {
                if (IsMaxLevel)
                {
                    return null;
                }
                
                return "bed_" + (GetCurrentLevel() + 1);
            }
        }

        /// <summary>
        /// Pairs each material needed from the current level with how many the inventory holds and
        /// how many are required, in list order.
        /// </summary>
        public ConsumeItemData[] GetUpgradeConsumeMats()
        {
            var itemMats = GetUpgradeMaterials(GetCurrentLevel());

            var result = new List<ConsumeItemData>();
            for (var i = 0; i < itemMats.Count; i++)
            {
                var mat = itemMats[i];
                result.Add(new ConsumeItemData(mat.itemId, InventoryService.GetInventoryItemCount(mat.itemId), mat.count));
            }
        
            return result.ToArray();
        }

        /// <summary>
        /// Platform id, name and description all come from the current stage's upgradeData.
        /// </summary>
        public (string platformId, string name, string description) GetUpgradeInfoText()
        {
            var data = upgradeStages[GetCurrentLevel()].upgradeData;
            string id = data._Platformid;
            string name = data._Name;
            string describe = data._Describe;

            return (id, name, describe);
        }

        /// <summary>
        /// One entry per bed level, indexed by that level.
        /// </summary>
        [Serializable]
        public class UpgradableStage
        {
            public List<ItemMaterial> nextLevelMaterials;
            public CraftPlatformData upgradeData;
            public uint awakeTime;
        }
    }
}
