/*
 * Plain data for the outcome of a sleep: attribute changes, a zombie event type, whether sleep
 * went well or came from a dream, recovery flags and a facility name term.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Undying;
using Undying.Actor;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class SleepInfo
    {
        /// <summary>
        /// 灵的属性变化
        /// </summary>
        public List<AttributeChangeInfo> AnlingAttributeChangeInfos;

        /// <summary>
        /// 其它的属性变化
        /// </summary>
        public AttributeChangeInfo[] AdditionalAttributeChangeInfos;

        public ZombieEventType EventType;

        public bool SleepWell;
        public bool IsFromDream;

        public bool RecoverHp;
        public bool RecoverHealth;

        public string facilityNameTerm;
    }
}
