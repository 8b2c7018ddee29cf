/*
 * An NPC controller that runs one BehaviorTree component from the same object and ticks it by hand
 * each frame. OnAwake caches the component and OnInitialize enables it. OnUpdate ticks the tree
 * through BehaviorManager only while the NPC is awake, alive and not down, and OnDead disables it.
 * Trading is allowed only when the base rules permit it and a trade entry covers the current day.
 */
using BehaviorDesigner.Runtime;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class NPCControllerCustomAI : NPCController
    {
        private BehaviorTree _behaviorTree;

        protected override void OnAwake()
        {
            base.OnAwake();
            _behaviorTree = GetComponent<BehaviorTree>();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            this._behaviorTree.EnableBehavior();
        }

        protected override void OnUpdate()
        {
            // Returning before base.OnUpdate means none of the base update runs until _awakeFlag
            // is set.
            if (_awakeFlag == false)
            {
                return;
            }
            base.OnUpdate();
            if (Dead) { return; }
            if (GetSearchDetector != null && GetSearchDetector.enabled)
            {
                GetSearchDetector.SearchUpdate(Time.deltaTime);
            }
            if (Dead == false && IsDown() == false) {
                BehaviorManager.instance.Tick(_behaviorTree);
            }
        }

        public override void OnDead()
        {
            BehaviorManager.instance.DisableBehavior(_behaviorTree);
        }

        public override bool CanTrade
        {
            get
            {
                if(base.CanTrade == false) {
                    return false;
                }
                int _currentDay = TimeService.GetCurrentDay();
                if (GetCurrentTradeData(_currentDay) == null) {
                    return false;
                }
                return true;
            }
        }

        public NPCData_Trade GetCurrentTradeData(int _day) {
            var tradeInfos = _tradeInfos;
            if (tradeInfos == null) {
                return null;
            }
            for (int i = 0; i < tradeInfos.Length; i++) {
                // Day ranges include both ends and the first match wins: with _days (3,5), days 3,
                // 4 and 5 all match.
                if (_day >= tradeInfos[i]._days.x && _day <= tradeInfos[i]._days.y) {
                    return tradeInfos[i];
                }
            }
            return null;
        }
    }
}
