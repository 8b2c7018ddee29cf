/*
 * A NormalAI variant for dungeons that allows trading only when a trade entry covers the current
 * day. GetCurrentTradeData scans _tradeInfos in order and returns the first entry whose inclusive
 * _days range holds the given day, or null when there is no list or no match.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using Undying.GameCharacter.Player;
using Undying.HFSM;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class NPCControllerNormalAIDungeon : NPCControllerNormalAI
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

        public NPCData_Trade GetCurrentTradeData(int _day) {
            var tradeInfos = _tradeInfos;
            if (tradeInfos == null) {
                return null;
            }
            for (int i = 0; i < tradeInfos.Length; i++) {
                // Both ends count: with _days (3,5), day 5 still matches while day 6 does not.
                if (_day >= tradeInfos[i]._days.x && _day <= tradeInfos[i]._days.y) {
                    return tradeInfos[i];
                }
            }
            return null;
        }
    }
}
