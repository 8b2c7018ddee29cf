using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter.Player;

namespace Undying
{
    /// <summary>
    /// Plays an action animation for a character: the character is placed at the anchor (when one
    /// is set), then the animation runs until it ends or the token is cancelled. A TimelineLooper
    /// on the same object, if any, repeats the middle part while looping.
    /// </summary>
    public abstract class AnimationPlayer : MonoBehaviour
    {
        [SerializeField]
        protected Transform anchor;

        protected float _speed = 1f;

        protected float _progress;

        protected object _player;

        public bool Playing { get; protected set; }

        /// <summary>
        /// Raised when a play ends, whether it ran to its end or was cancelled.
        /// </summary>
        public event Action AnimationEnd;

        public void SetAnchor(Transform anchor)
        {
            this.anchor = anchor;
        }

        public virtual void SetSpeed(float speed)
        {
            _speed = speed;
        }

        public virtual float GetProgress()
        {
            return _progress;
        }

        /// <summary>
        /// The player may be any character (IPlayer or IMainPlayer); it is moved to the anchor.
        /// </summary>
        public async UniTask Play(CancellationToken cancellationToken = default, object targetPlayer = null)
        {
            _player = targetPlayer;
            _progress = 0f;
            Playing = true;
            PlaceAtAnchor(targetPlayer);
            try
            {
                await OnPlay(cancellationToken);
                _progress = 1f;
            }
            finally
            {
                Playing = false;
                AnimationEnd?.Invoke();
            }
        }

        public virtual void Stop()
        {
            Playing = false;
        }

        public void StartLoop()
        {
            if (TryGetComponent<TimelineLooper>(out var looper))
            {
                looper.StartLoop();
            }
        }

        /// <summary>
        /// Ends the loop (jumping to its end if asked) and waits until the animation has finished.
        /// </summary>
        public async UniTask StopLoop(bool jumpToLoopEnd = true)
        {
            if (TryGetComponent<TimelineLooper>(out var looper))
            {
                looper.StopLoop(jumpToLoopEnd).Forget();
            }
            await UntilFinish();
        }

        public UniTask UntilFinish()
        {
            return UniTask.WaitUntil(() => !Playing);
        }

        protected abstract UniTask OnPlay(CancellationToken token);

        private void PlaceAtAnchor(object player)
        {
            if (anchor == null)
            {
                return;
            }
            Transform target = null;
            if (player is IPlayer p)
            {
                target = p.GetTransform();
            }
            else if (player is IMainPlayer mainPlayer)
            {
                target = mainPlayer.GetTransform();
            }
            if (target != null)
            {
                target.SetPositionAndRotation(anchor.position, anchor.rotation);
            }
        }
    }
}
