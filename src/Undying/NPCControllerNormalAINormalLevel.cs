/*
 * A NormalAI variant for normal levels that allows trading only when a trade entry covers the
 * current day, and restocks the NPC's bag from that entry. When the stored refresh day has been
 * reached, TradeCheck clears the bag and fills it with the entry's items. If the entry has random
 * groups, the next group in the rotation is used instead, and friendly items are added when the
 * friendship level allows. The next refresh day and the rotation index are kept on Actor.
 */
using System.Collections.Generic;
using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Item;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class NPCControllerNormalAINormalLevel : NPCControllerNormalAI
    {
        public override bool CanTrade
        {
            get
            {
                if (base.CanTrade == false) {
                    return false;
                }
                int _currentDay = TimeService.GetCurrentDay();
                if (GetCurrentTradeData(_currentDay) == null) {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Returns true whenever a trade entry covers today, whether or not the bag was restocked.
        /// </summary>
        public bool TradeCheck()
        {
            int _currentDay = TimeService.GetCurrentDay();
            var tradeInfo = GetCurrentTradeData(_currentDay);
            if (tradeInfo != null) {
                if(TryUpdateBag(_currentDay, tradeInfo, out int _newSequenceIndex)) {
                    Bag.ClearAllSlot();
                    var items = tradeInfo.items;
                    var rndGroup = tradeInfo._randomGroups;
                    if(rndGroup != null && rndGroup.Length > 0) {
                        items = rndGroup[_newSequenceIndex].items;
                    }
                    this.generateTradeItems(items);
                    if (NPCService.NpcIsNoFriendlyFire(Actor._friendshipLv)) {
                        // 交易區域產生禮物道具，給予玩家
                        this.generateTradeItems(tradeInfo.friendlyItems);
                    }
                }
                return true;
            }
            return false;
        }

        public NPCData_Trade GetCurrentTradeData(int _day) {
            var tradeInfos = _tradeInfos;
            if (tradeInfos == null) {
                return null;
            }
            for (int i = 0; i < tradeInfos.Length; i++) {
                if(_day >= tradeInfos[i]._days.x && _day <= tradeInfos[i]._days.y) {
                    return tradeInfos[i];
                }
            }
            return null;
        }

        private bool TryUpdateBag(int _currentDay, NPCData_Trade tradeInfo, out int _newSequenceIndex) {
            _newSequenceIndex = -1;
            if (_currentDay >= Actor._nextUpdateBagTime) {
                Actor._nextUpdateBagTime = this.nextUpdateTime(_currentDay, Actor._nextUpdateBagTime, tradeInfo);
                if (tradeInfo._randomGroups != null && tradeInfo._randomGroups.Length > 0) {
                    // The rotation wraps. With three groups and a stored sequence of 2, the next
                    // value 3 is out of range, so 0 is used; a negative stored value also falls
                    // back to 0.
                    int _nextSequence = Actor._tradeSequence + 1;
                    if(_nextSequence < 0 || _nextSequence >= tradeInfo._randomGroups.Length) {
                        _nextSequence = 0;
                    }
                    Actor._tradeSequence = _newSequenceIndex = _nextSequence;
                }
                // Returns true even without random groups, leaving _newSequenceIndex at -1;
                // TradeCheck then uses the entry's own items.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Advances saveDay in steps of _refreshBagDayCD until it passes currentDay, capped at the
        /// entry's last day. For example, with saveDay 2, a cooldown of 3, currentDay 7 and _days.y
        /// 20, the value 5 is not past 7 but 8 is, so the result is 8.
        /// </summary>
        private float nextUpdateTime(int currentDay, float saveDay, NPCData_Trade tradeInfo) {
            float _newDay = saveDay + tradeInfo._refreshBagDayCD;
            if(_newDay > tradeInfo._days.y) {
                return _newDay = tradeInfo._days.y;
            }else if(_newDay > currentDay) {
                return _newDay;
            } else {
                return nextUpdateTime(currentDay, _newDay, tradeInfo);
            }
        }

        private void generateTradeItems(List<ItemDescription> items) {
            foreach (var item in items) {
                ItemInfo itemInfo = ItemService.CreateItemInfo(item.ItemId, item.Count, item.Endurance);
                // The result of TryReceiveItem is ignored, so items the bag does not accept are
                // not retried.
                this.Bag.TryReceiveItem(itemInfo, out var _);
            }
        }
    }
}
