/*
 * Drives Cody through opening or repairing a lock over game time. Entry checks materials and the
 * tool, picks an animation and works out the duration. Each logic tick turns elapsed game seconds
 * into progress on the lock's progress reader. Exit applies the outcome: on success it spends
 * materials and tool durability, opens any storage spot and may grant a random reward; on failure
 * it hands things back. When Cody only helps with another character's two-person lock, the checks,
 * the timing and the outcome are all skipped here.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Undying.Actor;
using Undying.HFSM;
using UnityEngine;
using UnityEngine.Playables;
using Undying.GameCharacter;
using Undying.GameCharacter.Player;
using Undying.Interaction;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using Random = UnityEngine.Random;

namespace Undying
{
    public class OpenLockState : GeneralState
    {
        [SerializeField]
        private CodyPartnerController cody;
        [SerializeField]
        private TimelineAnimationPlayerV2 animationPlayer;
        [SerializeField]
        private PlayableDirector crowbarDirector;
        [SerializeField]
        private PlayableDirector lockPickDirector;
        [SerializeField]
        private PlayableDirector bridgeDirector;
        
        /// <summary>
        /// Lock being worked on; Setup must set it before entry.
        /// </summary>
        private ILock _targetLock;
        /// <summary>
        /// 任务读条器
        /// </summary>
        private IProgressReader _reader;
        /// <summary>
        /// Decided at successful exit: whether materials and tool durability are actually spent.
        /// </summary>
        private bool _shouldCostItem;
        /// <summary>
        /// True when Cody's current command is the partner side of a two-person lock.
        /// </summary>
        private bool _isHelp;
        /// <summary>
        /// Items taken from the inventory on success and shown in the consume popup; cleared on
        /// every entry.
        /// </summary>
        private ItemInfo[] providedItems;
        /// <summary>
        /// Tool found on entry; it is locked while the unlock runs and unlocked again on exit.
        /// </summary>
        private ItemReference toolItemRef;
        
        /// <summary>
        /// Game-seconds timestamp of entry; together with _unlockTime (in minutes, already scaled
        /// by speed) it gives the finish time.
        /// </summary>
        private uint _unlockStartTime;
        private float _unlockTime;

        /// <summary>
        /// null while working, false when an entry check failed, true once progress reached 1.
        /// Result reports only true, so null and false look the same to callers.
        /// </summary>
        private bool? result;
        public bool Result => result is true;
        
        public void Setup(ILock targetLock)
        {
            _targetLock = targetLock;
        }

        protected override void Awake()
        {
            base.Awake();
            // Transitions out of this state must wait until CanExit allows them.
            State.needsExitTime = true;
        }

        protected override void OnStateEnter(StateBase<string> state)
        {
            base.OnStateEnter(state);
            result = null;
            providedItems = null;
            _reader = _targetLock.GameObject.transform.GetComponent<IProgressReader>();
            _isHelp = cody.CurrentCommand is TwoPersonOpenLockCommandPartner;
            
            // The lock learns about Cody, and whether Cody is a helper, before any check can fail,
            // so it is joined even on the early-failure paths; exit calls PlayerExit in every
            // case.
            _targetLock.PlayerJoin(cody, _isHelp);

            if (!_isHelp)
            {
                // Item counts are only checked here; the items themselves are taken on successful
                // exit.
                if (_targetLock.WillCostItemCount)
                {
                    if (_targetLock.NeedItemIsGroup)
                    {
                        // A shortfall sets result to false and returns before the animation
                        // starts, so the state can leave at once and exit runs its failure branch.
                        if(InventoryService.GetInventoryItemCountWithGroupId(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
                        {
                            Debug.LogError("消耗开锁材料失败");
                            result = false;
                            return;
                        }
                    }
                    else
                    {
                        if(InventoryService.GetInventoryItemCount(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
                        {
                            Debug.LogError("消耗开锁材料失败");
                            result = false;
                            return;
                        }
                    }
                }
            
                if (_targetLock.WillCostItemEndurance)
                {
                    if (_targetLock.NeedItemIsGroup)
                    {
                        // The required endurance cost is passed to the search, and the group flag
                        // decides whether the id names a group or a single item.
                        if (!cody.FindToolWithGroupId(_targetLock.UnlockNeedItemIdOrGroupId,_targetLock.UnlockCostItemEndurance, out toolItemRef))
                        {
                            Debug.LogError("无法获取开锁工具");
                            result = false;
                            return;
                        }
                    }
                    else
                    {
                        if (!cody.FindToolWithItemId(_targetLock.UnlockNeedItemIdOrGroupId,_targetLock.UnlockCostItemEndurance, out toolItemRef))
                        {
                            Debug.LogError("无法获取开锁工具");
                            result = false;
                            return;
                        }
                    }

                    if (!toolItemRef.Equals(ItemReference.Null))
                    {
                        // Locked while the unlock runs; both exit branches unlock it again.
                        toolItemRef.Lock();
                    }
                }
            }
          

            // Any other animation type keeps whatever director the player already had.
            switch (_targetLock.AnimationType)
            {
                case UnlockAnimationType.Crowbar:
                    animationPlayer.SetDirector(crowbarDirector);
                    break;
                case UnlockAnimationType.Lockpick:
                    animationPlayer.SetDirector(lockPickDirector);
                    break;
                case UnlockAnimationType.Bridge:
                    animationPlayer.SetDirector(bridgeDirector);
                    break;
            }

            _unlockStartTime = TimeService.GetGameTotalSeconds();
            _unlockTime = _targetLock.UnLockTimeInMin;
            // The speed scale is the action speed rate times the build scale for repairs (IsFix),
            // or times the storage-unlock scale otherwise.
            var attrScale = cody.GetActionSpeedRate();
            if (_targetLock.IsFix)
            {
                attrScale *= CodyService.BuildSpeedScale;
            }
            else
            {
                attrScale *= CodyService.OpenStorageSpotUnlockSpeedScale;
            }

            // For this one interaction the scale speeds up the animation and the duration is left
            // as it is; for every other lock the duration is divided instead. Example: 2 minutes
            // at scale 1.25 becomes 1.6 minutes, which is 96 game seconds.
            if (_targetLock.InteractId == "InteractData_Repair_BrokenRamp")
            {
                animationPlayer.SetSpeed(attrScale);
            }
            else
            {
                _unlockTime /= attrScale;
            }
            
            animationPlayer.Play(default, cody);
            // The loop keeps the animation running until exit stops it; completion is driven by
            // time, not by the animation.
            animationPlayer.StartLoop();
        }

        protected override void OnLogic(StateBase<string> state)
        {
            base.OnLogic(state);

            // A helper never sets result here, so CanExit stays false for it; after an early
            // failure the timing is skipped as well.
            if (_isHelp || result != null)
            {
                return;
            }
            
            var curSeconds = TimeService.GetGameTotalSeconds();
            var unlockTimeSecs = _unlockTime * 60;
            var unlockTime = _unlockStartTime + unlockTimeSecs;
            var progress = 0f;
            if (curSeconds < unlockTime)
            {
                // Example: start 1000, duration 96 s, now 1048 gives progress (1048 - 1000) / 96 =
                // 0.5.
                progress = (curSeconds - _unlockStartTime) / unlockTimeSecs;
            }
            else
            {
                progress = 1;
            }
            _reader._Progress = progress;
            if (progress >= 1)
            {
                // The reader is set to 0 on completion and to -1 on exit.
                _reader._Progress = 0;
                result = true;
            }
        }
        
        protected override void OnStateExit(StateBase<string> state)
        {
            base.OnStateExit(state);
            animationPlayer.Stop();
            _targetLock.PlayerExit(cody);
            // The reader is null when the lock object has no IProgressReader component.
            if (_reader != null)
            {
                _reader._Progress = -1;
            }
            if (!_isHelp)
            {
                if (result is true)
                {
                    _targetLock.Unlock();
                    // If the lock guards content with a storage spot that still needs opening,
                    // that spot is opened now.
                    if (_targetLock.LockedContent != null)
                    {
                        var storageSpot = _targetLock.LockedContent.GetComponentInChildren<StorageSpotBehaviour>();
                        if (storageSpot != null && storageSpot.NeedOpen && !storageSpot.Opened)
                        {
                            storageSpot.Open();
                        }
                    }
                    
                    // The cost is skipped only when the roll falls below
                    // OpenLockNotCostItemPossibility and the lock has no CantFreeHandOpenTag;
                    // repairs always cost. Example: possibility 0.3 and roll 0.2 means nothing is
                    // spent.
                    var chance = Random.Range(0f, 1f);
                    _shouldCostItem = _targetLock.GameObject.TryGetComponent<CantFreeHandOpenTag>(out _) 
                                      || !(chance < CodyService.OpenLockNotCostItemPossibility);
                    if (_targetLock.IsFix)
                    {
                        _shouldCostItem = true;
                    }
                    if (_targetLock.WillCostItemCount && _shouldCostItem)
                    {
                        ProvideMaterials();
                        UIService.ShowConsumeItems(providedItems,_targetLock.GameObject.transform.position);
                    }
                
                    if (_targetLock.WillCostItemEndurance)
                    {
                        if (_shouldCostItem)
                        {
                            // 工具磨损废弃
                            toolItemRef.ChangeEndurance(- _targetLock.UnlockCostItemEndurance);
                        }
                        // The tool is unlocked whether or not its durability was reduced.
                        toolItemRef.Unlock();
                    }
                
                    // Only non-repair locks can give a reward: with probability
                    // OpenLockGetGearPossibility, one unit of one of the listed materials, dropped
                    // around this object if the team inventory cannot take it.
                    if (!_targetLock.IsFix)
                    {
                        var gearChance = Random.Range(0f, 1f);
                        if (gearChance < CodyService.OpenLockGetGearPossibility)
                        {
                            string[] items =
                            {
                                "Item_Material_Scrap_T01", "Item_Material_Gear_T01", "Item_Material_IronPlate_T01", "Item_Material_Steel_Bar_T01"
                            };
                            var gearItem=  ItemService.CreateItemInfo(items[Random.Range(0, items.Length)],1);
                            if (!InventoryService.TryReceiveTeamItem(gearItem))
                            {
                                ItemService.DropItemAtCircleRandom(gearItem,transform.position,1);
                            }
                        }
                    }
                    // The interaction event fires for every successful unlock, two-person or not.
                    EventService.TriggerInteract(InteractService.GetOpenLockInteractId(_targetLock),cody.GetMemberType().ToString());
                    if (!_targetLock.IsTwoPersonLock)
                    {
                        //开锁之后累加指标,这里两人开锁会看作是两次开锁
                        EventService.TriggerCodyOpenLockEvent();
                    }
                
                    var name = _targetLock.GetInteractLockName();
                    DialogueService.CheckAndStartYarnBubbleTalk(BubbleTalkTriggerType.UnLockStorageSpot, "Success", name);
                }
                else
                {
                    // On failure, any materials already taken go back to Cody and the tool is
                    // released.
                    if (_targetLock.WillCostItemCount && providedItems != null)
                    {
                        foreach (var itemInfo in providedItems)
                        {
                            ItemService.ReturnItem(itemInfo, cody);
                        }

                        providedItems = null;
                    }

                    if (_targetLock.WillCostItemEndurance)
                    {
                        toolItemRef.Unlock();
                    }
                }
            }
            
            
        }
        
        protected override bool CanExit(StateBase<string> state)
        {
            return result != null;
        }
        
        /// <summary>
        /// Checks the count again before taking items; on a shortfall it returns false and leaves
        /// providedItems unchanged. The group path may return several item stacks, while the
        /// single-item path wraps its one result in an array.
        /// </summary>
        private bool ProvideMaterials()
        {
            if (_targetLock.NeedItemIsGroup)
            {
                if(InventoryService.GetInventoryItemCountWithGroupId(_targetLock.UnlockNeedItemIdOrGroupId, null) < _targetLock.UnlockCostItemCount)
                {
                    return false;
                }
                providedItems = InventoryService.ProvideInventoryGroupItem(_targetLock.UnlockNeedItemIdOrGroupId, _targetLock.UnlockCostItemCount, null);
            }
            else
            {
                if(InventoryService.GetInventoryItemCount(_targetLock.UnlockNeedItemIdOrGroupId) < _targetLock.UnlockCostItemCount)
                {
                    return false;
                }
                InventoryService.TryProvideInventoryItem(_targetLock.UnlockNeedItemIdOrGroupId, _targetLock.UnlockCostItemCount, null, out var item);
                providedItems = new []{item};
            }

            return true;
        }
    }
}
