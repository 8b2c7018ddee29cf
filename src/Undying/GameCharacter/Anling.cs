/*
 * Holds Anling's persistent character data. It adds two attributes, State and Virus, which the
 * attribute get and set overrides handle before falling back to the base character. It keeps the
 * current special state, whose setter runs exit and enter hooks and refreshes the HUD heartbeat.
 * It also holds lazily created effect, paused-effect and immunity collections, and a trick
 * database that the learn, equip and unequip methods forward to. CalculateMadAndWeakDuration
 * combines the mother state, the decline count and certain buffs into a total duration and a mad
 * duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Undying.GameCharacter;
using Undying.GameCharacter.Attribute;
using Undying.GameCharacter.Buff;
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying.GameCharacter
{
    [System.Serializable]
    public class Anling : PlayerCharacter
    {
        public override MemberType MemberType => MemberType.Anling;

        public GameUserAttribute state;

        public GameUserAttribute virus;

        public uint lastZombieAnlingCareCodyTimeStamp;

        public int baseBagSlotCount;

        public bool stateChangeMad;

        /// <summary>
        /// Scales the extra weak time and, in MotherState.State2, the extra mad time in
        /// CalculateMadAndWeakDuration.
        /// </summary>
        public uint declineTimes = 0;

        public uint lastSneakRecordDay;

        public uint daySneakTime;

        public ZombieSymptomHandleRecord symptomHandleRecord;

        public TrickRunTimeDatabase trickRunTimeDatabase = new TrickRunTimeDatabase();

        public int ActiveTrickEquipCounter = 3;
        public int PassiveTrickEquipCounter = 1;

        public bool firstWeak;

        [SerializeField]
        private SpecialState specialState;

        /// <summary>
        /// Set to true by NightMad.OnEnter.
        /// </summary>
        public bool hasEnterNightMadToday;

        /// <summary>
        /// Null whenever the current state is not a Weak, including when it is a Mad or null; the
        /// Mad property below works the same way.
        /// </summary>
        public Weak Weak => specialState as Weak;

        public Mad Mad => specialState as Mad;

        public SpecialState SpecialState
        {
            get => specialState;
            // The hooks run only when the reference changes: the old state's OnExit runs before
            // the swap and the new state's OnEnter after it. Assigning the same instance again
            // raises no informs or events, and either side may be null.
            set
            {
                if (specialState != value)
                {
                    specialState?.OnExit();
                    specialState = value;
                    specialState?.OnEnter();
                    bool isMad = specialState is Mad;
                    bool isWeak = specialState is Weak;
                    // Both flags are false when the state is cleared to null.
                    HUD_RoleUI.Instance.SetHeartBeat(isMad, isWeak);
                }
            }
        }

        [Serializable]
        public class PausedEffect
        {
            public Effect effect;
            public ICharacterBuff[] buffs;
            public int remainTime;

            public PausedEffect(Effect effect, ICharacterBuff[] buffs, int remainTime)
            {
                this.effect = effect;
                // Null buffs are stored as an empty array, so code reading buffs can iterate
                // without a null check.
                this.buffs = buffs ?? Array.Empty<ICharacterBuff>();
                this.remainTime = remainTime;
            }
        }

        [SerializeField]
        private List<Effect> effects;

        /// <summary>
        /// Created on first access, so the getter never returns null even if the field is empty
        /// after loading; PausedEffects and SymptomImmunity follow the same pattern.
        /// </summary>
        public List<Effect> Effects => effects ?? (effects = new List<Effect>());

        [SerializeField]
        private List<PausedEffect> pausedEffects;

        public List<PausedEffect> PausedEffects => pausedEffects ?? (pausedEffects = new List<PausedEffect>());

        [SerializeField]
        private Dictionary<string, ImmunityData> symptomImmunity;

        public Dictionary<string, ImmunityData> SymptomImmunity =>
            symptomImmunity ?? (symptomImmunity = new Dictionary<string, ImmunityData>());

        /// <summary>
        /// State and Virus are answered from this class's attributes; every other id goes to the
        /// base class.
        /// </summary>
        public override float GetAttributeValue(string attributeType)
        {
            switch (attributeType)
            {
                case "State":
                    return state.CurrentValue;
                case "Virus":
                    return virus.CurrentValue;
                default:
                    return base.GetAttributeValue(attributeType);
            }
        }

        public override void SetAttributeValue(string attributeId, float value)
        {
            // The base setter runs for every id, including State and Virus, before the local
            // attribute is updated.
            base.SetAttributeValue(attributeId, value);
            switch (attributeId)
            {
                case "State":
                    state.CurrentValue = value;
                    break;
                case "Virus":
                    virus.CurrentValue = value;
                    break;
            }
        }

        public override Vector2 GetAttributeRange(string attributeId)
        {
            switch (attributeId)
            {
                case "State":
                    return new Vector2(state.MinValue, state.MaxValue);
                case "Virus":
                    return new Vector2(virus.MinValue, virus.MaxValue);
                default:
                    return base.GetAttributeRange(attributeId);
            }
        }

        public override void SetAttributeRange(string attributeId, Vector2 range)
        {
            // Unlike SetAttributeValue, the local range is set first, and the base call then
            // follows for every id.
            switch (attributeId)
            {
                case "State":
                    state.SetRangeValue(range.x, range.y);
                    break;
                case "Virus":
                    virus.SetRangeValue(range.x, range.y);
                    break;
            }

            base.SetAttributeRange(attributeId, range);
        }

        public CharacterBuffBase[] FindRelatedBuffs(Guid uniqueId)
        {
            // Cast requires every buff to be a CharacterBuffBase and throws otherwise. The result
            // holds only symptom-sourced buffs carrying the given source id, and is empty when
            // none match.
            return Buffs.Cast<CharacterBuffBase>()
                .Where(buff => buff.BuffSourceType == BuffSourceType.Symptom && buff.BuffSourceUniqueId == uniqueId)
                .ToArray();
        }

        /// <summary>
        /// Returns (total, mad), with config values scaled by 3600. Example: State2 with
        /// declineTimes 3, both symptom configs 0.5 and no ExtendMadTimeBuff gives weak
        /// 3*1800=5400, mad 3600+5400=9000, and total 3600+5400+9000=18000.
        /// </summary>
        public (int totalTime, int madTime) CalculateMadAndWeakDuration()
        {
            MotherState motherState = MotherStateService.GetMotherState();
            uint increasePerDecline = 0;
            var symptom = AnlingService.GetBuff("ExtendWeakTimeAccordingToNumberOfDecline");
            if (symptom != null)
            {
                increasePerDecline = (uint)(AnlingService.GetSymptomConfigFloat(symptom.BuffSource, "每衰退延长的虚弱时间") *
                                            3600f);
            }

            int weakTime = (int)(declineTimes * increasePerDecline);
            // Decline-based weak time is capped at 7200 whatever the decline count.
            if (weakTime > 7200)
            {
                weakTime = 7200;
            }

            int madTime = 0;
            int remainTime = 0;
            // Gratitude and State1 give 7200 of base time with no madness, and State2 gives 3600
            // base plus 3600 mad. Any other state leaves both at zero, so only the weak time is
            // returned.
            switch (motherState)
            {
                case MotherState.Gratitude:
                case MotherState.State1:
                    remainTime = 7200;
                    madTime = 0;
                    break;
                case MotherState.State2:
                    remainTime = 3600;
                    madTime = 3600;
                    var symptom2 = AnlingService.GetBuff("ExtendMadTimePerDecline");
                    if (symptom2 != null)
                    {
                        float config =
                            (float)AnlingService.GetSymptomConfigValue(symptom2.BuffSource, "每衰退延长发狂时间");
                        // The decline-based mad extension is clamped to 0..7200 before it is
                        // added.
                        madTime += (int)Mathf.Clamp(config * 3600f * declineTimes, 0f, 7200f);
                    }

                    foreach (var buff in GameWorldBase.Instance.anling.Buffs)
                    {
                        if (buff is ExtendMadTimeBuff extendMadTimeBuff)
                        {
                            // Each ExtendMadTimeBuff adds its value times 3600, with no cap on the
                            // total.
                            madTime += extendMadTimeBuff.value * 3600;
                        }
                    }

                    break;
            }

            return (remainTime + weakTime + madTime, madTime);
        }

        public void UnLockTrick(string trickId)
        {
            trickRunTimeDatabase.AddLockedTrick(trickId);
        }

        /// <summary>
        /// Unlocks the trick first, then places it in the unequipped active pool; LearnPassiveTrick
        /// does the same for passive tricks.
        /// </summary>
        public void LearnActiveTrick(string trickId)
        {
            trickRunTimeDatabase.UnlockTrick(trickId);
            trickRunTimeDatabase.AddUnEquipActiveTrick(trickId);
        }

        public void LearnPassiveTrick(string trickId)
        {
            trickRunTimeDatabase.UnlockTrick(trickId);
            trickRunTimeDatabase.AddUnEquipPassiveTrick(trickId);
        }


        /// <summary>
        /// Equip and unequip calls forward straight to the trick database with no checks here.
        /// </summary>
        public void EquipActiveTrick(string trickId)
        {
            trickRunTimeDatabase.EquipActiveTrick(trickId);
        }

        public void UnEquipActiveTrick(string trickId)
        {
            trickRunTimeDatabase.UnEquipActiveTrick(trickId);
        }

        public void EquipPassiveTrick(string trickId)
        {
            trickRunTimeDatabase.EquipPassiveTrick(trickId);
        }

        public void UnEquipPassiveTrick(string trickId)
        {
            trickRunTimeDatabase.UnEquipPassiveTrick(trickId);
        }
    }
}
