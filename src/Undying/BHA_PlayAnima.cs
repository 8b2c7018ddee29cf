/*
 * Base action for tasks that drive the user's animator. Logical names are mapped through
 * user.GetAnimName before they reach the cached animator proxy. On start it plays _animaName,
 * loads state events by id from GameDataSystem when _eventsName is set, and pauses or resumes path
 * finding. On update it succeeds once the animation's normalized time passes 0.99; otherwise it
 * feeds play time and play count to the events. Subclasses reuse PlayAnima, PlayAnimaDirect and
 * the timing properties.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using SF;
using SF.Ext;

namespace Undying
{
    [TaskCategory("AI")]
    public class BHA_PlayAnima : BHA_Base
    {
        public string _animaName;

        /// <summary>
        /// Id of a StateEvent data entry; when empty, OnStart sets up no events.
        /// </summary>
        public string _eventsName;

        /// <summary>
        /// True pauses path finding on start; false resumes it.
        /// </summary>
        public bool _stopPathFinding = false;
        public bool _forceSetAnimLoop = false;

        Transform _tempTargetTrans;

        protected string _currAnima = null;

        AnimatorProxy _animatorProxy = null;
        /// <summary>
        /// Fetched from user on first use and cached afterwards.
        /// </summary>
        protected AnimatorProxy animatorProxy { get { if (_animatorProxy == null) _animatorProxy = user.AnimatorProxy; return _animatorProxy; } }


        public float animaNormalizedTime { get { return animatorProxy.GetAnimationNormalizedTime(); } }
        public float animaTime { get { return animatorProxy.GetAnimationTime(); } }
        public int animaPlayTimes { get { return animatorProxy.GetAnimationPlayTimes(); } }

        public bool animaLoop { get { return animatorProxy.IsAnimationLoop(); } }

        protected StateEvents _gameStateEvents;
        int _lastPlayTimes = 0;

        public bool CurrentAnimationIsName(string name)
        {
            return animatorProxy.IsName(user.GetAnimName(name));
        }

        public void PlayAnimaDirect(string anima)
        {
            _currAnima = anima;
            animatorProxy.Play(user.GetAnimName(_currAnima), 0.0f);
        }

        public void CrossFade(string anima)
        {
            _currAnima = anima;
            animatorProxy.CrossFade(user.GetAnimName(_currAnima), 0.1f);
        }

        /// <summary>
        /// Compares the raw name on layer 0 without GetAnimName mapping, and also matches a state
        /// that is being transitioned into.
        /// </summary>
        public bool CheckAnimaCurrOrNext(string anima)
        {
            var animator = user.AnimatorProxy.animator;
            var nextStateInfo = animator.GetNextAnimatorStateInfo(0);
            var currStateInfo = animator.GetCurrentAnimatorStateInfo(0);

            if(nextStateInfo.IsName(anima) || currStateInfo.IsName(anima))
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// crossTime is the crossfade duration; PlayAnimaDirect uses 0 and CrossFade uses 0.1.
        /// </summary>
        public void PlayAnima(string anima, float crossTime = 0.15f)
        {
            // The getter reads user.AnimatorProxy lazily, so this returns early only while the
            // user has no proxy.
            if (animatorProxy == null)
            {
                return;
            }
            _currAnima = anima;
            animatorProxy.CrossFade(user.GetAnimName(_currAnima), crossTime);
        }

        public void SetAnimPara(string paraName, float para)
        {
            animatorProxy.SetAnimPara(paraName, para);
        }


        public void ClearEvents()
        {
            _gameStateEvents = null;
        }

        /// <summary>
        /// Restarts the events and the play-count baseline; does nothing until InitEvents has
        /// created them.
        /// </summary>
        public void StartEvents()
        {
            if (_gameStateEvents != null)
            {
                _gameStateEvents.initEvents();
                _lastPlayTimes = 0;
            }
        }

        public void InitEvents(string id)
        {
            var sES = GameDataSystem.Instance.StateEvent;
            var dataSource = sES[id];

            InitEvents(dataSource);
        }

        public void InitEvents(StateEventsData data)
        {
            // Missing data still initialises the events, with looping off and no events.
            if(data == null)
            {
                InitEvents(false, null);
            }
            else
            {
                InitEvents(data._loop, data.events);
            }
            
        }

        public void InitEvents(bool loop, GameStateEvent[] events)
        {
            // Created once, bound to user and its OnStateEvent handler, then reused with each new
            // data set.
            if (_gameStateEvents == null)
            {
                _gameStateEvents = new StateEvents();
                _gameStateEvents.SetCharacter(user);
                _gameStateEvents.SetEventsHandler(user.OnStateEvent);
            }

            _gameStateEvents.InitData(loop, events );
        }

        protected void UpdateEvents(int playTimes, float playTime)
        {
            // filter is true only on the update where the play count rises; counts 1, 1, 2 give
            // false, false, true.
            bool filter = (playTimes > _lastPlayTimes);
            _lastPlayTimes = playTimes;

            if (_gameStateEvents != null)
            {
                _gameStateEvents.updateEvents(playTime, filter);
            }
        }

        public override void OnStart()
        {
            base.OnStart();

            if (user != null && user.GetWeaponData() != null)
            {
                var weaponId = user.GetWeaponData().WeaponId;
            }

            if (!string.IsNullOrEmpty(_animaName))
            {
                PlayAnima(_animaName, 0.15f);
            }

            if (!string.IsNullOrEmpty(_eventsName))
            {
                InitEvents(_eventsName);
            }

            if (_stopPathFinding)
            {
                user.Locomotion.PausePathFind();
            }
            else
            {
                user.Locomotion.ResumePathFind();
            }

            // StartEvents runs after InitEvents, so a newly loaded set starts from zero.
            StartEvents();
        }


        public override TaskStatus OnUpdate()
        {
            base.OnUpdate();

            // The end check comes first, so the finishing frame skips its event update.
            if (animaNormalizedTime > 0.99f)
            {
                return TaskStatus.Success;
            }
     
            UpdateEvents(animaPlayTimes, animaTime);

            if (!animaLoop)
            {
				_ = _forceSetAnimLoop;
            }

             
            return TaskStatus.Running;
            
        }
    }
}
