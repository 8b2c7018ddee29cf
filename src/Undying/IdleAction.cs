/*
 * Idle behaviour that can play a one-off special animation. Perform runs for at least 3 s. While
 * Anling is healthy, not dreaming and not crazy, Cody is at home, and the idle sensor reports
 * true, a cooldown counts down. When it runs out with no special animation playing, a random happy
 * or sad idle may start. Each special animation plays at most once per in-game day across all
 * IdleAction instances, because the played-names set and its day are static. CanAbort refuses
 * while one is playing, and PostPerform and OnFailed stop it.
 */
using System.Collections.Generic;
using DG.Tweening;
using SGoap;
using UnityEngine;
using UnityAtoms.BaseAtoms;

namespace Undying
{
    public class IdleAction : AIBasicAction
    {
        [SerializeField] private List<AnimationPlayer> happyIdles = new List<AnimationPlayer>();
        [SerializeField] private List<AnimationPlayer> sadIdles = new List<AnimationPlayer>();
        [SerializeField] private LowAttributeSensor lowMoodSensor;
        [SerializeField] private float rotateSpeed = 360f;
        [SerializeField] private bool needFaceToAnling;
        /// <summary>
        /// Seconds between rolls. PrePerform resets the countdown to this value, and each roll
        /// restarts it whether or not an animation starts.
        /// </summary>
        [SerializeField] private float specialAnimationCheckInterval = 9.375f;
        /// <summary>
        /// Chance per roll, compared with Random.Range(0f, 1f); 0.5 starts an animation on about
        /// half the rolls.
        /// </summary>
        [SerializeField] private float specialAnimationChance = 0.5f;
        [SerializeField] private BoolReference inDream;
        [SerializeField] private HomeSensor homeSensor;
        [SerializeField] private IdleSensor idleSensor;
        private float timePerDegress;
        private Tweener rotateTweener;
        private AnimationPlayer currentSpecialAnimationPlayer;
        private float specialAnimationCoolDownTimer;
        /// <summary>
        /// Names of the special animations already played on specialAnimRefreshDay; being static,
        /// it is shared by every IdleAction.
        /// </summary>
        private static HashSet<string> specialAnimPlayed = new();
        private static int specialAnimRefreshDay = 0;
        /// <summary>
        /// Seconds since PrePerform; drives the 3 s exit.
        /// </summary>
        private float _exitTimer;

        private bool Rotating => rotateTweener != null;

        private void Start()
        {
            timePerDegress = 1 / rotateSpeed;
        }

        public override bool PrePerform()
        {
            specialAnimationCoolDownTimer = specialAnimationCheckInterval;
            _exitTimer = 0;
            return base.PrePerform();
        }

        public override EActionStatus Perform()
        {
            _exitTimer += Time.deltaTime;
            var curDay = Service.TimeService.GetCurrentDay();
            // When the day changes, the played set is cleared so every animation becomes available
            // again.
            if (specialAnimRefreshDay != curDay)
            {
                specialAnimRefreshDay = curDay;
                specialAnimPlayed.Clear();
            }

            if (MotherStateService.GetAnlingVirusState() == AnlingVirusState.Healthy && !inDream.Value &&
                CheckAtHome() && !Service.AnlingService.IsCrazy
                && CheckIsFree())
            {
                //不在做梦
                if (specialAnimationCoolDownTimer > 0)
                {
                    specialAnimationCoolDownTimer -= Time.deltaTime;
                }

                // A finished special animation is released here so a new roll can happen.
                if (currentSpecialAnimationPlayer != null)
                {
                    if (!currentSpecialAnimationPlayer.Playing)
                    {
                        currentSpecialAnimationPlayer = null;
                    }
                }
                else
                {
                    if (specialAnimationCoolDownTimer <= 0)
                    {
                        RandomPlaySpecialIdleAnimation();
                        specialAnimationCoolDownTimer = specialAnimationCheckInterval;
                    }
                }
            }

            // Ends after 3 s unless a special animation is still playing;
            // a finished one does not hold it.
            if (_exitTimer > 3)
            {
                if (currentSpecialAnimationPlayer == null || !currentSpecialAnimationPlayer.Playing)
                {
                    return EActionStatus.Success;
                }
            }

            return EActionStatus.Running;
        }

        public override bool PostPerform()
        {
            StopSpecialAnimationIfNeed();
            return base.PostPerform();
        }

        public override void OnFailed()
        {
            StopSpecialAnimationIfNeed();
        }

        public override bool CanAbort()
        {
            if (currentSpecialAnimationPlayer != null && currentSpecialAnimationPlayer.Playing)
            {
                return false;
            }

            return true;
        }

        private void StopSpecialAnimationIfNeed()
        {
            if (currentSpecialAnimationPlayer != null && currentSpecialAnimationPlayer.Playing)
            {
                currentSpecialAnimationPlayer.Stop();
                currentSpecialAnimationPlayer = null;
            }
        }

        /// <summary>
        /// Mood picks the list, and a missing or non-low lowMoodSensor counts as happy. A name
        /// already played today ends the roll without trying another; otherwise the animation plays
        /// on Cody and its name is recorded.
        /// </summary>
        private void RandomPlaySpecialIdleAnimation()
        {
            if (Random.Range(0f, 1f) < specialAnimationChance)
            {
                var curList = CheckIsHappy() ? happyIdles : sadIdles;
                var index = Random.Range(0, curList.Count);
                var selectedIdle = curList[index];
                if (specialAnimPlayed.Contains(selectedIdle.name))
                {
                    return;
                }
                currentSpecialAnimationPlayer = selectedIdle;
                var mainPlayer = Service.CharacterService.GetCody();
                currentSpecialAnimationPlayer.Play(default, mainPlayer);
                specialAnimPlayed.Add(selectedIdle.name);
            }
        }

        /// <summary>
        /// Tween duration is the angle times timePerDegress; for example 90 degrees at rotateSpeed
        /// 360 gives 0.25 s. The tweener clears itself on completion, so Rotating blocks a new
        /// tween until the current one ends.
        /// </summary>
        private void RotatoToMainPlayerIfNeed()
        {
            if (!needFaceToAnling)
            {
                return;
            }

            if (Rotating)
            {
                return;
            }

            var currentFoward = transform.forward;
            currentFoward.y = 0f;
            currentFoward.Normalize();
            var mainPlayer = Service.CharacterService.GetMainPlayer();
            var toTarget = mainPlayer.Position - transform.position;
            toTarget.y = 0;
            toTarget.Normalize();
            var angleBetween = Vector3.Angle(currentFoward, toTarget);
            if (angleBetween < 5f)
            {
                return;
            }

            var time = angleBetween * timePerDegress;
            var toRotation = Quaternion.LookRotation(toTarget, Vector3.up);
            rotateTweener = Agent.transform.DORotateQuaternion(toRotation, time);
            rotateTweener.onComplete += () => { rotateTweener = null; };
        }

        private bool CheckIsHappy()
        {
            if (lowMoodSensor == null)
            {
                return true;
            }

            return !lowMoodSensor.IsLowAttribute;
        }

        /// <summary>
        /// Missing sensors count as not free and not at home, and either one blocks special
        /// animations.
        /// </summary>
        private bool CheckIsFree()
        {
            if (idleSensor == null)
            {
                return false;
            }

            return idleSensor.Value;
        }

        private bool CheckAtHome()
        {
            if (homeSensor == null)
            {
                return false;
            }

            return homeSensor.AtHome;
        }
    }
}
