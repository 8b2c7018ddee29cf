/*
 * Represents one attack: it wraps an AttackReference's timeline in an Animancer state and keeps
 * the combo, cancel and hit flags set through its Set methods. AttackModule calls Play once,
 * Update every frame to push speed, Exit to fade out on cancel, and Stop to tear down. Finished
 * turns true through the state's end event. CanCombo and CanExit read the status flags, and
 * NextAttackId names the combo follow-up.
 */
using System;
using System.Collections.Generic;
using Animancer;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Undying
{
    public class AttackUnit
    {
        private float _weight;
        private readonly AttackReference _attackReference;

        private readonly AttackStatus _attackStatus = new AttackStatus();
        public string Id { get; private set; }
        public float AttackSpeedScale { get; set; } = 1f;
        public float UserSpeedScale { get; set; } = 1f;
        /// <summary>
        /// Zero until Play creates the state; after that it is the state's normalized time.
        /// </summary>
        public float Progress => _state == null ? 0 : _state.NormalizedTime;
        /// <summary>
        /// Mirrors the status cancel window; AttackModule cancels or replaces a unit only while
        /// this is true.
        /// </summary>
        public bool CanExit => _attackStatus.CancelWindowOpen;
        /// <summary>
        /// 技能是否可以释放。
        /// </summary>
        public bool CanCombo
        {
            get
            {
                // All three must hold: a follow-up id, Hit set to true, and the combo input window
                // open.
                if (string.IsNullOrEmpty(NextAttackId))
                {
                    return false;
                }

                if (!Hit)
                {
                    return false;
                }
                if (!_attackStatus.ComboInputWindowOpen)
                {
                    return false;
                }
                return true;
            }
        }
        public string NextAttackId => _attackStatus.NextAttackId;
        public bool Hit { get; set; }
        public WeaponBehaviour WeaponBehaviour { get; set; }
        public bool Finished { get; private set; }
        public IAttackTarget LockOnTarget { get; set; }
        public bool IsCritical { get; set; }
        public AttackReference AttackReference => _attackReference;
        private readonly AnimancerComponent _animancerComponent;
        private AnimancerState _state;
        /// <summary>
        /// True before Play, and again once the state no longer reports playing-and-not-ending.
        /// AttackModule waits for this before calling Stop.
        /// </summary>
        public bool CanClear => _state == null || !_state.IsPlayingAndNotEnding();
        public bool IsDown { get; set; }
        private bool _needManualUpdate;
        private readonly AttackModule _attackModule;

        public AttackUnit(AttackModule attackModule, string id, AnimancerComponent animancerComponent, AttackReference attackRef)
        {
            _attackModule = attackModule;
            this.Id = id;
            this._animancerComponent = animancerComponent;
            _attackReference = attackRef;
        }

        public void Update(float deltaTime)
        {
            if (_state != null)
            {
                // The effective speed is the product of the two scales; for example, user 0.8 ×
                // attack 1.5 gives 1.2.
                _state.Speed = UserSpeedScale * AttackSpeedScale;
            }
        }

        /// <summary>
        /// Plays the timeline beside the attack reference with the module's common fade, then
        /// hands this unit to the attack clips that the timeline created.
        /// </summary>
        public void Play()
        {
            // The unit-keyed transition makes GetOrCreate build a state that belongs to this unit.
            var transition = new AttackPlayableAssetTransition(this)
            {
                Asset = _attackReference.GetComponent<PlayableDirector>().playableAsset
            };
            // Without a common asset, the transition keeps its own fade duration.
            if (AttackModule.CommonTransitionAsset != null)
            {
                transition.FadeDuration = AttackModule.CommonTransitionAsset.Transition.FadeDuration;
            }
            // Cleared before playing so that only behaviours added to TempList while this state is
            // created are captured. It is cleared again afterwards so none carry over into the
            // next Play.
            AttackPlayableBehaviour.TempList.Clear();
            _state = CustomPlay(_animancerComponent, transition);
            // Set right after playing, so it replaces whatever speed Apply left on the state.
            _state.Speed = UserSpeedScale * AttackSpeedScale;
            // Finished is set only by this end event.
            _state.Events.OnEnd += OnStateEnd;
            // Copied because TempList is shared and is cleared below.
            var behaviours = new List<AttackPlayableBehaviour>(AttackPlayableBehaviour.TempList);
            foreach (var behaviour in behaviours)
            {
                behaviour.AttackUnit = this;
            }
            AttackModule.StateAndBehaviourDic[_state] = behaviours;
            AttackPlayableBehaviour.TempList.Clear();
        }

        public void Stop()
        {
            if (this._state != null)
            {
                // Unsubscribing first keeps a late end event from setting Finished on a unit that
                // has been torn down.
                this._state.Events.OnEnd -= OnStateEnd;

                this._state.Stop();
                this._state.DestroyPlayableRecursive();
                this._state.Destroy();

                if (WeaponBehaviour != null)
                {
                    // AttackEnd runs only for units that were played, since it sits inside the
                    // state check.
                    WeaponBehaviour.AttackEnd();
                }
            }
        }

        /// <summary>
        /// 通知Animancer 状态机 从当前Clip停止
        /// </summary>
        public void Exit()
        {
            // Must follow Play. It fades the weight to zero, and the state stays alive until
            // AttackModule sees CanClear and calls Stop.
            _state.StartFade(0);
        }

        private void OnStateEnd()
        {
            Finished = true;
        }

        public void SetComboWindowOpen(string nextAttackId)
        {
            _attackStatus.SetComboWindowOpen(nextAttackId);
        }

        public void SetComboWindowClose()
        {
            _attackStatus.SetComboWindowClose();
        }

        public void SetCancelWindow(bool value)
        {
            _attackStatus.SetCancelWindow(value);
        }

        public void SetHit()
        {
            _attackStatus.SetHit();
        }

        public AnimancerState CustomPlay(AnimancerComponent animancer, PlayableAssetTransition transition)
        {
            // GetOrCreate finds or builds the state by the transition's Key. Play then starts it
            // with the transition's fade, and Apply copies the transition's settings onto it.
            var state = animancer.States.GetOrCreate(transition);
            state = animancer.Play(state, transition.FadeDuration, transition.FadeMode);
            transition.Apply(state);
            return state;
        }
    }
}
