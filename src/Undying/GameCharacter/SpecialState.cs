/*
 * Defines the special states held in Anling.SpecialState, in weak and mad variants, whose OnEnter
 * and OnExit hooks raise events, informs and side effects when the state is swapped. BuffWeak and
 * BuffMad are tied to a buff found by GUID and become removable once that buff is gone or no
 * longer alive. DeadWeak and NightMad count a remaining time down through ReduceTime and become
 * removable at zero or below. NightMad hands over to a DeadWeak through GetNextState. A DeadWeak
 * that exits with its time exhausted marks Anling dead and requests game over.
 */
using Undying.Service;
using Undying.World;
using UnityEngine;

namespace Undying.GameCharacter
{
    [System.Serializable]
    public abstract class SpecialState
    {
        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }
    }

    public abstract class Weak : SpecialState
    {
        /// <summary>
        /// Weak raises the WeakStart event with itself as payload before showing the inform;
        /// Mad.OnEnter uses the reverse order and sends no payload.
        /// </summary>
        public override void OnEnter()
        {
            EventService.Trigger(GameEvents.WeakStart, this);
            UIService.ShowInform("PlayerWeakStart");
        }

        public override void OnExit()
        {
            UIService.ShowInform("PlayerWeakFinish");
        }
    }

    [System.Serializable]
    public class BuffWeak : Weak, IAutoRemoveSpecialState
    {
        [SerializeField]
        private MemberType memberType;

        [SerializeField]
        private SerializableGuid guid;

        /// <summary>
        /// Not marked SerializeField, so after loading only memberType and guid remain and the buff
        /// has to be looked up again.
        /// </summary>
        private CharacterBuffBase buffInstance;

        public CharacterBuffBase BuffInstance
        {
            get
            {
                // Looks the buff up by GUID in Anling's or Cody's Buffs and caches a hit; a miss
                // stays null and is retried on the next access.
                if (buffInstance == null)
                {
                    PlayerCharacter character = memberType == MemberType.Anling
                        ? GameWorldBase.Instance.anling
                        : GameWorldBase.Instance.cody;
                    buffInstance =
                        character.Buffs.Find(x => x is CharacterBuffBase characterBuff && characterBuff.Guid == guid) as
                            CharacterBuffBase;
                }

                return buffInstance;
            }
        }

        public BuffWeak(MemberType memberType, CharacterBuffBase buff)
        {
            this.memberType = memberType;

            guid = buff.Guid;
        }

        /// <summary>
        /// Removable once the buff can no longer be found or is no longer alive.
        /// </summary>
        public bool CanRemove => BuffInstance == null || !BuffInstance.IsBuffAlive;
    }

    [System.Serializable]
    public class DeadWeak : Weak, ITimeSpecialState, IAutoRemoveSpecialState
    {
        [SerializeField]
        private int remainTime;

        public int duration;

        /// <summary>
        /// ReduceTime can drive remainTime below zero, so the public value is clamped to zero.
        /// </summary>
        public uint RemainTime => remainTime < 0 ? 0 : (uint)remainTime;

        /// <summary>
        /// Fraction of time elapsed: a duration of 100 with 25 remaining gives 0.75.
        /// </summary>
        public float Progress => 1 - remainTime / (float)duration;

        public DeadWeak(int duration)
        {
            remainTime = duration;
            this.duration = duration;
        }

        public void ReduceTime(int time)
        {
            remainTime -= time;
        }

        public override void OnExit()
        {
            // Anling is killed and game over requested only when the state exits after its time
            // has run out; leaving earlier, when another state replaces this one, has no such
            // effect.
            if (remainTime <= 0)
            {
                GameWorldBase.Instance.anling.dead = true;
                GameOverService.RequestGameOver(new GameOverInfo
                    { memberType = MemberType.Anling, reason = GameOverReason.AnlingWeakTimeOut });
            }
        }

        public bool CanRemove => remainTime <= 0;
    }

    public abstract class Mad : SpecialState
    {
        public override void OnEnter()
        {
            UIService.ShowInform("PlayerMadStart");
            EventService.Trigger(GameEvents.MadStart);
        }

        public override void OnExit()
        {
            UIService.ShowInform("PlayerMadFinish");
        }
    }

    [System.Serializable]
    public class NightMad : Mad, ITimeSpecialState, INextStateProvider, IAutoRemoveSpecialState
    {
        public int madTime;
        public int totalTime;

        public NightMad(int madTime, int totalTime)
        {
            this.madTime = madTime;
            remainTime = madTime;
            this.totalTime = totalTime;
        }

        [SerializeField]
        private int remainTime;

        public uint RemainTime => remainTime < 0 ? 0 : (uint)remainTime;

        public override void OnEnter()
        {
            base.OnEnter();
            // Every entry also removes any MadnessPotionBuff and triggers the night-onset
            // achievement.
            GameWorldBase.Instance.anling.hasEnterNightMadToday = true;
            AnlingService.RemoveBuffByBuffId("MadnessPotionBuff");
            AchievementService.TriggerAchievement("Ach_Anling_NightOnSet");
        }

        public void ReduceTime(int time)
        {
            remainTime -= time;
        }

        public SpecialState GetNextState()
        {
            // The DeadWeak gets the total minus the non-negative mad part: totalTime 18000 and
            // madTime 9000 give a duration of 9000. Given the pair from
            // CalculateMadAndWeakDuration, this equals base time plus weak time.
            return new DeadWeak(totalTime - Mathf.Max(madTime, 0));
        }

        public bool CanRemove => remainTime <= 0;
    }

    [System.Serializable]
    public class BuffMad : Mad, IAutoRemoveSpecialState
    {
        [SerializeField]
        private MemberType memberType;

        [SerializeField]
        private SerializableGuid guid;

        /// <summary>
        /// Found again by GUID in the same way as BuffWeak.BuffInstance.
        /// </summary>
        private CharacterBuffBase buffInstance;

        public CharacterBuffBase BuffInstance
        {
            get
            {
                if (buffInstance == null)
                {
                    PlayerCharacter character = memberType == MemberType.Anling
                        ? GameWorldBase.Instance.anling
                        : GameWorldBase.Instance.cody;
                    buffInstance =
                        character.Buffs.Find(x => x is CharacterBuffBase characterBuff && characterBuff.Guid == guid) as
                            CharacterBuffBase;
                }

                return buffInstance;
            }
        }

        public BuffMad(MemberType memberType, CharacterBuffBase buff)
        {
            this.memberType = memberType;

            guid = buff.Guid;
        }

        public bool CanRemove => BuffInstance == null || !BuffInstance.IsBuffAlive;
    }

    /// <summary>
    /// Has no timer, no buff link and no IAutoRemoveSpecialState, so only the base Mad enter and
    /// exit hooks apply.
    /// </summary>
    public class StoryMad : Mad
    {

    }
}
