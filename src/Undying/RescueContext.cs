/*
 * Tracks one rescue between a target and a rescuer. The constructor throws unless the target needs
 * rescue and the rescuer can rescue. It then starts in Working and notifies the target first, then
 * the rescuer. Complete and Cancel move the state out of Working and tell both sides the rescue
 * has ended. Cancel also gives the cached tool item back to a player rescuer. If the rescuer is
 * not a player, or receiving the item fails, the item is dropped around the rescuer instead.
 */
using System;
using Undying.GameCharacter.Player;
using Undying.Inventory;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class RescueContext : IRescueContext
    {
        private readonly IRescueTarget _rescueTarget;
        private readonly IRescuer _rescuer;
        private RescueState _currentState;
        /// <summary>
        /// Tool item set through SetRescueToolItem; Cancel either returns it to the rescuer or
        /// drops it.
        /// </summary>
        private ItemInfo _itemCache;
        public enum RescueState
        {
            Working,
            Completed,
            Canceled
        }

        public RescueState CurrentState => _currentState;

        public IRescueTarget RescueTarget => _rescueTarget;

        public RescueContext(IRescueTarget rescueTarget, IRescuer rescuer)
        {
            if (rescueTarget.NeedBeRescued == false)
            {
                throw new Exception("目标无法被救援");
            }

            if (rescuer.CanRescue == false)
            {
                throw new Exception("救援者无法进行救援");
            }

            _rescueTarget = rescueTarget;
            _rescuer = rescuer;
            _currentState = RescueState.Working;
            // 通知两方救援开始
            rescueTarget.OnRescueStart(this);
            _rescuer.OnRescueStart(this);
        }

        public void SetRescueToolItem(ItemInfo item)
        {
            _itemCache = item;
        }

        public void Complete()
        {
            SwitchToSate(RescueState.Completed);
            // 通知两方救援结束
            _rescueTarget.OnRescueEnd();
            _rescuer.OnRescueEnd();
        }

        public void Cancel()
        {
            SwitchToSate(RescueState.Canceled);
            // 通知两方救援结束
            _rescueTarget.OnRescueEnd();
            _rescuer.OnRescueEnd();
            // 取消时掉落救援道具
            var dropped = false;
            if (_rescuer is IPlayer player)
            {
                if (player.TryReceiveItem(_itemCache, out ItemReference[] notAdded))
                {
                    // The cache is reset once the player holds the item, and the dropped flag then
                    // stops the drop below.
                    _itemCache = ItemInfo.Null;
                    dropped = true;
                }
            }

            if (!dropped)
            {
                // The rescuer is cast to MonoBehaviour to find a position, so a rescuer that is
                // not one throws here.
                ItemService.DropItemAtCircleRandom(_itemCache, ((MonoBehaviour)_rescuer).transform.position);
            }
        }

        private void SwitchToSate(RescueState targetState)
        {
            // Only Working can change, so a later Complete or Cancel keeps the first end state.
            // Both methods still run their end callbacks every time they are called.
            if (_currentState == RescueState.Working)
            {
                switch (targetState)
                {
                    case RescueState.Completed:
                        _currentState = targetState;
                        break;
                    case RescueState.Canceled:
                        _currentState = targetState;
                        break;
                }
            }
        }
    }
}
