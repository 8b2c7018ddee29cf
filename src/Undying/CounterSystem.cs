/*
 * Keeps named counters clamped between zero and a per-key maximum. On load it installs its methods
 * behind CounterService and indexes the configs by key. The values themselves live in the game
 * world's counter list, so every read and write searches that list. Adding creates a missing
 * counter and raises a change event, while setting only touches a counter that already exists.
 */
using System;
using System.Collections.Generic;
using Undying.GameSystem;
using Undying.Service;
using Undying.World;
using UnityEngine;
namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Counter/CounterSystem")]
    public class CounterSystem : GameSystemBase
    {
        [SerializeField]
        private List<CounterConfig> counterConfigs;
        private readonly Dictionary<string, CounterConfig> _configLookUpDic = new Dictionary<string, CounterConfig>();
        protected override void OnLoad()
        {
            RegisterServiceImpl();
            // Clearing first lets OnLoad run again without Add throwing on keys that are already
            // present; two configs in the list with the same key still make Add throw.
            _configLookUpDic.Clear();
            foreach (CounterConfig counterConfig in counterConfigs)
            {
                if (!(counterConfig == null) && !string.IsNullOrEmpty(counterConfig.Key))
                {
                    _configLookUpDic.Add(counterConfig.Key, counterConfig);
                }
            }
        }
        private void RegisterServiceImpl()
        {
            CounterService.GetCounterValueImpl = GetCounterValue;
            CounterService.AddCounterValueImpl = AddCounterValue;
            CounterService.CheckCounterReachImpl = CheckCounterReach;
            CounterService.SetCounterValueImpl = SetCounterValue;
        }
        private CounterConfig FindCounterConfig(string key)
        {
            if (_configLookUpDic.TryGetValue(key, out var value))
            {
                return value;
            }
            return null;
        }
        /// <summary>
        /// A key with no stored counter reads as zero.
        /// </summary>
        public int GetCounterValue(string key)
        {
            foreach (Counter counter in GameWorldBase.Instance.Counters)
            {
                if (counter.key == key)
                {
                    return counter.value;
                }
            }
            return 0;
        }
        /// <summary>
        /// Throws for an unconfigured key. A configured key with no stored counter is left
        /// unchanged, so clamping into 0..Max applies only to existing entries. Example: Max 5 and
        /// value 9 stores 5.
        /// </summary>
        public void SetCounterValue(string key, int value)
        {
            CounterConfig counterConfig = FindCounterConfig(key);
            if (counterConfig == null)
            {
                throw new Exception("无法获取计数器配置,key:" + key);
            }
            foreach (Counter counter in GameWorldBase.Instance.Counters)
            {
                if (counter.key == key)
                {
                    counter.value = Mathf.Clamp(value, 0, counterConfig.Max);
                    break;
                }
            }
        }
        /// <summary>
        /// Clamps the sum into 0..Max: with Max 5 and value 4, adding 3 stores 5 and adding -10
        /// stores 0. The event carries the key, the new value, then the old value, and fires even
        /// when clamping leaves the value unchanged.
        /// </summary>
        public void AddCounterValue(string key, int delta)
        {
            CounterConfig counterConfig = FindCounterConfig(key);
            if (counterConfig == null)
            {
                throw new Exception("无法获取计数器配置,key:" + key);
            }
            Counter counter = null;
            foreach (Counter existing in GameWorldBase.Instance.Counters)
            {
                if (existing.key == key)
                {
                    counter = existing;
                    break;
                }
            }
            if (counter == null)
            {
                counter = new Counter(key, 0);
                GameWorldBase.Instance.Counters.Add(counter);
            }
            int oldValue = counter.value;
            counter.value = Mathf.Clamp(counter.value + delta, 0, counterConfig.Max);
            int newValue = counter.value;
            EventService.Trigger("CounterValueChanged", key, newValue, oldValue);
        }
        /// <summary>
        /// True once the stored value reaches the configured maximum; an unstored counter reads 0,
        /// so it counts as reached only when Max is 0 or less.
        /// </summary>
        public bool CheckCounterReach(string key)
        {
            if (FindCounterConfig(key).Max <= GetCounterValue(key))
            {
                return true;
            }
            return false;
        }
    }
}
