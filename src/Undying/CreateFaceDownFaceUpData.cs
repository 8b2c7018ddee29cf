/*
 * Bolt unit that gathers thirteen value inputs into a FaceDownFaceUpData and exposes it on the
 * result output. The object is built in GetValue each time result is read, so every read pulls
 * fresh values from the connected ports and returns a new instance. The two trick-list inputs
 * accept any IList and are converted to string arrays.
 */
using System;
using System.Linq;
using System.Collections;
using Bolt;
using Ludiq;

namespace Undying
{
    public class CreateFaceDownFaceUpData : Unit
    {
        public ValueInput _npcInitialHp;
        public ValueInput _npcNormalDrawRate;
        public ValueInput _npcAfterWinDrawRate;
        public ValueInput _npcRateWeight;
        public ValueInput _npcMaxHp;
        public ValueInput _tricksNpc;
        public ValueInput _passiveTricksNpc;
        public ValueInput _wealthValue;
        public ValueInput _stakeWealthMultipleWeight;
        public ValueInput _raiseWealthMultipleWeight;
        public ValueInput _giveupRaiseRate;
        public ValueInput _giveupRaiseRateChangedValue;
        public ValueInput _npcWantedItemId;

        [DoNotSerialize]
        public ValueOutput result { get; private set; }

        protected override void Definition()
        {
            // Unconnected ports supply these defaults: 100 for the hit point and wealth values,
            // 0.5 for every rate and weight, null for the trick lists and an empty string for the
            // wanted item id.
            _npcInitialHp = ValueInput<int>("npcInitialHp", 100);
            _npcNormalDrawRate = ValueInput<float>("npcNormalDrawRate", 0.5f);
            _npcAfterWinDrawRate = ValueInput<float>("npcAfterWinDrawRate", 0.5f);
            _npcRateWeight = ValueInput<float>("npcRateWeight", 0.5f);
            _npcMaxHp = ValueInput<int>("npcMaxHp", 100);
            _tricksNpc = ValueInput<IList>("tricksNpc", null);
            _passiveTricksNpc = ValueInput<IList>("passiveTricksNpc", null);
            _wealthValue = ValueInput<int>("wealthValue", 100);
            _stakeWealthMultipleWeight = ValueInput<float>("stakeWealthMultipleWeight", 0.5f);
            _raiseWealthMultipleWeight = ValueInput<float>("raiseWealthMultipleWeight", 0.5f);
            _giveupRaiseRate = ValueInput<float>("giveupRaiseRate", 0.5f);
            _giveupRaiseRateChangedValue = ValueInput<float>("giveupRaiseRateChangedValue", 0.5f);
            _npcWantedItemId = ValueInput<string>("npcWantedItemId", string.Empty);

            // GetValue runs only when something reads this output, not when control flow passes
            // through the unit.
            result = ValueOutput<FaceDownFaceUpData>(nameof(result), GetValue);
        }

        private FaceDownFaceUpData GetValue(Flow flow)
        {
            // 类型转换辅助方法
            string[] GetTricksArray(ValueInput input)
            {
                // Starting from an empty array means an unconnected or null list input yields zero
                // tricks instead of null.
                string[] result = Array.Empty<string>();
                IList sourceList = flow.GetValue<IList>(input);

                if (sourceList != null)
                {
                    // Cast<string> requires every element to be a string or null; an element of
                    // another type throws InvalidCastException when ToArray enumerates it. For
                    // example a list holding "a" and "b" becomes string[] { "a", "b" }.
                    result = sourceList.Cast<string>().ToArray();
                }

                return result;
            }

            return new FaceDownFaceUpData
            {
                _npcInitialHp = flow.GetValue<int>(_npcInitialHp),
                _npcNormalDrawRate = flow.GetValue<float>(_npcNormalDrawRate),
                _npcAfterWinDrawRate = flow.GetValue<float>(_npcAfterWinDrawRate),
                _npcRateWeight = flow.GetValue<float>(_npcRateWeight),
                _npcMaxHp = flow.GetValue<int>(_npcMaxHp),
                _tricksNpc = GetTricksArray(_tricksNpc),
                _passiveTricksNpc = GetTricksArray(_passiveTricksNpc),
                _wealthValue = flow.GetValue<int>(_wealthValue),
                _stakeWealthMultipleWeight = flow.GetValue<float>(_stakeWealthMultipleWeight),
                _raiseWealthMultipleWeight = flow.GetValue<float>(_raiseWealthMultipleWeight),
                _giveupRaiseRate = flow.GetValue<float>(_giveupRaiseRate),
                _giveupRaiseRateChangedValue = flow.GetValue<float>(_giveupRaiseRateChangedValue),
                _npcWantedItemId = flow.GetValue<string>(_npcWantedItemId)
            };
        }
    }
}
