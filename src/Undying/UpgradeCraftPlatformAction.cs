/*
 * GOAP action in which Cody upgrades the craft platform set as the "Work" goal target. It runs
 * only after Request has been called. PrePerform consumes the main or sub upgrade materials,
 * checking all of them before removing any. It scales the default duration by Cody's action speed
 * and the build speed scale, starts a looping animation, joins the platform as main worker, and
 * launches an async loop. That loop accumulates Progress and mirrors it into the platform's
 * progress reader. Perform succeeds once Progress reaches 1. PostPerform applies the upgrade and
 * notifies listeners, and OnFailed returns the consumed items. Both cancel the loop and clear the
 * request and target.
 */
namespace Undying
{
    using Cysharp.Threading.Tasks;
    using global::UnityAtoms.BaseAtoms;
    using SF;
    using System.Collections.Generic;
    using System.Threading;
    using Undying.Actor;
    using Undying.Constants;
    using Undying.GameCharacter;
    using Undying.Service;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class UpgradeCraftPlatformAction : AIBasicAction, IDataBind<ObstacleAvoidanceAgent>, IProgressSource, IPerformingAction
    {
        [SerializeField]
        private AnimationPlayer animationPlayer;
        [SerializeField]
        private StringConstant upgradeEvent;
        /// <summary>
        /// Progress is -1 when idle (set in Start). It rises from 0 while running and may pass 1
        /// before the loop is cancelled.
        /// </summary>
        public float Progress { get; private set; }
        private ICraftPlatform _craftPlatform;
        private ObstacleAvoidanceAgent _avoidanceAgent;
        private uint _lastUpdateTimeStamp;
        private Item.ItemInfo[] _providedItems;

        /// <summary>
        /// Set by Request and cleared after success or failure. IsUsable stays false until the next
        /// Request.
        /// </summary>
        private bool _requested;
        /// <summary>
        /// Chooses between Upgrade and SubUpgrade, and decides which material list is consumed.
        /// </summary>
        private bool _isMainUpgrade;

        private float _timeConsumeMin;
        private CancellationTokenSource _tokenSource;

        public (Vector3 position, Vector3 forward, float offsetRange) ActionAnchor
        {
            get
            {
                var goalTarget = (base.Agent.GetGoalTarget("Work") as GameObject);
                if (goalTarget == null)
                {
                    return (base.transform.position, base.transform.forward, 0.5f);
                }
                if (!goalTarget.TryGetComponent(out ICraftPlatform craftPlatformBehaviour))
                {
                    return (goalTarget.transform.position, goalTarget.transform.forward, 0.5f);
                }
                // Cody stands at the platform's CodyAnchor. A target without ICraftPlatform falls
                // back to its own transform.
                return (craftPlatformBehaviour.CodyAnchor.position, craftPlatformBehaviour.CodyAnchor.forward, 0.5f);
            }
        }

        public float MoveSpeed => 3f;

        public bool SetDestinationContinuously => false;

        public void Request(bool isMainUpgrade)
        {
            this._requested = true;
            this._isMainUpgrade = isMainUpgrade;
        }

        public void Bind(ObstacleAvoidanceAgent context)
        {
            this._avoidanceAgent = context;
        }

        void Start()
        {
            this.Progress = -1;
        }

        public override bool IsUsable()
        {
            if (!this._requested)
            {
                return false;
            }
            var goalTarget = (base.Agent.GetGoalTarget("Work") as GameObject);
            if (goalTarget == null)
            {
                return false;
            }
            if (!goalTarget.TryGetComponent(out ICraftPlatform craftPlatformBehaviour))
            {
                return false;
            }

            return base.IsUsable();
        }

        public override bool PrePerform()
        {
            var currentTarget = (base.Agent.GetCurrentGoalTarget() as GameObject);
            if (currentTarget == null)
            {
                return false;
            }
            // The platform and reader are read from the current goal target, not the one IsUsable
            // inspected.
            this._craftPlatform = currentTarget.GetComponent<ICraftPlatform>();
            IProgressReader progressReader = currentTarget.GetComponent<IProgressReader>();
            var partner = CharacterService.GetCody();

            // A material shortfall aborts before any animation, worker join or progress loop
            // starts.
            if (!this.ProvideMaterials(this._craftPlatform, this._isMainUpgrade, out this._providedItems))
            {
                Debug.LogError("消耗升级工作台材料失败");
                return false;
            }

            this._timeConsumeMin = GameConstants.DefaultUpgradePlatformTimeCostMinutes;
            // The product is a rate, and the minutes are divided by it. If the default were 6
            // minutes and the rates were 1.5 and 2, the job would take 6 / 3 = 2 minutes. A zero
            // product makes the duration infinite and craftSpeed zero, so Progress never reaches
            // 1.
            float needTime = partner.GetActionSpeedRate() * CodyService.BuildSpeedScale;
            this._timeConsumeMin /= needTime;

            // A new source is created per run. Its token is shared by the animation and the
            // progress loop, so one Cancel stops both.
            this._tokenSource = new CancellationTokenSource();
            var jobToken = this._tokenSource.Token;
            this.animationPlayer.Play(jobToken, partner);
            this.animationPlayer.GetComponent<TimelineLooper>().StartLoop();
            this._craftPlatform.MainWorkerJoin(partner as IWorker, 1, true, false);

            // Progress starts at 0, so Perform keeps returning Running until the async loop raises
            // it to 1.
            this.Progress = 0f;
            this.ProgressUpdateAsync(progressReader, jobToken).Forget();
            return true;
        }

        public override SGoap.EActionStatus Perform()
        {
            if (this.Progress < 1f)
            {
                return SGoap.EActionStatus.Running;
            }
            this.animationPlayer.GetComponent<TimelineLooper>().StopLoop(true).Forget();
            return SGoap.EActionStatus.Success;
        }

        public override bool PostPerform()
        {
            // Cancelling ends the progress loop, which resets the reader to -1 when it next checks
            // the token.
            this._tokenSource?.Cancel();
            if (this._isMainUpgrade)
            {
                this._craftPlatform.Upgrade();
            }
            else
            {
                this._craftPlatform.SubUpgrade();
            }
            // Listeners are notified twice: once by interact id with the Cody member type, and
            // once on the event bus under the configured event name with the platform id.
            EventService.TriggerInteract(this._craftPlatform.UpgradeInteractId, MemberType.Cody.ToString());
            global::Undying.EventBus.EventBusSystem.Instance.Trigger(this.upgradeEvent.Value, "Cody", this._craftPlatform.CraftPlatformId);
            this._craftPlatform.MainWorkerExit();
            base.Agent.SetGoalTarget("Work", null);
            this._requested = false;
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            this._tokenSource?.Cancel();
            IPartner partner = CharacterService.GetPartnerPlayer();
            // _providedItems is null when no materials were taken. It is nulled after the items
            // are returned, so a repeated failure cannot return them twice.
            if (this._providedItems != null)
            {
                foreach (var providedItem in this._providedItems)
                {
                    ItemService.ReturnItem(providedItem, partner);
                }
                this._providedItems = null;
            }
            // Null-conditional because a failure can occur before PrePerform has assigned the
            // platform.
            this._craftPlatform?.MainWorkerExit();
            base.Agent.SetGoalTarget("Work", null);
            this._requested = false;
        }

        private bool ProvideMaterials(ICraftPlatform craftPlatform, bool mainUpgrade, out Item.ItemInfo[] providedItems)
        {
            providedItems = null;
            var upgradeMats = mainUpgrade?craftPlatform.GetUpgradeConsumeMats():craftPlatform.GetSubUpgradeConsumeMats();
            List<Item.ItemInfo> t = new List<Item.ItemInfo>();
            var levelId = LevelService.GetCurrentLevelId();
            if (levelId == "AnLing_House_L2")
            {
                //AnLing house use the fixed drop at house_l1.
                levelId = "AnLing_House_L1";
            }
            // Inventory counts and removals are limited to this single-level drop map.
            string[] instanceDropMap = new[] { levelId };
            // The first pass checks every positive requirement before anything is removed, so one
            // shortfall leaves the inventory untouched. Entries with a count of zero or less are
            // skipped in both passes.
            foreach (var consumeItem in upgradeMats)
            {
                if (consumeItem.consumeCount > 0)
                {
                    if (InventoryService.GetInventoryItemCount(consumeItem.itemId, instanceDropMap) < consumeItem.consumeCount)
                    {
                        Debug.LogError("升级消耗物品" + consumeItem.itemId + "失败");
                        return false;
                    }
                }
            }
            foreach (var consumeItem in upgradeMats)
            {
                if (consumeItem.consumeCount > 0)
                {
                    Item.ItemInfo itemInfo;
                    // The second pass removes items. A failed provide is only logged, and its
                    // itemInfo is still recorded and shown.
                    if (!InventoryService.TryProvideInventoryItem(consumeItem.itemId, consumeItem.consumeCount, instanceDropMap, out itemInfo))
                    {
                        Debug.LogError("升级消耗物品" + consumeItem.itemId + "失败");
                    }
                    t.Add(itemInfo);
                }
            }
            providedItems = t.ToArray();
            // The consumed items are displayed at this action's position.
            UIService.ShowConsumeItems(t.ToArray(), base.transform.position);
            return true;
        }

        /// <summary>
        /// Adds craftSpeed per game-time second until cancelled; e.g. 5 minutes gives 1/300
        /// per second, and cancelling resets the reader to -1.
        /// </summary>
        private async UniTask ProgressUpdateAsync(IProgressReader reader, CancellationToken token)
        {
            var craftSpeed = 1f / (this._timeConsumeMin * 60f);
            while (true)
            {
                // Cancellation is checked only at the top of the loop. A tick that was already
                // awaited can still add one increment before the reader is reset to -1.
                if (token.IsCancellationRequested)
                {
                    if (reader != null)
                    {
                        reader._Progress = -1;
                    }
                    return;
                }
                var deltaTimeMs = await GameTask.GameTimeTicks();
                // Nothing caps Progress at 1. The loop keeps adding until PostPerform or OnFailed
                // cancels the token.
                this.Progress += craftSpeed * deltaTimeMs;

                if (reader != null)
                {
                    reader._Progress = this.Progress;
                }
            }
        }
    }
}
