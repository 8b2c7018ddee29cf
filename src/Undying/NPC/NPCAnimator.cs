/*
 * Wraps one Animator for NPC code. Play and CrossFade start base-layer clips and record the clip
 * name and start time, which IsCompleted later uses to tell when that clip has finished. Layer 1
 * is switched between an "aim" and a "none" state, together with the LegAnimationController
 * weight.
 */
using UnityEngine;

namespace Undying.NPC
{
    public class NPCAnimator
    {
        private Animator _animator;
        private string _curAnimName;
        private LegAnimationController _legControl;
        private float _playStartTime;
        /// <summary>
        /// Grace period in seconds after Play or CrossFade during which IsCompleted stays false,
        /// since the animator can still report the previous state.
        /// </summary>
        private const float k_CompleteWaitTime = 0.3f;

        public NPCAnimator(Animator animator, LegAnimationController legControl)
        {
            _animator = animator;
            _legControl = legControl;
        }

        public void SetParameterFloat(string parameterName, float value)
        {
            _animator.SetFloat(parameterName, value);
        }

        public void SetSpeed(float speed)
        {
            _animator.speed = speed;
        }

        public float GetSpeed()
        {
            return _animator.speed;
        }

        public void Play(string animName, float time)
        {
            _curAnimName = animName;
            _animator.Play(animName, 0, time);
            _playStartTime = Time.timeSinceLevelLoad;
        }

        public void CrossFade(string animName, float duration)
        {
            _curAnimName = animName;
            _animator.CrossFade(animName, duration);
            _playStartTime = Time.timeSinceLevelLoad;
        }

        public bool IsCurrentAnim(string animName)
        {
            AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo nextInfo = _animator.GetNextAnimatorStateInfo(0);
            // Also checks the next state, so a clip being crossfaded into counts as current before
            // the transition ends.
            return info.IsName(animName) || nextInfo.IsName(animName);
        }

        public void PlayLegAnim()
        {
            _legControl.SetWeight(1f);
            _animator.Play("aim", 1);
        }

        public void StopLegAnim()
        {
            _legControl.SetWeight(0f);
            _animator.Play("none", 1);
        }

        public float GetCurrentNormalizedTime()
        {
            AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
            return info.normalizedTime;
        }

        /// <summary>
        /// Requires, in order, a recorded name, the grace period elapsed, the base layer showing
        /// that clip, a non-looping clip, and a normalizedTime of at least 1. Looping clips never
        /// complete, and during a crossfade the current state is still the old clip, so the result
        /// stays false.
        /// </summary>
        public bool IsCompleted()
        {
            if (string.IsNullOrEmpty(_curAnimName))
            {
                Debug.LogError("NPCAnimator.IsCompleted: curAnimName is empty.");
                return false;
            }

            if (Time.timeSinceLevelLoad - _playStartTime < k_CompleteWaitTime)
            {
                return false;
            }

            AnimatorStateInfo info = _animator.GetCurrentAnimatorStateInfo(0);
            if (!info.IsName(_curAnimName))
            {
                return false;
            }

            if (info.loop)
            {
                return false;
            }

            return info.normalizedTime >= 1f;
        }
    }
}
